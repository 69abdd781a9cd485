// Stand-in for UnityEngine.Transform: parent and children, local and world position, rotation and scale (not Unity's code).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Transform : Component, IEnumerable
    {
        internal Transform parentTransform;
        internal readonly List<Transform> childList = new List<Transform>();
        Vector3 localPos = Vector3.zero;
        Quaternion localRot = Quaternion.identity;
        Vector3 localScl = Vector3.one;

        public virtual Vector3 localPosition
        {
            get { return localPos; }
            set { localPos = value; }
        }

        public virtual Quaternion localRotation
        {
            get { return localRot; }
            set { localRot = value; }
        }

        public virtual Vector3 localScale
        {
            get { return localScl; }
            set { localScl = value; }
        }

        public Vector3 localEulerAngles
        {
            get { return localRotation.eulerAngles; }
            set { localRotation = Quaternion.Euler(value); }
        }

        public virtual Vector3 position
        {
            get { return (object)parentTransform == null ? localPosition : parentTransform.TransformPoint(localPosition); }
            set { localPosition = (object)parentTransform == null ? value : parentTransform.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return (object)parentTransform == null ? localRotation : parentTransform.rotation * localRotation; }
            set { localRotation = (object)parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value; }
        }

        public Vector3 eulerAngles
        {
            get { return rotation.eulerAngles; }
            set { rotation = Quaternion.Euler(value); }
        }

        public Vector3 lossyScale
        {
            get { return (object)parentTransform == null ? localScale : Vector3.Scale(parentTransform.lossyScale, localScale); }
        }

        public Vector3 forward
        {
            get { return rotation * Vector3.forward; }
            set { rotation = Quaternion.LookRotation(value); }
        }

        public Vector3 right
        {
            get { return rotation * Vector3.right; }
            set { rotation = FromTo(Vector3.right, value); }
        }

        public Vector3 up
        {
            get { return rotation * Vector3.up; }
        }

        static Quaternion FromTo(Vector3 from, Vector3 to)
        {
            Vector3 axis = Vector3.Cross(from, to);
            float angle = Vector3.Angle(from, to);
            if (axis.sqrMagnitude < 1e-12f)
            {
                if (Vector3.Dot(from, to) >= 0f) return Quaternion.identity;
                axis = Mathf.Abs(from.x) < 0.9f ? Vector3.Cross(from, Vector3.right) : Vector3.Cross(from, Vector3.up);
            }
            return Quaternion.AngleAxis(angle, axis);
        }

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 v = localPosition + localRotation * Vector3.Scale(localScale, p);
            return (object)parentTransform == null ? v : parentTransform.TransformPoint(v);
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 v = (object)parentTransform == null ? p : parentTransform.InverseTransformPoint(p);
            v = Quaternion.Inverse(localRotation) * (v - localPosition);
            Vector3 s = localScale;
            return new Vector3(s.x == 0f ? 0f : v.x / s.x, s.y == 0f ? 0f : v.y / s.y, s.z == 0f ? 0f : v.z / s.z);
        }

        public Vector3 TransformDirection(Vector3 d)
        {
            return rotation * d;
        }

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                Matrix4x4 m = Matrix4x4.TRS(localPosition, localRotation, localScale);
                return (object)parentTransform == null ? m : parentTransform.localToWorldMatrix * m;
            }
        }

        public Matrix4x4 worldToLocalMatrix
        {
            get { return localToWorldMatrix.inverse; }
        }

        public void Rotate(Vector3 eulers, Space relativeTo = Space.Self)
        {
            Quaternion q = Quaternion.Euler(eulers);
            if (relativeTo == Space.Self) localRotation = localRotation * q;
            else rotation = q * rotation;
        }

        public void Rotate(float xAngle, float yAngle, float zAngle, Space relativeTo = Space.Self)
        {
            Rotate(new Vector3(xAngle, yAngle, zAngle), relativeTo);
        }

        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            Quaternion q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }

        public void LookAt(Vector3 worldPosition)
        {
            LookAt(worldPosition, Vector3.up);
        }

        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            Vector3 dir = worldPosition - position;
            if (dir.sqrMagnitude < 1e-12f) return;
            rotation = Quaternion.LookRotation(dir, worldUp);
        }

        public Transform parent
        {
            get { return parentTransform; }
            set { SetParent(value, true); }
        }

        public void SetParent(Transform parent)
        {
            SetParent(parent, true);
        }

        public virtual void SetParent(Transform parent, bool worldPositionStays)
        {
            if ((object)parent == (object)parentTransform) return;
            for (Transform p = parent; (object)p != null; p = p.parentTransform)
            {
                if ((object)p == this)
                {
                    Debug.LogError("Cannot make a transform a child of itself or of its own children.");
                    return;
                }
            }
            Vector3 pos = position;
            Quaternion rot = rotation;
            Vector3 scale = lossyScale;
            bool wasActive = gameObject.activeInHierarchy;
            if ((object)parentTransform != null)
            {
                gameObject.sceneData = gameObject.RootSceneData();
                parentTransform.childList.Remove(this);
            }
            parentTransform = parent;
            if ((object)parent != null) parent.childList.Add(this);
            if (worldPositionStays)
            {
                Vector3 ps = (object)parent == null ? Vector3.one : parent.lossyScale;
                localScale = new Vector3(ps.x == 0f ? 0f : scale.x / ps.x, ps.y == 0f ? 0f : scale.y / ps.y, ps.z == 0f ? 0f : scale.z / ps.z);
                rotation = rot;
                position = pos;
            }
            if (wasActive != gameObject.activeInHierarchy) Engine.HierarchyActivationChanged(gameObject, !wasActive);
        }

        public Transform root
        {
            get
            {
                Transform t = this;
                while ((object)t.parentTransform != null) t = t.parentTransform;
                return t;
            }
        }

        public int childCount { get { return childList.Count; } }

        public Transform GetChild(int index)
        {
            return childList[index];
        }

        public Transform Find(string n)
        {
            Transform t = this;
            foreach (string part in n.Split('/'))
            {
                Transform next = null;
                foreach (Transform c in t.childList)
                {
                    if (c.name == part)
                    {
                        next = c;
                        break;
                    }
                }
                if ((object)next == null) return null;
                t = next;
            }
            return t;
        }

        List<Transform> Siblings()
        {
            return (object)parentTransform != null ? parentTransform.childList : null;
        }

        /// <summary>
        /// A root transform always gives 0 here, and SetSiblingIndex leaves it unchanged; in Unity,
        /// root objects have an order among their scene's roots that both calls read and change.
        /// </summary>
        public int GetSiblingIndex()
        {
            List<Transform> s = Siblings();
            return s == null ? 0 : s.IndexOf(this);
        }

        public void SetSiblingIndex(int index)
        {
            List<Transform> s = Siblings();
            if (s == null) return;
            s.Remove(this);
            s.Insert(Mathf.Clamp(index, 0, s.Count), this);
        }

        public void SetAsLastSibling()
        {
            SetSiblingIndex(int.MaxValue);
        }

        /// <summary>
        /// Enumerates a copy of the child list taken at this call, so reparenting children inside a
        /// foreach still visits each one once; Unity's enumerator reads the live list by index,
        /// where such a loop skips children.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            return childList.ToArray().GetEnumerator();
        }

        // Puts a Transform subclass (RectTransform) in this one's place, keeping pose, parent and children.
        internal void ReplaceWith(Transform t)
        {
            GameObject go = gameObject;
            t.localPos = localPos;
            t.localRot = localRot;
            t.localScl = localScl;
            t.parentTransform = parentTransform;
            if ((object)parentTransform != null) parentTransform.childList[parentTransform.childList.IndexOf(this)] = t;
            foreach (Transform c in childList)
            {
                c.parentTransform = t;
                t.childList.Add(c);
            }
            childList.Clear();
            parentTransform = null;
            go.components.Remove(this);
            destroyed = true;
            go.Attach(t);
        }

        internal void SetParentRaw(Transform p)
        {
            parentTransform = p;
            p.childList.Add(this);
        }

        internal void CopyPose(Transform from)
        {
            localPos = from.localPos;
            localRot = from.localRot;
            localScl = from.localScl;
        }
    }
}
