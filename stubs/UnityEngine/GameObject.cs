// Stand-in for UnityEngine.GameObject: components, active state, tag, layer, find, messages (not Unity's code).
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public enum SendMessageOptions
    {
        RequireReceiver = 0,
        DontRequireReceiver = 1
    }

    public sealed partial class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal Transform transformComponent;
        internal SceneData sceneData;
        bool activeFlag = true;
        string tagName = "Untagged";

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, true, true)
        {
        }

        public GameObject(string name, params Type[] components) : this(name, true, true)
        {
            foreach (Type t in components) AddComponent(t);
        }

        internal GameObject(string name, bool withTransform, bool register)
        {
            this.name = name;
            sceneData = Engine.ActiveSceneData;
            if (withTransform)
            {
                Transform t = new Transform();
                Attach(t);
            }
            if (register) Engine.Register(this);
        }

        internal void Attach(Component c)
        {
            c.owner = this;
            Transform t = c as Transform;
            if ((object)t != null)
            {
                transformComponent = t;
                components.Insert(0, t);
            }
            else
            {
                components.Add(c);
            }
            MonoBehaviour mb = c as MonoBehaviour;
            if ((object)mb != null) Engine.Register(mb);
        }

        public Transform transform { get { return transformComponent; } }

        public GameObject gameObject { get { return this; } }

        public Scene scene { get { return new Scene(RootSceneData()); } }

        internal SceneData RootSceneData()
        {
            Transform p = transformComponent == null ? null : transformComponent.parentTransform;
            if ((object)p == null) return sceneData;
            return p.gameObject.RootSceneData();
        }

        public string tag
        {
            get { return tagName; }
            // This stub accepts any string, while Unity rejects a tag that is not defined in the
            // project's tag list.
            set { tagName = value; }
        }

        public bool CompareTag(string tag) { return tagName == tag; }

        /// <summary>
        /// Any int is kept here, while Unity allows only layers 0 to 31.
        /// </summary>
        public int layer { get; set; }

        public bool activeSelf { get { return activeFlag; } }

        public bool activeInHierarchy
        {
            get
            {
                if (!activeFlag || destroyed) return false;
                Transform p = transformComponent.parentTransform;
                return (object)p == null || p.gameObject.activeInHierarchy;
            }
        }

        internal void SetActiveSilently(bool value) { activeFlag = value; }

        public void SetActive(bool value)
        {
            if (activeFlag == value || destroyed) return;
            bool before = activeInHierarchy;
            activeFlag = value;
            if (before != activeInHierarchy) Engine.HierarchyActivationChanged(this, !before);
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            for (Type level = componentType; level != null; level = level.BaseType)
            {
                foreach (CustomAttributeData attr in level.GetCustomAttributesData())
                {
                    if (!attr.AttributeType.Name.StartsWith("RequireComponent")) continue;
                    foreach (CustomAttributeTypedArgument arg in attr.ConstructorArguments)
                    {
                        Type req = arg.Value as Type;
                        if (req != null && !req.IsAbstract && GetComponent(req) == null) AddComponent(req);
                    }
                }
            }
            Component c = (Component)Activator.CreateInstance(componentType, true);
            Cloner.CreateSerializedObjects(c);
            if (c is Transform)
            {
                transformComponent.ReplaceWith((Transform)c);
                return c;
            }
            Attach(c);
            MonoBehaviour mb = c as MonoBehaviour;
            if ((object)mb != null) Engine.Activate(mb);
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components)
            {
                if (c is T && !c.destroyed) return (T)(object)c;
            }
            return default(T);
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in components)
            {
                if (type.IsInstanceOfType(c) && !c.destroyed) return c;
            }
            return null;
        }

        public T[] GetComponents<T>()
        {
            List<T> list = new List<T>();
            foreach (Component c in components)
            {
                if (c is T && !c.destroyed) list.Add((T)(object)c);
            }
            return list.ToArray();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            T[] all = GetComponentsInChildren<T>(includeInactive);
            return all.Length > 0 ? all[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            List<T> list = new List<T>();
            foreach (Component c in ComponentsBelow(typeof(T), includeInactive)) list.Add((T)(object)c);
            return list.ToArray();
        }

        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
        {
            return ComponentsBelow(type, includeInactive).ToArray();
        }

        List<Component> ComponentsBelow(Type type, bool includeInactive)
        {
            List<Component> list = new List<Component>();
            CollectBelow(this, type, includeInactive, list);
            return list;
        }

        static void CollectBelow(GameObject go, Type type, bool includeInactive, List<Component> list)
        {
            if (!includeInactive && !go.activeInHierarchy) return;
            foreach (Component c in go.components)
            {
                if (type.IsInstanceOfType(c) && !c.destroyed) list.Add(c);
            }
            foreach (Transform child in go.transformComponent.childList.ToArray())
            {
                CollectBelow(child.gameObject, type, includeInactive, list);
            }
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = transformComponent; (object)t != null; t = t.parentTransform)
            {
                if (!t.gameObject.activeInHierarchy) continue;
                T found = t.gameObject.GetComponent<T>();
                if (found != null) return found;
            }
            return default(T);
        }

        public static GameObject Find(string name)
        {
            if (name.Contains("/"))
            {
                bool rootOnly = name.StartsWith("/");
                string path = name.TrimStart('/');
                int slash = path.IndexOf('/');
                string first = slash < 0 ? path : path.Substring(0, slash);
                foreach (GameObject go in Engine.LiveGameObjects())
                {
                    if (!go.activeInHierarchy || go.name != first) continue;
                    if (rootOnly && go.transform.parent != null) continue;
                    if (slash < 0) return go;
                    Transform t = go.transform.Find(path.Substring(slash + 1));
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
                return null;
            }
            foreach (GameObject go in Engine.LiveGameObjects())
            {
                if (go.activeInHierarchy && go.name == name) return go;
            }
            return null;
        }

        public static GameObject FindGameObjectWithTag(string tag)
        {
            GameObject[] all = FindGameObjectsWithTag(tag);
            return all.Length > 0 ? all[0] : null;
        }

        public static GameObject FindWithTag(string tag)
        {
            return FindGameObjectWithTag(tag);
        }

        /// <summary>
        /// A tag that is not defined just finds nothing here, unlike Unity, which throws for a tag
        /// missing from the tag list.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            List<GameObject> list = new List<GameObject>();
            foreach (GameObject go in Engine.LiveGameObjects())
            {
                if (go.activeInHierarchy && go.tagName == tag) list.Add(go);
            }
            return list.ToArray();
        }

        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            bool received = activeInHierarchy && Engine.SendMessageTo(this, methodName, value);
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }
    }
}
