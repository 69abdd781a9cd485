// Stand-in for UnityEngine.RectTransform, Canvas, CanvasGroup, CanvasRenderer, UIVertex and the driven-property tracker: keep layout state; draw nothing (not Unity's code).
using System;

namespace UnityEngine
{
    [Flags]
    public enum DrivenTransformProperties
    {
        None = 0,
        AnchoredPositionX = 2,
        AnchoredPositionY = 4,
        AnchorMinX = 256,
        AnchorMinY = 512,
        AnchorMaxX = 1024,
        AnchorMaxY = 2048,
        SizeDeltaX = 4096,
        SizeDeltaY = 8192,
        AnchoredPosition = AnchoredPositionX | AnchoredPositionY,
        AnchorMin = AnchorMinX | AnchorMinY,
        AnchorMax = AnchorMaxX | AnchorMaxY,
        Anchors = AnchorMin | AnchorMax,
        SizeDelta = SizeDeltaX | SizeDeltaY
    }

    // Marks properties as driven by a layout script (an editor aid): nothing to keep here.
    public struct DrivenRectTransformTracker
    {
        public void Add(Object driver, RectTransform rectTransform, DrivenTransformProperties drivenProperties)
        {
        }
    }

    // Its rect follows the parent's rect, the anchors, the pivot and sizeDelta; the local position is kept by Transform.
    public class RectTransform : Transform
    {
        private Vector2 minAnchor = new Vector2(0.5f, 0.5f);
        private Vector2 maxAnchor = new Vector2(0.5f, 0.5f);
        private Vector2 pivotPoint = new Vector2(0.5f, 0.5f);
        private Vector2 size = new Vector2(100f, 100f);

        private Rect ParentRect()
        {
            RectTransform p = parent as RectTransform;
            return p != null ? p.rect : new Rect(0f, 0f, 0f, 0f);
        }

        // Where anchoredPosition (0, 0) lies in the parent's space.
        private Vector2 AnchorReference()
        {
            Rect pr = ParentRect();
            return new Vector2(
                pr.x + pr.width * (minAnchor.x + (maxAnchor.x - minAnchor.x) * pivotPoint.x),
                pr.y + pr.height * (minAnchor.y + (maxAnchor.y - minAnchor.y) * pivotPoint.y));
        }

        public Rect rect
        {
            get
            {
                Rect pr = ParentRect();
                float w = pr.width * (maxAnchor.x - minAnchor.x) + size.x;
                float h = pr.height * (maxAnchor.y - minAnchor.y) + size.y;
                return new Rect(-pivotPoint.x * w, -pivotPoint.y * h, w, h);
            }
        }

        public Vector2 anchoredPosition
        {
            get
            {
                Vector3 lp = localPosition;
                Vector2 reference = AnchorReference();
                return new Vector2(lp.x - reference.x, lp.y - reference.y);
            }
            set
            {
                Vector2 reference = AnchorReference();
                localPosition = new Vector3(value.x + reference.x, value.y + reference.y, localPosition.z);
            }
        }

        public Vector2 sizeDelta
        {
            get { return size; }
            set { size = value; }
        }

        public Vector2 anchorMin
        {
            get { return minAnchor; }
            set
            {
                Vector2 kept = anchoredPosition;
                minAnchor = value;
                anchoredPosition = kept;
            }
        }

        public Vector2 anchorMax
        {
            get { return maxAnchor; }
            set
            {
                Vector2 kept = anchoredPosition;
                maxAnchor = value;
                anchoredPosition = kept;
            }
        }

        public Vector2 pivot
        {
            get { return pivotPoint; }
            set
            {
                Vector2 kept = anchoredPosition;
                pivotPoint = value;
                anchoredPosition = kept;
            }
        }

        public Vector2 offsetMin
        {
            get
            {
                Vector2 ap = anchoredPosition;
                return new Vector2(ap.x - size.x * pivotPoint.x, ap.y - size.y * pivotPoint.y);
            }
            set
            {
                Vector2 offset = value - offsetMin;
                Vector2 ap = anchoredPosition;
                size -= offset;
                anchoredPosition = new Vector2(ap.x + offset.x * (1f - pivotPoint.x), ap.y + offset.y * (1f - pivotPoint.y));
            }
        }

        public Vector2 offsetMax
        {
            get
            {
                Vector2 ap = anchoredPosition;
                return new Vector2(ap.x + size.x * (1f - pivotPoint.x), ap.y + size.y * (1f - pivotPoint.y));
            }
            set
            {
                Vector2 offset = value - offsetMax;
                Vector2 ap = anchoredPosition;
                size += offset;
                anchoredPosition = new Vector2(ap.x + offset.x * pivotPoint.x, ap.y + offset.y * pivotPoint.y);
            }
        }
    }

    public sealed class Canvas : Behaviour
    {
        public Canvas()
        {
            planeDistance = 100f;
        }

        public Camera worldCamera { get; set; }
        public int sortingOrder { get; set; }
        public float planeDistance { get; set; }
    }

    public sealed class CanvasGroup : Behaviour
    {
        private float groupAlpha = 1f;

        public float alpha
        {
            get { return groupAlpha; }
            set { groupAlpha = Mathf.Clamp01(value); }
        }
    }

    public sealed class CanvasRenderer : Component
    {
        private Material material;

        // Nothing is drawn, so the mesh handed over is not kept.
        public void Clear()
        {
        }

        public void SetMesh(Mesh mesh)
        {
        }

        /// <summary>
        /// The texture argument is dropped. Unity's CanvasRenderer uses a texture given here as the
        /// main texture in place of the material's own.
        /// </summary>
        public void SetMaterial(Material material, Texture texture)
        {
            this.material = material;
        }

        public Material GetMaterial()
        {
            return material;
        }
    }

    /// <summary>
    /// This holds only position and colour. Unity's UIVertex also carries a normal, a tangent and
    /// texture coordinates.
    /// </summary>
    public struct UIVertex
    {
        public Vector3 position;
        public Color32 color;
    }
}
