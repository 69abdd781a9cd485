/*
 * Menu button that posts "OnQuitLevel" after the base release handling.
 */
using UnityEngine;

public class UIQuitButton : UIMenuButton {
	protected override void OnRelease () {
		base.OnRelease ();
		NotificationCenter.DefaultCenter.PostNotification(this, "OnQuitLevel");	
	}
}
