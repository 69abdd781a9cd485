/// <summary>
/// Pairs a product ID with a price, and shows the price after a won sign.
/// </summary>
public class OneStoreProduct
{
    public string id;
    public float price;

    public string localizedPrice
    {
        get { return $"₩{price}"; }
    }

    public OneStoreProduct()
    {
    }
    public OneStoreProduct(string theId, float thePrice)
    {
        id = theId;
        price = thePrice;
    }
}
