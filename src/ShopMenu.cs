/*
 * Builds a scrollable shop list in a window sized to the screen: upgrade rows from the Upgrades
 * table, then product rows from Products, each a prefab placed under the scroll view. A running
 * startY cursor lays titles and rows out from top to bottom, and its final value sets how far the
 * list can scroll. Row colliders go off while a buy or update is in progress. They come back on
 * for rows inside the window after a completion or cancel notification, or one second after the
 * menu is enabled.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Mono.Data.Sqlite;
using System.Data;

public class ShopMenu : MonoBehaviour {
	public BorderedQuad window;
	public float windowMinWidth;
	public Transform scrollView;
	public Transform scrollViewMask;
	public Transform shopTitle;
	public Transform upgradeTitle;
	public Transform hangingButtons;
	public Camera uiCam;
	public MenuTouchControls touchControls;
	public List<Transform> itemList = new List<Transform>();
	private float yOffset = 0.55f;

	private UISwipe scrollSwipe;
	private Vector2 windowHalf;
	private float startY;
	private Bounds windowBounds;
	private SQLite sql;

	private void Awake () {
		if (window == null)
			window = GetComponent<BorderedQuad> ();

		if (scrollView == null)
			scrollView = transform;

		scrollSwipe = scrollView.GetComponent<UISwipe>();

		if (uiCam == null) uiCam = GameObject.FindGameObjectWithTag("UICamera").GetComponent<Camera>();

		NotificationCenter.DefaultCenter.AddObserver(this, "OnItemUpgradeComplete");
		NotificationCenter.DefaultCenter.AddObserver(this, "OnBuyItem");
		NotificationCenter.DefaultCenter.AddObserver(this, "OnUpdateItem");
		NotificationCenter.DefaultCenter.AddObserver(this, "OnStarsPurchaseComplete");
		NotificationCenter.DefaultCenter.AddObserver(this, "OnRevivesPurchaseComplete");
		NotificationCenter.DefaultCenter.AddObserver(this, "TransactionCancelled");

		if (!Store.Instance.isInited)
			Store.Instance.Init();

		Populate();
	}
	
	private void OnEnable(){
		if(scrollSwipe != null)
			scrollSwipe.Moving += HandleMoving;
		
		StartCoroutine("ActivateItemsWithDelay");
	}

	void HandleMoving ()
	{
		ActivateItems(windowBounds.min.y,windowBounds.max.y);
	}

	private void OnDisable(){
		scrollSwipe.Moving -= HandleMoving;
		
		if(sql != null){
			sql.CloseSqlConnection();
			sql = null;
		}
	}

	private void ActivateItems(float minBound,float maxBound){
		
		for(int i = 0; i < itemList.Count; i++){
			Vector3 p = itemList[i].position;
			
			// A row's collider is enabled only if its y lies strictly between the window bottom
			// plus 0.7 and the window top plus 0.2. Rows outside that band are left as they are
			// and are never switched off here.
			if(p.y < maxBound + 0.2f && p.y > minBound + 0.7f){
				itemList[i].GetComponent<Collider>().enabled = true;
			}
		}
	}

	void Populate () {
		Transform t = window.transform;

		window.width = ScreenSpace.GetWorldWidth() - 1;
		window.height = ScreenSpace.GetWorldHeight() - 1.7f;

		// Check min sizes
		if (window.width < windowMinWidth) window.width = windowMinWidth;
		window.Apply();

		windowHalf.x = window.width / 2f;
		windowHalf.y = window.height / 2f;

		// The window drops so its top edge sits 0.8 below the parent's origin, and windowBounds is
		// taken after this move so ActivateItems compares against the final world position.
		t.localPosition = new Vector3(0, -windowHalf.y - 0.8f, t.localPosition.z);
		windowBounds = new Bounds(window.transform.position,new Vector3(window.width, window.height, 0));
		
		BoxCollider collider = t.GetComponent<BoxCollider>();
		collider.size = new Vector3(window.width, window.height, .5f);

		// With a window height of 8, startY starts at 4 - 0.55 = 3.45. The upgrade title sits
		// there and rows begin at 3.25, each row stepping 0.8 down.
		startY = (windowHalf.y - yOffset);

		scrollSwipe.minY = 0f;

		// Connect to the Database
		sql = SqlUtils.OpenDB ();

		upgradeTitle.localPosition = new Vector3 (0f, startY, upgradeTitle.localPosition.z);
		startY -= 0.2f;
		
		SqliteDataReader getProducts = sql.ExecuteQuery ("SELECT DISTINCT UpgradeName FROM Upgrades WHERE UpgradeActive = 1 AND UpgradeCharacterLevel <= " + GameState.Instance.characterLevel);
		while (getProducts.Read ()) {
			// For each distinct name, this picks the one unbought tier with the lowest
			// UpgradeValue. Doubling single quotes keeps a name containing an apostrophe inside
			// the SQL literal. A name with every tier bought adds no row and no step.
			SqliteDataReader getUpgrades = sql.ExecuteQuery ("SELECT UpgradeID, UpgradePrefab FROM Upgrades WHERE UpgradeName = '" + getProducts.GetString (0).Replace ("'", "''") + "' AND UpgradeActive = 1 AND Upgraded = 0 AND UpgradeCharacterLevel <= " + GameState.Instance.characterLevel + " ORDER BY UpgradeValue LIMIT 1");

			if(getUpgrades.Read()) {
				if (Debug.isDebugBuild)
					Debug.Log("UpgradeID: " + getUpgrades.GetInt32(0) + " UpgradePrefab: " + getUpgrades.GetString(1));

				InstantiatePrefab(getUpgrades.GetInt32(0), getUpgrades.GetString(1));
				startY -= .8f;
			}
			
			getUpgrades.Close();
			getUpgrades = null;
		}
		getProducts.Close();
		getProducts = null;

		// Products
		startY -= 0.5f;

		shopTitle.localPosition = new Vector3 (0f, startY, shopTitle.localPosition.z);
		startY -= 0.2f;

		SqliteDataReader getItems = sql.ExecuteQuery ("SELECT ItemID, ItemPrefab FROM Products WHERE ItemActive = 1 ORDER BY ItemOrder");
		while (getItems.Read()) {
			InstantiatePrefab(getItems.GetInt16 (0), getItems.GetString (1), true);
			startY += -0.8f;
		}	
		getItems.Close();
		getItems = null;
		
		// Close the Connection
		sql.CloseSqlConnection();
		sql = null;
		
		scrollViewMask.localScale = new Vector3(window.width - 0.2f, window.height - 0.12f, 1f);

		// In the height-8 example, two upgrades and three products leave startY at -1.45, so maxY
		// = 1.45 - 4 + 0.2 = -2.35.
		scrollSwipe.maxY = -startY - windowHalf.y + 0.2f;
		
		hangingButtons.localPosition = t.localPosition - new Vector3(0f, windowHalf.y, 0f);
	}

	/// <summary>
	/// The row goes into itemList, which every collider toggle walks. The prefab root under
	/// Resources/UI needs a UIUpgradeItem for upgrades or a UIBuyItem for products.
	/// </summary>
	private Transform InstantiatePrefab(int id, string prefab, bool isProduct = false){
		Transform newItem = Instantiate(Resources.Load<Transform>("UI/" + prefab)) as Transform;
		newItem.parent = scrollView;
		newItem.localPosition = new Vector3(0f, startY, 0f);
		newItem.localRotation = Quaternion.identity;
		itemList.Add(newItem);

		if(isProduct){
			newItem.GetComponent<UIBuyItem>().Init(id);
		}else{
			newItem.GetComponent<UIUpgradeItem>().Init(id);
		}
		return newItem;
	}
	
	/// <summary>
	/// Every row is destroyed and the list rebuilt, so a bought tier is replaced by the next
	/// unbought one or vanishes. The list is cleared first because Populate only appends.
	/// </summary>
	void OnItemUpgradeComplete () {
		foreach (Transform child in itemList)
			Destroy(child.gameObject);
		itemList.Clear() ;
		
		Populate();

		DarkTonic.MasterAudio.MasterAudio.FadePlaylistToVolume(1,1);
		
		ActivateItems(windowBounds.min.y,windowBounds.max.y);
	}
	
	IEnumerator ActivateItemsWithDelay(){
		DisableItems();
		
		yield return Yielders.Get(1.0f);

		ActivateItems(windowBounds.min.y,windowBounds.max.y);
	}

	public void DisableItems(){
		for(int i = 0; i < itemList.Count; i++){
			itemList[i].GetComponent<Collider>().enabled = false;
		}
	}
	
	/// <summary>
	/// Buying or updating blocks further taps and fades the playlist out; the completion and cancel
	/// handlers below restore full volume and reopen visible rows.
	/// </summary>
	void OnBuyItem(){
		DisableItems();

		DarkTonic.MasterAudio.MasterAudio.FadePlaylistToVolume(0,1);
	}
	
	void OnUpdateItem(){
		DisableItems();

		DarkTonic.MasterAudio.MasterAudio.FadePlaylistToVolume(0,0.5f);
	}
	
	void OnStarsPurchaseComplete(){
		DarkTonic.MasterAudio.MasterAudio.FadePlaylistToVolume(1,1);
		ActivateItems(windowBounds.min.y,windowBounds.max.y);
	}

	void TransactionCancelled(){
		DarkTonic.MasterAudio.MasterAudio.FadePlaylistToVolume(1,1);
		ActivateItems(windowBounds.min.y,windowBounds.max.y);
	}
	
	void OnRevivesPurchaseComplete(){
		DarkTonic.MasterAudio.MasterAudio.FadePlaylistToVolume(1,1);
		ActivateItems(windowBounds.min.y,windowBounds.max.y);
	}
}
