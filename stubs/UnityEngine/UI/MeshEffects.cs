// Stand-in for UnityEngine.UI VertexHelper, IMeshModifier, BaseMeshEffect, Shadow: plain vertex lists, no mesh is drawn (not Unity's code).
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    // Vertices and triangle indices; a stream lists each triangle's three vertices in turn.
    public class VertexHelper
    {
        private readonly List<UIVertex> vertices = new List<UIVertex>();
        private readonly List<int> indices = new List<int>();

        public void Clear()
        {
            vertices.Clear();
            indices.Clear();
        }

        public void AddUIVertexTriangleStream(List<UIVertex> verts)
        {
            int first = vertices.Count;
            vertices.AddRange(verts);
            for (int i = 0; i < verts.Count; i++)
            {
                indices.Add(first + i);
            }
        }

        public void GetUIVertexStream(List<UIVertex> stream)
        {
            stream.Clear();
            for (int i = 0; i < indices.Count; i++)
            {
                stream.Add(vertices[indices[i]]);
            }
        }
    }

    public interface IMeshModifier
    {
        void ModifyMesh(VertexHelper verts);
    }

    public abstract class BaseMeshEffect : UIBehaviour, IMeshModifier
    {
        protected Graphic graphic
        {
            get { return GetComponent<Graphic>(); }
        }

        public abstract void ModifyMesh(VertexHelper vh);
    }

    public class Shadow : BaseMeshEffect
    {
        private Color m_EffectColor = new Color(0f, 0f, 0f, 0.5f);
        private Vector2 m_EffectDistance = new Vector2(1f, -1f);

        public Color effectColor
        {
            get { return m_EffectColor; }
            set { m_EffectColor = value; }
        }

        public Vector2 effectDistance
        {
            get { return m_EffectDistance; }
            set { m_EffectDistance = value; }
        }

        // The vertices start..end-1 become the shadow (moved by x,y, in the shadow colour with its alpha scaled
        // by the vertex's) and unchanged copies of them are appended, so the originals come later in the
        // stream and sit on top of their shadow.
        protected void ApplyShadow(List<UIVertex> verts, Color32 color, int start, int end, float x, float y)
        {
            for (int i = start; i < end; i++)
            {
                UIVertex original = verts[i];
                verts.Add(original);

                UIVertex shadow = original;
                shadow.position = new Vector3(original.position.x + x, original.position.y + y, original.position.z);
                Color32 shadowColor = color;
                shadowColor.a = (byte)(shadowColor.a * original.color.a / 255);
                shadow.color = shadowColor;
                verts[i] = shadow;
            }
        }

        public override void ModifyMesh(VertexHelper vh)
        {
            if (!IsActive())
            {
                return;
            }
            List<UIVertex> verts = new List<UIVertex>();
            vh.GetUIVertexStream(verts);
            ApplyShadow(verts, effectColor, 0, verts.Count, effectDistance.x, effectDistance.y);
            vh.Clear();
            vh.AddUIVertexTriangleStream(verts);
        }
    }
}
