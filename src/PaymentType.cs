/// <summary>
/// How a store item is paid for: the PaymentTypeID column of Products, Upgrades and Characters.
/// 1 is stars, 2 the app store (Store registers the PaymentTypeID 2 products with the purchasing
/// controller and sends Currency purchases to it; the item tiles look GooglePlay items up there),
/// 3 revives. Coin is the older tiles' name for stars. The names of Star and Revive build string
/// keys ("STARS", "ReviveItem"), so they are declared before their other names.
/// </summary>
public enum PaymentType
{
	Star = 1,
	Coin = 1,
	Currency = 2,
	GooglePlay = 2,
	Revive = 3,
	RealMoney = 4
}
