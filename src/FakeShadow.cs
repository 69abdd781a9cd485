using UnityEngine;

/// <summary>
/// Stretches a flat shadow object along the ground between root and tip, flattened to this object's
/// height.
/// </summary>
public class FakeShadow : MonoBehaviour {

	public Transform shadowObject;
	public bool uniformScale = false;

	//raycast up and down for the root and tip for the dynamic scaling
	public Transform root;
	public Transform tip;



	private Transform transform;
	private Vector3 diff;
	private Vector3 centerPoint;
	
	private Vector3 rootPoint;
	private Vector3 tipPoint;
	
	private Renderer shadowRenderer;
	
	private Vector3 originalScale;
	private Vector3 offset; // to remove z fighting
	
	void Awake(){
		transform = gameObject.transform;
		// shadowObject must have a Renderer on itself or a child before Awake runs.
		shadowRenderer = shadowObject.GetComponentInChildren<Renderer> ();
		shadowRenderer.enabled = false; // make sure this is off on lauch
		originalScale = transform.localScale;
		// A 0.01 lift keeps the shadow from z-fighting with the ground.
		offset = new Vector3 (0, 0.01f, 0);
	}

	void OnEnable () {
		shadowRenderer.enabled = true; 
	}
	
	void OnDisable () {
		if (shadowRenderer != null)
			shadowRenderer.enabled = false; 
	}
	
	void Update () {
		

		//get the collision points of the root and tip (displaced by the offset)
		rootPoint = root.position;
		rootPoint.y = transform.position.y; // make sure its ALWAYS grounded) and not affected by it's pivot
		tipPoint = tip.position;
		tipPoint.y = rootPoint.y;

		//get the position between those two points, for where to position the shadow
		diff = tipPoint - rootPoint;
		// Half the vector, so rootPoint + centerPoint is the midpoint: root at x 0 and tip at x 2
		// put the shadow at x 1 with length 2.
		centerPoint = diff / 2f;

		//set the shadow position its own position (IE shadow doesn't have to be child)
		shadowObject.position = rootPoint + centerPoint + offset;

		//make sure it is pointing at the track point we found by LookingAt (parrallel to track)
		shadowObject.LookAt (tipPoint);

		//this is the legth by which we scale the file in (x & z)
		float magnitude = diff.magnitude;

		//make sure to either set the scale to the magnitude value in all three directions OR
		//only set the scale z to the magnitude value, and leave the x and y scale to the orignal scale in case
		//the shadow is rectangular not a square
		if (uniformScale) {
			// Uniform mode scales all axes by the root-tip distance, so zero distance shrinks the
			// shadow to nothing.
			shadowObject.localScale = new Vector3 (magnitude, magnitude, magnitude);
		} else {
			// The non-uniform mode stretches only z and keeps the width of the original scale.
			// originalScale is read from this object, not from the shadow.
			shadowObject.localScale = new Vector3 (originalScale.x, originalScale.y, magnitude);
		}

	}

}
