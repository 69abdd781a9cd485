/*
 * Holds the game's tunable settings as a ScriptableObject asset and shares one instance through a
 * static property. Assigning Instance also writes the internet check host and the update list URL
 * into the PreviewLabs PlayerPrefs store and flushes it. InitDefault loads the asset named
 * GameParameters from Resources; if there is none, it creates an instance with the field defaults
 * and stores version 0. Each value is a private serialized field set in the editor and read
 * through a get-only property, so code cannot change it at runtime. The platform-neutral
 * properties at the end return the google-prefixed fields.
 */
using UnityEngine;
using PreviewLabs;

[System.Serializable]
public class GameParameters : ScriptableObject {
	static GameParameters instance; //Singleton
	public static GameParameters Instance {
		get { return instance; }
		// Setting null only clears the reference. Any other value is copied to storage at once,
		// and updateListUrl is read through its getter, so the stored URL already ends with the
		// Android folder.
		set {
			instance = value;
			if(instance == null) return;
			PreviewLabs.PlayerPrefs.SetString("internetCheckHost", instance.internetCheckHost);
			PreviewLabs.PlayerPrefs.SetString("updateListUrl", instance.updateListUrl);
			PreviewLabs.PlayerPrefs.Flush();
		}
	}
	
	/// <summary>
	/// True whenever a non-null instance is held, by whichever path it was assigned.
	/// </summary>
	public static bool hasInstance { get {return instance != null;} }

	public static void InitDefault() {
		if(Debug.isDebugBuild) Debug.Log("GameParameters - getting default");
		// Assigning through Instance instead of the field runs the setter, so a loaded asset's
		// host and URL are written to storage.
		Instance = (GameParameters)Resources.Load("GameParameters", typeof(GameParameters));
		
		// Instance's getter just returns the field, so this check sees exactly what Resources.Load
		// produced.
		if(Instance == null) {
			if(Debug.isDebugBuild) Debug.Log("GameParameters - failed to get default - creating a new one.");
			Instance = ScriptableObject.CreateInstance<GameParameters>();
			// A created instance carries only the field defaults below; version 0 is stored under
			// the same key the helper reads as its cache version.
			PreviewLabs.PlayerPrefs.SetInt("GameParametersVersion", 0);
		}
	}
	
	/// <summary>
	/// Assigns the field directly and skips the setter, so nothing is written to storage on this
	/// path.
	/// </summary>
	static void HandleOnComplete(GameParameters obj) {
		instance = obj;
	}
	
	/// <summary>
	/// String defaults are kept unless the asset overrides them; the properties return the stored
	/// text unchanged.
	/// </summary>
	[SerializeField] string m_vungleAndroidAppId = "YOUR_VUNGLE_ANDROID_APP_ID";
	public string vungleAndroidAppId { get { return m_vungleAndroidAppId; } }
	
	[SerializeField] string m_vungleIOSAppId = "YOUR_VUNGLE_IOS_APP_ID";
	public string vungleIOSAppId { get { return m_vungleIOSAppId; } }

	[Header("Stamina Settings")]
	[SerializeField] bool m_useStamina;
	public bool useStamina { get { return m_useStamina; } }
	/// <summary>
	/// Defaults to true, unlike the other stamina switches.
	/// </summary>
	[SerializeField] bool m_staminaForNewLevelsOnly = true;
	public bool staminaForNewLevelsOnly { get { return m_staminaForNewLevelsOnly; } }
	[SerializeField] float m_staminaRechargeTime = 480; //Default - 8 minutes
	public float staminaRechargeTime { get { return m_staminaRechargeTime; } }
	[SerializeField] bool m_notifyWhenStaminaFull = false;
	public bool notifyWhenStaminaFull { get { return m_notifyWhenStaminaFull; } }

	[Header("Swipe Control Settings")]
	[Tooltip("Minimum time needed to recognize the gesture.")]
	[SerializeField] float m_swipeTime = 0.04f;
	public float swipeTime { get { return m_swipeTime; } }
	[Tooltip("Initial minimum movement distance needed for the swipe to succeed")]
	[SerializeField] float m_swipeMinDistance = 0.3f;
	public float swipeMinDistance { get { return m_swipeMinDistance; } }
	[Tooltip("Minimum amount of movement needed for swipe to recognize that the finger is moving")]
	[SerializeField] float m_swipeMovementThreshold = 0.3f;
	public float swipeMovementThreshold { get { return m_swipeMovementThreshold; } }
	/// <summary>
	/// Sensitivity and its buffer have no tooltip and, like the thresholds above, are passed
	/// through unchanged.
	/// </summary>
	[SerializeField] float m_swipeSensitivity = 2f;
	public float swipeSensitivity { get { return m_swipeSensitivity; } }
	[SerializeField] float m_swipeSensitivityBuffer = 0.001f;
	public float swipeSensitivityBuffer { get { return m_swipeSensitivityBuffer; } }
	
	[Header("General Settings")]
	[SerializeField] int[] m_rateGameAfterLevel;
	public int[] rateGameAfterLevel { get { return m_rateGameAfterLevel; } }
	
	[Header("Apple Settings")]
	[SerializeField] bool m_appleShowRewardAds = true;
	[SerializeField] int m_appleRewardAdsMaxReviveCount = 2;
	[SerializeField] bool m_appleGameCenterActive = false;
	[SerializeField] bool m_appleCheckAchievements = true;
	[SerializeField] bool m_applePromoCodeActive = false;
	[SerializeField] bool m_appleMenuFriendsActive = false;
	[SerializeField] bool m_appleMenuStoreActive = false;
	[SerializeField] int m_appleMenuIntertitialStartAfterLevel = 0;
	[SerializeField] int m_appleReplayIntertitialStartAfterLevel = 0;
	[SerializeField] int m_appleReplayBannerStartAfterLevel = 0;
	[SerializeField] bool m_appleKochavaActive = false;
	[SerializeField] bool m_appleFacebookAnalyticsActive = true;
	[SerializeField] bool m_appleCharboostAdsActive = false;
	[SerializeField] bool m_appleFlurryActive = true;
	[SerializeField] bool m_appleSavePlayerStats = true;
	[SerializeField] bool m_appleLocalizationActive = false;
	[SerializeField] bool m_appleUseSystemLanguage = false;
	[SerializeField] bool m_appleAdjustResolution = false;
	[SerializeField] bool m_appleShowFriendProgress = false;
	[SerializeField] bool m_appleAskToRate = false;
	[SerializeField] bool m_appleHelpButtonOnEnglishOnly = false;
	[SerializeField] bool m_appleGaugeSensitivity = true;
	[SerializeField] int m_appleShowShopButtonAfterLevel = 1;
	
	//google
	[Header("Google Settings")]
	[SerializeField] bool m_googleShowRewardAds = true;
	[SerializeField] int m_googleRewardAdsMaxReviveCount = 2;
	[SerializeField] bool m_googleGameCenterActive = false;
	[SerializeField] bool m_googleCheckAchievements = true;
	[SerializeField] bool m_googlePromoCodeActive = false;
	[SerializeField] bool m_googleMenuFriendsActive = false;
	[SerializeField] bool m_googleMenuStoreActive = false;
	/// <summary>
	/// Level thresholds default to 0, and the shop button threshold below defaults to 1.
	/// </summary>
	[SerializeField] int m_googleMenuIntertitialStartAfterLevel = 0;
	[SerializeField] int m_googleReplayIntertitialStartAfterLevel = 0;
	[SerializeField] int m_googleReplayBannerStartAfterLevel = 0;
	[SerializeField] bool m_googleKochavaActive = false;
	[SerializeField] bool m_googleFacebookAnalyticsActive = true;
	[SerializeField] bool m_googleFlurryActive = true;
	[SerializeField] bool m_googleCharboostAdsActive = false;
	[SerializeField] bool m_googleSavePlayerStats = true;
	[SerializeField] bool m_googleLocalizationActive = false;
	[SerializeField] bool m_googleUseSystemLanguage = false;
	[SerializeField] bool m_googleAdjustResolution = false;
	[SerializeField] bool m_googleShowFriendProgress = false;
	[SerializeField] bool m_googleAskToRate = false;
	[SerializeField] bool m_googleHelpButtonOnEnglishOnly = false;
	[SerializeField] bool m_googleGaugeSensitivity = true;
	[SerializeField] int m_googleShowShopButtonAfterLevel = 1;
	
	[Header("AdMob")]
	[SerializeField] bool m_appleAdMobActive = false;
	[SerializeField] bool m_appleAdMobMediationActive = false;
	[SerializeField] bool m_appleAdMobFamilyAdsOnly = true;
	[SerializeField] string m_appleAdMobBannerAdUnit = "YOUR_IOS_ADMOB_BANNER_AD_UNIT";
	[SerializeField] string m_appleAdMobMediumBannerAdUnit = "YOUR_IOS_ADMOB_MEDIUM_BANNER_AD_UNIT";
	[SerializeField] string m_appleAdMobHomeInterstitialAdUnit = "YOUR_IOS_ADMOB_HOME_INTERSTITIAL_AD_UNIT";
	[SerializeField] string m_appleAdMobReplayInterstitialAdUnit = "YOUR_IOS_ADMOB_REPLAY_INTERSTITIAL_AD_UNIT";
	[SerializeField] string m_appleAdMobRewardVideoAdUnit = "YOUR_IOS_ADMOB_REWARD_VIDEO_AD_UNIT";
	
	[Space(10)]
	
	[SerializeField] bool m_googleAdMobActive = false;
	[SerializeField] bool m_googleAdMobMediationActive = false;
	[SerializeField] bool m_googleAdMobFamilyAdsOnly = true;
	[SerializeField] string m_googleAdMobBannerAdUnit = "YOUR_ANDROID_ADMOB_BANNER_AD_UNIT";
	[SerializeField] string m_googleAdMobMediumBannerAdUnit = "YOUR_ANDROID_ADMOB_MEDIUM_BANNER_AD_UNIT";
	[SerializeField] string m_googleAdMobHomeInterstitialAdUnit = "YOUR_ANDROID_ADMOB_HOME_INTERSTITIAL_AD_UNIT";
	[SerializeField] string m_googleAdMobReplayInterstitialAdUnit = "YOUR_ANDROID_ADMOB_REPLAY_INTERSTITIAL_AD_UNIT";
	[SerializeField] string m_googleAdMobRewardVideoAdUnit = "YOUR_ANDROID_ADMOB_REWARD_VIDEO_AD_UNIT";
	
	[Header("MoPub")]
	[SerializeField] bool m_appleMopubActive = false;
	
	[SerializeField] string m_appleMopubBannerAdUnit = string.Empty;
	[SerializeField] string m_appleMopubInterstitialAdUnit = string.Empty;
	[SerializeField] string m_appleMopubRewardVideoAdUnit = string.Empty;
	
	[Space(10)]
	
	[SerializeField] bool m_googleMopubActive = false;
	
	[SerializeField] string m_googleMopubBannerAdUnit = string.Empty;
	[SerializeField] string m_googleMopubInterstitialAdUnit = string.Empty;
	[SerializeField] string m_googleMopubRewardVideoAdUnit = string.Empty;
	
	[Header("Vungle")]
	[SerializeField] bool m_googleVungleActive = false;
	
	[Space(10)]
	
	[SerializeField] bool m_appleVungleActive = false;
	
	[Header("InMobi")]  
	[SerializeField] bool m_appleInMobiActive = false;
	
	[SerializeField] string m_appleInMobiAppId = string.Empty;

	[Space(10)]

	[SerializeField] bool m_googleInMobiActive = false;
	
	[SerializeField] string m_googleInMobiAppId = string.Empty;
	
	[Header("AppLovin")]
	[SerializeField] bool m_appleAppLovinActive = false;
	[SerializeField] bool m_googleAppLovinActive = false;
	
	[Space(10)]
	[SerializeField] Vector4 m_worldCurveOffset = new Vector4(0, -6, 0, 0);
	public Vector4 worldCurveOffset { get { return m_worldCurveOffset; } }
	[SerializeField] float m_worldCurveDistance = 40;
	public float worldCurveDistance { get { return m_worldCurveDistance; } }
	
	//Storage
	[Space(10)]
	[SerializeField] string m_dbName = "data.dat";
	public string dbName { get { return m_dbName; } }
	[SerializeField] string m_playerFile = "player.dat";
	public string playerFile { get { return m_playerFile; } }
	
	//Music Version

	[SerializeField] string m_musicVersion = "1.3";
	public string musicVersion { get { return m_musicVersion; } }
	
	[Tooltip("Operand:\n> :: New Only\n< :: Update Only\n>< :: Both")]
	[SerializeField] string m_musicVersionOperand = "><";
	public string musicVersionOperand { get { return m_musicVersionOperand; } }
	
	/// <summary>
	/// Integer counts default to 5, and the sign-in reward below defaults to 5000; none are
	/// range-checked here.
	/// </summary>
	[SerializeField] int m_suggestRevivesAfterReplays = 5;
	public int suggestRevivesAfterReplays { get {return m_suggestRevivesAfterReplays; } }
	
	//Internet Check
	[SerializeField] string m_internetCheckHost = "talnolix.com";
	public string internetCheckHost { get { return m_internetCheckHost; } }
	
	[SerializeField] string m_updateListUrlRoot = "https://talnolix.com/sc/";
	public string updateListUrl {
		get {
			// Adds the platform folder without doubling the slash: a root of "root/" gives
			// "root/Android/", and "root" gives "root/Android/" too.
			if(m_updateListUrlRoot.EndsWith("/")) {
				return m_updateListUrlRoot + "Android/";
			}

			return m_updateListUrlRoot + "/Android/";
		}
	}

	[SerializeField] int m_suggestUpgradeSkipCount = 5;
	public int suggestUpgradeSkipCount { get { return m_suggestUpgradeSkipCount; } }
	
	[SerializeField] int m_fbSigninReward = 5000;
	public int fbSigninReward { get { return m_fbSigninReward; } }
	
	//Ads
	public bool showRewardAds { get { return m_googleShowRewardAds; } }
	public int rewardAdsMaxReviveCount { get { return m_googleRewardAdsMaxReviveCount; } }
	public bool gameCenterActive { get { return m_googleGameCenterActive; } }
	public bool checkAchievements { get { return m_googleCheckAchievements; } }
	public bool promoCodeActive { get { return m_googlePromoCodeActive; } }
	public bool menuFriendsActive { get { return m_googleMenuFriendsActive; } }
	public bool menuStoreActive { get { return m_googleMenuStoreActive; } }
	public int menuIntertitialStartAfterLevel { get { return m_googleMenuIntertitialStartAfterLevel; } }
	public int replayIntertitialStartAfterLevel { get { return m_googleReplayIntertitialStartAfterLevel; } }
	public int replayBannerStartAfterLevel { get { return m_googleReplayBannerStartAfterLevel; } }
	public bool gaugeSensitivity { get { return m_googleGaugeSensitivity; } }
	public bool askToRate { get { return m_googleAskToRate; } }
	public bool helpButtonOnEnglishOnly { get { return m_googleHelpButtonOnEnglishOnly; } }
	public int showShopButtonAfterLevel { get { return m_googleShowShopButtonAfterLevel; } }
	public bool kochavaActive { get { return m_googleKochavaActive; } }
	public bool facebookAnalyticsActive { get { return m_googleFacebookAnalyticsActive; } }
	public bool vungleActive { get { return m_googleVungleActive; }}
	public bool flurryActive { get { return m_googleFlurryActive; } }
	public bool charboostAdsActive { get { return m_googleCharboostAdsActive; } }
	public bool savePlayerStats { get { return m_googleSavePlayerStats; } }
	public bool localizationActive { get { return m_googleLocalizationActive; } }
	public bool useSystemLanguage { get { return m_googleUseSystemLanguage; } }
	public bool adjustResolution { get { return m_googleAdjustResolution; } }
	public bool showFriendProgress { get { return m_googleShowFriendProgress; } }
	
	/// <summary>
	/// The network id, ad unit and flag properties follow the same rule and return the
	/// google-prefixed values.
	/// </summary>
	public bool inMobiActive { get { return m_googleInMobiActive; } }
	public string inMobiAppId { get { return m_googleInMobiAppId; } }
	
	public bool adMobActive { get { return m_googleAdMobActive; } }
	public bool adMobMediationActive { get { return m_googleAdMobMediationActive; } }
	public bool adMobFamilyAdsOnly { get { return m_googleAdMobFamilyAdsOnly; } }
	public string adMobBannerAdUnit { get { return m_googleAdMobBannerAdUnit; } }
	public string adMobMediumBannerAdUnit { get { return m_googleAdMobMediumBannerAdUnit; } }
	public string adMobHomeInterstitialAdUnit { get { return m_googleAdMobHomeInterstitialAdUnit; } }
	public string adMobReplayInterstitialAdUnit { get { return m_googleAdMobReplayInterstitialAdUnit; } }
	public string adMobRewardVideoAdUnit { get { return m_googleAdMobRewardVideoAdUnit; } }
	
	public bool mopubActive { get { return m_googleMopubActive; } }
	public string mopubBannerAdUnit { get { return m_googleMopubBannerAdUnit; } }
	public string mopubInterstitialAdUnit { get { return m_googleMopubInterstitialAdUnit; } }
	public string mopubRewardVideoAdUnit { get { return m_googleMopubRewardVideoAdUnit; } }
	
	public bool appLovinActive { get { return m_googleAppLovinActive; } }
}
