/*
 * Fills one store upgrade row from SQLite: a localized description, the price with a currency
 * icon, and a meter whose filled slots count rows of the same name marked Upgraded. Awake caches
 * each meter slot's authored sprite so Init can restore it after blanking, so Init relies on Awake
 * having run first. OnClick sends analytics and asks the Store to apply the upgrade. PlayUpgradeFx
 * spawns a star effect on the newest filled slot.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;
using UnityEngine.UI;

using DarkTonic.MasterAudio;

public class UIUpgradeItem : UIStoreItem 
{
	public Sprite[]  currencySprites;
	public Text 	description;
	public Text 	priceText;
	public Image 	currencyImage;
	public Image[] 	meter;
 	public Sprite meterEmpty;	

	string 			upgradeName       		= String.Empty;
	EventSounds 	buttonSounds;
	Sprite[] 		originalMeterSprite;
	int 			upgradeCount;

	void Awake()
	{
		// These authored sprites are what Init puts back into filled slots after other slots were
		// set to meterEmpty.
		originalMeterSprite = new Sprite[meter.Length];
		for ( int i = 0; i < meter.Length; i++ ) 
		{
			originalMeterSprite[i] = meter[i].sprite;
		}
	}

	public override bool Init( int id ) 
	{
		itemId = id;
		return Init();
	}

	public override bool Init()
	{	
		// English reads the base description column; other languages read a suffixed column, e.g.
		// "pt-BR" gives UpgradeDesc_pt_BR.
		string systemLanguage = PreviewLabs.PlayerPrefs.GetString( "systemLanguage", "en" );
		if( systemLanguage == "en" ) {
			systemLanguage = String.Empty;
		}
		else {
			systemLanguage = "_" + Regex.Replace( systemLanguage, "[^A-Za-z0-9]", "_" );
		}


		SQLite db = SqlUtils.OpenDB();

		SqliteDataReader dr 
		= db.ExecuteQuery
		( 
		     "SELECT UpgradeName , UpgradeDesc" + systemLanguage + " , UpgradePrice , UpgradeImage , PaymentTypeID FROM Upgrades WHERE UpgradeID = " + itemId 
		);

		if ( dr.Read() ) 
		{
			upgradeName = dr.GetString(0);
			// Doubling single quotes keeps the name a valid SQL literal. The count sets how many
			// meter slots show as filled.
			upgradeCount = db.ExecuteScalar( "SELECT COUNT(UpgradeID) FROM Upgrades WHERE Upgraded = 1 AND UpgradeName = '" + upgradeName.Replace( "'", "''" ) + "'" );

			description.text = dr.GetString(1);

			if( !dr.IsDBNull(3) )
			{
				SetItemImage( dr.GetString(3) );
			}

			int paymentTypeIndex = dr.GetInt32(4);
			// A payment type with no matching sprite hides the icon and centers the price.
			if ( currencySprites.Length > paymentTypeIndex ) {
				currencyImage.gameObject.SetActive( true );
				currencyImage.sprite = currencySprites[paymentTypeIndex];
				priceText.alignment = TextAnchor.MiddleLeft;
			}
			else {
				currencyImage.gameObject.SetActive( false );
				priceText.alignment = TextAnchor.MiddleCenter;
			}

			int itemPrice = dr.GetInt32(2);

			// A negative price marks the upgrade as maxed: the price shows "MAX", the button is
			// dimmed to half alpha and its sounds are turned off.
			if ( itemPrice >= 0 ) 
			{
				priceText.text = itemPrice.ToString( "N0", CultureInfo.CurrentCulture ); 
				button.interactable = true;
				button.GetComponent<Image>().color = Color.white;
				if ( buttonSounds == null ) {
					buttonSounds = button.GetComponent<EventSounds>();
				}
				if ( buttonSounds != null ) {
					buttonSounds.enabled = true;
				}
				// upgradeCount must not exceed meter.Length; e.g. 2 of 5 fills slots 0–1 and
				// empties slots 2–4.
				for ( int i = 0; i < upgradeCount; i++ ) 
				{
					meter[i].sprite = originalMeterSprite[i];
				}
				for ( int i = upgradeCount; i < meter.Length; i++ ) 
				{
					meter[i].sprite = meterEmpty;
				}
			} 
			else 
			{
				priceText.text = "MAX";
				button.interactable = false;
				button.GetComponent<Image>().color = new Color(1,1,1,0.5f);
				if ( buttonSounds == null ) {
					buttonSounds = button.GetComponent<EventSounds>();
				}
				if ( buttonSounds != null ) {
					buttonSounds.enabled = false;
				}
			}
		}

		dr.Close();
		dr = null;

		return true;
	}

	public void OnClick()
	{
		if( GameParameters.Instance.flurryActive )
		{
			Dictionary<string, string> articleParams = new Dictionary<string, string>();

			articleParams.Add("ItemID", itemId.ToString());	
			articleParams.Add("Item", upgradeName);
			articleParams.Add("Description", description.text);

			NerdFlurry.Instance.LogEvent( "Upgrade_Item", articleParams, false );
		}

		if(GameParameters.Instance.facebookAnalyticsActive)
		{
			var parameters = new Dictionary<string, object>();
			parameters.Add("fb_content_id",itemId);
			parameters.Add("fb_content_type",upgradeName);
			parameters.Add("fb_description",description.text);
			
			Singlet<FBManager>.Instance.LogAppEvent("upgrade_item",1.0f,parameters);
		}
		if(Debug.isDebugBuild)
			Debug.Log("Upgraded: "+itemId);

		Singlet<Store>.Instance.UpgradeItem(itemId);

	}

	public void PlayUpgradeFx () {
		// With no filled slot there is nothing to attach the effect to.
		if ( upgradeCount == 0 ) {
			return;
		}
		GameObject starFX = (GameObject) GameObject.Instantiate( Resources.Load( "FX/starSplashFX" ) );
		starFX.layer = Layers.UI;

		Transform starFXTran = starFX.transform;
		
		// The effect is parented to the last filled slot, moved half its width and height toward
		// its lower-left corner, at z -10.
		RectTransform meterRect = meter[upgradeCount-1].rectTransform;
		starFXTran.SetParent( meterRect, false );
		
		Rect dim = meterRect.rect;
		starFXTran.localPosition = new Vector3( -dim.width/2.0f, -dim.height/2.0f, -10 );
		starFXTran.localScale = Vector3.one;
	}
}
