// Stand-in for UnityEngine.Animator and its controller types: keeps parameters and the current state; animates nothing (not Unity's code).
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public enum AnimatorControllerParameterType
    {
        Float = 1,
        Int = 3,
        Bool = 4,
        Trigger = 9
    }

    public enum AnimatorUpdateMode
    {
        Normal = 0,
        AnimatePhysics = 1,
        UnscaledTime = 2
    }

    public enum AnimatorCullingMode
    {
        AlwaysAnimate = 0,
        CullUpdateTransforms = 1,
        CullCompletely = 2
    }

    public class AnimatorControllerParameter
    {
        internal int hash;

        public AnimatorControllerParameterType type { get; internal set; }
        public float defaultFloat { get; set; }
        public int defaultInt { get; set; }
        public bool defaultBool { get; set; }

        public int nameHash
        {
            get { return hash; }
        }
    }

    public struct AnimatorStateInfo
    {
        internal int m_Name;
        internal int m_Path;
        internal float m_NormalizedTime;

        public int fullPathHash { get { return m_Path; } }
        public float normalizedTime { get { return m_NormalizedTime; } }

        // No controller is shipped: states carry no tag and no clip, so no length.
        public int tagHash { get { return 0; } }
        public float length { get { return 0f; } }

        /// <summary>
        /// This stub also matches the part after the last dot against the short name, so a path
        /// whose layer prefix is wrong still matches a state of that short name. Unity's IsName
        /// compares only the hash of the whole string.
        /// </summary>
        public bool IsName(string name)
        {
            int hash = Animator.StringToHash(name);
            if (hash == m_Path || hash == m_Name)
            {
                return true;
            }
            int dot = name.LastIndexOf('.');
            return dot >= 0 && Animator.StringToHash(name.Substring(dot + 1)) == m_Name;
        }
    }

    public class RuntimeAnimatorController : Object
    {
    }

    public class AnimatorOverrideController : RuntimeAnimatorController
    {
    }

    public class Animator : Behaviour
    {
        private readonly List<AnimatorControllerParameter> parameterList = new List<AnimatorControllerParameter>();
        private readonly Dictionary<int, float> values = new Dictionary<int, float>();
        private AnimatorStateInfo current;

        private float animSpeed = 1f;

        public float speed { get { return animSpeed; } set { animSpeed = value; } }
        public bool applyRootMotion { get; set; }
        public AnimatorUpdateMode updateMode { get; set; }
        public AnimatorCullingMode cullingMode { get; set; }
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        public int parameterCount
        {
            get { return parameterList.Count; }
        }

        public AnimatorControllerParameter GetParameter(int index)
        {
            return parameterList[index];
        }

        // Unity hashes names with CRC-32 over their UTF-8 bytes.
        public static int StringToHash(string name)
        {
            return (int)Crc32.Compute(Encoding.UTF8.GetBytes(name ?? ""));
        }

        // A parameter set for the first time is added with that type (the controller is not shipped).
        private void Set(int hash, AnimatorControllerParameterType type, float value)
        {
            if (!values.ContainsKey(hash))
            {
                AnimatorControllerParameter p = new AnimatorControllerParameter();
                p.hash = hash;
                p.type = type;
                parameterList.Add(p);
            }
            values[hash] = value;
        }

        /// <summary>
        /// Reading an id that was never set gives 0 (false) with no message here. Unity warns when
        /// the controller has no such parameter.
        /// </summary>
        private float Get(int hash)
        {
            float v;
            return values.TryGetValue(hash, out v) ? v : 0f;
        }

        public void SetBool(string name, bool value) { Set(StringToHash(name), AnimatorControllerParameterType.Bool, value ? 1f : 0f); }
        public void SetBool(int id, bool value) { Set(id, AnimatorControllerParameterType.Bool, value ? 1f : 0f); }
        public bool GetBool(string name) { return Get(StringToHash(name)) != 0f; }
        public bool GetBool(int id) { return Get(id) != 0f; }

        public void SetFloat(string name, float value) { Set(StringToHash(name), AnimatorControllerParameterType.Float, value); }
        public void SetFloat(int id, float value) { Set(id, AnimatorControllerParameterType.Float, value); }
        public float GetFloat(string name) { return Get(StringToHash(name)); }
        public float GetFloat(int id) { return Get(id); }

        public void SetInteger(string name, int value) { Set(StringToHash(name), AnimatorControllerParameterType.Int, value); }
        public void SetInteger(int id, int value) { Set(id, AnimatorControllerParameterType.Int, value); }

        /// <summary>
        /// A trigger stays at 1 until ResetTrigger clears it, because no transition runs here to
        /// consume it as one would in Unity.
        /// </summary>
        public void SetTrigger(string name) { Set(StringToHash(name), AnimatorControllerParameterType.Trigger, 1f); }
        public void SetTrigger(int id) { Set(id, AnimatorControllerParameterType.Trigger, 1f); }
        public void ResetTrigger(string name) { Set(StringToHash(name), AnimatorControllerParameterType.Trigger, 0f); }
        public void ResetTrigger(int id) { Set(id, AnimatorControllerParameterType.Trigger, 0f); }

        /// <summary>
        /// The layer argument is ignored. A name with no dot is put in Base Layer: Play("Run")
        /// keeps the hashes of Run and of Base Layer.Run. A dotted name keeps its last segment as
        /// the short name.
        /// </summary>
        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            string name = stateName ?? "";
            int dot = name.LastIndexOf('.');
            if (dot >= 0)
            {
                EnterState(StringToHash(name.Substring(dot + 1)), StringToHash(name), normalizedTime);
            }
            else
            {
                EnterState(StringToHash(name), StringToHash("Base Layer." + name), normalizedTime);
            }
        }

        // A hash names a state by its short name or its full path; the current state's hashes re-enter it.
        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            if (stateNameHash == current.m_Path || stateNameHash == current.m_Name)
            {
                EnterState(current.m_Name, current.m_Path, normalizedTime);
            }
            else
            {
                EnterState(stateNameHash, stateNameHash, normalizedTime);
            }
        }

        private void EnterState(int shortHash, int pathHash, float normalizedTime)
        {
            bool same = current.m_Path == pathHash;
            current.m_Name = shortHash;
            current.m_Path = pathHash;
            if (!float.IsNegativeInfinity(normalizedTime))
            {
                current.m_NormalizedTime = normalizedTime;
            }
            else if (!same)
            {
                current.m_NormalizedTime = 0f;
            }
        }

        // States do not advance here: no clip is shipped.
        public void Update(float deltaTime)
        {
        }

        /// <summary>
        /// The layer index is ignored, so every layer reports the same current state. In Unity each
        /// layer has its own.
        /// </summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            return current;
        }

        // No transitions run: there is never a next state.
        public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex)
        {
            return new AnimatorStateInfo();
        }

        public bool IsInTransition(int layerIndex)
        {
            return false;
        }
    }

    internal static class Crc32
    {
        private static uint[] table;

        public static uint Compute(byte[] data)
        {
            return Update(0xFFFFFFFFu, data, 0, data.Length) ^ 0xFFFFFFFFu;
        }

        public static uint Update(uint crc, byte[] data, int offset, int count)
        {
            if (table == null)
            {
                uint[] t = new uint[256];
                for (uint n = 0; n < 256; n++)
                {
                    uint c = n;
                    for (int k = 0; k < 8; k++)
                    {
                        c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                    }
                    t[n] = c;
                }
                table = t;
            }
            for (int i = offset; i < offset + count; i++)
            {
                crc = table[(crc ^ data[i]) & 0xFF] ^ (crc >> 8);
            }
            return crc;
        }
    }
}
