/*
 * Builds a beam mesh along local +z from a number of spans. Each span is a horizontal quad and a
 * vertical quad crossing on the centre line. Rebuild regenerates every array when the span count
 * changes. When only the span length changes it rewrites vertex positions and keeps the UVs,
 * normals and triangles. Awake takes the filter's mesh and marks it dynamic for these repeated
 * updates.
 */
using UnityEngine;

public class LaserBeamBuilder : MonoBehaviour 
{
	public MeshFilter meshFilter;
	public float length = 10;
	public int spans = 10;
	public float width = 1;
	public Vector2 uvStart = Vector2.zero;
	public Vector2 uvEnd = Vector2.one;
	
	private float spanLength = 1;
	private int lastSpans = 0;
	private float currentSpanLength;
	private Mesh mesh;

	void Awake()
	{
		if (meshFilter == null)
		{
			meshFilter = GetComponent<MeshFilter>();
		}			
		
		if (meshFilter.mesh == null)
		{
			mesh = new Mesh();
		}
		
		// Reading meshFilter.mesh gives this renderer its own mesh instance, so edits leave the
		// shared asset alone.
		mesh = meshFilter.mesh;
		if (mesh == null)
		{
			mesh = new Mesh();
		}

		mesh.MarkDynamic();
	}

	public void Rebuild()
	{
		// A zero or negative span count, length or width leaves the mesh as it was.
		if (spans <= 0 || length <= 0 || width <= 0)
		{
			return;
		}
		
		// Length 10 with 4 spans gives 2.5 per span.
		spanLength = length / spans;

		// lastSpans starts at 0, so the first valid call always builds the full geometry.
		if(spans != lastSpans)
		{
			lastSpans = spans;
			currentSpanLength = spanLength;
			
			// Two quads per span: 8 vertices and 4 triangles of 3 indices. 10 spans give 80
			// vertices and 120 indices.
			int numVertices = spans * 4 * 2;
			int numTriangles = spans * 4 * 3;
			
			float halfWidth = width / 2;
			
			Vector3[] verticies = new Vector3[numVertices];
			Vector2[] uvs = new Vector2[numVertices];
			Vector3[] normals = new Vector3[numVertices];
			int[] triangles = new int[numTriangles];
			
			Vector3 normalUp = Vector3.up;
			Vector3 normalRight = Vector3.right;

			// Create vertices
			float z1 = 0;
			float z2 = 0;
			for (int i = 0, v = 0; i < spans; i++, v += 8) // Triangle verticies
			{
				z1 = i * spanLength;
				z2 = z1 + spanLength;
				//Flat quads
				verticies[v] = new Vector3(-halfWidth, 0, z1); //Near left
				verticies[v + 1] = new Vector3(halfWidth, 0, z1); //Near right
				verticies[v + 2] = new Vector3(halfWidth, 0, z2); //Far right
				verticies[v + 3] = new Vector3(-halfWidth, 0, z2); //Far left
				//Up quads
				verticies[v + 4] = new Vector3(0, -halfWidth, z1); //Near left
				verticies[v + 5] = new Vector3(0, halfWidth, z1); //Near right
				verticies[v + 6] = new Vector3(0, halfWidth, z2); //Far right
				verticies[v + 7] = new Vector3(0, -halfWidth, z2); //Far left
				
				uvs[v] = uvStart;
				// u runs along the beam and v across it, so the near-right corner takes (start.x,
				// end.y).
				uvs[v + 1] = new Vector2(uvStart.x, uvEnd.y);
				uvs[v + 2] = uvEnd;
				uvs[v + 3] = new Vector2(uvEnd.x, uvStart.y);
				
				uvs[v + 4] = uvStart;
				uvs[v + 5] = new Vector2(uvStart.x, uvEnd.y);
				uvs[v + 6] = uvEnd;
				uvs[v + 7] = new Vector2(uvEnd.x, uvStart.y);
				
				normals[v] = normalUp;
				normals[v + 1] = normalUp;
				normals[v + 2] = normalUp;
				normals[v + 3] = normalUp;
				
				// The vertical quad lies in the y-z plane, so its normals point along +x.
				normals[v + 4] = normalRight;
				normals[v + 5] = normalRight;
				normals[v + 6] = normalRight;
				normals[v + 7] = normalRight;
			}
			
			// Wrap quads into triangles
			for (int i = 0, v = 0; i < numTriangles; i += 12, v += 8)
			{
				triangles[i] = v;
				triangles[i + 1] = v + 1;
				triangles[i + 2] = v + 2;
				triangles[i + 3] = v + 2;
				triangles[i + 4] = v + 3;
				triangles[i + 5] = v;
				
				triangles[i + 6] = v + 4;
				triangles[i + 7] = v + 5;
				triangles[i + 8] = v + 6;
				triangles[i + 9] = v + 6;
				triangles[i + 10] = v + 7;
				triangles[i + 11] = v + 4;
			}
			
			// Clearing first drops the old triangle list, which could index past a smaller new
			// vertex array.
			mesh.Clear();
			mesh.vertices = verticies;
			mesh.uv = uvs;
			mesh.triangles = triangles;
			mesh.normals = normals;
			
			mesh.RecalculateBounds();
		}
		else if (spanLength != currentSpanLength)
		{
			float halfWidth = width / 2;
			
			float z1 = 0;
			float z2 = 0;
			// Same span count, so the existing array has the right size and only z positions are
			// rewritten.
			Vector3[] verticies = mesh.vertices;
			for (int i = 0, v = 0; i < spans; i++, v += 8) // Triangle verticies
			{
				z1 = i * spanLength;
				z2 = z1 + spanLength;
				//Flat quads
				verticies[v] = new Vector3(-halfWidth, 0, z1); //Near left
				verticies[v + 1] = new Vector3(halfWidth, 0, z1); //Near right
				verticies[v + 2] = new Vector3(halfWidth, 0, z2); //Far right
				verticies[v + 3] = new Vector3(-halfWidth, 0, z2); //Far left
				//Up quads
				verticies[v + 4] = new Vector3(0, -halfWidth, z1); //Near left
				verticies[v + 5] = new Vector3(0, halfWidth, z1); //Near right
				verticies[v + 6] = new Vector3(0, halfWidth, z2); //Far right
				verticies[v + 7] = new Vector3(0, -halfWidth, z2); //Far left
			}
			
			mesh.vertices = verticies;
			mesh.RecalculateBounds();
			currentSpanLength = spanLength;
		}
	}
}
