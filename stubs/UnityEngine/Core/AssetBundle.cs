// Stand-in for UnityEngine.AssetBundle (not Unity's code). A bundle file here is text: its assets one after another,
// each begun by a line "--- <file name>", e.g. "--- dbUpdates.txt" or "--- GameParameters.json". A .json asset named
// like a ScriptableObject class (the GameParameters settings) is that object, read from its JSON as Resources reads
// GameParameters.json; any other asset is a TextAsset of its text. The asset's name is the file name less extension.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public sealed class AssetBundle : Object
    {
        readonly List<Object> assets = new List<Object>();

        internal AssetBundle(string text)
        {
            string file = null;
            StringBuilder body = new StringBuilder();
            foreach (string line in (text + "\n--- ").Split('\n'))
            {
                if (!line.StartsWith("--- ", StringComparison.Ordinal))
                {
                    body.Append(line).Append('\n');
                    continue;
                }
                if (file != null) assets.Add(Resources.FromText(Path.GetFileNameWithoutExtension(file), body.ToString(), AssetType(file)));
                file = line.Substring(4).Trim();
                body.Clear();
            }
        }

        static Type AssetType(string file)
        {
            if (Path.GetExtension(file) == ".json")
            {
                foreach (System.Reflection.Assembly a in AppDomain.CurrentDomain.GetAssemblies())
                {
                    Type t = a.GetType(Path.GetFileNameWithoutExtension(file));
                    if (t != null && typeof(ScriptableObject).IsAssignableFrom(t)) return t;
                }
            }
            return typeof(TextAsset);
        }

        public bool Contains(string name)
        {
            return assets.Exists(a => a.name == name);
        }

        public Object[] LoadAllAssets()
        {
            return assets.ToArray();
        }

        public T LoadAsset<T>(string name) where T : Object
        {
            return assets.Find(a => a.name == name) as T;
        }

        public void Unload(bool unloadAllLoadedObjects)
        {
        }
    }
}
