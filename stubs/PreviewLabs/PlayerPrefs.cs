// Stand-in for PreviewLabs.PlayerPrefs: prefs in memory and in a text file in persistentDataPath, written by Flush (not the vendor's code).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace PreviewLabs
{
    public static class PlayerPrefs
    {
        private const string FileName = "PlayerPrefs.txt";
        private const string BackupName = "PlayerPrefs.backup.txt";
        private const string MovedBackupName = "PlayerPrefs.backup.moved.txt";

        private static Dictionary<string, object> prefs = new Dictionary<string, object>();
        private static string loadedFolder;

        // host: the prefs file, and the backup copy kept beside it (restored by RestoreBackedupPlayerState).
        public static string FilePath { get { return Path.Combine(UnityEngine.Application.persistentDataPath, FileName); } }
        public static string BackupFilePath { get { return Path.Combine(UnityEngine.Application.persistentDataPath, BackupName); } }

        private static void EnsureLoaded()
        {
            string folder = UnityEngine.Application.persistentDataPath;
            if (folder == loadedFolder)
            {
                return;
            }
            loadedFolder = folder;
            prefs = ReadFile(FilePath);
        }

        private static Dictionary<string, object> ReadFile(string path)
        {
            var result = new Dictionary<string, object>();
            if (!File.Exists(path))
            {
                return result;
            }
            foreach (string line in File.ReadAllLines(path, Encoding.UTF8))
            {
                string[] parts = line.Split('\t');
                if (parts.Length != 3)
                {
                    continue;
                }
                string key = Unescape(parts[1]);
                string text = Unescape(parts[2]);
                CultureInfo inv = CultureInfo.InvariantCulture;
                switch (parts[0])
                {
                    case "i": result[key] = int.Parse(text, inv); break;
                    case "l": result[key] = long.Parse(text, inv); break;
                    case "f": result[key] = float.Parse(text, inv); break;
                    case "b": result[key] = text == "1"; break;
                    default: result[key] = text; break;
                }
            }
            return result;
        }

        private static string Escape(string s)
        {
            return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");
        }

        private static string Unescape(string s)
        {
            var sb = new StringBuilder(s.Length);
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                if (c == '\\' && i + 1 < s.Length)
                {
                    char n = s[++i];
                    sb.Append(n == 't' ? '\t' : n == 'n' ? '\n' : n == 'r' ? '\r' : n);
                }
                else
                {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }

        public static void Flush()
        {
            EnsureLoaded();
            var sb = new StringBuilder();
            CultureInfo inv = CultureInfo.InvariantCulture;
            foreach (var pair in prefs)
            {
                string tag;
                string text;
                object v = pair.Value;
                if (v is int) { tag = "i"; text = ((int)v).ToString(inv); }
                else if (v is long) { tag = "l"; text = ((long)v).ToString(inv); }
                else if (v is float) { tag = "f"; text = ((float)v).ToString("R", inv); }
                else if (v is bool) { tag = "b"; text = (bool)v ? "1" : "0"; }
                else { tag = "s"; text = (string)v ?? ""; }
                sb.Append(tag).Append('\t').Append(Escape(pair.Key)).Append('\t').Append(Escape(text)).Append('\n');
            }
            Directory.CreateDirectory(loadedFolder);
            File.WriteAllText(FilePath, sb.ToString(), new UTF8Encoding(false));
        }

        public static bool HasKey(string key)
        {
            EnsureLoaded();
            return prefs.ContainsKey(key);
        }

        public static void DeleteKey(string key)
        {
            EnsureLoaded();
            prefs.Remove(key);
        }

        public static void SetInt(string key, int value) { EnsureLoaded(); prefs[key] = value; }
        public static void SetLong(string key, long value) { EnsureLoaded(); prefs[key] = value; }
        public static void SetFloat(string key, float value) { EnsureLoaded(); prefs[key] = value; }
        public static void SetBool(string key, bool value) { EnsureLoaded(); prefs[key] = value; }
        public static void SetString(string key, string value) { EnsureLoaded(); prefs[key] = value; }

        public static int GetInt(string key, int defaultValue = 0)
        {
            object v = Find(key);
            if (v is int) return (int)v;
            if (v is long) return (int)(long)v;
            if (v is bool) return (bool)v ? 1 : 0;
            int parsed;
            if (v is string && int.TryParse((string)v, NumberStyles.Integer, CultureInfo.InvariantCulture, out parsed)) return parsed;
            return defaultValue;
        }

        public static long GetLong(string key, long defaultValue = 0L)
        {
            object v = Find(key);
            if (v is long) return (long)v;
            if (v is int) return (int)v;
            long parsed;
            if (v is string && long.TryParse((string)v, NumberStyles.Integer, CultureInfo.InvariantCulture, out parsed)) return parsed;
            return defaultValue;
        }

        public static float GetFloat(string key, float defaultValue = 0f)
        {
            object v = Find(key);
            if (v is float) return (float)v;
            if (v is int) return (int)v;
            float parsed;
            if (v is string && float.TryParse((string)v, NumberStyles.Float, CultureInfo.InvariantCulture, out parsed)) return parsed;
            return defaultValue;
        }

        public static bool GetBool(string key, bool defaultValue = false)
        {
            object v = Find(key);
            if (v is bool) return (bool)v;
            if (v is int) return (int)v != 0;
            return defaultValue;
        }

        public static string GetString(string key, string defaultValue = "")
        {
            object v = Find(key);
            if (v == null) return defaultValue;
            if (v is string) return (string)v;
            if (v is float) return ((float)v).ToString(CultureInfo.InvariantCulture);
            return Convert.ToString(v, CultureInfo.InvariantCulture);
        }

        private static object Find(string key)
        {
            EnsureLoaded();
            object v;
            return prefs.TryGetValue(key, out v) ? v : null;
        }

        // The backup is a copy of the prefs file beside it.
        public static bool IsBackupAvailable()
        {
            return File.Exists(BackupFilePath);
        }

        // Replaces the prefs with the backup's, writes them to the prefs file, then moves the backup
        // aside so it is restored once.
        public static void RestoreBackedupPlayerState()
        {
            EnsureLoaded();
            if (!IsBackupAvailable())
            {
                return;
            }
            prefs = ReadFile(BackupFilePath);
            Flush();
            MoveBackupFile();
        }

        // Moves the backup out of the way (to a name IsBackupAvailable does not look at).
        public static void MoveBackupFile()
        {
            string backup = BackupFilePath;
            if (!File.Exists(backup))
            {
                return;
            }
            string moved = Path.Combine(Path.GetDirectoryName(backup), MovedBackupName);
            if (File.Exists(moved))
            {
                File.Delete(moved);
            }
            File.Move(backup, moved);
        }
    }
}
