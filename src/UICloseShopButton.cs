/*
 * On release, plays the base release sound and then closes the shop.
 */
using UnityEngine;

public class UICloseShopButton : UIMenuButton {
	protected override void OnRelease() {
		base.OnRelease();
		Singlet<MenuUIManager>.Instance.CloseShop();
	}
}
