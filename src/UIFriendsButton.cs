/*
 * On release, plays the base release sound and then opens the friends window.
 */
using UnityEngine;

public class UIFriendsButton : UIMenuButton {
	protected override void OnRelease() {
		base.OnRelease();
		Singlet<MenuUIManager>.Instance.OpenFriends();
	}
}
