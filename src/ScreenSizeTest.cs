/*
 * In debug builds, logs the screen width and height at Start and each time the component is
 * enabled.
 */
using UnityEngine;

public class ScreenSizeTest : MonoBehaviour
{
	// Use this for initialization
	void Start() {
		if (Debug.isDebugBuild) {
			Debug.Log("Start: " + Screen.width + " " + Screen.height);
		}
	}

	void OnEnable() {
		if (Debug.isDebugBuild) {
			Debug.Log("OnEnable: " + Screen.width + " " + Screen.height);
		}
	}
}
