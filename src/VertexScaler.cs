/*
 * Each frame rescales this mesh's vertices by scalerObject's local scale, axis by axis. It always
 * starts from the vertices stored in Start, so the scaling never compounds.
 */
using UnityEngine;

public class VertexScaler : MonoBehaviour
{
    public Transform scalerObject;

    private Vector3[] vertices;
    private Vector3[] newVertices;
    private Mesh mesh;

    void Start()
    {
        mesh = GetComponent<MeshFilter>().mesh;
        mesh.MarkDynamic();
        vertices = mesh.vertices;
        newVertices = new Vector3[vertices.Length];
    }

    void Update()
    {
        for (int i = 0; i < vertices.Length; i++)
        {
            newVertices[i] = Vector3.Scale(vertices[i], scalerObject.localScale);
        }

        mesh.vertices = newVertices;
    }
}
