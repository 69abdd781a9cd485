/*
 * Fills a store tile for a purchasable item from the local database and handles the purchase
 * click. Init reads the Products row for itemId and sets the price text and currency icon by
 * payment type, plus the localized title, image and sale banner. It then builds the item's value
 * from digit sprites through SetItemValue. OnClick logs analytics, using store metadata when a
 * product was fetched and database values otherwise, then asks the Store to buy productID.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Text;
using Mono.Data.Sqlite;
using System.Collections.Generic;
using Facebook.Unity;

public class UIBuyItem : UIStoreItem {
	public string productID;
	public Sprite[] currencySprites;
	public Text title;
	public Text priceText;
	public Image currencyImage;
	public RectTransform numberTemplate;
	public Sprite[] numberSprites;

	private string localizedPrice;
	/// <summary>
	/// The sale price or the regular database price. It is kept as a number for the analytics
	/// fallback in OnClick.
	/// </summary>
	private float price;
	private int paymentType;

	private UnityEngine.Purchasing.Product product;
	
	// Use this for initialization
	public override bool Init () {

		string systemLanguage = PreviewLabs.PlayerPrefs.GetString("systemLanguage", "en");
		if (systemLanguage == "en") {
			systemLanguage = string.Empty;
		} else {
			systemLanguage = "_" + systemLanguage.Replace('-', '_');
		}
		
		SQLite db = SqlUtils.OpenDB();
		SqliteDataReader reader = db.ExecuteQuery(
			"SELECT ProductID " +
			", ItemPrice " +
			", ItemValue " +
			", ItemName" + systemLanguage +
			", ItemImage" +
			", ItemOnSale" +
			", ItemSalePrice" +
			", ItemSpecialText" + systemLanguage +
			", PaymentTypeID" + // Apple: 1, Google: 2
			", AltProductID1" + // Apple: Product ID, Google: Alternate Product ID (must match coin packages to convert to alt products)
			" FROM Products WHERE ItemID = " + itemId);
		
		if (reader.Read()) {
			productID = reader.GetString(0);
			paymentType = reader.GetInt32(8);

			if (reader.GetBoolean(5)) {
				price = reader.GetFloat(6);
			} else {
				price = reader.GetFloat(1);
			}

			// Default price text. Payment type 2 replaces it, and types other than 1 to 3 get a
			// "$" prefix.
			localizedPrice = price.ToString();

			if (paymentType == 1)                   // Apple AppStore , price from sqlite database is good because 2 tier pricing not used
			{ 
				//do nothing, let the text through
			}
			else if (paymentType == 2)              // Google Play, price from database is wrong ,it should be "A local-ized localized string (including currency symbol) for the price of product."
			{ 

				// An unknown ID closes the reader and destroys the tile, and returning false tells
				// the caller the tile was not built.
				product = Singlet<Store>.Instance.controller.products.WithID(productID);
                if (product == null)
                {
					reader.Close ();
					reader = null;
					Destroy(gameObject);  // product ID not found
					return false;
				}

				localizedPrice = product.metadata.localizedPriceString;

			}
			else if (paymentType == 3)
			{
				//do nothing, let the text through
			}
			else
			{
				localizedPrice = "$" + localizedPrice;
			}

			priceText.text = localizedPrice;

			// currencySprites is indexed by payment type. With an icon, the price is right-aligned
			// next to it; without one, the price is centred.
			if(currencySprites.Length > paymentType && currencySprites[paymentType] != null) {
				currencyImage.gameObject.SetActive (true);
				currencyImage.sprite = currencySprites[paymentType];
				priceText.alignment = TextAnchor.MiddleRight;
			} else {
				currencyImage.gameObject.SetActive (false);
				priceText.alignment = TextAnchor.MiddleCenter;
			}

			title.text = reader.GetString(3);
			if(!reader.IsDBNull(4)) {
				SetItemImage(reader.GetString(4));
			}
			// The float value goes through ToString and is drawn with digit sprites, so 5000
			// becomes "5000".
			SetItemValue(reader.GetFloat(2).ToString());
			
			if(!reader.IsDBNull(7) && specialBanner != null && specialBannerText != null){
				specialBanner.SetActive(true);
				specialBannerText.text = reader.GetString(7);
			} else if(specialBanner != null) {
				specialBanner.SetActive(false);
			}
		}

		reader.Close();
		reader = null;
		return true;
	}
	
	/// <summary>
	/// Lays out itemValue from right to left, starting at x = 0. Each trailing "000" becomes one
	/// clone of numberTemplate with the template's current sprite, 46 units apart. The remaining
	/// digits use numberSprites 15 units apart, and the leftmost digit reuses the template itself.
	/// For "1500", the zeros sit at 0 and -15, the 5 at -30 and the 1 (the template) at -45. For
	/// "5000", a group clone sits at 0 and the 5 at -46. Every character left must be a digit for
	/// int.Parse.
	/// </summary>
	private void SetItemValue (string itemValue) {
		float startingX = 0;
		RectTransform digit;
		
		Sprite sprite = null;
		
		int originalSiblingPos = numberTemplate.GetSiblingIndex();
		List<RectTransform> digits = new List<RectTransform>();
		
		while (itemValue.EndsWith("000")) {
			digit = (RectTransform)Instantiate(numberTemplate);
			digit.SetParent(numberTemplate.parent, false);
			digit.anchoredPosition = new Vector2(startingX, 0);
			
			digits.Add(digit);
			itemValue = itemValue.Substring(0, itemValue.Length - 3);
			startingX -= 46;
		}
		
		for (int i = itemValue.Length - 1; i >= 0; i--) {
			sprite = numberSprites[int.Parse(itemValue[i].ToString())];
			
			if (i == 0) {
				numberTemplate.anchoredPosition = new Vector2(startingX, 0);
				numberTemplate.GetComponent<Image>().sprite = sprite;
				digits.Add(numberTemplate);
			} else {
				digit = (RectTransform)Instantiate(numberTemplate);
				digit.SetParent(numberTemplate.parent, false);
				digit.anchoredPosition = new Vector2(startingX, 0);
				digit.GetComponent<Image>().sprite = sprite;
				
				digits.Add(digit);
				startingX -= 15;
			}
		}
		
		for (int i = 0; i < digits.Count; i++) {
			// Moves each digit in turn to the index one below the template's starting slot. This
			// sets their order among the parent's other children, and so their draw order.
			digits[i].SetSiblingIndex(originalSiblingPos - 1);
		}
	}
	
	public void OnClick () {
		if (GameParameters.Instance.flurryActive) {
			System.Collections.Generic.Dictionary<string, string> dict = new System.Collections.Generic.Dictionary<string, string>();
			dict.Add("ItemID", productID.ToString());
			NerdFlurry.Instance.LogEvent("Buy_Item", dict);
		}

		// Facebook Analytics
		if (GameParameters.Instance.facebookAnalyticsActive) {
			string productTitle = null;
			string productCurrency = null;
			double productPrice = 0.0;

            if (product != null && product.metadata != null)
            {
				productTitle = product.metadata.localizedTitle;
				productCurrency = product.metadata.isoCurrencyCode;
				productPrice = (double)product.metadata.localizedPrice;
			}
            else
            {
				// With no store metadata, the tile's title, the PaymentType enum name (as the
				// currency code) and the database price are sent.
				productTitle = title.text;
				productCurrency = ((PaymentType)paymentType).ToString();
				productPrice = price;
			}

			Singlet<FBManager>.Instance.LogInitiatedCheckoutEvent(productID.ToString(), productTitle, 1, false, productCurrency, productPrice);
		}
		
		// Only payment type 2 shows the loading screen before the purchase request.
		if (paymentType == 2) 
        { 
		    Singlet<LoadingScreen>.Instance.ShowLoadingScreen(false);
	    }
		
		Singlet<Store>.Instance.BuyItem (productID);
	}
}
