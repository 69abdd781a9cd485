/*
 * Cancels touches that begin over a UI element. On each TouchesBegan event it checks pointer ids
 * from -1 up to one less than the current touch count, and at the first id over an EventSystem
 * object it cancels every touch in the event.
 */
using UnityEngine;
using TouchScript;
using UnityEngine.EventSystems;

public class TouchFilter : MonoBehaviour {
		
	void OnEnable() {
		TouchManager.Instance.TouchesBegan += touchEventOccured;
	}
	
	void OnDisable() {
		if (TouchManager.Instance != null) {
			TouchManager.Instance.TouchesBegan -= touchEventOccured;
		}
	}
	
	private void touchEventOccured(object sender, TouchEventArgs eventArgs) {
		ITouchManager touchManager = sender as ITouchManager;

		int count = Input.touches.Length;

		for (int i = -1; i < count; i++) {
			if (EventSystem.current.IsPointerOverGameObject(i)) {
				foreach (var touch in eventArgs.Touches)
					touchManager.CancelTouch(touch.Id);
				break;
			}
		}
	}
}
