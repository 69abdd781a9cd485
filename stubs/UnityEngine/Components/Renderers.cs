// Stand-in for UnityEngine.Renderer and its kinds (mesh, skinned, sprite, line, trail): keep materials and settings; draw nothing (not Unity's code).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Renderer : Component
    {
        private Material[] shared = new Material[0];
        private bool instanced;
        private bool isEnabled = true;

        public bool enabled
        {
            get { return isEnabled; }
            set { isEnabled = value; }
        }

        public int sortingOrder { get; set; }

        public Material sharedMaterial
        {
            get { return shared.Length > 0 ? shared[0] : null; }
            set
            {
                if (shared.Length == 0)
                {
                    shared = new Material[1];
                }
                shared[0] = value;
                instanced = false;
            }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])shared.Clone(); }
            set
            {
                shared = value == null ? new Material[0] : (Material[])value.Clone();
                instanced = false;
            }
        }

        // As in Unity, reading material(s) gives this renderer its own copies of the shared materials.
        public Material material
        {
            get
            {
                Instance();
                return sharedMaterial;
            }
            set
            {
                sharedMaterial = value;
                instanced = true;
            }
        }

        public Material[] materials
        {
            get
            {
                Instance();
                return sharedMaterials;
            }
            set
            {
                sharedMaterials = value;
                instanced = true;
            }
        }

        private void Instance()
        {
            if (instanced)
            {
                return;
            }
            for (int i = 0; i < shared.Length; i++)
            {
                if (shared[i] != null)
                {
                    // The copy keeps the source's name, whereas Unity appends " (Instance)" to
                    // each instanced material's name.
                    shared[i] = new Material(shared[i]);
                }
            }
            instanced = true;
        }

        // World bounds: the local bounds of what is drawn, scaled and placed by the transform.
        public Bounds bounds
        {
            get
            {
                Bounds local = LocalBounds();
                Vector3 scale = transform.lossyScale;
                // Rotation is ignored here. A 1 by 2 by 1 box turned 90 degrees about Z keeps size
                // (1,2,1), whereas Unity's world-space bounds would enclose it as (2,1,1).
                Vector3 size = Vector3.Scale(local.size, scale);
                size = new Vector3(Mathf.Abs(size.x), Mathf.Abs(size.y), Mathf.Abs(size.z));
                return new Bounds(transform.TransformPoint(local.center), size);
            }
        }

        internal virtual Bounds LocalBounds()
        {
            return new Bounds(Vector3.zero, Vector3.zero);
        }
    }

    public class MeshRenderer : Renderer
    {
        internal override Bounds LocalBounds()
        {
            MeshFilter filter = GetComponent<MeshFilter>();
            if (filter != null && filter.sharedMesh != null)
            {
                return filter.sharedMesh.bounds;
            }
            return base.LocalBounds();
        }
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Transform[] bones { get; set; }
        public Mesh sharedMesh { get; set; }

        internal override Bounds LocalBounds()
        {
            return sharedMesh != null ? sharedMesh.bounds : base.LocalBounds();
        }
    }

    public class SpriteRenderer : Renderer
    {
        private Color tint = Color.white;

        public Sprite sprite { get; set; }
        public Vector2 size { get; set; }

        public Color color
        {
            get { return tint; }
            set { tint = value; }
        }

        internal override Bounds LocalBounds()
        {
            return sprite != null ? sprite.bounds : base.LocalBounds();
        }
    }

    public class LineRenderer : Renderer
    {
        private readonly List<Vector3> positions = new List<Vector3>();

        public int positionCount
        {
            get { return positions.Count; }
            set
            {
                while (positions.Count < value)
                {
                    positions.Add(Vector3.zero);
                }
                if (positions.Count > value)
                {
                    positions.RemoveRange(value, positions.Count - value);
                }
            }
        }

        public void SetPosition(int index, Vector3 position)
        {
            positions[index] = position;
        }
    }

    public class TrailRenderer : Renderer
    {
    }
}
