/*
 * Logs each trigger enter, stay and exit event, in debug builds only.
 */
using UnityEngine;

public class TriggerTest : MonoBehaviour {
	
	void OnTriggerEnter() {
		if (Debug.isDebugBuild) Debug.Log ("+ Enter");
	}
	
	void OnTriggerStay() {
		if (Debug.isDebugBuild) Debug.Log ("  Stay");
	}
	
	void OnTriggerExit() {
		if (Debug.isDebugBuild) Debug.Log ("- Exit");
	}
}
