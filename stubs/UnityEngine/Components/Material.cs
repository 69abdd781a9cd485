// Stand-in for UnityEngine.Material and Shader: keep property values by name; shade nothing (not Unity's code).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        private static readonly Dictionary<string, object> globals = new Dictionary<string, object>();

        /// <summary>
        /// Does nothing in this stub, unlike Unity, which loads all shaders up front.
        /// </summary>
        public static void WarmupAllShaders()
        {
        }

        public static void SetGlobalFloat(string name, float value)
        {
            // The value is only stored, and nothing in this stub reads these globals, so GetFloat
            // on a material never returns them.
            globals[name] = value;
        }

        public static void SetGlobalVector(string name, Vector4 value)
        {
            globals[name] = value;
        }
    }

    public class Material : Object
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public Material()
        {
        }

        public Material(Material source)
        {
            name = source.name;
            renderQueue = source.renderQueue;
            foreach (KeyValuePair<string, object> pair in source.values)
            {
                values[pair.Key] = pair.Value;
            }
        }

        public int renderQueue { get; set; }

        public Color color
        {
            get { return GetColor("_Color"); }
            set { SetColor("_Color", value); }
        }

        public Texture mainTexture
        {
            get { return GetTexture("_MainTex"); }
            set { SetTexture("_MainTex", value); }
        }

        public Vector2 mainTextureScale
        {
            get { return GetTextureScale("_MainTex"); }
            set { SetTextureScale("_MainTex", value); }
        }

        public Vector2 mainTextureOffset
        {
            get { return GetTextureOffset("_MainTex"); }
            set { SetTextureOffset("_MainTex", value); }
        }

        private T Get<T>(string key, T fallback)
        {
            object v;
            return values.TryGetValue(key, out v) && v is T ? (T)v : fallback;
        }

        // A property exists once a value has been given to it (no shader declares any here).
        public bool HasProperty(string name)
        {
            return values.ContainsKey(name);
        }

        public void SetFloat(string name, float value) { values[name] = value; }
        public float GetFloat(string name) { return Get(name, 0f); }
        public void SetInt(string name, int value) { values[name] = (float)value; }
        public int GetInt(string name) { return (int)Get(name, 0f); }
        public void SetColor(string name, Color value) { values[name] = value; }
        public Color GetColor(string name) { return Get(name, default(Color)); }
        public void SetVector(string name, Vector4 value) { values[name] = value; }
        public Vector4 GetVector(string name) { return Get(name, default(Vector4)); }
        /// <summary>
        /// SetTexture is private in this stub but public in Unity, so here it can be reached only
        /// through mainTexture; GetTextureOffset and SetTextureScale below are private here for the
        /// same reason, while Unity makes them public.
        /// </summary>
        private void SetTexture(string name, Texture value) { values[name] = value; }
        public Texture GetTexture(string name) { return Get<Texture>(name, null); }
        public void SetTextureOffset(string name, Vector2 value) { values[name + "_ST.offset"] = value; }
        private Vector2 GetTextureOffset(string name) { return Get(name + "_ST.offset", Vector2.zero); }
        private void SetTextureScale(string name, Vector2 value) { values[name + "_ST.scale"] = value; }
        public Vector2 GetTextureScale(string name) { return Get(name + "_ST.scale", Vector2.one); }
    }
}
