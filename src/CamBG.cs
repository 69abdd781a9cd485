using UnityEngine;

/// <summary>
/// Place this on the main Camera and it will adjust the Background texture according to the Anim curve set in the inspector.
/// You also need to set the camera Transform in the "CamBG" slot.
/// </summary>

public class CamBG : MonoBehaviour {
	public Transform cameraTransform;
	public AnimationCurve curve = AnimationCurve.Linear(0, 0, 1, 100);
	
	[HideInInspector]
	public Transform transform;
	private Vector3 forward;
	private Vector3 pos;
	
	void Awake() {
		transform = gameObject.transform;
	}

	void Update () {
		pos = transform.localPosition;
		// Only local y follows the curve of camera pitch. With the default curve, a forward.y of
		// 0.5 gives y 50.
		transform.localPosition = new Vector3(pos.x, curve.Evaluate(cameraTransform.forward.y), pos.z);
	}
}
