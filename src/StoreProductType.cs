/// <summary>
/// Kinds of store entries. The names are parsed from strings too (StoreMenu.ShowItems, promo
/// offers).
/// </summary>
public enum StoreProductType
{
	None,
	Product,
	Upgrade,
	Character,
	Powerup,
	Level
}
