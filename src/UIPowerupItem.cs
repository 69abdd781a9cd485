/*
 * Fills a store entry from one Products row and shows how many of that item the player owns. Init
 * reads the product id, payment type, price and localized name, formats the price, and sets the
 * currency icon, image and banner. It also keeps ItemDescription as the PlayerPrefs key for the
 * owned count. OnClick logs analytics when they are enabled and passes productID to the Store
 * singleton. UpdateHaveCount refreshes the owned count and can play a splash effect on it. An
 * entry priced through the store controller destroys itself and returns false when the controller
 * has no such product.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Purchasing;
using System.Globalization;
using Mono.Data.Sqlite;
using System.Collections.Generic;

public class UIPowerupItem : UIStoreItem {

	public string productID;
	public Sprite[] currencySprites;
	public Text title, priceText;
	public Image currencyImage;
	
	public Text currentNumber;
	
	string localizedPrice;
	float price;
	int paymentType;
	Product product;

	string playerPrefKey;

	public override bool Init() {
		// "en" reads ItemName, while a code such as "zh-Hans" becomes the suffix "_zh_Hans" and
		// reads ItemName_zh_Hans.
		string language = PreviewLabs.PlayerPrefs.GetString("systemLanguage", "en");
		if (language == "en") {
			language = string.Empty;
		}
		else {
			language = "_"+language.Replace('-', '_');
		}
		
		SQLite database = SqlUtils.OpenDB();
		SqliteDataReader reader = database.ExecuteQuery ("SELECT ProductID , ItemPrice , ItemValue , ItemName"+language+" , ItemImage , "+
		                                                 "ItemOnSale , ItemSalePrice , PaymentTypeID , ItemDescription , ItemSpecialText FROM Products WHERE ItemID = "+itemId);
		
		if (reader.Read ()) {
			productID = reader.GetString (0);
			paymentType = reader.GetInt32(7);
			
			// When ItemOnSale is set, ItemSalePrice is used in place of ItemPrice for both display
			// and analytics.
			if (reader.GetBoolean(5)) {
				price = reader.GetFloat(6);
			} else {
				price = reader.GetFloat(1);
			}
			
			// REAL MONEY
			if (paymentType == (int)PaymentType.RealMoney) {
				// N0 drops the decimals using current-culture grouping: 2500 shows as "2,500"
				// under en-US, and 0.6 rounds up to "1".
				localizedPrice = price.ToString("N0", CultureInfo.CurrentCulture);
			} 
			// GOOGLE PLAY
			else if (paymentType == (int)PaymentType.GooglePlay) {
				product = Singlet<Store>.Instance.controller.products.WithID(productID);
				if (product == null) {
					reader.Close ();
					reader = null;
					// The reader is closed before the entry destroys itself, and the false return
					// tells the caller the entry was removed.
					Destroy(gameObject);
					return false;
				}
				localizedPrice = product.metadata.localizedPriceString;
			} 
			// COIN
			else if (paymentType == (int)PaymentType.Coin) {
				localizedPrice = price.ToString("N0", CultureInfo.CurrentCulture);
			}
			// OTHER
			else  {
				// Unknown payment types fall back to a dollar sign followed by the default number
				// format.
				localizedPrice = "$"+price.ToString();
			}
			priceText.text = localizedPrice;
			
			// paymentType is used as an index into currencySprites; when there is no sprite there,
			// the icon is hidden and the price text is centred.
			if (currencySprites.Length > paymentType && currencySprites[paymentType] != null) {
				currencyImage.gameObject.SetActive(true);
				currencyImage.sprite = currencySprites[paymentType];
				priceText.alignment = TextAnchor.MiddleLeft;
			}
			else {
				currencyImage.gameObject.SetActive(false);
				priceText.alignment = TextAnchor.MiddleCenter;
			}
			
			title.text = reader.GetString (3);
			if (!reader.IsDBNull(4))
				SetItemImage(reader.GetString(4));

			// The ItemDescription column is the PlayerPrefs key for the owned count, so it must be
			// set before UpdateHaveCount runs.
			playerPrefKey = reader.GetString(8);
			UpdateHaveCount();

			if (!reader.IsDBNull(9) && specialBanner != null && specialBannerText != null) {
				specialBanner.SetActive(true);
				specialBannerText.text = reader.GetString(9);
			}else if (specialBanner != null)
				specialBanner.SetActive(false);
		}
		reader.Close ();
		reader = null;
		return true;
	}

	public void OnClick() {
		if (GameParameters.Instance.flurryActive) {

			Dictionary<string, string> parameters = new Dictionary<string, string>();
			parameters.Add("ItemID", productID.ToString());
			NerdFlurry.Instance.LogEvent("Buy_Item", parameters, false);
		}
		
		if (GameParameters.Instance.facebookAnalyticsActive){

			string contentID = null;
			string currency = null;
			double valueToSum = 0;

			// product is only set for store-controller items; the other payment types log the
			// title, the payment type's name and the raw price.
			if (product != null && product.metadata != null) {
				contentID = product.metadata.localizedTitle;
				currency = product.metadata.isoCurrencyCode;
				valueToSum = (double)product.metadata.localizedPrice;
			}
			else {
				contentID = title.text;
				currency = ((PaymentType)paymentType).ToString();
				valueToSum = price;
			}

			Singlet<FBManager>.Instance.LogInitiatedCheckoutEvent(productID.ToString(), contentID, 1, false, currency, valueToSum);

		}
		if(paymentType == (int)PaymentType.GooglePlay)
		{
			Singlet<LoadingScreen>.Instance.ShowLoadingScreen(false);
		}
		
		Singlet<Store>.Instance.BuyItem(productID);
	}

	/// <summary>
	/// Shows the stored count, or 0 when the key is missing, and optionally plays the splash
	/// effect.
	/// </summary>
	public void UpdateHaveCount(bool playFx = false) {
		currentNumber.text = PreviewLabs.PlayerPrefs.GetInt(playerPrefKey, 0).ToString();
		if (playFx) {
			PlayUpgradeFx();
		}
	}

	public void PlayUpgradeFx() {
		RectTransform trans = currentNumber.rectTransform;
		GameObject fx = (GameObject)Instantiate(Resources.Load("FX/starSplashFX"), trans);
		fx.layer = Layers.UI;
		Transform fxTrans = fx.transform;
		Rect rect = trans.rect;
		// The effect is offset left and down by half the rect's width and height, with z at -10:
		// an 80 by 40 rect gives (-40, -20, -10).
		fxTrans.localPosition = new Vector3(-rect.width/2f, -rect.height/2f, -10f);
		fxTrans.localScale = Vector3.one;
	}
}
