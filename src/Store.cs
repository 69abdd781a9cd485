/*
 * Sells game items in two ways. Real-money products go through Unity IAP, and items priced in
 * stars or revives are paid from the player's in-game balances after a confirmation dialog. A
 * purchase path loads a ProductItem from the local SQLite Products, Upgrades or Characters tables
 * into the shared productToBuy field. Later steps read that field instead of querying again, and
 * finishing steps clear it together with isBusy. The Unity IAP callbacks OnInitialized,
 * ProcessPurchase and OnPurchaseFailed continue what BuyItem starts. ProcessPurchasedProduct
 * grants goods by product-ID prefix, stores them in PlayerPrefs or the database, posts
 * NotificationCenter events and sends analytics.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Purchasing;
using Mono.Data.Sqlite;
using KochavaUnity;

/// <summary>
/// A single persistent instance through Singlet that also serves as the IStoreListener passed to
/// UnityPurchasing.Initialize, so Unity IAP calls its OnInitialized, ProcessPurchase and
/// OnPurchaseFailed methods.
/// </summary>
public class Store : Singlet<Store>, IStoreListener
{
	private bool _isInited = false;
	/// <summary>
	/// Pending product shared by the steps of a purchase. While it is non-null, IsProductValid and
	/// BuyLocalItem ignore their arguments and use it, and OnInitialized takes it as the purchase
	/// waiting for store setup.
	/// </summary>
	private ProductItem productToBuy = null;
	private PaymentType paymentTypeToUse;
	private int upgradeIDtoUpdate = 0;
	private int characterIDToUnlock = 0;
	/// <summary>
	/// BuyItem sets this for a real-money purchase. BuyItem, UpgradeItem and UnlockCharacter return
	/// at once while it is true, and the completion, failure and validation paths clear it.
	/// </summary>
	private bool isBusy = false;

	/// <summary>
	/// Reassigned from SqlUtils.OpenDB by each method that queries, so it only holds the handle
	/// from the most recent call.
	/// </summary>
	private SQLite sql;

    public const string base64EncodedPublicKey = "YOUR_GOOGLE_PLAY_PUBLIC_KEY";

	/// <summary>
	/// Null until OnInitialized runs, which is why BuyItem and GetAllAvailiableProductIDs check
	/// isInited before touching it.
	/// </summary>
	public IStoreController controller;
   	public IExtensionProvider extensions;

    public bool iOSstoreActive = true;
    public bool androidStoreActive = true;

    public bool isInited
    {
    	get
    	{
    		return _isInited;
    	}
    }

    public ProductItem currentProduct
    {
        get
        {
            return productToBuy;
        }
    }

	/// <summary>
	/// Maps a product type to a verb which, uppercased, serves as a GameStrings key in
	/// BuyLocalItem's messages. Awake adds four entries, and a type without an entry would throw
	/// KeyNotFoundException on lookup.
	/// </summary>
	private Dictionary<StoreProductType, string> productVerbs = new Dictionary<StoreProductType, string>();

	void Awake()
	{
		// Keeps the pending purchase state and the Unity IAP listener alive across scene loads.
		DontDestroyOnLoad(this.gameObject);

		productVerbs.Add(StoreProductType.Product, "Buy");
		productVerbs.Add(StoreProductType.Character, "Unlock");
		productVerbs.Add(StoreProductType.Upgrade, "Upgrade");
		productVerbs.Add(StoreProductType.None, "Get");
	}

    /// <summary>
    /// Registers product IDs with Unity IAP and starts its asynchronous initialization, whose
    /// outcome arrives through OnInitialized or OnInitializeFailed. Returns at once once
    /// initialization has succeeded.
    /// </summary>
    public void Init()
    {
		if(_isInited)
			return;

        var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

        sql = SqlUtils.OpenDB();

        // Registers only active rows with PaymentTypeID 2, in ItemOrder order, using the ProductID
        // column as the store ID.
        SqliteDataReader reader = sql.ExecuteQuery("SELECT ProductID FROM Products WHERE ItemActive = 1 AND PaymentTypeID = 2 ORDER BY ItemOrder");

        while (reader.Read())
        {
            string itemName = reader.GetString(0);
            // Each ID is declared Consumable and mapped to itself for all four store platforms.
            // ProcessPurchase therefore receives this same string as storeSpecificId.
            builder.AddProduct(itemName, ProductType.Consumable, new IDs {   { itemName, GooglePlay.Name },
                                                                        { itemName, AppleAppStore.Name },
                                                                        { itemName, AmazonApps.Name },
                                                                        { itemName, WinRT.Name } });
        }

        reader.Close();
        reader = null;

        // Initialization is asynchronous, so _isInited stays false until OnInitialized runs.
        UnityPurchasing.Initialize(this, builder);
    }

    /// <summary>
    /// Keeps the controller and extensions and marks the store ready. If a BuyItem call triggered
    /// this initialization, productToBuy is still set and its ID is handed back to BuyItem.
    /// </summary>
    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        this.controller = controller;
        this.extensions = extensions;
        _isInited = true;

        if (Debug.isDebugBuild)
            Debug.Log("Inited successfully, Avaliable products count: ");

        if (productToBuy != null)
        {
            if (Debug.isDebugBuild) Debug.Log("About to buy ProductID: " + productToBuy.productID);

            BuyItem(productToBuy.productID);
        }
    }

    /// <summary>
    /// Drops the pending product and shows a dialog. _isInited stays false, so a later Init call
    /// does not return early.
    /// </summary>
    public void OnInitializeFailed(InitializationFailureReason error)
    {
        _isInited = false;
        productToBuy = null;

        if (Debug.isDebugBuild)
            Debug.Log("StoreKit Init Failed.  Error code: " + error.ToString() + "\n");

        DialogWindowManager.Open("Unable to connect to the store. Try again later.");
    }

    /// <summary>
    /// Attaches the store's price metadata to the pending product, logs the transaction when a
    /// receipt exists, grants the product and returns Complete, which tells Unity IAP the purchase
    /// is finished.
    /// </summary>
    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
    {
        // Metadata is attached only when a purchase is pending. Otherwise ProcessPurchasedProduct
        // loads a fresh item without it, and analytics fall back to the database price.
        if (productToBuy != null)
            productToBuy.productMetadata = e.purchasedProduct.metadata;
        // Equals the ProductID registered in Init. ProcessPurchasedProduct looks it up only when
        // no product is pending.
        string productID = e.purchasedProduct.definition.storeSpecificId;

        if (Debug.isDebugBuild)
            Debug.Log("PurchaseProcessingResult: " + productID);

        if (Debug.isDebugBuild)
            Debug.Log("PurchaseProcessingResult: transactionID: " + e.purchasedProduct.transactionID);

        if (e.purchasedProduct.hasReceipt)
        {
            // SaveTransaction picks its table from the ID prefix and records nothing for prefixes
            // it does not classify.
            SaveTransaction(productID, e.purchasedProduct.transactionID, e.purchasedProduct.receipt);
        }

        // The transaction ID is passed as the receiptId argument.
        ProcessPurchasedProduct(productID,e.purchasedProduct.transactionID);

        isBusy = false;

        return PurchaseProcessingResult.Complete;
    }

    /// <summary>
    /// A user cancel shows nothing, and reasons outside the switch show no dialog either. In every
    /// case TransactionCancelled is posted and the pending state is cleared so another purchase can
    /// start.
    /// </summary>
    public void OnPurchaseFailed(Product prod, PurchaseFailureReason failureReason)
    {
        switch (failureReason)
        {
            case PurchaseFailureReason.ProductUnavailable:
                DialogWindowManager.Open("Item is currently unavailable.\nPlease try again later.");
                break;

            case PurchaseFailureReason.UserCancelled:
                break;

            case PurchaseFailureReason.PaymentDeclined:
                DialogWindowManager.Open("Payment Declined.");
                break;

            case PurchaseFailureReason.PurchasingUnavailable:
                DialogWindowManager.Open("Store is currently offline.\nPlease try again later.");
                break;
        }

        if (Debug.isDebugBuild)
            Debug.Log("Transaction failed with error: " + failureReason.ToString());

        NotificationCenter.DefaultCenter.PostNotification(this, "TransactionCancelled");

        isBusy = false;
        productToBuy = null;
    }

    /// <summary>
    /// Starts a purchase by ProductID. Real-money items set isBusy and either start initialization
    /// or ask the controller to purchase. Other payment types go to BuyLocalItem, which works on
    /// the product loaded here.
    /// </summary>
    public void BuyItem(string productId)
    {
		if (isBusy)
			return;

		// This lookup always uses the Products table, so it replaces any upgrade or character row
		// set earlier by UpgradeItem or UnlockCharacter.
		productToBuy = GetProductDetails(productId, StoreProductType.Product);

		// An unknown ID leaves productToBuy null and returns without a dialog.
		if (productToBuy == null)
            return;

		if(productToBuy.paymentType == PaymentType.Currency)
		{
			isBusy = true;

			// Without a controller the purchase waits for Init, and OnInitialized then passes the
			// pending ID back here.
			if( ! isInited)
				Init();
			else
				controller.InitiatePurchase(productId);
		}
		else
			BuyLocalItem();
    }

	/// <summary>
	/// Handles star and revive purchases using productToBuy, or productId when nothing is pending,
	/// so an argument is ignored whenever a product is already pending. If the balance covers the
	/// price it opens a confirmation whose handler charges and grants. If not, it opens a dialog
	/// stating the shortfall.
	/// </summary>
	public void BuyLocalItem(string productId = null)
	{
		if(productToBuy == null)
		{
			if(string.IsNullOrEmpty(productId))
			{
				isBusy = false;
				return;
			}
			else
			{
				productToBuy = GetProductDetails(productId, StoreProductType.Product);

				if(productToBuy == null)
				{
					isBusy = false;
					return;
				}
			}
		}

		// A real-money product reaching here is sent back to BuyItem. isBusy is cleared first
		// because BuyItem returns immediately while busy.
		if(productToBuy.paymentType == PaymentType.Currency)
		{
			isBusy = false;
			BuyItem(productToBuy.productID);
		}
		else if ((productToBuy.paymentType == PaymentType.Star && Singlet<GameState>.Instance.gameStats.stars >= productToBuy.price) || (productToBuy.paymentType == PaymentType.Revive && Singlet<GameState>.Instance.playerRevives >= productToBuy.price))
		{
			// CONFIRMATION is filled with the translated verb, the item name, the price and the
			// lowercased plural currency name. The verb key is UNLOCK for a Character. The price
			// is rounded with group separators, so 1500 shows as 1,500 in English. The currency
			// key is the payment type plus S, such as STARS.
			string message = string.Format(GameStrings.Get("CONFIRMATION"),
				GameStrings.Get(productVerbs[productToBuy.productType].ToString().ToUpper()),
				productToBuy.name,
				productToBuy.price.ToString("N0"),
				GameStrings.Get(productToBuy.paymentType.ToString().ToUpper()+"S").ToLower()
				);

			ConfirmWindow(message);
		}
		else
		{	
			// Shortfall shown to the player: a 500-star item with 320 stars in the balance gives
			// 180. It stays 0 for any other payment type.
			float moneyDiff = 0;
			
			if(productToBuy.paymentType == PaymentType.Star)
				moneyDiff = productToBuy.price - Singlet<GameState>.Instance.gameStats.stars;
			else if(productToBuy.paymentType == PaymentType.Revive)
				moneyDiff = productToBuy.price - Singlet<GameState>.Instance.playerRevives;

			string message = string.Format(GameStrings.Get("NEEDMORE"), moneyDiff.ToString("N0"),
													GameStrings.Get(productToBuy.paymentType.ToString().ToUpper()+"S").ToLower(),
													GameStrings.Get(productVerbs[productToBuy.productType].ToUpper()).ToLower(),
													productToBuy.name);

			Dictionary<DialogWindowResult, string> windowData = new Dictionary<DialogWindowResult, string>();
			
			// Only an OK button is offered unless the menu's store screen is active. In that case
			// a YES button offers to open the shop.
			windowData.Add(DialogWindowResult.CANCEL, GameStrings.Get("OK").ToUpper());

			if(Singlet<MenuUIManager>.IsReady() && Singlet<MenuUIManager>.Instance.storeActive)
				windowData.Add(DialogWindowResult.YES, string.Format(GameStrings.Get("BUYITEM"), GameStrings.Get(productToBuy.paymentType.ToString().ToUpper()+"S")));

			DialogWindow window = DialogWindowManager.Open(message, windowData);

			// The handler reads productToBuy when the dialog closes, not when it opens. For a Star
			// product, YES opens the shop section named StarItem.
			window.OnDialogClose += (DialogWindowResult result) => {
				
				if(result == DialogWindowResult.YES)
					Singlet<MenuUIManager>.Instance.OpenShopToProducts(productToBuy.paymentType.ToString() + "Item");
			};

			// isBusy is released right away, while productToBuy stays set until another step
			// replaces or clears it.
			isBusy = false;
		}
	}

    /// <summary>
    /// Returns the storeSpecificIds of all products the controller knows. Returns null, not an
    /// empty array, before initialization or when the catalogue is empty.
    /// </summary>
    public string[] GetAllAvailiableProductIDs()
    {
        int count = isInited ? controller.products.all.Length : 0;

        if (isInited && count > 0)
        {
            string[] productIDs = new string[count];

            for (int i = 0; i < count; i ++)
            {
                productIDs[i] = controller.products.all[i].definition.storeSpecificId;
            }

            return productIDs;
        }

        return null;
    }

    /// <summary>
    /// Opens a YES/NO dialog handled by OnConfirmWindowClose, which relies on productToBuy still
    /// holding the item being confirmed.
    /// </summary>
    public void ConfirmWindow(string message)
    {
        DialogWindow window = DialogWindowManager.Open(message, new DialogWindowResult[2] { DialogWindowResult.YES, DialogWindowResult.NO });

        window.OnDialogClose += new System.Action<DialogWindowResult>(OnConfirmWindowClose);
    }

    /// <summary>
    /// On YES or OK, charges the local balance and, when PayForProduct reports a local payment,
    /// grants the item by its type. The grant helpers are called without arguments, so they act on
    /// productToBuy. Any result, including NO, then clears the pending product and isBusy.
    /// </summary>
    void OnConfirmWindowClose(DialogWindowResult result)
    {
        if (result == DialogWindowResult.YES || result == DialogWindowResult.OK)
        {
            if (PayForProduct())
            {
                switch (productToBuy.productType)
                {
                    case StoreProductType.Product:
                        ProcessPurchasedProduct();
                    	break;
                    
                    case StoreProductType.Upgrade:
                        PerformUpgradeItem();
                        break;

                    case StoreProductType.Character:
                        // Resolves to the private int overload with its default of 0, which passes
                        // validation only because productToBuy is already set.
                        PerformCharacterUnlock();
                    	break;
                }
            }
        }

        productToBuy = null;
        isBusy = false;
    }

	#region Upgrade & Unlocking
	/// <summary>
	/// Loads an active upgrade by UpgradeID. Upgrades carry an empty ProductID, so the real-money
	/// branch gives BuyItem an empty ID to look up in Products. The local branch's argument is
	/// ignored because productToBuy is already set.
	/// </summary>
	public void UpgradeItem(int itemId)
	{
		if (isBusy)
			return;

        productToBuy = GetProductDetails(itemId, StoreProductType.Upgrade);

        if (productToBuy == null)
        	return;

		if (Debug.isDebugBuild)  Debug.Log("upgrading item: " + productToBuy.itemID + " price: " + productToBuy.price);
		
		// we're going to have 2 ways of paying for things now, either buy through iOS or pay with our in-game money
		
		if (productToBuy.paymentType == PaymentType.Currency)
		{
			BuyItem(productToBuy.productID);
		}
		else
		{
			BuyLocalItem(productToBuy.productID);
		}
	}

	/// <summary>
	/// Same flow as UpgradeItem for a Characters row. Here productID is the Character column, which
	/// BuyItem looks up as a ProductID in Products for real-money characters.
	/// </summary>
	public void UnlockCharacter(int itemId)
	{
		if (isBusy)
			return;

		productToBuy = GetProductDetails(itemId, StoreProductType.Character);

		if (productToBuy == null)
            return;

        if (Debug.isDebugBuild)  Debug.Log("unlocking character: " + productToBuy.itemID + " price: " + productToBuy.price);
		
		// we're going to have 2 ways of paying for things now, either buy through iOS or pay with our in-game money

		if (productToBuy.paymentType == PaymentType.Currency)
		{
			BuyItem(productToBuy.productID);
		}
		else
		{
			BuyLocalItem(productToBuy.productID);
		}
	}

	/// <summary>
	/// Marks the pending upgrade as upgraded, posts OnItemUpgradeComplete with its item ID and logs
	/// spent-credit analytics. The UPDATE uses productToBuy.itemID. upgradeID only loads a product
	/// when none is pending, and 0 fails that load.
	/// </summary>
	public void PerformUpgradeItem(int upgradeID=0)
    {
		if(!IsProductValid(upgradeID, StoreProductType.Upgrade))
			return;

		sql = SqlUtils.OpenDB();
        sql.ExecuteNonQuery("UPDATE Upgrades SET Upgraded = 1 WHERE UpgradeID = " + productToBuy.itemID);
        SqlUtils.CloseDB();

        Hashtable properties = new Hashtable(1);
        properties.Add("itemId", productToBuy.itemID);

        NotificationCenter.DefaultCenter.PostNotification (this, "OnItemUpgradeComplete", properties);
		
		if(GameParameters.Instance.facebookAnalyticsActive)
		{
			Dictionary<string, object> parameters = new Dictionary<string, object>();
			parameters.Add("fb_content_id", productToBuy.productID);
			parameters.Add("fb_content_type", productToBuy.productType.ToString());
			parameters.Add("fb_description", productToBuy.name + " - " + productToBuy.value);
			
			// Logged for any payment type that reaches here, with the database price as the amount
			// and the upgrade value appended to the description.
			Singlet<FBManager>.Instance.LogAppEvent("fb_mobile_spent_credits", productToBuy.price, parameters);
		}

		productToBuy = null;
		isBusy = false;
    }

	/// <summary>
	/// Unlocks by Character key. Loads the row from Characters when nothing is pending, then
	/// delegates to the int overload, which finds productToBuy set and skips its own lookup.
	/// </summary>
	public void PerformCharacterUnlock(string characterProductID)
	{
		if(!IsProductValid(characterProductID, StoreProductType.Character))
			return;

		PerformCharacterUnlock(productToBuy.itemID);
	}

	/// <summary>
	/// Sets CharacterActive for the pending character and posts OnUnlockCharacterComplete, with the
	/// character key under "character" when it is non-empty. Clears productToBuy and isBusy, so
	/// callers that still need the product must restore it.
	/// </summary>
	private void PerformCharacterUnlock(int characterID = 0)
	{
		if(!IsProductValid(characterID, StoreProductType.Character))
			return;

		sql = SqlUtils.OpenDB();
        sql.ExecuteNonQuery("UPDATE Characters SET CharacterActive = 1 WHERE CharacterID = " + productToBuy.itemID);
        SqlUtils.CloseDB();

        if(!string.IsNullOrEmpty(productToBuy.productID))
        {
            Hashtable properties = new Hashtable(1);
            properties["character"] = productToBuy.productID;

            NotificationCenter.DefaultCenter.PostNotification(this, "OnUnlockCharacterComplete", properties);
        }
        else
            NotificationCenter.DefaultCenter.PostNotification(this, "OnUnlockCharacterComplete");

		if(GameParameters.Instance.facebookAnalyticsActive)
		{
			Dictionary<string, object> parameters = new Dictionary<string, object>();
			parameters.Add("fb_content_id", productToBuy.productID);
			parameters.Add("fb_content_type", productToBuy.productType.ToString());
			parameters.Add("fb_description", productToBuy.name);
			
			Singlet<FBManager>.Instance.LogAppEvent("fb_mobile_spent_credits", productToBuy.price, parameters);
		}
		
		productToBuy = null;
		isBusy = false;
	}
	#endregion

    /// <summary>
    /// Grants a purchased product by the prefix of its ProductID. Prefixes are tested in order,
    /// ignoring case under current-culture rules. productId only loads the product when nothing is
    /// pending; otherwise productToBuy is granted.
    /// </summary>
    public void ProcessPurchasedProduct(string productId = null, string receiptId = null, bool removeAds = true)
    {
		if(!IsProductValid(productId, StoreProductType.Product))
			return;

		if (Debug.isDebugBuild) Debug.Log("Processing productID: " + productToBuy.productID + " ItemValue: " + productToBuy.value);

		// now we need to find out what we just got and give it to the user
		if (productToBuy.value != 0)
		{
			// get the value and decide what we somehow just got
			if (productToBuy.productID.StartsWith("revive", System.StringComparison.CurrentCultureIgnoreCase))
			{
                // Buying revives also turns ads off before adding the purchased count, so 3
                // revives plus a value of 5 leaves 8. Flush then writes PlayerPrefs to storage.
                PreviewLabs.PlayerPrefs.SetBool("showAds", false);

				Singlet<GameState>.Instance.playerRevives += productToBuy.value;
                PreviewLabs.PlayerPrefs.Flush();

                NotificationCenter.DefaultCenter.PostNotification(this, "OnRevivesPurchaseComplete");
			}
			else if (productToBuy.productID.StartsWith("doubler", System.StringComparison.CurrentCultureIgnoreCase))
			{
                NotificationCenter.DefaultCenter.PostNotification(this, "OnDoublerPurchaseComplete");

				if(Debug.isDebugBuild) Debug.LogWarning("Buying doubler hasn't been implemented");
			}
			else if (productToBuy.productID.StartsWith("stars", System.StringComparison.CurrentCultureIgnoreCase))
			{
                Singlet<GameState>.Instance.gameStats.stars += productToBuy.value;

                PreviewLabs.PlayerPrefs.SetInt("stars", Singlet<GameState>.Instance.gameStats.stars);
                PreviewLabs.PlayerPrefs.Flush();

                NotificationCenter.DefaultCenter.PostNotification(this, "OnStarsPurchaseComplete");
			}
            else if(productToBuy.productID.StartsWith("player", System.StringComparison.CurrentCultureIgnoreCase) || productToBuy.productID.StartsWith("char", System.StringComparison.CurrentCultureIgnoreCase))
			{
				// PerformCharacterUnlock(string) looks the ID up only when productToBuy is null,
				// and it clears productToBuy and isBusy itself. Clearing first forces the
				// Characters lookup by this ID. Restoring afterwards keeps the product for the
				// analytics and the final reset below.
				ProductItem product = productToBuy;
				productToBuy = null;
				PerformCharacterUnlock(product.productID);
				productToBuy = product;
			}
			else if (productToBuy.productID.StartsWith("bundle", System.StringComparison.CurrentCultureIgnoreCase))
			{
                PreviewLabs.PlayerPrefs.SetBool("showAds", false);

                sql = SqlUtils.OpenDB();
                // Selects the included item and count of each bundle row whose CharacterLevel is
                // at or below the player's level. Rows with ItemIncluded other than 1 are skipped.
                SqliteDataReader reader = sql.ExecuteQuery("SELECT b.IncludedItem, b.IncludedCount FROM Products p LEFT JOIN Bundles b ON p.ItemID = b.ProductItemID WHERE b.ItemIncluded = 1 AND b.CharacterLevel <= " + Singlet<GameState>.Instance.characterLevel + " AND p.ProductID = '" + EscapeSql(productToBuy.productID) + "';");

                string itemIncluded = string.Empty;
                int itemCount = 0;

                if (Debug.isDebugBuild) Debug.Log("Items in the Bundle (Char Level: " + Singlet<GameState>.Instance.characterLevel + " productID: " + productToBuy.productID + ")");

                while (reader.Read())
                {
                    itemIncluded = reader.GetString(0);
                    itemCount = reader.GetInt32(1);

                    // Counts are added to the existing PlayerPrefs totals keyed by item name. A
                    // row (Shield, 3) with 2 already stored leaves 5.
                    PreviewLabs.PlayerPrefs.SetInt(itemIncluded, PreviewLabs.PlayerPrefs.GetInt(itemIncluded) + itemCount);

                    if (Debug.isDebugBuild) Debug.Log("item: " + itemIncluded + " count: " + itemCount);
                }

                reader.Close();
                reader = null;
                PreviewLabs.PlayerPrefs.Flush();

                Singlet<GameState>.Instance.gameStats.RefreshStars();
                
                NotificationCenter.DefaultCenter.PostNotification(this, "OnBundlePurchaseComplete");
			}
            else if (productToBuy.productID.StartsWith("removead", System.StringComparison.CurrentCultureIgnoreCase))
            {
                PreviewLabs.PlayerPrefs.SetBool("showAds", false);
                PreviewLabs.PlayerPrefs.Flush();

                NotificationCenter.DefaultCenter.PostNotification(this, "OnRemoveAdsPurchaseComplete");
            }
			else if (productToBuy.productID.StartsWith("stamina", System.StringComparison.CurrentCultureIgnoreCase))
			{
				RechargeStamina();

				NotificationCenter.DefaultCenter.PostNotification(this, "OnRechargeStaminaPurchaseComplete");
			}
			else
			{
                // An ID matching none of the earlier prefixes and none of the four below is
                // treated as the generic PowerUp type.
                ItemType itemType = ItemType.PowerUp;

				if (productToBuy.productID.StartsWith("shield", System.StringComparison.CurrentCultureIgnoreCase))
                    itemType = ItemType.Shield;
                else if (productToBuy.productID.StartsWith("magnet", System.StringComparison.CurrentCultureIgnoreCase))
                    itemType = ItemType.Magnet;
                else if (productToBuy.productID.StartsWith("multiplier", System.StringComparison.CurrentCultureIgnoreCase))
                    itemType = ItemType.Multiplier;
                else if (productToBuy.productID.StartsWith("speed", System.StringComparison.CurrentCultureIgnoreCase))
                    itemType = ItemType.Speed;

                string powerUpID = itemType.ToString();
                // The key is the enum name, so a product starting with magnet whose value is 5
                // adds 5 to the Magnet count.
                PreviewLabs.PlayerPrefs.SetInt(powerUpID, PreviewLabs.PlayerPrefs.GetInt(powerUpID) + productToBuy.value);
                PreviewLabs.PlayerPrefs.Flush();

                Hashtable properties = new Hashtable(1);
                properties.Add("itemId", productToBuy.itemID);

                NotificationCenter.DefaultCenter.PostNotification(this, "OnPowerupPurchaseComplete", properties);
			}

			// Analytics are sent only for real-money purchases. The store's localized price and
			// currency are used when ProcessPurchase captured metadata. Otherwise the database
			// price is sent, with USD for Kochava and no currency for the FBManager event.
			if(productToBuy.paymentType == PaymentType.Currency)
			{
				if (GameParameters.Instance.kochavaActive)
				{
					if(productToBuy.productMetadata != null)
					{
						Tracker.SendEvent(new KochavaEvent (KochavaEventType.Purchase) {
							name = productToBuy.name,
							currency = productToBuy.productMetadata.isoCurrencyCode,
							price = (float)productToBuy.productMetadata.localizedPrice,
							contentId = productToBuy.productID.ToString(),
							contentType = productToBuy.productType.ToString(),
							level = Singlet<GameState>.Instance.highestCompletedLevelID.ToString()
						});
					}
					else
					{
						Tracker.SendEvent(new KochavaEvent (KochavaEventType.Purchase) {
							name = productToBuy.name,
							currency = "USD",
							price = productToBuy.price,
							contentId = productToBuy.productID.ToString(),
							contentType = productToBuy.productType.ToString(),
							level = Singlet<GameState>.Instance.highestCompletedLevelID.ToString()
						});
					}
				}

				if(GameParameters.Instance.facebookAnalyticsActive)
				{
					if(productToBuy.productMetadata != null)
					{
						Singlet<FBManager>.Instance.LogPurchasedEvent(1, productToBuy.productType.ToString(), productToBuy.productID, (double)productToBuy.productMetadata.localizedPrice, productToBuy.productMetadata.isoCurrencyCode);

						if(Debug.isDebugBuild)
							Debug.Log(string.Format("submit to facebook - productType: {0} productID: {1} localizedPrice: {2} isoCurrencyCode: {3}", productToBuy.productType.ToString(), productToBuy.productID, productToBuy.productMetadata.localizedPrice, productToBuy.productMetadata.isoCurrencyCode));
					}
					else
					{
						Singlet<FBManager>.Instance.LogPurchasedEvent(1, productToBuy.productType.ToString(), productToBuy.productID, productToBuy.price, null);

						if(Debug.isDebugBuild)
							Debug.Log(string.Format("submit to facebook - productType: {0} productID: {1} localizedPrice: {2}", productToBuy.productType.ToString(), productToBuy.productID, productToBuy.price));
					}
				}
			}
		}
		else
		{
            // A product with value 0 is not granted. Only a debug error is logged, and the state
            // below is still reset.
            if (Debug.isDebugBuild) Debug.LogError("Product " + productToBuy.productID + " was purchased successfully but was not processed locally. Need to fix this ASAP.");
		}

		// Runs on every path past validation, ending the purchase.
		productToBuy = null;
		isBusy = false;
    }

	void RechargeStamina()
	{
		Singlet<StaminaManager>.Instance.SetPlayerStamina(Singlet<StaminaManager>.Instance.maxStamina);
	}

    /// <summary>
    /// Deducts the price from the matching local balance and returns true for a local payment.
    /// Prices are floored, so 149.9 costs 149. Real-money products return false and go to BuyItem
    /// instead, so OnConfirmWindowClose grants nothing for them. Types outside the switch count as
    /// paid and cost nothing.
    /// </summary>
    public bool PayForProduct()
    {
        bool isLocalPayment = true;

        if (productToBuy == null) return false;

        switch (productToBuy.paymentType)
        {
            case PaymentType.Star:
                Singlet<GameState>.Instance.gameStats.stars -= Mathf.FloorToInt(productToBuy.price);

                // Stars are mirrored to PlayerPrefs here without a Flush, while revives are
                // changed only on GameState.
                PreviewLabs.PlayerPrefs.SetInt("stars", Singlet<GameState>.Instance.gameStats.stars);
                break;

            case PaymentType.Revive:
                Singlet<GameState>.Instance.playerRevives -= Mathf.FloorToInt(productToBuy.price);
                break;

            case PaymentType.Currency:
                isLocalPayment = false;

                BuyItem(productToBuy.productID);

                break;

            default:
                break;
        }

        return isLocalPayment;
    }

    /// <summary>
    /// Finds a product's database row from its ID prefix and records a transaction for it.
    /// Products-table prefixes get ItemTypeID 1 with PaymentTypeID fixed at 2. Player or char
    /// prefixes read Characters and get ItemTypeID 3. Other prefixes record nothing and clear
    /// isBusy. TransactionTypeID is 2 when isUpgrade is true, else 1.
    /// </summary>
    public void SaveTransaction(string productId, string transactionId = null, string receipt = null, float amountPaid = -1, bool isUpgrade = false)
    {
        int transactionType = isUpgrade ? 2 : 1;
        int paymentType = 0;
        int itemId = 0;
        int itemTypeId = 0;
        float price = 0;
        bool isValid = false;
        string getProductDetailsQuery = string.Empty;

        if (productId.StartsWith("revive", System.StringComparison.CurrentCultureIgnoreCase) || productId.StartsWith("bundle", System.StringComparison.CurrentCultureIgnoreCase) || productId.StartsWith("stars", System.StringComparison.CurrentCultureIgnoreCase) || productId.StartsWith("doubler", System.StringComparison.CurrentCultureIgnoreCase) || productId.StartsWith("stamina", System.StringComparison.CurrentCultureIgnoreCase) || productId.StartsWith("removead", System.StringComparison.CurrentCultureIgnoreCase))
        {
            getProductDetailsQuery = "SELECT ItemID, ItemPrice, 2 AS PaymentTypeID FROM Products WHERE ProductID = '" + EscapeSql(productId) + "'";
            itemTypeId = 1;
        }
        else if (productId.StartsWith("player", System.StringComparison.CurrentCultureIgnoreCase) || productId.StartsWith("char", System.StringComparison.CurrentCultureIgnoreCase))
        {
            getProductDetailsQuery = "SELECT CharacterID, CharacterPrice, PaymentTypeID FROM Characters WHERE Character = '" + EscapeSql(productId) + "'";
            itemTypeId = 3;
        }
        else
        {
            isBusy = false;
            return;
        }

        sql = SqlUtils.OpenDB();
        SqliteDataReader reader = sql.ExecuteQuery(getProductDetailsQuery);

        if (reader.Read())
        {
            isValid = true;

            itemId = reader.GetInt32(0);
            price = reader.GetFloat(1);
            paymentType = reader.GetInt32(2);
        }

        reader.Close();
        reader = null;

        // A non-negative amountPaid overrides the database price. The default of -1 keeps that
        // price, and 0 records a free transaction.
        if (amountPaid >= 0)
            price = amountPaid;

        // Nothing is inserted when no row was found. The null reference selects the shorter
        // INSERT, and the transaction ID fills the Receipt column.
        if(isValid)
            SaveTransaction(transactionId, transactionType, itemTypeId, paymentType, itemId, price, null, receipt);

        SqlUtils.CloseDB();
    }

    /// <summary>
    /// Inserts one Transactions row, opening and closing its own connection. RestoreRefReceipt is
    /// written only when a reference is given. String values pass through EscapeSql, and numbers
    /// are formatted straight into the statement.
    /// </summary>
    public void SaveTransaction(string transactionID, int transactionTypeID, int itemTypeID, int paymentTypeID,int itemID, float amountPaid, string restoreRefReceiptNo = null, string receipt = null)
    {
        sql = SqlUtils.OpenDB();
        string insertSQL = "";

        if (!string.IsNullOrEmpty(restoreRefReceiptNo))
            insertSQL = string.Format("INSERT INTO Transactions (Receipt, TransactionTypeID, ItemTypeID, PaymentTypeID, ItemID, AmountPaid, RestoreRefReceipt) VALUES ('{0}',{1},{2},{3},{4},{5},'{6}')", EscapeSql(transactionID), transactionTypeID, itemTypeID, paymentTypeID, itemID, amountPaid, EscapeSql(restoreRefReceiptNo) );
        else
            insertSQL = string.Format("INSERT INTO Transactions (Receipt, TransactionTypeID, ItemTypeID, PaymentTypeID, ItemID, AmountPaid) VALUES ('{0}',{1},{2},{3},{4},{5})", EscapeSql(transactionID), transactionTypeID, itemTypeID, paymentTypeID, itemID, amountPaid );

        if(Debug.isDebugBuild)
            Debug.Log(insertSQL);

        sql.ExecuteNonQuery(insertSQL);
        SqlUtils.CloseDB();
    }

	#region Utilities

	/// <summary>
	/// Doubles single quotes so text can sit inside a quoted SQL literal: it's becomes it''s. Null
	/// stays null, which concatenation and string.Format then treat as empty.
	/// </summary>
	private static string EscapeSql(string value)
	{
		return value == null ? null : value.Replace("'", "''");
	}

	/// <summary>
	/// Loads a ProductItem by numeric ID from the table matching productType, or returns null for
	/// an unknown type or a missing row. Names come from a language-specific column: systemLanguage
	/// pt-BR selects ItemName_pt_BR, while the default en uses ItemName.
	/// </summary>
	public ProductItem GetProductDetails(int itemId, StoreProductType productType)
	{
        ProductItem item = null;
        string query = string.Empty;
        string devLanguage = PreviewLabs.PlayerPrefs.GetString("systemLanguage", "en");
        
        if (devLanguage == "en")
        {
            devLanguage = string.Empty;
        }
        else
        {
            devLanguage = "_" + devLanguage.Replace('-', '_');
        }

        if (productType == StoreProductType.Product)
        {
			// The sale price replaces the list price when ItemOnSale is 1. Only this query returns
			// a seventh column, AltProductID1.
			query = "SELECT ItemID, ProductID, ItemName" + devLanguage + ", (CASE WHEN ItemOnSale = 1 THEN ItemSalePrice ELSE ItemPrice END) AS ItemPrice, ItemValue, PaymentTypeID, AltProductID1 FROM Products WHERE ItemID = " + itemId;
        }
        else if (productType == StoreProductType.Upgrade)
        {
            // Finds only active upgrades. ProductID is always empty and UpgradeName is not
            // localized.
            query = "SELECT UpgradeID, '' AS ProductID, UpgradeName, UpgradePrice, UpgradeValue, PaymentTypeID FROM Upgrades WHERE UpgradeActive = 1 AND UpgradeID = " + itemId;
        }
        else if (productType == StoreProductType.Character)
        {
            // ItemValue is fixed at 0 for characters.
            query = "SELECT CharacterID, Character, CharacterName" + devLanguage + ", CharacterPrice, 0 AS ItemValue, PaymentTypeID FROM Characters WHERE CharacterID = " + itemId;
        }
        else
        {
            return null;
        }

        sql = SqlUtils.OpenDB();
        SqliteDataReader reader = sql.ExecuteQuery(query);

        if (reader.Read())
        {
            item = new ProductItem();

            item.itemID = reader.GetInt32(0);
			item.productID = reader.GetString(1);
            item.name = reader.GetString(2);
            item.price = reader.GetFloat(3);
            item.value = reader.GetInt32(4);
            item.paymentType = (PaymentType)reader.GetInt32(5);
			item.productType = productType;

            // With no seventh column, or NULL in it, altProductID1 falls back to productID.
            if(reader.FieldCount > 6 && !reader.IsDBNull(6))
            {
                item.altProductID1 = reader.GetString(6);
            }
            else
            {
                item.altProductID1 = item.productID;
            }
        }

        reader.Close();
        reader = null;

        return item;
	}

    /// <summary>
    /// Same as the ID overload but matches ProductID or the Character key. It has no Upgrade
    /// branch, so upgrades give null.
    /// </summary>
    public ProductItem GetProductDetails(string productId, StoreProductType productType)
    {
        ProductItem item = null;
        string query = string.Empty;
        string devLanguage = PreviewLabs.PlayerPrefs.GetString("systemLanguage", "en");

        if (devLanguage == "en")
        {
            devLanguage = string.Empty;
        }
        else
        {
            devLanguage = "_" + devLanguage.Replace('-', '_');
        }

        if (productType == StoreProductType.Product)
        {
            query = "SELECT ItemID, ProductID, ItemName" + devLanguage + ", (CASE WHEN ItemOnSale = 1 THEN ItemSalePrice ELSE ItemPrice END) AS ItemPrice, ItemValue, PaymentTypeID, AltProductID1 FROM Products WHERE ProductID = '" + EscapeSql(productId) + "'";
        }
        else if (productType == StoreProductType.Character)
        {
			query = "SELECT CharacterID, Character, CharacterName" + devLanguage + ", CharacterPrice, 0 AS ItemValue, PaymentTypeID  FROM Characters WHERE Character = '" + EscapeSql(productId) + "'";
        }
        else
        {
            return null;
        }

        sql = SqlUtils.OpenDB();
        SqliteDataReader reader = sql.ExecuteQuery(query);

        if (reader.Read())
        {
            item = new ProductItem();

            item.itemID = reader.GetInt32(0);
			item.productID = reader.GetString(1);
            item.name = reader.GetString(2);
            item.price = reader.GetFloat(3);
            item.value = reader.GetInt32(4);
            item.paymentType = (PaymentType)reader.GetInt32(5);
			item.productType = productType;

            if (reader.FieldCount > 6 && !reader.IsDBNull(6))
            {
                item.altProductID1 = reader.GetString(6);
            }
            else
            {
                item.altProductID1 = item.productID;
            }
        }

        reader.Close();
        reader = null;

        return item;
    }

    /// <summary>
    /// Makes sure productToBuy is set. A pending product wins regardless of productId; otherwise
    /// the product is loaded from productId. An empty ID or a missing row clears isBusy and returns
    /// false.
    /// </summary>
    public bool IsProductValid(string productId, StoreProductType prodType)
	{
		if(productToBuy == null)
		{
			if(string.IsNullOrEmpty(productId))
			{
				isBusy = false;
				return false;
			}
			else
			{
				productToBuy = GetProductDetails(productId, prodType);

				if(productToBuy == null)
				{
					isBusy = false;
					return false;
				}
			}
		}

		return true;
	}

	/// <summary>
	/// Numeric variant in which IDs at or below 0 count as missing. That is why the grant helpers'
	/// default of 0 succeeds only when a product is pending.
	/// </summary>
	public bool IsProductValid(int itemId, StoreProductType prodType)
	{
		if(productToBuy == null)
		{
			if(itemId <= 0)
			{
				isBusy = false;
				return false;
			}
			else
			{
				productToBuy = GetProductDetails(itemId, prodType);

				if(productToBuy == null)
				{
					isBusy = false;
					return false;
				}
			}
		}

		return true;
	}
	#endregion
}
