/*
 * Builds a scrolling shop list under content from SQLite rows for one of three product types:
 * upgrades, powerups or store products. Populate clears the old children, queries the tables,
 * creates each row's prefab at a tracked sibling index and records bookmarks that map keys to
 * child indices. GoToBookmark and GoToItem then scroll content to those children. Purchase and
 * upgrade notifications either update one existing row after a 0.6 s Invoke or rebuild the whole
 * list. The database opened by Populate is closed again in OnDisable.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

using DarkTonic.MasterAudio;

using Mono.Data.Sqlite;
using PreviewLabs;

public class StoreMenu : Singlet<StoreMenu>
{
    public RectTransform content;
    public RectTransform shopMessage;
    public bool populated = false;

    public StoreProductType listItemType;
    /// <summary>
    /// Together with populated, this records which list is built, so Populate can skip work when
    /// the same type is asked for again.
    /// </summary>
    private StoreProductType populatedItemType;
    public LocalizedString titleStringKey;
    private Dictionary<StoreProductType, string> titleStringKeys;

    private bool inited;

    /// <summary>
    /// Holds only the items whose Init succeeded, in the order they were created.
    /// </summary>
    public List<UIStoreItem> itemList = new List<UIStoreItem> ();
    /// <summary>
    /// Maps a prefab name or an item id string to the child index of content to scroll to.
    /// </summary>
    private Dictionary<string, int> bookmarks = new Dictionary<string, int> ();
    /// <summary>
    /// The next child slot under content. Each InstantiatePrefab uses it and then advances it.
    /// </summary>
    private int siblingIndex = 0;

    private SQLite sql;

    private IEnumerator goToChildCoroutine;
    /// <summary>
    /// Set just before a delayed Invoke and read when it fires, so a second event within 0.6 s
    /// retargets the pending effect.
    /// </summary>
    private UIUpgradeItem recentlyUpgradedItem;
    private UIStoreItem recentlyBoughtItem;

    /// <summary>
    /// Builds the type-to-title table once. StoreProductType.None has no entry, so it never changes
    /// the title.
    /// </summary>
    private void Init ()
    {
        if (!inited) {
            titleStringKeys = new Dictionary<StoreProductType, string> ();
            titleStringKeys.Add (StoreProductType.Upgrade, "UPGRADES");
            titleStringKeys.Add (StoreProductType.Product, "STORE");
            titleStringKeys.Add (StoreProductType.Powerup, "ITEMS");
            inited = true;
        }
    }

    void OnEnable ()
    {
        // Populate reads Store.isInited and its product ids, so the store must be initialised
        // before the list is built.
        if (!Singlet<Store>.Instance.isInited) {
            Singlet<Store>.Instance.Init ();
        }

        Populate ();
    }

    void Start ()
    {
        // Observers are registered by method name, so renaming any handler below silently stops it
        // from receiving its notification.
        NotificationCenter.DefaultCenter.AddObserver (this, "OnItemUpgradeComplete");
        NotificationCenter.DefaultCenter.AddObserver (this, "OnStarsPurchaseComplete");
        NotificationCenter.DefaultCenter.AddObserver (this, "OnRevivesPurchaseComplete");
        NotificationCenter.DefaultCenter.AddObserver (this, "OnBundlePurchaseComplete");
        NotificationCenter.DefaultCenter.AddObserver (this, "OnDoublerPurchaseComplete");
        NotificationCenter.DefaultCenter.AddObserver (this, "OnPowerupPurchaseComplete");
        NotificationCenter.DefaultCenter.AddObserver (this, "OnRemoveAdsPurchaseComplete");
        NotificationCenter.DefaultCenter.AddObserver (this, "OnRechargeStaminaPurchaseComplete");
    }

    void OnDisable ()
    {
        // Closes the database that Populate opens on every rebuild.
        SqlUtils.CloseDB (true);
    }

    /// <summary>
    /// Only ever turns buttons on. Items outside the band stay as DisableItems left them. Example:
    /// minBound 0 and maxBound 5 enable items whose y is strictly between 0.7 and 5.2.
    /// </summary>
    private void ActivateItems (float minBound, float maxBound)
    {
        for (int i = 0; i < itemList.Count; i++) {
            Vector3 pos = itemList[i].transform.position;
            if (pos.y < maxBound + 0.2f && pos.y > minBound + 0.7f) {
                itemList[i].button.interactable = true;
            }
        }
    }

    public void ShowItems (string itemTypeString)
    {
        // Check to see if these guys are valid enum types
        StoreProductType itemType;
        try {
            // Enum.Parse throws on unknown or empty text. The catch maps that to None, which
            // leaves the current list untouched.
            itemType = (StoreProductType) Enum.Parse (typeof(StoreProductType), itemTypeString);
        } catch {
            itemType = StoreProductType.None;
        }

        if (itemType != StoreProductType.None) {
            Populate (itemType);
        }
    }

    public void Populate (StoreProductType itemType)
    {
        listItemType = itemType;
        Populate ();
    }

    public void Populate (bool forceRepopulate = false)
    {
        // Returns early when the same type is already built. Callers pass true after a purchase so
        // that rows which are bought out or upgraded are rebuilt.
        if (populated && !forceRepopulate && populatedItemType == listItemType) {
            return;
        }
        Init ();

        if (itemList.Count != 0) {
            // RemoveAllItems also clears bookmarks. The following Clear covers the case where the
            // list was empty.
            RemoveAllItems ();
        }
        bookmarks.Clear ();

        siblingIndex = 0;

        sql = SqlUtils.OpenDB ();

        Debug.Log ("listItemType: " + listItemType.ToString ());
        // only show upgrades that haven't already been upgraded
        // Query the database and instantiate the store item
        String titleString;
        // A type without a title entry keeps whatever title was shown before.
        if (titleStringKeys.TryGetValue (listItemType, out titleString)) {
            titleStringKey.key = titleString;
            titleStringKey.RefreshText ();
        }

        if (listItemType == StoreProductType.Upgrade) {
            bookmarks.Add ("UpgradeItem", 0);
            // Upgrade rows start at child index 2. The bookmark "UpgradeItem" points at child 0,
            // the top of content.
            siblingIndex = 2;
            // First collects each active upgrade name unlocked at the current character level. A
            // nested reader is opened while this one is still reading.
            SqliteDataReader upgradesReader = sql.ExecuteQuery ("SELECT DISTINCT UpgradeName FROM Upgrades WHERE UpgradeActive = 1 AND UpgradeCharacterLevel <= " + Singlet<GameState>.Instance.characterLevel);
            while (upgradesReader.Read ()) {
                // For one name, this picks the not-yet-upgraded tier with the lowest UpgradeValue.
                // A name whose tiers are all upgraded yields no row and gets no item. Quotes in
                // the name are doubled to keep the SQL literal intact.
                SqliteDataReader upgradeReader = sql.ExecuteQuery ("SELECT UpgradeID, UpgradePrefab FROM Upgrades WHERE UpgradeName = '" + upgradesReader.GetString (0).Replace ("'", "''") + "' AND UpgradeActive = 1 AND Upgraded = 0 AND UpgradeCharacterLevel <= " + Singlet<GameState>.Instance.characterLevel + " ORDER BY UpgradeValue LIMIT 1");

                if (upgradeReader.Read ()) {
                    if (Debug.isDebugBuild) {
                        Debug.Log ("UpgradeID: " + upgradeReader.GetInt32 (0) + " UpgradePrefab: " + upgradeReader.GetString (1));
                    }
                    InstantiatePrefab (upgradeReader.GetInt32 (0), upgradeReader.GetString (1));
                }
                upgradeReader.Close ();
                upgradeReader = null;
            }
            upgradesReader.Close ();
            upgradesReader = null;
            shopMessage.gameObject.SetActive (false);
        } else if (listItemType == StoreProductType.Powerup) {
            bookmarks.Add ("PowerupItem", 0);
            // Siblings start at 0 here, so powerup rows also begin at child index 2.
            siblingIndex += 2;

            // Joins each powerup product to the upgrade whose name equals its description, filters
            // by character level and groups by upgrade name, giving one product per name in
            // ItemOrder.
            SqliteDataReader powerupReader = sql.ExecuteQuery ("SELECT p.ItemID, p.ItemPrefab, p.ItemLimitedCount FROM Products p LEFT JOIN Upgrades u ON p.ItemDescription = u.UpgradeName WHERE ItemPrefab = 'PowerupItem' AND ItemActive = 1 AND UpgradeCharacterLevel <= " + Singlet<GameState>.Instance.characterLevel + " GROUP BY UpgradeName ORDER BY ItemOrder");
            while (powerupReader.Read()) {
                int id = powerupReader.GetInt32(0);
                var prefab = powerupReader.GetString(1);
                int limit = powerupReader.GetInt32(2);

                // A limit of 0 means unlimited. Otherwise the row shows only while fewer
                // transactions exist than the limit. Example: with limit 3 and 3 matching
                // transactions, the row is hidden.
                if (limit == 0 || sql.ExecuteScalar("SELECT COUNT(ItemID) FROM Transactions WHERE ItemTypeID = 1 AND ItemID = " + id) < limit) {
                    InstantiatePrefab(id, prefab);
                }
            }
            powerupReader.Close();
            powerupReader = null;
            shopMessage.gameObject.SetActive(false);
        } else if (listItemType == StoreProductType.Product) {
            if (Singlet<Store>.Instance.isInited) {
                if (PreviewLabs.PlayerPrefs.GetBool ("showAds", true)) {
                    shopMessage.gameObject.SetActive (true);
                    shopMessage.GetComponent<UnityEngine.UI.Text> ().text = GameStrings.Get ("REMOVEADTEXT");
                } else {
                    shopMessage.gameObject.SetActive (false);
                }

                siblingIndex += 3;
                // With siblingIndex at 3, the shop message sits at child 2 and product rows start
                // at child 3.
                shopMessage.SetSiblingIndex (siblingIndex - 1);

                string prevPrefab = string.Empty;

                StringBuilder sb = new StringBuilder ();
                sb.Append ("SELECT ItemID, ItemPrefab, ItemLimitedCount, ProductID FROM Products WHERE ");

                string[] ids = Singlet<Store> .Instance.GetAllAvailiableProductIDs ();
                // Without store product ids, every active product is listed.
                if (ids == null || ids.Length == 0) {
                    sb.Append ("ItemActive = 1 ");
                } else {
                    // With ids {"a","b"}, the clause becomes (PaymentTypeID = 2 AND (ProductID IN
                    // ('a','b') OR AltProductID1 IN ('a','b'))) OR (active, non-paid, non-powerup
                    // products). Paid rows are therefore filtered by availability instead of
                    // ItemActive.
                    sb.Append ("(PaymentTypeID = 2 AND (ProductID IN (");
                    for (int i = 0; i < ids.Length; i++) {
                        if (i > 0) {
                            sb.Append (",");
                        }
                        sb.Append ("'");
                        sb.Append (ids[i] == null ? ids[i] : ids[i].Replace ("'", "''"));
                        sb.Append ("'");
                    }

                    sb.Append (") OR AltProductID1 IN (");
                    for (int i = 0; i < ids.Length; i++) {
                        if (i > 0) {
                            sb.Append (",");
                        }
                        sb.Append ("'");
                        sb.Append (ids[i] == null ? ids[i] : ids[i].Replace ("'", "''"));
                        sb.Append ("'");
                    }
                    sb.Append ("))) OR (PaymentTypeID != 2 AND ItemActive = 1 AND ItemPrefab != 'PowerupItem') ");
                }

                sb.Append ("ORDER BY ItemOrder");
                if (Debug.isDebugBuild) {
                    Debug.Log (sb.ToString ());
                }

                SqliteDataReader premiumReader = sql.ExecuteQuery (sb.ToString ());
                while (premiumReader.Read ()) {
                    int id = premiumReader.GetInt32 (0);
                    var prefab = premiumReader.GetString (1);
                    int limit = premiumReader.GetInt32 (2);
                    var productId = premiumReader.GetString (3);
                    // Stamina products are hidden when stamina is unused or already full.
                    // Remove-ads products are hidden once ads are off. Both checks use
                    // case-insensitive prefixes.
                    if (productId.StartsWith("stamina", StringComparison.OrdinalIgnoreCase) && (!GameParameters.Instance.useStamina || Singlet<StaminaManager>.Instance.isStaminaFull)) {
                        continue;
                    }
                    if (productId.StartsWith("removead", StringComparison.OrdinalIgnoreCase) && !PreviewLabs.PlayerPrefs.GetBool("showAds", true)) {
                        continue;
                    }
                    if (limit == 0 || sql.ExecuteScalar ("SELECT COUNT(ItemID) FROM Transactions WHERE ItemTypeID = 1 AND ItemID = " + id) < limit) {
                        RectTransform instantiatedPrefab = InstantiatePrefab(id, prefab);
                        // InstantiatePrefab has already advanced siblingIndex, so siblingIndex - 1
                        // is this row's child index. Only the first row of each prefab is
                        // bookmarked.
                        if (prevPrefab != prefab && !bookmarks.ContainsKey(prefab)) {
                            bookmarks.Add (prefab, siblingIndex - 1);
                            prevPrefab = prefab;
                        }
                    }
                }
                premiumReader.Close ();
                premiumReader = null;
            } else {
                shopMessage.GetComponent<UnityEngine.UI.Text> ().text = "Connect to internet to see available items.";
            }

        }

        populated = true;
        populatedItemType = listItemType;
        // Scrolls back to the top after every rebuild.
        content.anchoredPosition = Vector2.zero;

        return;
    }

    RectTransform InstantiatePrefab (int id, string prefab)
    {
        // Prefabs are loaded from Resources under "UI/" plus the prefab name. Passing false to
        // SetParent keeps the prefab's local layout values rather than its world position.
        RectTransform instance = (RectTransform)UnityEngine.Object.Instantiate (Resources.Load<RectTransform> ("UI/" + prefab));
        instance.SetParent (content, false);
        instance.SetSiblingIndex (siblingIndex);

        UIStoreItem item = instance.GetComponent<UIStoreItem> ();
        // Item.Init decides whether the row is tracked and bookmarked. Dictionary.Add throws if
        // the same id string is already a bookmark.
        if (item.Init (id)) {
            itemList.Add (item);
            if (!(item is UIUpgradeItem)) {
                bookmarks.Add (id.ToString (), siblingIndex);
            }
        }
        // Advances even when Init fails, because that instance still occupies this child slot.
        siblingIndex++;
        return instance;
    }

    public void GoToBookmark (string bookmark)
    {
        // Treat bookmark as a comma-delimited bookmark in case we want to jump from content to content if one is missing.
        String[] temp = bookmark.Split (',');
        for (int i = 0; i < temp.Length; i++) {
            if (bookmarks.ContainsKey (temp[i])) {
                // Stops any earlier jump, so only the latest request moves content.
                if (goToChildCoroutine != null) {
                    StopCoroutine (goToChildCoroutine);
                }
                goToChildCoroutine = GoToChild (bookmarks[temp[i]]);
                StartCoroutine (goToChildCoroutine);
                break;
            }
        }
    }

    private IEnumerator GoToChild (int childIndex = 0)
    {
        // Wait a frame so that the new items have their correct position.
        yield return null;
        float posY = content.GetChild (childIndex).localPosition.y;
        if (Debug.isDebugBuild) {
            Debug.Log ("Found item: " + childIndex + " and moving content to: " + (-(posY + 10.0f)).ToString ());
        }
        // Example: a child at local y -250 puts the anchored y at 240.
        content.anchoredPosition = new Vector2 (content.anchoredPosition.x, -(posY + 10.0f));
    }

    /// <summary>
    /// An id of 0 matches the first item of type T. Unlike GoToChild, this sets y to the child's y
    /// plus 20 without negating it.
    /// </summary>
    public void GoToItem<T> (int id = 0) where T : UIStoreItem
    {
        for (int i = 0; i < itemList.Count; i++) {
            if (itemList[i] is T) {
                if (id == 0 || itemList[i].itemId == id) {
                    float posY = itemList[i].transform.localPosition.y;
                    content.anchoredPosition = new Vector2 (content.anchoredPosition.x, posY + 20.0f);
                    break;
                }
            }
        }
    }

    public void GoToItem (string prodId)
    {
        bool found = false;
        for (int i = 0; i < itemList.Count; i++) {
            if (itemList[i] is UIBuyItem) {
                if (Debug.isDebugBuild) {
                    Debug.Log ("Found UIBuyItem: " + itemList[i].itemId);
                }
                UIBuyItem item = (UIBuyItem)itemList[i];
                // An exact productID match is tried first. Only if none exists does the second
                // pass accept the first product whose id begins with prodId, compared ordinally.
                // If neither matches, content stays put.
                if (item.productID == prodId) {
                    float posY = itemList[i].transform.localPosition.y;
                    content.anchoredPosition = new Vector2 (content.anchoredPosition.x, posY + 20.0f);
                    if (Debug.isDebugBuild) {
                        Debug.Log ("Found item and moving content to: " + (posY + 20.0f).ToString ());
                    }
                    found = true;
                    break;
                }
            }
        }

        if (!found) {
            for (int i = 0; i < itemList.Count; i++) {
                if (itemList[i] is UIBuyItem && ((UIBuyItem)itemList[i]).productID.StartsWith (prodId, StringComparison.Ordinal)) {
                    float posY = itemList[i].transform.localPosition.y;
                    content.anchoredPosition = new Vector2 (content.anchoredPosition.x, posY + 20.0f);
                    found = true;
                    break;
                }
            }
        }
    }

    public void DisableItems ()
    {
        for (int i = 0; i < itemList.Count; i++) {
            itemList[i].button.interactable = false;
        }
    }

    public void CloseWindow ()
    {
        Singlet<MenuUIManager>.Instance.CloseShop ();
    }

    private void RemoveAllItems ()
    {
        foreach (UIStoreItem item in itemList) {
            // Object.Destroy takes effect at the end of the frame, so old rows are still children
            // while the new ones are placed.
            UnityEngine.Object.Destroy (item.gameObject);
        }
        itemList.Clear ();
        bookmarks.Clear ();
    }

    void OnItemUpgradeComplete (Notification notification = null)
    {
        // The payload's "itemId" is unboxed as int. A missing payload rebuilds the whole list,
        // while an unmatched id changes nothing.
        if (notification != null && notification.data.Contains ("itemId")) {

            foreach (UIStoreItem item in itemList) {
                if (item is UIUpgradeItem && item.itemId == (int)notification.data ["itemId"]) {
                        SQLite sql = SqlUtils.OpenDB ();

                        // Looks up the next unbought tier of the same upgrade name, with a
                        // non-negative price, ordered by character level then value. The row is
                        // then reused in place.
                        String sqlQuery = string.Format ("SELECT UpgradeID FROM Upgrades WHERE UpgradeName = (SELECT UpgradeName FROM Upgrades WHERE UpgradeID = {0}) AND UpgradeActive = 1 AND Upgraded = 0 AND UpgradePrice >= 0 ORDER BY UpgradeCharacterLevel, UpgradeValue", item.itemId);

                        SqliteDataReader upgradeReader = sql.ExecuteQuery (sqlQuery);

                        if (upgradeReader.Read ()) {
                            recentlyUpgradedItem = (UIUpgradeItem)item;
                            recentlyUpgradedItem.Init (upgradeReader.GetInt32 (0));
                            // The effect is delayed 0.6 s; a row with no further tier is shown
                            // as the rebuilt list shows it.
                            Invoke ("PlayUpgradeFX", 0.6f);
                        } else {
                            // No further tier exists, so the list is rebuilt to drop or replace
                            // this upgrade.
                            Populate (true);
                        }
                        upgradeReader.Close ();
                        upgradeReader = null;
                    break;
                }
            }
        }
        else {
            Populate (true);
        }

        // The fanfare plays on every path, including when nothing matched.
        MasterAudio.PlaySoundAndForget ("fanFare", 1f, null, 0f, "fanFare1");
    }

    void OnStarsPurchaseComplete ()
    {
        Populate (true);

        MasterAudio.PlaySoundAndForget ("fanFare", 1f, null, 0f, "fanFare1");
    }

    void OnBundlePurchaseComplete ()
    {
        Populate (true);

        MasterAudio.PlaySoundAndForget ("fanFare", 1f, null, 0f, "fanFare1");
    }

    void OnRevivesPurchaseComplete ()
    {
        Populate (true);

        MasterAudio.PlaySoundAndForget ("fanFare", 1f, null, 0f, "fanFare1");
    }

    void OnDoublerPurchaseComplete ()
    {
        Populate (true);

        MasterAudio.PlaySoundAndForget ("fanFare", 1f, null, 0f, "fanFare1");
    }

    void OnPowerupPurchaseComplete (Notification notification = null)
    {
        if (notification != null && notification.data.Contains ("itemId")) {

            foreach (UIStoreItem item in itemList) {
                // The count refresh is delayed 0.6 s, and only for the matching powerup row.
                // Without a payload, the list is rebuilt.
                if (item is UIPowerupItem && item.itemId == (int)notification.data ["itemId"]) {
                    recentlyBoughtItem = item;
                    Invoke ("UpdateHaveCount", 0.6f);
                    break;
                }
            }
        } else {
            Populate (true);
        }

        MasterAudio.PlaySoundAndForget ("fanFare", 1f, null, 0f, "fanFare1");
    }

    /// <summary>
    /// Invoked by name from OnItemUpgradeComplete, so its name must stay in step with that string.
    /// </summary>
    void PlayUpgradeFX ()
    {
        if (recentlyUpgradedItem != null) {
            recentlyUpgradedItem.PlayUpgradeFx ();
        }
    }

    /// <summary>
    /// Invoked by name after a powerup purchase. The cast holds because only UIPowerupItem rows are
    /// stored in recentlyBoughtItem.
    /// </summary>
    void UpdateHaveCount ()
    {
        if (recentlyBoughtItem != null) {
            ((UIPowerupItem)recentlyBoughtItem).UpdateHaveCount (true);
        }
    }

    void OnRemoveAdsPurchaseComplete ()
    {
        Populate (true);

        MasterAudio.PlaySoundAndForget ("fanFare", 1f, null, 0f, "fanFare1");
    }

    void OnRechargeStaminaPurchaseComplete ()
    {
        Populate (true);

        MasterAudio.PlaySoundAndForget ("fanFare", 1f, null, 0f, "fanFare1");
    }
}
