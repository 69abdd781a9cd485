/*
 * Fills a store tile for a bundle from the local database: price, currency icon, localized title
 * and description, image, sale banner, and icons for the items inside. Init reads the Products row
 * for itemId and may swap in the store's localized price for payment type 2. If the store doesn't
 * know the product, Init destroys the tile and returns false. OnClick logs analytics and then asks
 * the Store to buy productID.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Text;
using System.Globalization;
using Mono.Data.Sqlite;
using Facebook.Unity;

public class UIBundleItem : UIStoreItem {
	public string productID;
	public Sprite[] currencySprites;
	public Text title;
	public Text priceText;
	public Text descriptionText;
	public Image currencyImage;
	public Sprite[] numberSprites;
	public Transform bundleIconContainer;

	private string localizedPrice;
	private int paymentType;

	private UnityEngine.Purchasing.Product product;
	
	// Use this for initialization
	public override bool Init () {

		// A language code other than "en" becomes a column suffix. For example, "pt-BR" reads
		// ItemName_pt_BR.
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
			", PaymentTypeID" +  // Apple: 1, Google: 2
			", ItemDescription" + systemLanguage +
			" FROM Products WHERE ItemID = " + itemId);
		
		// If no row matches, nothing is filled in and Init still returns true.
		if (reader.Read()) {
			productID = reader.GetString(0);
			paymentType = reader.GetInt32(8);

			// While the on-sale flag is set, the sale price in column 6 replaces the normal price
			// in column 1.
			if (reader.GetBoolean(5)) // item is on sale
				localizedPrice = reader.GetFloat(6).ToString();
			else
				localizedPrice = reader.GetFloat(1).ToString();

			if (paymentType == 1)                                         // Apple AppStore , price from sqlite database is good because 2 tier pricing not used
			{ 
				//do nothing, let the text through
			}
			else if (paymentType == 2)                                    // Google Play, price from database is wrong ,it should be "A local-ized localized string (including currency symbol) for the price of product."
			{

				// Needs the Store's purchasing controller to exist. An unknown ID closes the
				// reader and destroys the tile, and returning false tells the caller the tile was
				// not built.
				product = Singlet<Store>.Instance.controller.products.WithID(productID);
				if (product == null) {
					reader.Close ();
					reader = null;
					Destroy(gameObject);  // product ID not found
					return false;
				}
				localizedPrice = product.metadata.localizedPriceString;
				// The currency-sprite check below sets the icon's final state, so a sprite at
				// index 2 turns it back on.
				currencyImage.gameObject.SetActive(false);
			}
			else if (paymentType == 3)                                    // Test In App Purchases
			{ 
				//do nothing, let the text through
			}
			else
			{
				// Any other payment type shows the database price with a dollar sign, so 4.99
				// becomes "$4.99".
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
			if (descriptionText != null) {
				descriptionText.text = reader.GetString (9);
			}
			if(!reader.IsDBNull(4)) {
				SetItemImage(reader.GetString(4));
			}
			
			if(specialBanner != null) {
				if (!reader.IsDBNull(7) && specialBannerText != null) {
					specialBanner.SetActive(true);
					specialBannerText.text = reader.GetString(7);
				} else if(specialBanner != null) {
					specialBanner.SetActive(false);
				}
			}

			//hide all the included icons
			foreach(Transform iconTransform in bundleIconContainer){
				iconTransform.gameObject.SetActive(false);
			}
			int count = 0;
			string icon = string.Empty;
			// Each Bundles row for this product that is included and unlocked at the player's
			// level names a child icon through ItemImage. The first child with that name is shown
			// with its count, so 1500 reads "1,500" in an English culture. Rows with no matching
			// child are skipped.
			SqliteDataReader r = db.ExecuteQuery("SELECT IncludedCount " +
			                                     ", ItemImage " +
			                                     "FROM Bundles " +
			                                     "WHERE ItemIncluded = 1 " +
			                                     "AND CharacterLevel <= " + Singlet<GameState>.Instance.characterLevel +
			                                     " AND  ProductItemID = " + itemId);
			while (r.Read()) {
				count = r.GetInt32(0);
				icon = r.GetString(1);
				foreach(Transform i in bundleIconContainer){
					if(i.name == icon){
						i.gameObject.SetActive(true);
						i.GetComponentInChildren<Text>().text = count.ToString("N0", CultureInfo.CurrentCulture);
						break;
					}
				}
			}
			// The inner reader is closed before the outer one, which stays open until after this
			// block.
			r.Close();
			r = null;
		}

		reader.Close();
		reader = null;
		return true;
	}
	
	public void OnClick () {
		if (GameParameters.Instance.flurryActive) {
			System.Collections.Generic.Dictionary<string, string> dict = new System.Collections.Generic.Dictionary<string, string>();
			dict.Add("ItemID", productID.ToString());
			NerdFlurry.Instance.LogEvent("Buy_Item", dict);
		}

		// Facebook Analytics
		if (GameParameters.Instance.facebookAnalyticsActive && product != null && product.metadata != null) {
			// Only sent when Init fetched a store product, which happens only for payment type 2.
			Singlet<FBManager>.Instance.LogInitiatedCheckoutEvent(productID.ToString(), product.metadata.localizedTitle, 1, false, product.metadata.isoCurrencyCode, (double)product.metadata.localizedPrice);
		}
			
		if (paymentType == 2) {
			Singlet<LoadingScreen>.Instance.ShowLoadingScreen(false);
		}
				
		// Analytics always run first, and the purchase request is made last.
		Singlet<Store>.Instance.BuyItem (productID);
	}
}
