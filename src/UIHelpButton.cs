/*
 * On release, plays the base release sound and then opens the help window.
 */
using UnityEngine;

public class UIHelpButton : UIMenuButton {

	protected override void OnRelease() {
		base.OnRelease();
		Singlet<MenuUIManager>.Instance.OpenHelp();
	}
	
}
