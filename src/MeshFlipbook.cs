/*
 * Swaps the mesh shown by a MeshFilter by index, like frames of a flipbook, and offers thin
 * setters that move, rotate and scale the cached transform or turn it relative to a target point.
 */
using UnityEngine;

public class MeshFlipbook : MonoBehaviour 
{
	public Mesh[]		meshes;
	public bool			flip {get;set;}

    Transform			trans;
	MeshFilter 			meshFilter;
	Transform			cameraTrans;
	/// <summary>
	/// -1 means no mesh is set, so the next SetMesh always assigns one.
	/// </summary>
	int					currentIndex = -1;

	void Awake()
	{
		trans = transform;
		meshFilter = GetComponent<MeshFilter>();
		cameraTrans = Camera.main.transform;
	}

	public void SetMesh(int index)
	{
		// Wraps the index into range, negatives included: with 5 meshes, 7 gives 2, and -1 gives
		// -1 and then 4.
		index %= meshes.Length;
		if (index < 0) index += meshes.Length;
        if (index != currentIndex)
        {
			if (index < meshes.Length) {
				meshFilter.sharedMesh = meshes[index];
				currentIndex = index;
			} else {
				meshFilter.sharedMesh = null;
				currentIndex = -1;
			}
		}
	}

	public void Stop()
	{
		currentIndex = -1;
		meshFilter.sharedMesh = null;
	}

	public void SetPosition(Vector3 position)
	{
		trans.position = position;
	}

	public void SetLocalPosition(Vector3 position)
	{
		trans.localPosition = position;
	}

	public void SetRotation(Vector3 rotation)
	{
		trans.eulerAngles = rotation;
	}

	public void SetLocalRotation(Vector3 rotation)
	{
		trans.localEulerAngles = rotation;
	}

	public void SetRotation(float angle)
	{
		trans.rotation =  Quaternion.AngleAxis(angle, Vector3.forward);
	}

	public void SetLocalRotation(float angle)
	{
		// Composes onto the current local rotation instead of replacing it, so two calls with 30
		// turn it 60 degrees further about local forward.
		trans.localRotation *= Quaternion.AngleAxis(angle, Vector3.forward);
	}

	public void SetLocalScale(Vector3 scale)
	{
		trans.localScale = scale;
	}

	public void SetLocalScale(float scale)
	{
        trans.localScale = new Vector3(scale, scale, scale);
	}

	public void LookAtObject(Transform obj)
	{
		LookAtObject(obj.position);
	}

	public void LookAtObject(Vector3 position)
	{
		Vector3 offset = flip ? trans.position - position : position - trans.position;
		trans.forward = ( Quaternion.LookRotation(offset, Vector3.up) * Vector3.up);
	}
}
