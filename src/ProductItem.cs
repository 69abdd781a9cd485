using UnityEngine.Purchasing;

/// <summary>
/// A store entry as Store reads it from Products, Upgrades or Characters: its ids, name, price,
/// value (the amount it grants), how it is paid and what kind it is. productMetadata is the app
/// store's price information, set once a store purchase goes through.
/// </summary>
public class ProductItem
{
	public int itemID;
	public string productID;
	public string altProductID1;
	public string name;
	public float price;
	public int value;
	public PaymentType paymentType;
	public StoreProductType productType;
	public ProductMetadata productMetadata;
}
