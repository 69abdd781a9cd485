// Stand-in for UnityEngine.EventSystems (UIBehaviour, EventSystem): no pointer raycasts; a test marks pointers over UI (not Unity's code).
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake()
        {
        }

        protected virtual void OnEnable()
        {
        }

        protected virtual void OnDisable()
        {
        }

        public virtual bool IsActive()
        {
            return isActiveAndEnabled;
        }
    }

    public class EventSystem : UIBehaviour
    {
        public static EventSystem current { get; set; }

        // host: pointer ids (-1 the mouse, 0 and up touches) a test or the host puts over a UI object; nothing is raycast.
        public readonly HashSet<int> pointersOverGameObject = new HashSet<int>();

        protected override void OnEnable()
        {
            base.OnEnable();
            current = this;
        }

        protected override void OnDisable()
        {
            if (current == this)
            {
                current = null;
            }
            base.OnDisable();
        }

        public bool IsPointerOverGameObject(int pointerId)
        {
            return pointersOverGameObject.Contains(pointerId);
        }
    }
}
