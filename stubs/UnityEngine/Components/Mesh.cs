// Stand-in for UnityEngine.Mesh and MeshFilter: keep vertex data and compute bounds (not Unity's code).
namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        private Vector3[] vertexArray = new Vector3[0];
        private Vector3[] normalArray = new Vector3[0];
        private Vector2[] uvArray = new Vector2[0];
        private int[] triangleArray = new int[0];

        public Mesh()
        {
            subMeshCount = 1;
        }

        public Bounds bounds { get; set; }
        public int subMeshCount { get; set; }

        public Vector3[] vertices
        {
            get { return (Vector3[])vertexArray.Clone(); }
            set
            {
                vertexArray = value == null ? new Vector3[0] : (Vector3[])value.Clone();
                RecalculateBounds();
            }
        }

        public Vector3[] normals
        {
            get { return (Vector3[])normalArray.Clone(); }
            set { normalArray = value == null ? new Vector3[0] : (Vector3[])value.Clone(); }
        }

        public Vector2[] uv
        {
            get { return (Vector2[])uvArray.Clone(); }
            set { uvArray = value == null ? new Vector2[0] : (Vector2[])value.Clone(); }
        }

        public int[] triangles
        {
            get { return (int[])triangleArray.Clone(); }
            // Unity recalculates the bounds when triangles are assigned and rejects indices that
            // point past the vertex array. This setter does neither: it keeps any indices and
            // leaves bounds as they were, and only the vertices setter updates the bounds.
            set { triangleArray = value == null ? new int[0] : (int[])value.Clone(); }
        }

        public void Clear()
        {
            vertexArray = new Vector3[0];
            normalArray = new Vector3[0];
            uvArray = new Vector2[0];
            triangleArray = new int[0];
            bounds = new Bounds(Vector3.zero, Vector3.zero);
        }

        public void MarkDynamic()
        {
        }

        public void RecalculateBounds()
        {
            if (vertexArray.Length == 0)
            {
                bounds = new Bounds(Vector3.zero, Vector3.zero);
                return;
            }
            Vector3 min = vertexArray[0];
            Vector3 max = vertexArray[0];
            for (int i = 1; i < vertexArray.Length; i++)
            {
                Vector3 v = vertexArray[i];
                min = new Vector3(Mathf.Min(min.x, v.x), Mathf.Min(min.y, v.y), Mathf.Min(min.z, v.z));
                max = new Vector3(Mathf.Max(max.x, v.x), Mathf.Max(max.y, v.y), Mathf.Max(max.z, v.z));
            }
            bounds = new Bounds((min + max) * 0.5f, max - min);
        }
    }

    public class MeshFilter : Component
    {
        private Mesh shared;
        private bool instanced;

        public Mesh sharedMesh
        {
            get { return shared; }
            set
            {
                shared = value;
                instanced = false;
            }
        }

        // As in Unity, reading mesh gives this filter its own copy of the shared mesh.
        public Mesh mesh
        {
            get
            {
                if (!instanced)
                {
                    Mesh copy = new Mesh();
                    if (shared != null)
                    {
                        copy.name = shared.name;
                        copy.vertices = shared.vertices;
                        copy.normals = shared.normals;
                        copy.uv = shared.uv;
                        copy.triangles = shared.triangles;
                        copy.subMeshCount = shared.subMeshCount;
                        copy.bounds = shared.bounds;
                    }
                    shared = copy;
                    instanced = true;
                }
                return shared;
            }
            set
            {
                shared = value;
                instanced = true;
            }
        }
    }
}
