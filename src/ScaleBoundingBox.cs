/*
 * Once at start, replaces the mesh bounds with bounds shifted by centerOffset and scaled by
 * multiplier, leaving the vertices unchanged.
 */
using UnityEngine;

public class ScaleBoundingBox : MonoBehaviour {
	public Vector3 centerOffset;
	public float multiplier = 1f;
	
	void Start () {
		Mesh m = GetComponent<MeshFilter>().mesh;
		Bounds b = m.bounds;
		
		Bounds newBounds = new Bounds(b.center+centerOffset, b.size*multiplier);
		m.bounds = newBounds;
	}
}
