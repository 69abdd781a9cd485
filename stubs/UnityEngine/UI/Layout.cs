// Stand-in for UnityEngine.UI LayoutGroup, HorizontalLayoutGroup, LayoutUtility: plain layout math on RectTransforms, run when called (not Unity's code).
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    // Nothing runs the layout passes by itself; a test or the host calls CalculateLayoutInputHorizontal,
    // CalculateLayoutInputVertical, SetLayoutHorizontal and SetLayoutVertical in that order.
    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour
    {
        protected RectOffset m_Padding = new RectOffset();
        protected TextAnchor m_ChildAlignment = TextAnchor.UpperLeft;
        protected DrivenRectTransformTracker m_Tracker;

        private readonly List<RectTransform> m_RectChildren = new List<RectTransform>();
        private Vector2 m_TotalMinSize;
        private Vector2 m_TotalPreferredSize;

        public RectOffset padding
        {
            get { return m_Padding; }
            set { SetProperty(ref m_Padding, value); }
        }

        public TextAnchor childAlignment
        {
            get { return m_ChildAlignment; }
            set { SetProperty(ref m_ChildAlignment, value); }
        }

        protected RectTransform rectTransform
        {
            get { return transform as RectTransform; }
        }

        protected List<RectTransform> rectChildren
        {
            get { return m_RectChildren; }
        }

        public float minWidth { get { return m_TotalMinSize.x; } }
        public float preferredWidth { get { return m_TotalPreferredSize.x; } }
        public float minHeight { get { return m_TotalMinSize.y; } }
        public float preferredHeight { get { return m_TotalPreferredSize.y; } }

        // Gathers the active child RectTransforms, in sibling order.
        public virtual void CalculateLayoutInputHorizontal()
        {
            m_RectChildren.Clear();
            Transform parent = transform;
            for (int i = 0; i < parent.childCount; i++)
            {
                RectTransform child = parent.GetChild(i) as RectTransform;
                if (child != null && child.gameObject.activeInHierarchy)
                {
                    m_RectChildren.Add(child);
                }
            }
        }

        public abstract void CalculateLayoutInputVertical();

        public abstract void SetLayoutHorizontal();

        public abstract void SetLayoutVertical();

        // Flexible sizes are not used by any layout here.
        protected void SetLayoutInputForAxis(float totalMin, float totalPreferred, float totalFlexible, int axis)
        {
            if (axis == 0)
            {
                m_TotalMinSize.x = totalMin;
                m_TotalPreferredSize.x = totalPreferred;
            }
            else
            {
                m_TotalMinSize.y = totalMin;
                m_TotalPreferredSize.y = totalPreferred;
            }
        }

        // Where the children's block starts inside the padding, by childAlignment: left/centre/right on
        // axis 0, upper/middle/lower on axis 1 (distance from the top edge).
        protected float GetStartOffset(int axis, float requiredSpaceWithoutPadding)
        {
            Vector2 size = rectTransform.rect.size;
            int anchor = (int)m_ChildAlignment;
            float available;
            float alignment;
            float start;
            if (axis == 0)
            {
                available = size.x - m_Padding.horizontal;
                alignment = (anchor % 3) * 0.5f;
                start = m_Padding.left;
            }
            else
            {
                available = size.y - m_Padding.vertical;
                alignment = (anchor / 3) * 0.5f;
                start = m_Padding.top;
            }
            return start + (available - requiredSpaceWithoutPadding) * alignment;
        }

        // Puts the child pos units from the parent's left edge (axis 0) or top edge (axis 1), size units long.
        protected void SetChildAlongAxis(RectTransform rect, int axis, float pos, float size)
        {
            if (rect == null)
            {
                return;
            }
            Vector2 anchorMin = rect.anchorMin;
            Vector2 anchorMax = rect.anchorMax;
            Vector2 sizeDelta = rect.sizeDelta;
            Vector2 anchoredPosition = rect.anchoredPosition;
            // Only this axis's anchors move here. Unity's version sets anchorMin and anchorMax to
            // the top-left corner (0, 1) on both axes at once and registers the driven properties
            // with m_Tracker, which this stub never does.
            if (axis == 0)
            {
                anchorMin.x = 0f;
                anchorMax.x = 0f;
                sizeDelta.x = size;
                anchoredPosition.x = pos + size * rect.pivot.x;
            }
            else
            {
                anchorMin.y = 1f;
                anchorMax.y = 1f;
                sizeDelta.y = size;
                anchoredPosition.y = -pos - size * (1f - rect.pivot.y);
            }
            rect.anchorMin = anchorMin;
            rect.anchorMax = anchorMax;
            rect.sizeDelta = sizeDelta;
            rect.anchoredPosition = anchoredPosition;
        }

        /// <summary>
        /// This only assigns. Unity's version returns at once when the value is equal and otherwise
        /// marks the layout dirty for a rebuild.
        /// </summary>
        protected void SetProperty<T>(ref T currentValue, T newValue)
        {
            currentValue = newValue;
        }
    }

    // Children side by side from the left, each at its preferred size, spacing apart.
    public class HorizontalLayoutGroup : LayoutGroup
    {
        protected float m_Spacing;

        public float spacing
        {
            get { return m_Spacing; }
            set { SetProperty(ref m_Spacing, value); }
        }

        private float ChildrenWidth()
        {
            float width = 0f;
            for (int i = 0; i < rectChildren.Count; i++)
            {
                width += LayoutUtility.GetPreferredSize(rectChildren[i], 0);
            }
            return width + Mathf.Max(0, rectChildren.Count - 1) * m_Spacing;
        }

        public override void CalculateLayoutInputHorizontal()
        {
            base.CalculateLayoutInputHorizontal();
            float total = padding.horizontal + ChildrenWidth();
            SetLayoutInputForAxis(total, total, -1, 0);
        }

        public override void CalculateLayoutInputVertical()
        {
            float height = 0f;
            for (int i = 0; i < rectChildren.Count; i++)
            {
                height = Mathf.Max(height, LayoutUtility.GetPreferredSize(rectChildren[i], 1));
            }
            SetLayoutInputForAxis(padding.vertical + height, padding.vertical + height, -1, 1);
        }

        public override void SetLayoutHorizontal()
        {
            float pos = GetStartOffset(0, ChildrenWidth());
            for (int i = 0; i < rectChildren.Count; i++)
            {
                float width = LayoutUtility.GetPreferredSize(rectChildren[i], 0);
                SetChildAlongAxis(rectChildren[i], 0, pos, width);
                pos += width + m_Spacing;
            }
        }

        public override void SetLayoutVertical()
        {
            for (int i = 0; i < rectChildren.Count; i++)
            {
                float height = LayoutUtility.GetPreferredSize(rectChildren[i], 1);
                SetChildAlongAxis(rectChildren[i], 1, GetStartOffset(1, height), height);
            }
        }
    }

    public static class LayoutUtility
    {
        // A layout group answers with what its last layout pass computed; any other element, having no
        // measured content here, with its current size.
        public static float GetPreferredSize(RectTransform rect, int axis)
        {
            LayoutGroup group = rect.GetComponent<LayoutGroup>();
            if (group != null)
            {
                return axis == 0 ? Mathf.Max(group.minWidth, group.preferredWidth) : Mathf.Max(group.minHeight, group.preferredHeight);
            }
            // Unity asks the object's ILayoutElement components (Image, Text, LayoutElement and
            // the like) and gives 0 when there are none, so the current size used here differs
            // from Unity.
            Vector2 size = rect.rect.size;
            return axis == 0 ? size.x : size.y;
        }
    }
}
