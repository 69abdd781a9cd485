/*
 * On trigger entry, returns the camera controller's height and distance to their defaults or sets
 * them to the configured values; when no controller is assigned, Awake takes it from the root of
 * the main camera.
 */
using UnityEngine;

public class CameraMoveTrigger : MonoBehaviour {
	public CameraController cameraController;
	public bool             resetHeight;
	public bool             resetDistance;
	public float            height   = 1f;
	public float            distance = 1f;

	void Awake() {
		if (cameraController == null)
			cameraController = Camera.main.transform.root.GetComponent<CameraController>();
	}

	void OnTriggerEnter() {
		if (resetHeight)
			cameraController.ResetHeight();
		else
			cameraController.SetHeight(height);

		if (resetDistance)
			cameraController.ResetDistance(1f);
		else
			cameraController.SetDistance(distance, 1f);
	}
}
