// Stand-in for the MeshCombineUtility script: joins meshes, each moved by its matrix, into one mesh (not the vendor's code).
using System.Collections.Generic;
using UnityEngine;

public class MeshCombineUtility
{
    public struct MeshInstance
    {
        public Mesh mesh;
        public int subMeshIndex;
        public Matrix4x4 transform;
    }

    // Every triangle of each mesh is taken (sub-meshes are not told apart); strips are not generated.
    public static Mesh Combine(MeshInstance[] combines, bool generateStrips)
    {
        var vertices = new List<Vector3>();
        var normals = new List<Vector3>();
        var uv = new List<Vector2>();
        var triangles = new List<int>();
        bool allNormals = true;
        bool allUv = true;
        foreach (var combine in combines)
        {
            if (combine.mesh == null)
            {
                continue;
            }
            // Only positions, normals and the first UV set are carried over; tangents, colors and
            // the second UV set, which Unity's standard-assets combiner copies, are dropped.
            Vector3[] meshVertices = combine.mesh.vertices ?? new Vector3[0];
            Vector3[] meshNormals = combine.mesh.normals;
            Vector2[] meshUv = combine.mesh.uv;
            int offset = vertices.Count;
            foreach (var v in meshVertices)
            {
                vertices.Add(combine.transform.MultiplyPoint(v));
            }
            allNormals &= meshNormals != null && meshNormals.Length == meshVertices.Length;
            if (allNormals)
            {
                foreach (var n in meshNormals)
                {
                    normals.Add(combine.transform.MultiplyVector(n).normalized);
                }
            }
            allUv &= meshUv != null && meshUv.Length == meshVertices.Length;
            if (allUv)
            {
                uv.AddRange(meshUv);
            }
            foreach (int index in combine.mesh.triangles ?? new int[0])
            {
                triangles.Add(index + offset);
            }
        }
        var result = new Mesh();
        result.name = "Combined Mesh";
        result.vertices = vertices.ToArray();
        if (allNormals)
        {
            result.normals = normals.ToArray();
        }
        if (allUv)
        {
            result.uv = uv.ToArray();
        }
        result.triangles = triangles.ToArray();
        return result;
    }
}
