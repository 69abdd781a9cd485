// Stand-in for UnityEngine.Resources, ScriptableObject and JsonUtility: assets from <program folder>/Resources, JSON by Newtonsoft.Json (not Unity's code).
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly string[] TextExtensions = { ".txt", ".bytes", ".json", ".sql" };

        static string Folder { get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources"); } }

        static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();

        // host: makes an object a test built (inactive, so none of its scripts ran) the prefab asset that Load
        // returns for path: it leaves the scene and counts as active, as a prefab asset does.
        public static void AddPrefab(string path, GameObject prefab)
        {
            Engine.Unregister(prefab);
            prefab.SetActiveSilently(true);
            prefabs[path] = prefab;
        }

        internal static void ResetState()
        {
            foreach (GameObject go in prefabs.Values) Engine.MarkDestroyed(go);
            prefabs.Clear();
        }

        public static Object Load(string path)
        {
            return Load(path, typeof(Object));
        }

        public static T Load<T>(string path) where T : Object
        {
            return Load(path, typeof(T)) as T;
        }

        public static Object Load(string path, Type systemTypeInstance)
        {
            string basePath = Path.Combine(Folder, path);
            GameObject prefab;
            if (prefabs.TryGetValue(path, out prefab))
            {
                if (systemTypeInstance == typeof(Object) || systemTypeInstance == typeof(GameObject)) return prefab;
                if (typeof(Component).IsAssignableFrom(systemTypeInstance)) return prefab.GetComponent(systemTypeInstance);
            }
            if (typeof(ScriptableObject).IsAssignableFrom(systemTypeInstance))
            {
                if (systemTypeInstance.IsAbstract || !File.Exists(basePath + ".json")) return null;
                return FromText(Path.GetFileName(path), File.ReadAllText(basePath + ".json"), systemTypeInstance);
            }
            if (systemTypeInstance == typeof(Object) || systemTypeInstance == typeof(TextAsset))
            {
                foreach (string ext in TextExtensions)
                {
                    if (File.Exists(basePath + ext)) return FromText(Path.GetFileName(path), File.ReadAllText(basePath + ext), typeof(TextAsset));
                }
                return null;
            }
            if (systemTypeInstance == typeof(GameObject) || typeof(Component).IsAssignableFrom(systemTypeInstance) || systemTypeInstance.IsAbstract)
            {
                return null;
            }
            // Any other type gets a new placeholder named after the path, even though no file is
            // read, whereas Unity returns null when no asset exists at the path.
            Object placeholder;
            if (systemTypeInstance.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
            {
                placeholder = (Object)Activator.CreateInstance(systemTypeInstance, true);
            }
            else
            {
                placeholder = (Object)System.Runtime.Serialization.FormatterServices.GetUninitializedObject(systemTypeInstance);
                placeholder.NewIdentity();
            }
            placeholder.name = Path.GetFileName(path);
            return placeholder;
        }

        // An asset from its file's text (here or in a bundle): a settings object of that type read from its JSON, else a TextAsset.
        internal static Object FromText(string name, string text, Type type)
        {
            Object asset;
            if (typeof(ScriptableObject).IsAssignableFrom(type))
            {
                asset = ScriptableObject.CreateInstance(type);
                JsonUtility.FromJsonOverwrite(text, asset);
            }
            else
            {
                asset = new TextAsset(text);
            }
            asset.name = name;
            return asset;
        }

        /// <summary>
        /// LoadAll always gives an empty array in this stub, unlike Unity, which returns every
        /// asset of type T found under the folder.
        /// </summary>
        public static T[] LoadAll<T>(string path) where T : Object
        {
            return new T[0];
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            return (T)CreateInstance(typeof(T));
        }

        public static ScriptableObject CreateInstance(Type type)
        {
            ScriptableObject so = (ScriptableObject)Activator.CreateInstance(type, true);
            Engine.Call(so, "Awake");
            Engine.Call(so, "OnEnable");
            return so;
        }
    }

    public static class JsonUtility
    {
        sealed class FieldsResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                List<MemberInfo> members = new List<MemberInfo>();
                for (Type t = objectType; t != null && t != typeof(object); t = t.BaseType)
                {
                    foreach (FieldInfo f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    {
                        if (f.IsNotSerialized || f.IsInitOnly || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                        // Fields that hold engine objects, or arrays and lists of them, are left
                        // out of the JSON here, while Unity's JsonUtility writes such references
                        // as instance IDs.
                        if (IsEngineReference(f.FieldType)) continue;
                        if (f.IsPublic || Cloner.HasSerializeField(f)) members.Add(f);
                    }
                }
                return members;
            }

            static bool IsEngineReference(Type t)
            {
                if (t.IsArray) t = t.GetElementType();
                else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) t = t.GetGenericArguments()[0];
                return typeof(Object).IsAssignableFrom(t);
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty p = base.CreateProperty(member, memberSerialization);
                p.Readable = true;
                p.Writable = true;
                return p;
            }
        }

        static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            ContractResolver = new FieldsResolver(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore
        };

        public static string ToJson(object obj)
        {
            return ToJson(obj, false);
        }

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            return JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, Settings);
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            JsonConvert.PopulateObject(json, objectToOverwrite, Settings);
        }
    }
}
