/*
 * Places an arrow at the edge of the parent rect, pointing toward the ping transform, whenever the
 * ping's viewport position falls outside the camera view. The arrow and the optional text are
 * hidden again once the ping is back in view. Update projects the ping every frame, and Show and
 * Hide flip the showing flag so visibility only changes on transitions.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIPingTracker : MonoBehaviour {

	public Transform ping;
	public RectTransform arrow;
	public GameObject text;
	
	public Camera cam;
	public Canvas canvas;

	bool showing;
	RectTransform parentTrans;
	Vector2 parentSizeDelta;
	Image arrowImage;

	void Start() {
		arrowImage = arrow.GetComponent<Image>();
		parentTrans = transform.parent.GetComponent<RectTransform>();
		// The parent's size is cached once here, so later resizes do not change where the arrow is
		// placed.
		parentSizeDelta = parentTrans.sizeDelta;
		if (text != null)
			text.SetActive(false);
		arrowImage.enabled = false;
	}

	void Update() {

		Vector2 screenCoord = cam.WorldToViewportPoint(ping.position);

		// Checking if it's on the right/left==========
		if (Mathf.Abs(screenCoord.y-0.5f) < Mathf.Abs(screenCoord.x-0.5f)) {
			if (screenCoord.x > 1f) {
				arrow.eulerAngles = new Vector3(0, 0, 180f);

				// The arrow sits at 47% of the width to the right, and the 0.03 to 0.97 clamp
				// keeps it off the corners; a y of 0.6 places it 0.1 of the height up.
				Vector2 pos = new Vector2( 0.47f  * parentSizeDelta.x, ( Mathf.Clamp (screenCoord.y, 0.03f, 0.97f) - 0.5f ) * parentSizeDelta.y );
				arrow.anchoredPosition = pos;
				
				if (!showing) {
					Show ();
				}
			}
			else if (screenCoord.x < 0f) {
				arrow.eulerAngles = new Vector3(0, 0, 0);

				Vector2 pos = new Vector2( -0.47f * parentSizeDelta.x, ( Mathf.Clamp (screenCoord.y, 0.03f, 0.97f) - 0.5f ) * parentSizeDelta.y );
				arrow.anchoredPosition = pos;
				
				if (!showing) {
					Show ();
				}
			}
			else if (showing) {
				Hide ();
			}
		}
		else {
			if (screenCoord.y > 1f) {
				arrow.eulerAngles = new Vector3(0, 0, -90f);

				Vector2 pos = new Vector2( (Mathf.Clamp (screenCoord.x, 0.03f, 0.97f) - 0.5f) * parentSizeDelta.x, 0.47f * parentSizeDelta.y);
				arrow.anchoredPosition = pos;
				
				if (!showing) {
					Show ();
				}
			}
			else if (screenCoord.y < 0f) {
				arrow.eulerAngles = new Vector3(0, 0, 90f);

				Vector2 pos = new Vector2( (Mathf.Clamp (screenCoord.x, 0.03f, 0.97f) - 0.5f) * parentSizeDelta.x, -0.47f * parentSizeDelta.y);
				arrow.anchoredPosition = pos;
				
				if (!showing) {
					Show ();
				}
			}
			else if (showing) {
				Hide ();
			}
		}
	}

	void Show() {
		arrowImage.enabled = true;
		if (text != null)
			text.SetActive(true);
		showing = true;
	}

	void Hide() {
		arrowImage.enabled = false;
		if (text != null)
			text.SetActive(false);
		showing = false;
	}
}
