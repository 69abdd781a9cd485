/*
 * Builds a flat nine-slice quad on this object's MeshFilter: a 4x4 vertex grid whose inner lines
 * sit border distances in from each edge, with matching UV lines, so the corners keep their size
 * while the edges and centre stretch with width and height. Apply writes the whole mesh and caches
 * the MeshFilter. Resize then moves only the vertices through that cached reference, so Apply must
 * run first.
 */
using UnityEngine;

[RequireComponent(typeof(MeshFilter))]
public class BorderedQuad : MonoBehaviour
{

    /// <summary>
    /// Distances in mesh units from each outer edge to the inner grid lines; with width 10 and left
    /// 2, the second column sits at x = -5 + 2 = -3.
    /// </summary>
    public Border border;
    /// <summary>
    /// Unlike border, these are absolute UV coordinates in 0..1, not insets: uv.right is the u of
    /// the third column itself, not its distance from 1.
    /// </summary>
    public Border uv;

    public bool externallyControlled = false;
    public float width;
    public float height;

    MeshFilter meshFilter;

	
	void Awake () 
    {
        // When externallyControlled is set nothing is built here, and the mesh stays empty until
        // other code calls Apply.
        if (!externallyControlled)
            Apply();
	}

    public void Apply()
    {
        meshFilter = GetComponent<MeshFilter>();
        // Clear drops the previous arrays so the new vertices are not checked against stale
        // triangle indices.
        meshFilter.mesh.Clear();

        float halfWidth = width / 2;
        float halfHeight = height / 2;
        Vector3 normal = -Vector3.forward;

        // Row-major from the top-left, index = row * 4 + column; rows sit at y = h/2, h/2 - top,
        // -h/2 + bottom, -h/2 and columns likewise from left to right.
        meshFilter.mesh.vertices = new Vector3[] {
            new Vector3(-halfWidth, halfHeight, 0),              new Vector3(- halfWidth + border.left, halfHeight, 0),              new Vector3(halfWidth - border.right, halfHeight, 0),              new Vector3(halfWidth, halfHeight, 0),
            new Vector3(-halfWidth, halfHeight - border.top, 0), new Vector3(- halfWidth + border.left, halfHeight - border.top, 0), new Vector3(halfWidth - border.right, halfHeight - border.top, 0), new Vector3(halfWidth, halfHeight - border.top, 0),
            new Vector3(-halfWidth, -halfHeight + border.bottom, 0),              new Vector3(- halfWidth + border.left, -halfHeight + border.bottom, 0), new Vector3(halfWidth - border.right, -halfHeight + border.bottom, 0), new Vector3(halfWidth, -halfHeight + border.bottom, 0),
            new Vector3(-halfWidth, -halfHeight, 0), new Vector3(- halfWidth + border.left, -halfHeight, 0), new Vector3(halfWidth - border.right, -halfHeight, 0), new Vector3(halfWidth, -halfHeight, 0)
        };

        meshFilter.mesh.uv = new Vector2[] {
            new Vector2(0, 1),              new Vector2(uv.left, 1),              new Vector2(uv.right, 1),              new Vector2(1, 1), 
            new Vector2(0, uv.top),         new Vector2(uv.left, uv.top),         new Vector2(uv.right, uv.top),         new Vector2(1, uv.top),
            new Vector2(0, uv.bottom),      new Vector2(uv.left, uv.bottom),      new Vector2(uv.right, uv.bottom),      new Vector2(1, uv.bottom),
            new Vector2(0, 0),              new Vector2(uv.left, 0),              new Vector2(uv.right, 0),              new Vector2(1, 0)
        };

        // Two triangles for each of the 9 cells: a cell whose top-left index is a uses (a, a+1,
        // a+4) and (a+4, a+1, a+5), e.g. 0,1,4 and 4,1,5, which winds clockwise seen from -z, the
        // side the -forward normals face.
        meshFilter.mesh.triangles = new int[] {
            0,   1,  4,   4,  1,  5,   1,  2,  5,   5,  2,  6,   2,  3,  6,   6,  3,  7,
            4,   5,  8,   8,  5,  9,   5,  6,  9,   9,  6, 10,   6,  7, 10,  10,  7, 11,
            8,   9, 12,  12,  9, 13,   9, 10, 13,  13, 10, 14,  10, 11, 14,  14, 11, 15,
        };

        meshFilter.mesh.normals = new Vector3[] { normal, normal, normal, normal,
                                                  normal, normal, normal, normal,
                                                  normal, normal, normal, normal,
                                                  normal, normal, normal, normal };
    }

    /// <summary>
    /// Only vertices change; the UVs, triangles and normals from Apply still fit because the count
    /// stays 16.
    /// </summary>
    public void Resize()
    {
        float halfWidth = width / 2;
        float halfHeight = height / 2;

        meshFilter.mesh.vertices = new Vector3[] {
            new Vector3(-halfWidth, halfHeight, 0),              new Vector3(- halfWidth + border.left, halfHeight, 0),              new Vector3(halfWidth - border.right, halfHeight, 0),              new Vector3(halfWidth, halfHeight, 0),
            new Vector3(-halfWidth, halfHeight - border.top, 0), new Vector3(- halfWidth + border.left, halfHeight - border.top, 0), new Vector3(halfWidth - border.right, halfHeight - border.top, 0), new Vector3(halfWidth, halfHeight - border.top, 0),
            new Vector3(-halfWidth, -halfHeight + border.bottom, 0),              new Vector3(- halfWidth + border.left, -halfHeight + border.bottom, 0), new Vector3(halfWidth - border.right, -halfHeight + border.bottom, 0), new Vector3(halfWidth, -halfHeight + border.bottom, 0),
            new Vector3(-halfWidth, -halfHeight, 0), new Vector3(- halfWidth + border.left, -halfHeight, 0), new Vector3(halfWidth - border.right, -halfHeight, 0), new Vector3(halfWidth, -halfHeight, 0)
        };
    }

}
