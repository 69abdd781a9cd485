/*
 * Each frame, turns this object to face target, with upVector taken in upTarget's local space when
 * set, and restores any local Euler axis whose flag is false.
 */
using UnityEngine;

public class Billboard : MonoBehaviour 
{
	public Transform target;
	public Transform upTarget;
	public Vector3 upVector = Vector3.up;
	
	public bool x = true;
	public bool y = true;
	public bool z = true;
	
	protected Transform transform;
		
	private void Start () 
	{
		transform = gameObject.transform;
	}
	
	void Update () 
	{
		if (target == null) return;
		
		// Taken before LookAt so false-flagged axes can be restored.
		Vector3 euler = transform.localEulerAngles;
		if (upTarget != null)
		{
			transform.LookAt(target.position, upTarget.TransformDirection(upVector));
		}
		else
		{
			// LookAt treats upVector as a world up direction here.
			transform.LookAt(target.position, upVector);
		}
				
		if (x) euler.x = transform.localEulerAngles.x;
		if (y) euler.y = transform.localEulerAngles.y;
		if (z) euler.z = transform.localEulerAngles.z;
			
		// Writes back only when some flag is false.
		if (x == false || y == false || z == false) transform.localEulerAngles = euler;
	}
}
