// Stand-in for CodeStage.AntiCheat.ObscuredTypes: plain wrappers holding the value, with the conversions the game uses (not the vendor's code).
using System;

namespace CodeStage.AntiCheat.ObscuredTypes
{
    [Serializable]
    public struct ObscuredByte
    {
        /// <summary>
        /// The value is kept as is in this stub, unlike the Anti-Cheat Toolkit, whose obscured
        /// types keep it encrypted in memory with a key and decrypt it when read; the same holds
        /// for every type in this file.
        /// </summary>
        private byte hiddenValue;

        private ObscuredByte(byte value)
        {
            hiddenValue = value;
        }

        public byte GetDecrypted()
        {
            return hiddenValue;
        }

        public static implicit operator ObscuredByte(byte value) { return new ObscuredByte(value); }
        public static implicit operator byte(ObscuredByte value) { return value.hiddenValue; }

        public override bool Equals(object obj) { return obj is ObscuredByte && ((ObscuredByte)obj).hiddenValue == hiddenValue; }
        public override int GetHashCode() { return hiddenValue.GetHashCode(); }
        public override string ToString() { return hiddenValue.ToString(); }
    }

    [Serializable]
    public struct ObscuredShort
    {
        private short hiddenValue;

        private ObscuredShort(short value)
        {
            hiddenValue = value;
        }

        public short GetDecrypted()
        {
            return hiddenValue;
        }

        public static implicit operator ObscuredShort(short value) { return new ObscuredShort(value); }
        public static implicit operator short(ObscuredShort value) { return value.hiddenValue; }

        public override bool Equals(object obj) { return obj is ObscuredShort && ((ObscuredShort)obj).hiddenValue == hiddenValue; }
        public override int GetHashCode() { return hiddenValue.GetHashCode(); }
        public override string ToString() { return hiddenValue.ToString(); }
    }

    [Serializable]
    public struct ObscuredUShort
    {
        private ushort hiddenValue;

        private ObscuredUShort(ushort value)
        {
            hiddenValue = value;
        }

        public ushort GetDecrypted()
        {
            return hiddenValue;
        }

        public static implicit operator ObscuredUShort(ushort value) { return new ObscuredUShort(value); }
        public static implicit operator ushort(ObscuredUShort value) { return value.hiddenValue; }

        public override bool Equals(object obj) { return obj is ObscuredUShort && ((ObscuredUShort)obj).hiddenValue == hiddenValue; }
        public override int GetHashCode() { return hiddenValue.GetHashCode(); }
        public override string ToString() { return hiddenValue.ToString(); }
    }

    [Serializable]
    public struct ObscuredInt
    {
        private int hiddenValue;

        private ObscuredInt(int value)
        {
            hiddenValue = value;
        }

        public int GetDecrypted()
        {
            return hiddenValue;
        }

        public static implicit operator ObscuredInt(int value) { return new ObscuredInt(value); }
        public static implicit operator int(ObscuredInt value) { return value.hiddenValue; }

        public override bool Equals(object obj) { return obj is ObscuredInt && ((ObscuredInt)obj).hiddenValue == hiddenValue; }
        public override int GetHashCode() { return hiddenValue.GetHashCode(); }
        public override string ToString() { return hiddenValue.ToString(); }
    }

    [Serializable]
    public struct ObscuredUInt
    {
        private uint hiddenValue;

        private ObscuredUInt(uint value)
        {
            hiddenValue = value;
        }

        public uint GetDecrypted()
        {
            return hiddenValue;
        }

        public static implicit operator ObscuredUInt(uint value) { return new ObscuredUInt(value); }
        public static implicit operator uint(ObscuredUInt value) { return value.hiddenValue; }

        public override bool Equals(object obj) { return obj is ObscuredUInt && ((ObscuredUInt)obj).hiddenValue == hiddenValue; }
        public override int GetHashCode() { return hiddenValue.GetHashCode(); }
        public override string ToString() { return hiddenValue.ToString(); }
    }

    [Serializable]
    public struct ObscuredFloat
    {
        private float hiddenValue;

        private ObscuredFloat(float value)
        {
            hiddenValue = value;
        }

        public float GetDecrypted()
        {
            return hiddenValue;
        }

        public static implicit operator ObscuredFloat(float value) { return new ObscuredFloat(value); }
        public static implicit operator float(ObscuredFloat value) { return value.hiddenValue; }

        public override bool Equals(object obj) { return obj is ObscuredFloat && ((ObscuredFloat)obj).hiddenValue == hiddenValue; }
        public override int GetHashCode() { return hiddenValue.GetHashCode(); }
        public override string ToString() { return hiddenValue.ToString(); }
    }

    [Serializable]
    public struct ObscuredBool
    {
        private bool hiddenValue;

        private ObscuredBool(bool value)
        {
            hiddenValue = value;
        }

        public bool GetDecrypted()
        {
            return hiddenValue;
        }

        public static implicit operator ObscuredBool(bool value) { return new ObscuredBool(value); }
        public static implicit operator bool(ObscuredBool value) { return value.hiddenValue; }

        public override bool Equals(object obj) { return obj is ObscuredBool && ((ObscuredBool)obj).hiddenValue == hiddenValue; }
        public override int GetHashCode() { return hiddenValue.GetHashCode(); }
        public override string ToString() { return hiddenValue.ToString(); }
    }

    [Serializable]
    public sealed class ObscuredString
    {
        private string hiddenValue;

        private ObscuredString(string value)
        {
            hiddenValue = value;
        }

        public string GetDecrypted()
        {
            return hiddenValue;
        }

        public static implicit operator ObscuredString(string value) { return value == null ? null : new ObscuredString(value); }
        public static implicit operator string(ObscuredString value) { return value == null ? null : value.hiddenValue; }

        public override bool Equals(object obj) { var other = obj as ObscuredString; return other != null && other.hiddenValue == hiddenValue; }
        public override int GetHashCode() { return hiddenValue == null ? 0 : hiddenValue.GetHashCode(); }
        public override string ToString() { return hiddenValue; }
    }
}
