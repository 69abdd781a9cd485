/*
 * A UI mesh effect that moves each vertex by a blend of four corner offsets, weighted by where the
 * vertex sits within the mesh bounds. ModifyMesh reads the vertex stream, deforms it and rebuilds
 * it as a triangle stream. Init copies the corner offsets into an array only on its first call, so
 * that array is what Deform uses from then on.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIImageDeformer : BaseMeshEffect
{
	private Image image;
	
	[SerializeField]
	private Vector2 m_LeftBottomOffset;
	
	[SerializeField]
	private Vector2 m_LeftTopOffset;
	
	[SerializeField]
	private Vector2 m_RightTopOffset;
	
	[SerializeField]
	private Vector2 m_RightBottomOffset;
	
	private Vector2[] offset;

	protected UIImageDeformer()
	{
	}

	public Vector2 leftBottomOffset
	{
		get { return m_LeftBottomOffset; }
		set { m_LeftBottomOffset = value; }
	}
	
	public Vector2 leftTopOffset
	{
		get { return m_LeftTopOffset; }
		set { m_LeftTopOffset = value; }
	}
	
	public Vector2 rightTopOffset
	{
		get { return m_RightTopOffset; }
		set { m_RightTopOffset = value; }
	}
	
	public Vector2 rightBottomOffset
	{
		get { return m_RightBottomOffset; }
		set { m_RightBottomOffset = value; }
	}

	private bool inited = false;

	private RectTransform thisRect;
	
	private List<UIVertex> verts = new List<UIVertex>();
	private Vector3[] bounds = new Vector3[4];

	public override void ModifyMesh(VertexHelper vh)
	{
		Init(vh);
		verts.Clear();
		vh.GetUIVertexStream(verts);
		Deform(verts, offset);
		vh.Clear();
		vh.AddUIVertexTriangleStream(verts);
	}

	protected void Init(VertexHelper vh) {
		if (inited) { return; }

		// Deform reads indices 0 to 3 in this order (left-bottom, left-top, right-bottom,
		// right-top), so reordering changes which corner each offset drives.
		offset = new Vector2[] {m_LeftBottomOffset, m_LeftTopOffset, m_RightBottomOffset, m_RightTopOffset};

		thisRect = GetComponent<RectTransform>();

		inited = true;
	}

	protected void Deform(List<UIVertex> verts, Vector2[] offset)
	{
		Vector2 pivot = thisRect.pivot;
		
		int count = verts.Count;

		GetBounds(verts, bounds);
		Vector3 size = GetSize(bounds);
		
		for (int i = 0, m = count; i < m; i++)
		{
			// Dividing by the mesh size and adding the pivot maps a vertex to 0..1 when positions
			// are relative to the pivot. For width 100 and pivot x 0.5, x = -50 maps to 0.
			Vector2 point = new Vector2(verts[i].position.x/size.x + pivot.x, verts[i].position.y/size.y + pivot.y);
			
			float multLeftBottom = (1 - point.x) * offset[0].x - point.x * offset[2].x;
			float multRightBottom = (1 - point.x) * offset[1].x - point.x * offset[3].x;
			float multLeftTop = (1 - point.y) * offset[0].y - point.y * offset[1].y;
			float multRightTop = (1 - point.y) * offset[2].y - point.y *  offset[3].y;
			
			// The x shift blends the corner x terms along y; the y shift blends the corner y terms
			// along x. The pivot is then subtracted before the result is added to the vertex.
			float resX = (multLeftBottom) * (1 - point.y) + (multRightBottom) * point.y;
			float resY = (multLeftTop) * (1 - point.x) + (multRightTop) * point.x;
			
			Vector3 diff = new Vector3(resX - pivot.x, resY - pivot.y);
			UIVertex v = verts[i];
			v.position += diff;
			verts[i] = v;
		}
	}
	
	protected void GetBounds(List<UIVertex> verts, Vector3[] bounds)
	{
		// Because min and max start at zero, the bounds always include the origin.
		Vector3 min = Vector3.zero;
		Vector3 max = Vector3.zero;
		
		for (int i = 0; i < verts.Count; i++)
		{
			min.x = Mathf.Min(min.x, verts[i].position.x);
			min.y = Mathf.Min(min.y, verts[i].position.y);
			min.z = Mathf.Min(min.z, verts[i].position.z);
			
			max.x = Mathf.Max(max.x, verts[i].position.x);
			max.y = Mathf.Max(max.y, verts[i].position.y);
			max.z = Mathf.Max(max.z, verts[i].position.z);
		}
		
		// Corners are stored in min-min, min-max, max-min, max-max order. GetSize takes the last
		// minus the first, so size.z is always 0.
		bounds[0] = new Vector3(min.x, min.y, min.z);
		bounds[1] = new Vector3(min.x, max.y, min.z);
		bounds[2] = new Vector3(max.x, min.y, min.z);
		bounds[3] = new Vector3(max.x, max.y, min.z);
	}
	
	protected Vector3 GetSize(Vector3[] bounds)
	{
		return bounds[bounds.Length - 1] - bounds[0];
	}
	
	protected float GetNormalizedValue(float val, float startVal, float length)
	{
		// For example, 75 with start 50 and length 100 gives 0.25; a length of zero divides by
		// zero.
		return (val - startVal) / length;
	}
	
	protected Vector3 GetNormalizedVector(Vector3 point, Vector3 startPoint, Vector3 distance)
	{
		Vector3 res = Vector3.zero;
		res.x = GetNormalizedValue(point.x, startPoint.x, distance.x);
		res.y = GetNormalizedValue(point.y, startPoint.y, distance.y);
		res.z = GetNormalizedValue(point.z, startPoint.z, distance.z);
		return res;
	}
	
	protected Vector3 GetScaledPosition(Vector3 point, Vector3 startPoint, Vector3 distance)
	{
		// Multiplies the point component-wise by its own normalized position.
		return Vector3.Scale(point, GetNormalizedVector(point, startPoint, distance));
	}
}
