/*
 * Menu button that posts "PauseGame" after the base release handling.
 */
using UnityEngine;

public class UIPauseButton : UIMenuButton {
	protected override void OnRelease () {
		base.OnRelease ();
		NotificationCenter.DefaultCenter.PostNotification(this, "PauseGame");
	}
}
