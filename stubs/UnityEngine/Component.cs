// Stand-in for UnityEngine.Component and Behaviour: the link to the GameObject, forwarding, enabled (not Unity's code).
using System;

namespace UnityEngine
{
    public partial class Component : Object
    {
        internal GameObject owner;

        public GameObject gameObject { get { return owner; } }
        public Transform transform { get { return (object)owner == null ? null : owner.transform; } }

        internal override string GetName() { return (object)owner == null ? base.GetName() : owner.name; }
        internal override void SetName(string value) { if ((object)owner == null) base.SetName(value); else owner.name = value; }

        public string tag
        {
            get { return owner.tag; }
            set { owner.tag = value; }
        }

        public bool CompareTag(string tag) { return owner.CompareTag(tag); }

        public T GetComponent<T>() { return owner.GetComponent<T>(); }
        public Component GetComponent(Type type) { return owner.GetComponent(type); }
        public T[] GetComponents<T>() { return owner.GetComponents<T>(); }
        public T GetComponentInChildren<T>(bool includeInactive = false) { return owner.GetComponentInChildren<T>(includeInactive); }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return owner.GetComponentsInChildren<T>(includeInactive); }
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) { return owner.GetComponentsInChildren(type, includeInactive); }
        public T GetComponentInParent<T>() { return owner.GetComponentInParent<T>(); }

        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            owner.SendMessage(methodName, value, options);
        }
    }

    public partial class Behaviour : Component
    {
        bool enabledFlag = true;

        public bool enabled
        {
            get { return enabledFlag; }
            set
            {
                if (enabledFlag == value) return;
                enabledFlag = value;
                MonoBehaviour mb = this as MonoBehaviour;
                if ((object)mb == null || destroyed) return;
                if (value) Engine.Activate(mb);
                else Engine.Deactivate(mb);
            }
        }

        /// <summary>
        /// Changes the flag without the Engine.Activate or Engine.Deactivate call that the enabled
        /// setter makes for a MonoBehaviour.
        /// </summary>
        internal void SetEnabledSilently(bool value) { enabledFlag = value; }

        public bool isActiveAndEnabled
        {
            get { return enabledFlag && (object)owner != null && owner.activeInHierarchy; }
        }
    }
}
