// Stand-in for the copying behind Object.Instantiate: hierarchy, components, serialized fields, inner references remapped (not Unity's code).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace UnityEngine
{
    /// <summary>
    /// Instantiate's copy runs in passes. CloneStructure builds empty copies of each GameObject and
    /// component in the tree and records every original-to-copy pair in a map keyed by reference.
    /// CopyComponent then fills each copy's fields through CopyValue, which looks each reference up
    /// in that map, so links inside the tree point at the copies. Only after the root is parented
    /// and posed are the new objects registered and activated. A plain object reached twice is
    /// copied once and stays shared, unlike Unity's serializer, which writes such classes inline
    /// and gives each field its own copy.
    /// </summary>
    internal static class Cloner
    {
        sealed class RefComparer : IEqualityComparer<object>
        {
            public new bool Equals(object a, object b) { return ReferenceEquals(a, b); }
            public int GetHashCode(object o) { return RuntimeHelpers.GetHashCode(o); }
        }

        static readonly Assembly StubAssembly = typeof(Object).Assembly;

        internal static Object Clone(Object original, Transform parent, bool keepLocal, bool setPose, Vector3 pos, Quaternion rot)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            Dictionary<object, object> map = new Dictionary<object, object>(new RefComparer());
            GameObject source = original as GameObject;
            if ((object)source == null && original is Component) source = ((Component)original).gameObject;
            if ((object)source == null)
            {
                Object copy = (Object)CopyObject(original, map);
                copy.NewIdentity();
                copy.hideFlags = original.hideFlags;
                copy.name = original.name + "(Clone)";
                return copy;
            }

            List<GameObject> made = new List<GameObject>();
            GameObject root = CloneStructure(source, map, made);
            foreach (KeyValuePair<object, object> pair in new List<KeyValuePair<object, object>>(map))
            {
                if (pair.Key is Component) CopyComponent((Component)pair.Key, (Component)pair.Value, map);
            }
            root.name = source.name + "(Clone)";
            Transform rt = root.transform;
            Transform st = source.transform;
            if ((object)parent != null) rt.SetParentRaw(parent);
            if (setPose)
            {
                rt.position = pos;
                rt.rotation = rot;
            }
            else if (!keepLocal)
            {
                rt.position = st.position;
                rt.rotation = st.rotation;
            }
            foreach (GameObject g in made) Engine.Register(g);
            foreach (GameObject g in made)
            {
                foreach (Component c in g.components)
                {
                    if (c is MonoBehaviour) Engine.Register((MonoBehaviour)c);
                }
            }
            Engine.ActivateAll(made);
            return (Object)map[original];
        }

        static GameObject CloneStructure(GameObject source, Dictionary<object, object> map, List<GameObject> made)
        {
            GameObject go = new GameObject(source.name, false, false);
            go.tag = source.tag;
            go.layer = source.layer;
            go.hideFlags = source.hideFlags;
            go.SetActiveSilently(source.activeSelf);
            map[source] = go;
            made.Add(go);
            foreach (Component c in source.components)
            {
                if (c.destroyed) continue;
                Component copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.owner = go;
                if (copy is Transform) go.transformComponent = (Transform)copy;
                go.components.Add(copy);
                map[c] = copy;
            }
            foreach (Transform child in source.transform.childList)
            {
                GameObject childCopy = CloneStructure(child.gameObject, map, made);
                childCopy.transform.parentTransform = go.transform;
                go.transform.childList.Add(childCopy.transform);
            }
            return go;
        }

        static void CopyComponent(Component from, Component to, Dictionary<object, object> map)
        {
            to.hideFlags = from.hideFlags;
            if (from is Transform) ((Transform)to).CopyPose((Transform)from);
            if (from is Behaviour) ((Behaviour)to).SetEnabledSilently(((Behaviour)from).enabled);
            CopyFields(from, to, map);
            CreateSerializedObjects(to);
        }

        // The serializer never leaves a script's field of a plain [Serializable] class null: it makes one.
        internal static void CreateSerializedObjects(Component c)
        {
            for (Type t = c.GetType(); t.Assembly != StubAssembly; t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    Type ft = f.FieldType;
                    if (f.GetValue(c) == null && Copied(f) && ft.IsClass && !ft.IsArray && !ft.IsGenericType && ft != typeof(string) && !typeof(Object).IsAssignableFrom(ft)
                        && ft.IsSerializable && ft.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                    {
                        f.SetValue(c, Activator.CreateInstance(ft, true));
                    }
                }
            }
        }

        // Engine-side state lives in these classes and is handled above; fields below them are copied.
        static bool IsCoreType(Type t)
        {
            return t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour)
                || t == typeof(Transform) || t == typeof(GameObject) || t == typeof(ScriptableObject);
        }

        static void CopyFields(object from, object to, Dictionary<object, object> map)
        {
            for (Type t = from.GetType(); t != null && t != typeof(object) && !IsCoreType(t); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (!Copied(f)) continue;
                    f.SetValue(to, CopyValue(f.GetValue(from), map));
                }
            }
        }

        // Game types: what Unity serializes (public or [SerializeField], of a serializable type).
        // Stand-in types (this assembly): all their state, except delegates.
        static bool Copied(FieldInfo f)
        {
            if (typeof(Delegate).IsAssignableFrom(f.FieldType)) return false;
            if (f.DeclaringType.Assembly == StubAssembly) return true;
            if (f.IsInitOnly || f.IsLiteral || f.IsNotSerialized) return false;
            if (!f.IsPublic && !HasSerializeField(f)) return false;
            return IsSerializable(f.FieldType);
        }

        internal static bool HasSerializeField(FieldInfo f)
        {
            foreach (object a in f.GetCustomAttributes(false))
            {
                if (a.GetType().Name == "SerializeField" || a.GetType().Name == "SerializeFieldAttribute") return true;
            }
            return false;
        }

        static bool IsSerializable(Type t)
        {
            if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializableElement(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializableElement(t.GetGenericArguments()[0]);
            return IsSerializableElement(t);
        }

        static bool IsSerializableElement(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray || t.IsInterface || t.IsAbstract || t.IsGenericType || typeof(Delegate).IsAssignableFrom(t)) return false;
            if (t.Assembly == StubAssembly) return true;
            if (t.Assembly == typeof(object).Assembly || t.Assembly == typeof(Uri).Assembly) return false;
            return t.IsSerializable;
        }

        static object CopyValue(object value, Dictionary<object, object> map)
        {
            if (value == null) return null;
            Type t = value.GetType();
            if (value is string || t.IsPrimitive || t.IsEnum) return value;
            if (t.IsValueType)
            {
                if (!HasReferenceFields(t)) return value;
                object boxed = RuntimeHelpers.GetObjectValue(value);
                CopyFields(value, boxed, map);
                return boxed;
            }
            object mapped;
            if (map.TryGetValue(value, out mapped)) return mapped;
            if (value is Object) return value;
            if (value is Delegate) return null;
            if (t.IsArray)
            {
                Array src = (Array)value;
                Array dst = Array.CreateInstance(t.GetElementType(), src.Length);
                map[value] = dst;
                if (!typeof(Delegate).IsAssignableFrom(t.GetElementType()))
                {
                    for (int i = 0; i < src.Length; i++) dst.SetValue(CopyValue(src.GetValue(i), map), i);
                }
                return dst;
            }
            if (value is IList && t.IsGenericType)
            {
                IList dst = (IList)Activator.CreateInstance(t);
                map[value] = dst;
                if (!typeof(Delegate).IsAssignableFrom(t.GetGenericArguments()[0]))
                {
                    foreach (object item in (IList)value) dst.Add(CopyValue(item, map));
                }
                return dst;
            }
            if (value is IDictionary && t.IsGenericType)
            {
                IDictionary dst = (IDictionary)Activator.CreateInstance(t);
                map[value] = dst;
                foreach (DictionaryEntry e in (IDictionary)value) dst[e.Key] = CopyValue(e.Value, map);
                return dst;
            }
            if (t.Assembly == StubAssembly || (t.IsSerializable && t.Assembly != typeof(object).Assembly && t.Assembly != typeof(Uri).Assembly))
            {
                return CopyObject(value, map);
            }
            return value;
        }

        static readonly Dictionary<Type, bool> refFieldCache = new Dictionary<Type, bool>();

        static bool HasReferenceFields(Type t)
        {
            bool has;
            if (refFieldCache.TryGetValue(t, out has)) return has;
            refFieldCache[t] = false;
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                Type ft = f.FieldType;
                if (!ft.IsValueType || (!ft.IsPrimitive && !ft.IsEnum && ft != t && HasReferenceFields(ft))) has = true;
            }
            refFieldCache[t] = has;
            return has;
        }

        static object CopyObject(object value, Dictionary<object, object> map)
        {
            Type t = value.GetType();
            object copy = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(t, true)
                : FormatterServices.GetUninitializedObject(t);
            map[value] = copy;
            CopyFields(value, copy, map);
            return copy;
        }
    }
}
