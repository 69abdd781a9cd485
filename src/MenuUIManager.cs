/*
 * Runs the main menu scene. Start reads saved progress and game parameters to decide which menu
 * buttons stay: gated ones are destroyed rather than hidden. It also schedules at most one delayed
 * popup (rate, revive or upgrade suggestion) and subscribes to named notifications whose names
 * match handler methods below. Each Open/Close pair shows a window, hides the main menu and the
 * touch input object, records lastGameFlowAction, and raises OnWindowOpened/OnWindowClosed with a
 * window name. Closers log time spent measured from the shared windowOpenTime. Update fades
 * upperScreenElements toward targetAlpha, which map-transform notifications set, and lets Escape
 * close the first open window.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using UnityEngine;
using UnityEngine.UI;
using DarkTonic.MasterAudio;
using Facebook.Unity;
using Mono.Data.Sqlite;

public class MenuUIManager : Singlet<MenuUIManager> {
	// - scene
	// -- main menu
	public GameObject mainMenu;
	/// <summary>
	/// Canvas group that Update fades during map transforms; when it is null, Start skips the
	/// map-transform observers, so no fade ever starts.
	/// </summary>
	public CanvasGroup upperScreenElements;
	/// <summary>
	/// Shown or hidden together with shopButton from storeActive, but only when the store parameter
	/// is on and shopButton is assigned.
	/// </summary>
	public GameObject[] buyButtons;
	public GameObject characterLevelButton;
	public GameObject characterLevelWindow;
	public GameObject shopButton;
	public GameObject shopWindow;
	// - friends
	public GameObject friendsButton;
	public GameObject friendsWindow;
	// - help
	public GameObject helpButton;
	public GameObject helpWindow;
	// - leaderboard
	public GameObject leaderboardButton;
	public GameObject achievementsButton;
	// - rewards
	public GameObject rewardButton;
	// - objective window
	public GameObject objectivesWindow;
	// - stamina screen
	public GameObject staminaMeter;
	// - dailyprize screen
	public GameObject dailyPrize;
	// -character info
	public GameObject characterBubble;
	// - camera mask
	public UICameraMask cameraMask;
	// - rate game popup
	public Sprite ratePopupSprite;
	// - spend doublers popup sprite
	public Sprite suggestReviveSprite;
	// - upgrade popup sprite
	public Sprite suggestUpgradeSprite;
	// - loading
	public GameObject loadingImage;
	// - touch handler
	public GameObject touchScript;
	// - event system
	public GameObject eventSystem;
	// - reward video cooldown (minutes)
	public float videoAdCooldownTime = 10f;


	/// <summary>
	/// Parallel to hideOnShopDefaultVisibility by index: OpenShop stores each element's activeSelf
	/// before hiding it, and CloseShop restores that stored value.
	/// </summary>
	public GameObject[] hideOnShopOpen;
	public bool[] hideOnShopDefaultVisibility;

	/// <summary>
	/// Level ID at which the rate popup may appear: 0 means not queued yet, and 10000 is the "stop
	/// asking" value written by EndRatePopUp.
	/// </summary>
	private int ratePopUpLevel;
	private GameState gameState;
	/// <summary>
	/// Read from PlayerPrefs in Start; NONE gates both the intro lockout in OnLevelMapInit and the
	/// revive suggestion.
	/// </summary>
	private GameFlowAction toMenuFrom;
	/// <summary>
	/// Shared by every window, so each open overwrites it and the TimeSpent logged on close is
	/// measured from the most recent open.
	/// </summary>
	private float windowOpenTime;
	/// <summary>
	/// targetAlpha, fading and fadeDuration are set by OnMapTransformStarted and
	/// FadeInUpperScreenElements and consumed each frame by Update.
	/// </summary>
	private float targetAlpha;
	private bool fading;
	private float fadeDuration;
	/// <summary>
	/// Remembered by OpenObjectives so StartLevel can move the ping to the tapped level's position.
	/// </summary>
	private UILevelButton lastTappedLevelButton;

	/// <summary>
	/// Called with "shop", "help", "friends", "characterLevel" or "objectives"; the same names are
	/// passed to OnWindowClosed.
	/// </summary>
	public Action<string> OnWindowOpened;
	public Action<string> OnWindowClosed;

	/// <summary>
	/// Set when an Escape press is handled and cleared only after one of the four checked windows
	/// closes, so while it stays true later Escape presses are ignored.
	/// </summary>
	private bool escapeButtonPressed;

	public string lastLevelName { get; private set; }
	public bool friendsActive { get; private set; }
	public bool storeActive { get; private set; }
	public bool leaderboardActive { get; private set; }

	private void Start() {
		// Start order matters: the camera mask handlers are attached before anything else, and
		// each handler removes itself the first time it runs.
		gameState = GameState.Instance;

		if (touchScript == null) {
			touchScript = GameObject.FindGameObjectWithTag("UserInputManager");
		}

		if (eventSystem == null) {
			eventSystem = FindObjectOfType<UnityEngine.EventSystems.EventSystem>().gameObject;
		}

		cameraMask.OnStart += MaskOnStartHandler;
		cameraMask.OnEnd += MaskOnEndHandler;

		// Builds default parameters when none exist, so every GameParameters.Instance read below
		// has an instance.
		if (!GameParameters.hasInstance) {
			GameParameters.InitDefault();
		}

		friendsActive = GameParameters.Instance.menuFriendsActive;
		leaderboardActive = GameParameters.Instance.gameCenterActive;

		// CHARACTER LEVEL BUTTON
		if (characterLevelButton != null) {
			// Buttons need at least one completed level. Destroying them instead of hiding makes
			// Unity's overloaded null checks in later methods treat them as null.
			if (gameState.highestCompletedLevelID >= 1) {
				characterLevelButton.SetActive(true);
			}
			else {
				Destroy(characterLevelButton);
				Destroy(characterLevelWindow);
			}
		}

		// FRIENDS
		if (GameParameters.Instance.menuFriendsActive && friendsButton != null) {
			if (gameState.highestCompletedLevelID >= 1) {
				friendsButton.SetActive(true);
			}
			else {
				Destroy(friendsButton);
			}
		}

		// LEADERBOARD & ACHIEVEMENTS
		if (leaderboardActive && gameState.highestCompletedLevelID >= 1) {
			if (leaderboardButton != null) {
				leaderboardButton.SetActive(true);
			}
			if (achievementsButton != null) {
				achievementsButton.SetActive(true);
			}
		}
		else {
			if (leaderboardButton != null) {
				Destroy(leaderboardButton);
			}
			if (achievementsButton != null) {
				Destroy(achievementsButton);
			}
		}

		// REWARDS
		if (rewardButton != null) {
			// If the reward video is not ready yet, the button starts hidden and a coroutine polls
			// until it can be shown.
			if (GameParameters.Instance.showRewardAds && gameState.highestCompletedLevelID >= 1) {
				if (IsRewardsButtonReady()) {
					rewardButton.SetActive(true);
				}
				else {
					rewardButton.SetActive(false);
					StartCoroutine(ShowRewardButtonWhenReady());
				}
			}
			else {
				Destroy(rewardButton);
			}
		}

		// SHOP
		if (GameParameters.Instance.menuStoreActive && shopButton != null) {
			// hide store if
			// - not enough levels were completed
			if (gameState.highestCompletedLevelID == GameParameters.Instance.showShopButtonAfterLevel) {
				PreviewLabs.PlayerPrefs.SetInt("newItems", 1); // count coin chest (bonus chest) as new item when opening store for the first time
				storeActive = true;
			}
			else if (gameState.highestCompletedLevelID > GameParameters.Instance.showShopButtonAfterLevel) {
				// - there is a character level up
				SQLite db = SqlUtils.OpenDB();
				// DISTINCT gives each upgrade level once, so the loop stops at the first match and
				// adds at most 1.
				SqliteDataReader reader = db.ExecuteQuery("SELECT DISTINCT UpgradeCharacterLevel FROM Upgrades WHERE UpgradeActive = 1");
				while (reader.Read()) {
					if (gameState.characterLevel == reader.GetInt32(0) &&
					    gameState.levelingUp) {
						PreviewLabs.PlayerPrefs.SetInt("newItems", PreviewLabs.PlayerPrefs.GetInt("newItems", 0) + 1);
						break;
					}
				}
				// close connection
				reader.Close();
				reader = null;

				storeActive = true;
			}
			else {
				storeActive = false;
			}

			shopButton.SetActive(storeActive);
			foreach (GameObject eachButton in buyButtons) {
				eachButton.SetActive(storeActive);
			}
		}
		else {
			storeActive = false;
		}

		// STORE MENU
		if (shopWindow != null) {
			// Windows start closed regardless of their scene state.
			shopWindow.SetActive(false);
		}
		// HELP MENU
		if (helpWindow != null) {
			helpWindow.SetActive(false);
		}

		mainMenu.SetActive(true);

		if (dailyPrize != null) {
			// IsDailyPrizePickedUp also records today for a brand-new user, so a first session
			// never shows the prize. If the prize is not picked up but a level-up is running, it
			// stays in its scene state until LevelUpCharacterComplete.
			if (!IsDailyPrizePickedUp()) {
				if (!gameState.levelingUp) {
					dailyPrize.SetActive(true);
				}
			}
			else {
				Destroy(dailyPrize);
			}
		}

		// - else see if we want to suggest rate
		ratePopUpLevel = PreviewLabs.PlayerPrefs.GetInt("ratePopUpLevel", 0);
		toMenuFrom = (GameFlowAction)PreviewLabs.PlayerPrefs.GetInt("toMenuFrom");
		if (Debug.isDebugBuild) {
			Debug.Log(
				"SUGGEST REVIVES - levelingUp: " + gameState.levelingUp.ToString() +
				" toMenuFrom: " + toMenuFrom.ToString() +
				" player replays: " + gameState.playStats.replays.ToString() +
				" suggest replays: " + GameParameters.Instance.suggestRevivesAfterReplays.ToString()
			);
		}

		// Only the first matching branch runs, so at most one popup is scheduled. A ratePopUpLevel
		// of 0 only queues a target level and shows nothing this visit. Example: ratePopUpLevel 5
		// and highest level 5 calls RateTheGame after 2 seconds.
		if (ratePopUpLevel == 0) {
			QueueRatePopUpLevel();
		}
		else if (GameParameters.Instance.askToRate &&
		         !gameState.levelingUp &&
		         gameState.highestCompletedLevelID >= ratePopUpLevel &&
		         gameState.highestCompletedLevelID != 0 &&
		         !PreviewLabs.PlayerPrefs.GetBool("ratedGame", false)) {
			// Invoke by name with a delay; OnDisable and StartLevel call CancelInvoke, which drops
			// it if the menu goes away first.
			Invoke("RateTheGame", 2f);
		}
		// else see if we want to suggest spending doublers
		else if (!gameState.levelingUp &&
		         toMenuFrom != GameFlowAction.NONE &&
		         gameState.playStats.replays >= GameParameters.Instance.suggestRevivesAfterReplays &&
		         gameState.playerRevives == 0) {
			// if the conditions are met, suggest spending doublers
			Invoke("SuggestRevives", 2f);
		}
		else if (!gameState.levelingUp && GameParameters.Instance.suggestUpgradeSkipCount > 0) {
			// else if there are upgarades suggest upgrading
			SQLite db = SqlUtils.OpenDB();
			// Counts active, not-yet-upgraded upgrades whose price is between 0 and the player's
			// stars. Example: with 120 stars, upgrades priced 0 to 120 count.
			int count = db.ExecuteScalar("SELECT COUNT(*) FROM Upgrades WHERE UpgradeActive = 1 AND Upgraded = 0 AND UpgradePrice BETWEEN 0 AND " + gameState.gameStats.stars + ";");
			if (count > 0) {
				Invoke("SuggestUpgrades", 2f);
			}
		}

		// hide these elements when shop opens
		hideOnShopDefaultVisibility = new bool[hideOnShopOpen.Length];

		// Observers
		NotificationCenter.DefaultCenter.AddObserver(this, "UnPauseGame");
		NotificationCenter.DefaultCenter.AddObserver(this, "PauseGame");
		NotificationCenter.DefaultCenter.AddObserver(this, "LevelUpCharacter");
		NotificationCenter.DefaultCenter.AddObserver(this, "LevelUpCharacterComplete");
		NotificationCenter.DefaultCenter.AddObserver(this, "TransactionCancelled");
		NotificationCenter.DefaultCenter.AddObserver(this, "OnRevivesPurchaseComplete");
		NotificationCenter.DefaultCenter.AddObserver(this, "OnBundlePurchaseComplete");
		NotificationCenter.DefaultCenter.AddObserver(this, "OnStarsPurchaseComplete");
		NotificationCenter.DefaultCenter.AddObserver(this, "OnDoublerPurchaseComplete");
		NotificationCenter.DefaultCenter.AddObserver(this, "OnPowerupPurchaseComplete");
		NotificationCenter.DefaultCenter.AddObserver(this, "OnRemoveAdsPurchaseComplete");
		NotificationCenter.DefaultCenter.AddObserver(this, "OnRechargeStaminaPurchaseComplete");

		if (upperScreenElements != null) {
			NotificationCenter.DefaultCenter.AddObserver(this, "OnMapTransformStarted");
			NotificationCenter.DefaultCenter.AddObserver(this, "OnMapTransformEnded");
		}

		// load the reward video ads
		AdsManager.Instance.LoadRewardVideoAds();

		// Ping & UI - Part of Cutscene
		LevelMap.Instance.OnInit -= OnLevelMapInit;
		// Removing before adding keeps a single subscription if Start runs against an existing
		// LevelMap again.
		LevelMap.Instance.OnInit += OnLevelMapInit;

		// STAMINA
		if (staminaMeter != null) {
			if (GameParameters.Instance.useStamina) {
				staminaMeter.SetActive(true);
			}
			else {
				Destroy(staminaMeter);
			}
		}
	}

	private void Update() {
		if (fading) {
			float alpha = upperScreenElements.alpha;
			// Steps toward targetAlpha at deltaTime/fadeDuration per frame. Example: with alpha 1
			// and fadeDuration 0.15, alpha falls about 6.7 per second, reaching 0 in about 0.15 s.
			float sign = Mathf.Sign(targetAlpha - alpha);
			alpha = Mathf.Clamp01(alpha + sign * Time.deltaTime / fadeDuration);
			// Exact float comparison works because targets are only 0 or 1 and Clamp01 pins an
			// overshoot to exactly that bound.
			if (alpha == targetAlpha) {
				fading = false;
			}
			upperScreenElements.alpha = alpha;
		}
		// handle the escape key
		if (!escapeButtonPressed && Input.GetKeyDown(KeyCode.Escape) && !DialogWindowManager.isDialogWindowOpen) {
			escapeButtonPressed = true;

			if (shopWindow != null && shopWindow.activeSelf) {
				// close shop if it is open
				CloseShop();
				escapeButtonPressed = false;
			}
			else if (friendsWindow != null && friendsWindow.activeSelf) {
				// close friends list
				CloseFriends();
				escapeButtonPressed = false;
			}
            else if (helpWindow != null && helpWindow.activeSelf) {
                // The help window's own HelpUI close is preferred; CloseHelp is the fallback when
                // the component is absent.
                HelpUI helpUI = helpWindow.GetComponent<HelpUI>();
                if (helpUI != null) {
                    helpUI.CloseWindow();
                }
                else {
                    CloseHelp();
                }
				escapeButtonPressed = false;
			}
			else if (objectivesWindow != null && objectivesWindow.activeSelf) {
				// close objectives
				CloseObjectives();
				escapeButtonPressed = false;
			}
		}
	}

	private void OnDisable() {
		// Cancels every pending Invoke on this component: the delayed popups, ActivateUI and the
		// upper-element fade-in.
		CancelInvoke();

	}

	/// <summary>
	/// Runs once per subscription. On a first launch (toMenuFrom NONE and introPlayed not set) it
	/// disables the ping, character bubble, help, leaderboard, achievements, touch input, character
	/// level button and character selection, then schedules ActivateUI after 12 seconds.
	/// </summary>
	private void OnLevelMapInit() {
		// Unsubscribe to prevent issues with loading another level
		LevelMap.Instance.OnInit -= OnLevelMapInit;

		// Disable Ping and UI elements.
		if (Debug.isDebugBuild) {
			Debug.Log("Disabling Ping and UI elements");
		}

		// Disable Ping
		if (toMenuFrom == GameFlowAction.NONE &&
			!PreviewLabs.PlayerPrefs.GetBool("introPlayed", false)) {

			if (Debug.isDebugBuild) {
				Debug.Log("Disable Ping");
			}
			LevelMap.Instance.DisableLevelButtons();

			// Disable Character Bubble
			if (Debug.isDebugBuild) {
				Debug.Log("Disable Character Bubble");
			}
			if (characterBubble != null) {
				characterBubble.SetActive(false);
			}

			// Disable Help Button
			if (Debug.isDebugBuild) {
				Debug.Log("Disable Help Button");
			}
			if (helpButton != null) {
				helpButton.SetActive(false);
			}

			// Disable Leaderboard Button
			if (Debug.isDebugBuild) {
				Debug.Log("Disable Leaderboard Button");
			}
			if (leaderboardButton != null) {
				leaderboardButton.SetActive(false);
			}

			// Disable Achievement Button
			if (Debug.isDebugBuild) {
				Debug.Log("Disable Achievement Button");
			}
			if (achievementsButton != null) {
				achievementsButton.SetActive(false);
			}

			// Disable Touch Script
			if (Debug.isDebugBuild) {
				Debug.Log("Disable touch script");
			}
			if (touchScript != null) {
				touchScript.SetActive(false);
			}

			// Disable Character Level Button
			if (Debug.isDebugBuild) {
				Debug.Log("Disable Character Level Button");
			}
			if (characterLevelButton != null) {
				characterLevelButton.SetActive(false);
			}

			// Disable Selection
			if (Debug.isDebugBuild) {
				Debug.Log("Disable Character Selection Menu");
			}
			MenuCharacterManager.Instance.DisableCharactersSelection();


			// Invoke ActivateUI
			Invoke("ActivateUI", 12f);
		}
	}

	/// <summary>
	/// Re-enables the ping, bubble, help button, touch input, character level button and character
	/// selection. Setting introPlayed makes OnLevelMapInit skip the lockout on later visits.
	/// </summary>
	private void ActivateUI() {
		// Ping
		LevelMap.Instance.EnableLevelButtons();

		// Characters
		if (characterBubble != null) {
			characterBubble.SetActive(true);
		}
		if (helpButton != null) {
			helpButton.SetActive(true);
		}
		if (touchScript != null) {
			touchScript.SetActive(true);
		}
		if (characterLevelButton != null) {
			characterLevelButton.SetActive(true);
		}

		MenuCharacterManager.Instance.EnableCharactersSelection();
		// sync up saved player progress with local - since character interface was locked and user might have accrued embers by playing the game
		// but PlayerPrefs are only backed up when user navigates away from menu and plays a level, while the system data is backed up when the user starts a new level or closes the app
		if (PreviewLabs.PlayerPrefs.IsBackupAvailable()) {
			// Restores the backed-up player state, which brings the local prefs in line with
			// progress earned while the character interface was locked.
			PreviewLabs.PlayerPrefs.RestoreBackedupPlayerState();
		}
		PreviewLabs.PlayerPrefs.SetBool("introPlayed", true);
	}

	private void UnlockCharacter(int characterID) {
		// Marks the given character ID active in the Characters table, then closes the database.
		SQLite db = SqlUtils.OpenDB();

		db.ExecuteNonQuery("UPDATE Characters SET CharacterActive = 1 WHERE CharacterID = " + characterID);

		SqlUtils.CloseDB(true);
	}

	private void HandleTextureRebuilt(Font font) {
		// Finds every Text component in the scene and tells those drawing with the rebuilt font
		// that its texture changed.
		Text[] textComponents = FindObjectsOfType<Text>();
		for (int i = 0; i < textComponents.Length; i++) {
			if (textComponents[i].font == font) {
				textComponents[i].FontTextureChanged();
			}
		}
	}

	public void PauseGame() {
		// Drops the playlist volume to 0 at once.
		MasterAudio.FadePlaylistToVolume(0.0F, 0);
	}

	public void UnPauseGame() {
		// Snaps to 0 first so the 2-second fade to full volume always starts from silence.
		MasterAudio.FadePlaylistToVolume(0.0F, 0);
		MasterAudio.FadePlaylistToVolume(1.0F, 2);
	}

	/// <summary>
	/// Unlike the other windows, the shop keeps the main menu active and leaves touch input alone.
	/// Toggling mainMenu off and on re-runs OnDisable/OnEnable on its components. Opening the shop
	/// clears the newItems count.
	/// </summary>
	public void OpenShop() {
		if (shopWindow != null) {
			StopDailyPrizeCreditAnim();
			ScreenCapture.Instance.ShowCapture(shopWindow);
			shopWindow.SetActive(true);
			// Visibility is recorded at each open, so CloseShop restores whatever state each
			// element had just before this open.
			for (int index = 0; index < hideOnShopOpen.Length; index++) {
				if (hideOnShopOpen[index] != null) {
					hideOnShopDefaultVisibility[index] = hideOnShopOpen[index].activeSelf;
					hideOnShopOpen[index].SetActive(false);
				}
			}
			mainMenu.SetActive(false);
			mainMenu.SetActive(true);
			PreviewLabs.PlayerPrefs.SetInt("newItems", 0);
			PreviewLabs.PlayerPrefs.SetInt("lastGameFlowAction", (int)GameFlowAction.OPENED_STORE);
			if (GameParameters.Instance.flurryActive) {
				NerdFlurry.Instance.LogEvent("Enter_Store", true);
			}
			windowOpenTime = Time.time;

			if (OnWindowOpened != null) {
				OnWindowOpened("shop");
			}
		}
	}

	/// <summary>
	/// Opens the shop, then fills it with powerup products; a null or empty bookmark skips
	/// scrolling to an entry.
	/// </summary>
	public void OpenShopToPowerups(string bookmark = null) {
		OpenShop();
		StoreMenu.Instance.Populate(StoreProductType.Powerup);
		if (!string.IsNullOrEmpty(bookmark)) {
			StoreMenu.Instance.GoToBookmark(bookmark);
		}
	}

	/// <summary>
	/// Same as OpenShopToPowerups, but for the Product tab; SuggestRevives uses it with the
	/// "ReviveItem" bookmark.
	/// </summary>
	public void OpenShopToProducts(string bookmark = null) {
		OpenShop();
		StoreMenu.Instance.Populate(StoreProductType.Product);
		if (!string.IsNullOrEmpty(bookmark)) {
			StoreMenu.Instance.GoToBookmark(bookmark);
		}
	}

	/// <summary>
	/// Same as OpenShopToPowerups, but for the Upgrade tab.
	/// </summary>
	public void OpenShopToUpgrades(string bookmark = null) {
		OpenShop();
		StoreMenu.Instance.Populate(StoreProductType.Upgrade);
		if (!string.IsNullOrEmpty(bookmark)) {
			StoreMenu.Instance.GoToBookmark(bookmark);
		}
	}

	public void OpenShopToBookmark(string bookmark) {
		OpenShop();

		// quit if store is not open
		if (!shopWindow.activeSelf) {
			return;
		}

		StoreMenu.Instance.GoToBookmark(bookmark);
	}

	public void OpenHelp() {
		// Help stays closed until a menu character has spawned.
		if (!MenuCharacterManager.Instance.characterSpawned) {
			return;
		}

		if (helpWindow != null) {
			StopDailyPrizeCreditAnim();
			ScreenCapture.Instance.ShowCapture(helpWindow);
			mainMenu.SetActive(false);
			helpWindow.SetActive(true);
			if (touchScript != null) {
				touchScript.SetActive(false);
			}
			PreviewLabs.PlayerPrefs.SetInt("lastGameFlowAction", (int)GameFlowAction.OPENED_HELP);
			if (GameParameters.Instance.flurryActive) {
				NerdFlurry.Instance.LogEvent("Enter_Help", true);
			}
			windowOpenTime = Time.time;

			if (OnWindowOpened != null) {
				OnWindowOpened("help");
			}
		}
	}

	/// <summary>
	/// Follows the same pattern as OpenHelp, but has no character-spawned check.
	/// </summary>
	public void OpenFriends() {
		if (friendsWindow != null) {
			StopDailyPrizeCreditAnim();
			ScreenCapture.Instance.ShowCapture(friendsWindow);
			friendsWindow.SetActive(true);

			mainMenu.SetActive(false);
			if (touchScript != null) {
				touchScript.SetActive(false);
			}
			PreviewLabs.PlayerPrefs.SetInt("lastGameFlowAction", (int)GameFlowAction.OPENED_FRIENDS);
			if (GameParameters.Instance.flurryActive) {
				NerdFlurry.Instance.LogEvent("Enter_Friends", true);
			}
			windowOpenTime = Time.time;

			if (OnWindowOpened != null) {
				OnWindowOpened("friends");
			}
		}
	}

	/// <summary>
	/// Does not reactivate mainMenu, because OpenShop left it active.
	/// </summary>
	public void CloseShop() {
		if (shopWindow != null) {
			shopWindow.SetActive(false);
			ScreenCapture.Instance.HideCapture(shopWindow);
			for (int index = 0; index < hideOnShopOpen.Length; index++) {
				if (hideOnShopOpen[index] != null) {
					hideOnShopOpen[index].SetActive(hideOnShopDefaultVisibility[index]);
				}
			}
			PreviewLabs.PlayerPrefs.SetInt("lastGameFlowAction", (int)GameFlowAction.CLOSED_STORE);
			if (GameParameters.Instance.flurryActive) {
				NerdFlurry.Instance.EndTimedEvent("Enter_Store");
			}
			if (GameParameters.Instance.facebookAnalyticsActive) {
				Dictionary<string, object> additionalData = new Dictionary<string, object>();
				// Seconds since the last window open. Example: opened at Time.time 30.0 and closed
				// at 42.5 gives 12.5.
				additionalData.Add("TimeSpent", Time.time - windowOpenTime);
				FBManager.Instance.LogAppEvent("enter_store", 1.0f, additionalData);
			}

			if (OnWindowClosed != null) {
				OnWindowClosed("shop");
			}
		}
	}

	/// <summary>
	/// Reverses OpenHelp and logs the time spent; each of the three analytics blocks runs only when
	/// its parameter flag is set.
	/// </summary>
	public void CloseHelp() {
		if (helpWindow != null) {
			helpWindow.SetActive(false);
			mainMenu.SetActive(true);
			ScreenCapture.Instance.HideCapture(helpWindow);
			if (touchScript != null) {
				touchScript.SetActive(true);
			}
			PreviewLabs.PlayerPrefs.SetInt("lastGameFlowAction", (int)GameFlowAction.CLOSED_HELP);
			if (GameParameters.Instance.flurryActive) {
				NerdFlurry.Instance.EndTimedEvent("Enter_Help");
			}
			if (GameParameters.Instance.facebookAnalyticsActive) {
				Dictionary<string, object> additionalData = new Dictionary<string, object>();
				additionalData.Add("TimeSpent", Time.time - windowOpenTime);
				FBManager.Instance.LogAppEvent("enter_help", 1.0f, additionalData);
			}

			if (OnWindowClosed != null) {
				OnWindowClosed("help");
			}
		}
	}

	public void CloseFriends() {
		if (friendsWindow != null) {
			friendsWindow.SetActive(false);
			mainMenu.SetActive(true);
			ScreenCapture.Instance.HideCapture(friendsWindow);
			if (touchScript != null) {
				touchScript.SetActive(true);
			}
			PreviewLabs.PlayerPrefs.SetInt("lastGameFlowAction", (int)GameFlowAction.CLOSED_FRIENDS);
			if (GameParameters.Instance.flurryActive) {
				NerdFlurry.Instance.EndTimedEvent("Enter_Friends");
			}
			if (GameParameters.Instance.facebookAnalyticsActive) {
				Dictionary<string, object> additionalData = new Dictionary<string, object>();
				additionalData.Add("TimeSpent", Time.time - windowOpenTime);
				FBManager.Instance.LogAppEvent("enter_friends", 1.0f, additionalData);
			}

			if (OnWindowClosed != null) {
				OnWindowClosed("friends");
			}
		}
	}

	/// <summary>
	/// Needs a spawned character, like OpenHelp. Has no null guard on characterLevelWindow, which
	/// Start destroys before the first level is completed.
	/// </summary>
	public void OpenCharacterLevelWindow() {
		if (!MenuCharacterManager.Instance.characterSpawned) {
			return;
		}

		characterLevelWindow.SetActive(true);
		mainMenu.SetActive(false);
		ScreenCapture.Instance.ShowCapture(characterLevelWindow);
		if (touchScript != null) {
			touchScript.SetActive(false);
		}
		PreviewLabs.PlayerPrefs.SetInt("lastGameFlowAction", (int)GameFlowAction.OPENED_CHARACTER_WINDOW);
		if (GameParameters.Instance.flurryActive) {
			NerdFlurry.Instance.LogEvent("Enter_CharacterWindow", true);
		}
		windowOpenTime = Time.time;

		if (OnWindowOpened != null) {
			OnWindowOpened("characterLevel");
		}
	}

	public void CloseCharacterLevelWindow() {
		characterLevelWindow.SetActive(false);
		mainMenu.SetActive(true);
		ScreenCapture.Instance.HideCapture(characterLevelWindow);
		if (touchScript != null) {
			touchScript.SetActive(true);
		}
		PreviewLabs.PlayerPrefs.SetInt("lastGameFlowAction", (int)GameFlowAction.CLOSED_CHARACTER_WINDOW);
		if (GameParameters.Instance.flurryActive) {
			NerdFlurry.Instance.EndTimedEvent("Enter_CharacterWindow");
		}
		if (GameParameters.Instance.facebookAnalyticsActive) {
			Dictionary<string, object> additionalData = new Dictionary<string, object>();
			additionalData.Add("TimeSpent", Time.time - windowOpenTime);
			FBManager.Instance.LogAppEvent("enter_character_window", 1.0f, additionalData);
		}

		if (OnWindowClosed != null) {
			OnWindowClosed("characterLevel");
		}
	}

	/// <summary>
	/// Sets the game state's level before showing the window, so the window sees the chosen level;
	/// a null or empty name, or a missing window, leaves everything unchanged.
	/// </summary>
	public void OpenObjectives(UILevelButton button, string levelName) {
		if (objectivesWindow != null && !string.IsNullOrEmpty(levelName)) {
			gameState.SetLevel(levelName);
			StopDailyPrizeCreditAnim();
			ScreenCapture.Instance.ShowCapture(objectivesWindow);
			mainMenu.SetActive(false);
			objectivesWindow.SetActive(true);
			if (touchScript != null) {
				touchScript.SetActive(false);
			}
			PreviewLabs.PlayerPrefs.SetInt("lastGameFlowAction", (int)GameFlowAction.OPENED_OBJECTIVES);
			lastTappedLevelButton = button;
			windowOpenTime = Time.time;

			if (OnWindowOpened != null) {
				OnWindowOpened("objectives");
			}
		}
	}

	/// <summary>
	/// Shows the main menu and records the action even when objectivesWindow is null; StartLevel
	/// calls this before any of its own checks.
	/// </summary>
	public void CloseObjectives() {
		if (objectivesWindow != null) {
			objectivesWindow.SetActive(false);
		}
		mainMenu.SetActive(true);
		ScreenCapture.Instance.HideCapture(objectivesWindow);
		if (touchScript != null) {
			touchScript.SetActive(true);
		}
		PreviewLabs.PlayerPrefs.SetInt("lastGameFlowAction", (int)GameFlowAction.CLOSED_OBJECTIVES);

		if (OnWindowClosed != null) {
			OnWindowClosed("objectives");
		}
	}

	public bool IsDailyPrizePickedUp() {
		// Compares the stored short date string with today's, both in the current culture's
		// format; any value stored on an earlier day gives false.
		string dateString = PreviewLabs.PlayerPrefs.GetString("dailyPrizeLastPickupDate", string.Empty);
		if (string.IsNullOrEmpty(dateString)) {
			// if date string is empty, this is a new user, mark daily prize as picked up today
			// `return true` allows the user to level up the character for the intro step
			PreviewLabs.PlayerPrefs.SetString("dailyPrizeLastPickupDate", DateTime.Now.ToShortDateString());
			return true;
		}
		return dateString == DateTime.Now.ToShortDateString();
	}

	public void StopDailyPrizeCreditAnim() {
		if (dailyPrize != null) {
			UIDailyButton uiDailyButton = dailyPrize.GetComponent<UIDailyButton>();
			// Stops only a crediting animation that is running; called before every window open so
			// the daily prize animation does not continue behind a window.
			if (uiDailyButton != null && uiDailyButton.crediting) {
				uiDailyButton.StopCrediting();
			}
		}
	}

	private void LevelUpCharacter() {
		// Hides the menu for the character level-up; LevelUpCharacterComplete shows it again.
		mainMenu.SetActive(false);
	}

	private void LevelUpCharacterComplete() {
		// Also shows the daily prize that Start held back during the level-up, sets charLevelup
		// when the character level is below 10, and re-enables touch, which MaskOnEndHandler left
		// disabled while leveling up.
		mainMenu.SetActive(true);
		if (!IsDailyPrizePickedUp() && dailyPrize != null) {
			dailyPrize.SetActive(true);
		}
		if (gameState.characterLevel < 10) {
			PreviewLabs.PlayerPrefs.SetInt("charLevelup", 1);
		}
		LoadingScreen.Instance.EnableTouch();
	}

	private void MaskOnEndHandler() {
		// Removes itself first, so it runs only for the first mask end after Start.
		cameraMask.OnEnd -= MaskOnEndHandler;

		if (gameState.levelingUp) {
			LoadingScreen.Instance.DisableTouch();
		}
		else {
			LoadingScreen.Instance.EnableTouch();
		}
	}

	private void MaskOnStartHandler() {
		// Removes itself first, so touch is disabled only for the first mask start after Start.
		cameraMask.OnStart -= MaskOnStartHandler;

		LoadingScreen.Instance.DisableTouch();
	}

	public void RateTheGame() {
		// Setting the callback to null drops any other listener, so only this component hears the
		// result of this check.
		InternetAvailability.Instance.OnCheckComplete = null;
		InternetAvailability.Instance.OnCheckComplete += OnCheckCompleteRateTheGame;
		InternetAvailability.Instance.CheckAvailability(true, null);
	}

	private void OnCheckCompleteRateTheGame(bool internetAvailable) {
		// Removes itself first. Without internet no dialog appears and ratePopUpLevel is
		// unchanged, so Start tries again on the next menu visit.
		InternetAvailability.Instance.OnCheckComplete -= OnCheckCompleteRateTheGame;
		if (!internetAvailable) {
			return;
		}

		Dictionary<DialogWindowResult, string> buttonValues = new Dictionary<DialogWindowResult, string>();
		buttonValues.Add(DialogWindowResult.YES, GameStrings.Get("RATENOW"));
		buttonValues.Add(DialogWindowResult.CANCEL, GameStrings.Get("ASKLATER"));
		buttonValues.Add(DialogWindowResult.NO, GameStrings.Get("NOTHANKS"));

		DialogWindow dialogWindow = DialogWindowManager.Open(GameStrings.Get("RATETEXT"), buttonValues, ratePopupSprite, true, null);
		// YES or OK ends prompting and sets ratedGame true. NO sets ratedGame false and also ends
		// prompting via EndRatePopUp. Any other result, including CANCEL ("ask later"), queues a
		// later level.
		dialogWindow.OnDialogClose += delegate(DialogWindowResult result) {
			string langID = string.Empty;
			switch (result) {
				case DialogWindowResult.YES:
				case DialogWindowResult.OK: {		// mark as rated and dont ask again
					EndRatePopUp();
					PreviewLabs.PlayerPrefs.SetBool("ratedGame", true);
					langID = "Rated";
					if (Debug.isDebugBuild) {
						Debug.Log("Rate Popup Rated");
					}
					// Opens the store page for the running platform; other platforms open nothing.
					if (Application.platform == RuntimePlatform.IPhonePlayer) {
						Application.OpenURL("itms-apps://itunes.apple.com/app/idYOUR_APP_STORE_ID");
					}
					else if (Application.platform == RuntimePlatform.Android) {
						Application.OpenURL("market://details?id=" + BundleVersionInfo.BundleId);
					}
				}
				break;
				case DialogWindowResult.NO: {		// mark as declined and dont ask again
					PreviewLabs.PlayerPrefs.SetBool("ratedGame", false);
					langID = "Declined";
					if (Debug.isDebugBuild) {
						Debug.Log("Rate Popup Declined");
					}
					EndRatePopUp();
				}
				break;
				default: {		// remind - queue the popup for a later level
					QueueRatePopUpLevel();
					langID = "Remind";
					if (Debug.isDebugBuild) {
						Debug.Log("Rate Popup Remind");
					}
				}
				break;
			}
			PreviewLabs.PlayerPrefs.SetInt("lastGameFlowAction", (int)GameFlowAction.RATED_GAME);
			if (GameParameters.Instance.flurryActive) {
				Dictionary<string, string> additionalData = new Dictionary<string, string>();
				additionalData.Add("status", langID);
				NerdFlurry.Instance.LogEvent("Rate_Game", additionalData, false);
			}
			if (GameParameters.Instance.facebookAnalyticsActive) {
				Dictionary<string, object> additionalData = new Dictionary<string, object>();
				// fb_success is 1 only for "Rated"; declines and reminders both log 0.
				additionalData.Add("fb_success", langID == "Rated" ? 1 : 0);
				FBManager.Instance.LogAppEvent("rate_game", 1.0f, additionalData);
			}
			return;
		};
	}

	/// <summary>
	/// Picks the next entry of rateGameAfterLevel above the highest completed level. Example with
	/// {3, 8, 15}: stored 0 and highest 4 gives 8; stored 15 or more ends prompting; stored 8 and
	/// highest 5 is left unchanged. If no entry is above the highest level, the stored value stays
	/// as it was. A null or empty array returns without writing.
	/// </summary>
	private void QueueRatePopUpLevel() {
		ratePopUpLevel = PreviewLabs.PlayerPrefs.GetInt("ratePopUpLevel", 0);
		int[] rateGameAfter = GameParameters.Instance.rateGameAfterLevel;
		if (rateGameAfter == null || rateGameAfter.Length == 0) { return; }	// skip block if rate game is disabled

		if (ratePopUpLevel >= rateGameAfter[rateGameAfter.Length - 1]) {
			// no more levels to wait for => mark as rated and dont ask again
			EndRatePopUp();
			return;
		}
		else if (ratePopUpLevel <= gameState.highestCompletedLevelID) {
			// popup level is not a level beyong then one in progress
			// look for a new level to queue popup
			for (int i = 0; i < rateGameAfter.Length; i++) {
				if (gameState.highestCompletedLevelID < rateGameAfter[i]) {
					ratePopUpLevel = rateGameAfter[i];
					break;
				}
			}
			// else popup level is ahead of current level in progress, leave unchanged
		}

		PreviewLabs.PlayerPrefs.SetInt("ratePopUpLevel", ratePopUpLevel);
	}

	/// <summary>
	/// Overwrites the target level directly in both PlayerPrefs and the field, with no check
	/// against rateGameAfterLevel.
	/// </summary>
	public void QueueRatePopUpLevel(int queueLevel) {
		PreviewLabs.PlayerPrefs.SetInt("ratePopUpLevel", queueLevel);
		ratePopUpLevel = queueLevel;
	}

	private void EndRatePopUp() {
		// 10000 is the "stop asking" value: QueueRatePopUpLevel ends at once when it is at or
		// above the last configured level, and Start's rate branch needs the highest level to
		// reach it.
		QueueRatePopUpLevel(10000);
	}

	public void SuggestRevives() {
		// A YES answer opens the shop's product tab at the revive item; NO only closes the dialog.
		DialogWindowManager.Open(GameStrings.Get("SUGGESTREVIVES"),
			new DialogWindowResult[] { DialogWindowResult.YES, DialogWindowResult.NO },
		                         suggestReviveSprite, true,
			delegate(DialogWindowResult r) {
				if (r == DialogWindowResult.YES) {
					OpenShopToProducts("ReviveItem");
				}
			}
		);
	}

	public void SuggestUpgrades() {
		// The counter goes down before the check, so the dialog is queued only once it reaches 0
		// or below. Example: stored 3 becomes 2 and returns, and the dialog appears on the third
		// call.
		PreviewLabs.PlayerPrefs.SetInt("suggestUpgradeSkipsLeft", PreviewLabs.PlayerPrefs.GetInt("suggestUpgradeSkipsLeft") - 1);
		if (PreviewLabs.PlayerPrefs.GetInt("suggestUpgradeSkipsLeft", 0) > 0) { return; }

		Dictionary<DialogWindowResult, string> buttonValues = new Dictionary<DialogWindowResult, string>();
		buttonValues.Add(DialogWindowResult.YES, GameStrings.Get("UPGRADE"));
		// if "cancel" value is more then 12 chars then word cancel will be abnormally big
		buttonValues.Add(DialogWindowResult.CANCEL, GameStrings.Get("LATER") != string.Empty ? GameStrings.Get("LATER") : GameStrings.Get("CANCEL"));

		DialogWindowManager.Queue(GameStrings.Get("SUGGESTUPGRADES"), buttonValues, suggestUpgradeSprite, true, delegate(DialogWindowResult r) {
			if (r == DialogWindowResult.YES) {
				OpenShop();
			}
			// Any answer resets the skip counter, so the next suggestion comes after
			// suggestUpgradeSkipCount more calls.
			PreviewLabs.PlayerPrefs.SetInt("suggestUpgradeSkipsLeft", GameParameters.Instance.suggestUpgradeSkipCount);
		});

	}

	private void TransactionCancelled() {
		LoadingScreen.Instance.HideLoadingScreen();
	}

	/// <summary>
	/// Each purchase handler below hides the loading screen shown during the transaction and saves
	/// player game data; TransactionCancelled only hides the loading screen.
	/// </summary>
	private void OnRevivesPurchaseComplete() {
		LoadingScreen.Instance.HideLoadingScreen();
		GameServices.Instance.SavePlayerGameData();
	}

	private void OnBundlePurchaseComplete() {
		LoadingScreen.Instance.HideLoadingScreen();
		GameServices.Instance.SavePlayerGameData();
	}

	private void OnStarsPurchaseComplete() {
		LoadingScreen.Instance.HideLoadingScreen();
		GameServices.Instance.SavePlayerGameData();
	}

	private void OnDoublerPurchaseComplete() {
		LoadingScreen.Instance.HideLoadingScreen();
		GameServices.Instance.SavePlayerGameData();
	}

	private void OnPowerupPurchaseComplete() {
		LoadingScreen.Instance.HideLoadingScreen();
		GameServices.Instance.SavePlayerGameData();
	}

	private void OnRemoveAdsPurchaseComplete() {
		LoadingScreen.Instance.HideLoadingScreen();
		GameServices.Instance.SavePlayerGameData();
	}

	private void OnRechargeStaminaPurchaseComplete() {
		LoadingScreen.Instance.HideLoadingScreen();
		GameServices.Instance.SavePlayerGameData();
	}

	private void OnMapTransformStarted() {
		// Cancels a pending fade-in from an earlier transform end, so it cannot bring the elements
		// back during this transform.
		CancelInvoke("FadeInUpperScreenElements");

		targetAlpha = 0f;
		// The duration scales with the current alpha. When alpha is already 0 no fade starts, and
		// the character info is not minimized.
		fadeDuration = 0.15f * upperScreenElements.alpha;
		if (fadeDuration > 0f) {
			fading = true;
			// minimize character info
			if (characterBubble != null && characterBubble.activeSelf) {
				CharacterInfoDisplay characterInfo = characterBubble.GetComponentInChildren<CharacterInfoDisplay>();
				if (characterInfo != null && !characterInfo.minimized) {
					characterInfo.ToggleMinimize();
				}
			}
		}
	}

	private void OnMapTransformEnded() {
		// Waits 0.75 seconds after the transform before fading back in.
		Invoke("FadeInUpperScreenElements", 0.75f);
	}

	private void FadeInUpperScreenElements() {
		targetAlpha = 1f;
		// Example: alpha 0.4 gives fadeDuration 0.3, so Update raises alpha about 2 per second and
		// reaches 1 in about 0.3 s.
		fadeDuration = 0.5f * (targetAlpha - upperScreenElements.alpha);
		if (upperScreenElements.alpha < 1f) {
			fading = true;
		}
	}

	/// <summary>
	/// Always closes objectives first. It returns early when no character has spawned, and
	/// highlights the character info instead when the selected character is locked. Otherwise it
	/// closes the ad, plays the press sound, posts "StartLevel", places the ping, cancels all
	/// pending Invokes, disables touch and hides the menu.
	/// </summary>
	public void StartLevel() {
		CloseObjectives();

		// dont start level if player has not picked a character yet
		if (!MenuCharacterManager.Instance.characterSpawned) { return; }
		// don't start level if character is locked
		if (!MenuCharacterManager.Instance.selectedCharacterActive) {
			MenuCharacterManager.Instance.HighlightCharacterInfo();
			return;
		}

		AdsManager.Instance.AdMobClosed();

		MasterAudio.PlaySound("LevelButtonPress", 1.0f);
		NotificationCenter.DefaultCenter.PostNotification(this, "StartLevel");
		// position ping at the level starting station
		if (LevelMap.Instance.pingClicked != null && lastTappedLevelButton != null) {
			LevelMap.Instance.pingClicked.position = lastTappedLevelButton.transform.position;
			LevelMap.Instance.pingClicked.gameObject.SetActive(true);
		}
		CancelInvoke();
		LoadingScreen.Instance.DisableTouch();
		mainMenu.SetActive(false);
    }

	/// <summary>
	/// A null or empty name does nothing. Otherwise it sets the level on the game state before
	/// running the normal start path.
	/// </summary>
	public void StartLevel(string levelName) {

		// quit if no level name was passed
		if (string.IsNullOrEmpty(levelName)) { return; }

		GameState.Instance.SetLevel(levelName);

		StartLevel();
	}

	public void OpenLeaderboard() {
		GameServices.Instance.ShowLeaderboard();
	}

	public void OpenAchievements() {
		GameServices.Instance.ShowAchievements();
	}

	public void PlayRewardVideoAd() {
		AdsManager.Instance.ShowRewardVideoAd();
		if (GameParameters.Instance.flurryActive) {
			NerdFlurry.Instance.LogEvent("Watch_VideoAd_For_Revive", false);
		}

		// Facebook analytics
		if (GameParameters.Instance.facebookAnalyticsActive) {
			Dictionary<string, object> additionalData = new Dictionary<string, object>();
			additionalData.Add("fb_content_type", "RewardVideo");
			additionalData.Add("fb_level", "Menu");
			FBManager.Instance.LogAppEvent("fb_mobile_content_view", 1.0f, additionalData);
		}

		// set last video play time
		PreviewLabs.PlayerPrefs.SetLong("lastVideoAdPlayTime", DateTime.UtcNow.Ticks);
		if (rewardButton != null) {
			rewardButton.SetActive(false);
		}
	}

	// Test show ad button
	public void LoadInterstitialAd() {
		AdsManager.Instance.LoadInterstitialAds();
	}

	public void ShowInterstitialAd() {
		AdsManager.Instance.ShowInterstitialAd(AdPlacement.Home);
	}

	public void ToggleBanner() {
		// Toggles the banner based on AdsManager's current showing flag.
		if (AdsManager.Instance.isBannerShowing) {
			AdsManager.Instance.HideBannerAd();
		}
		else {
			AdsManager.Instance.ShowBannerAd();
		}
	}

	private IEnumerator ShowRewardButtonWhenReady() {
		// Checks every 0.2 seconds until a video is ready, the cooldown has passed and the main
		// menu is active; the button may have been destroyed meanwhile.
		while (true) {
			if (IsRewardsButtonReady() && mainMenu.activeSelf) {
				// Reward button may be destroyed so check if still exist
				if (rewardButton != null) {
					rewardButton.SetActive(true);
				}
				break;
			}
			else {
				yield return Yielders.Get(0.2f);
			}
		}
	}

	public bool IsRewardsButtonReady() {
        // Splits the cooldown in minutes into whole minutes plus seconds: 10 becomes 10 min 0 s,
        // and 2.5 becomes 2 min 30 s. When no video has ever played, the stored time is 0, so only
        // video readiness matters.
        return AdsManager.Instance.readyToShowRewardsVideo &&
            PreviewLabs.PlayerPrefs.GetLong("lastVideoAdPlayTime", 0L) + new TimeSpan(0, (int)videoAdCooldownTime, (int)((videoAdCooldownTime - Mathf.Floor(videoAdCooldownTime)) * 60f)).Ticks
            <= DateTime.UtcNow.Ticks;
    }
}
