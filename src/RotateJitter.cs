/*
 * Every interval seconds, rotates the object by axis scaled by a random amount between min and
 * max. The rotations accumulate, and this also runs in the editor.
 */
using UnityEngine;

[ExecuteInEditMode]
public class RotateJitter : MonoBehaviour {
	public float		min;
	public float		max;
	public Vector3		axis;
	public float		interval = 0.016f;

	private Transform	thisTrans;
	private float		t;
	
	void Start(){
		thisTrans	=	transform;
	}

	void Update(){
		t += Time.deltaTime;

		if(t >= interval){
			thisTrans.Rotate(axis*Random.Range(min,max));
			t = 0;
		}
	}
}
