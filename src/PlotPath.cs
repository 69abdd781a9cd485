using UnityEngine;

/// <summary>
/// In debug mode drops a marker every everyNth units along the dominant travel axis, all grouped
/// under one parent object.
/// </summary>
public class PlotPath : MonoBehaviour {

	public bool debugPath = false;


	public Transform point;
	public float everyNth = 1f;

	private Vector3 lastPlotPoint;
	private Vector3 forward;
	private Transform parentObj;
	
	protected Transform transform;

	void Awake () {
		transform = gameObject.transform;
		lastPlotPoint = transform.position;
		// The parent object is created even when debugPath is false.
		parentObj = new GameObject ("TrackingMarkerParent").transform;
	}

	// Update is called once per frame
	void Update () {

		if (debugPath) {

			//calculate in the forward direction
			forward = transform.forward;

			//make sure we're using the axis we're moving forward in
			if (Mathf.Abs (forward.z) >= Mathf.Abs (forward.x)) { //moving forward or backward on z
				//then use the Z Axis position
				if (Mathf.Abs(transform.position.z) >= Mathf.Abs (lastPlotPoint.z) + everyNth) {
					lastPlotPoint = transform.position;
					Transform createdPoint = Instantiate (point, lastPlotPoint, transform.rotation) as Transform;
					createdPoint.parent = parentObj;
				}
		  } else if (Mathf.Abs (forward.z) < Mathf.Abs (forward.x)) { //moving foward or backward on x

				// When the dominant axis switches from z to x, lastPlotPoint.x is the x of the
				// last marker dropped, not a position on the new axis.
				if (Mathf.Abs (transform.position.x) >= Mathf.Abs (lastPlotPoint.x) + everyNth) {
					lastPlotPoint = transform.position;
					Transform createdPoint = Instantiate (point, lastPlotPoint, transform.rotation) as Transform;
					createdPoint.parent = parentObj;
				}
			}
		}
	}
}
