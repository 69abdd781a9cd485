/// <summary>
/// This class simple opens store menu when the button is pressed
/// </summary>
public class UIShopButton : UIMenuButton
{
	/// <summary>
	/// The base release handling runs first, then the shop opens.
	/// </summary>
	protected override void OnRelease()
	{
		base.OnRelease();

		//open the shop
		Singlet<MenuUIManager>.Instance.OpenShop();
	}
}
