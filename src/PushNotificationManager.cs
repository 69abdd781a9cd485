/*
 * Starts OneSignal and acts on pushes that carry extra data: it starts a data update, asks for a
 * rating or grants revives. It also schedules push messages to this device from localized strings.
 * Scheduling needs the static `playerID`, which is set only after `MakePlayerIdAvailable` (or the
 * pending-send callback) gets IDs back from OneSignal.
 */
using UnityEngine;
using System.Collections.Generic;
using OneSignalPush.MiniJSON;
using System.Linq;

public class PushNotificationManager : MonoBehaviour {

	static string appID = "YOUR_ONESIGNAL_APP_ID";
	
	// Wake up OneSignal and setup notification handlers
	void Start()
	{
		bool registerPushNotification = PreviewLabs.PlayerPrefs.GetBool("introPlayed", false);
		
		//OneSignal initialization
		OneSignal.SetLogLevel(OneSignal.LOG_LEVEL.VERBOSE, OneSignal.LOG_LEVEL.NONE);
		OneSignal.StartInit(appID, "YOUR_GOOGLE_PROJECT_NUMBER")
			.HandleNotificationReceived(HandleNotificationReceived)
			.HandleNotificationOpened(HandleNotificationOpened)
			.InFocusDisplaying(OneSignal.OSInFocusDisplayOption.Notification)
			.EndInit();
		
		// Stores the inverse of `introPlayed`, so `registerPushNotification` is true only while
		// the intro has not been played yet.
		PreviewLabs.PlayerPrefs.SetBool("registerPushNotification", !registerPushNotification);

	}
	
	static string playerID;
	
	static string notificationToSend;
	
	static int sendNotificationInSeconds;

	static void HandleNotificationReceived (OSNotification notification)
	{
	    var payload = notification.payload;
	    var message = payload.body;
	
		if (Debug.isDebugBuild)
			Debug.Log("GameControllerExample:HandleNotificationReceived: " + message);
		if (Debug.isDebugBuild)
		    Debug.Log("displayType: " + notification.displayType);
		    
		Dictionary<string, object> additionalData = payload.additionalData;
		if (additionalData == null) {
			if (Debug.isDebugBuild)
				Debug.Log("[HandleNotificationReceived] Additional Data == null");
		} else {
			if (Debug.isDebugBuild)
				Debug.Log("[HandleNotificationReceived] message " + message + ", additionalData: " + JsonUtility.ToJson(additionalData));
			
			// An update starts only when neither a database nor an asset update is running, so
			// updates never overlap.
			if (additionalData.ContainsKey("UpdateData") && !Singlet<UpdateManager>.Instance.isUpdatingDb && !Singlet<UpdateManager>.Instance.isUpdatingAssets)
			{
				Singlet<UpdateManager>.Instance.StartUpdate(false);
			}

            // Each key is checked on its own, so one payload can trigger several actions.
            if (additionalData.ContainsKey("rateTheGame"))
            {
                RateGame();
            }
            
            if (additionalData.ContainsKey ("grantRevives")) {
                var gameState = GameState.Instance;
            	// Adds 50 revives on every received push with this key, so a repeated push grants
            	// them again.
            	gameState.playerRevives += 50;
            }
		}
	    
	}
	
	// Gets called when the player opens the notification.
	public static void HandleNotificationOpened(OSNotificationOpenedResult result)
	{
	    var payload = result.notification.payload;
	    var message = payload.body;
	    var actionID = result.action.actionID;
	    
	    if (Debug.isDebugBuild)
	    	Debug.Log("GameControllerExample:HandleNotificationOpened: " + message);
	
	    Dictionary<string, object> additionalData = payload.additionalData;
		if (additionalData == null) {
			if (Debug.isDebugBuild)
				Debug.Log("[HandleNotificationOpened] Additional Data == null");
		} else {
			if (Debug.isDebugBuild)
				Debug.Log("[HandleNotificationOpened] message " + message + ", additionalData: " + JsonUtility.ToJson(additionalData));
		}

	}

	public static void ScheduleLocalNotification(string localizedStringKey = null, int inSeconds = 0, int[] variations = null)
	{
		if (Debug.isDebugBuild) {
			if (playerID == null)
				Debug.Log("playerID is NULL");
		}
		
		// Returns silently when no player ID has arrived yet or the key is empty.
		if (!string.IsNullOrEmpty(playerID) && 
			!string.IsNullOrEmpty(localizedStringKey))
		{
			string finalLocalizedStringKey = null;
			string message = null;
			
			var selected = new List<int>();
			// Tries the variations in random order without repeats, appending the number to the
			// key and stopping at the first non-empty string. For example, key "k" with {1,4}
			// tries "k4" or "k1" first; if both are empty, `message` stays empty and nothing is
			// posted.
			if (variations != null && variations.Length > 0)
			{
				// attempt to pull a variation from the list
				while (selected.Count < variations.Length)
				{
					int variation = Random.Range(0, variations.Length);
					while (selected.Contains(variation))
					{
						variation = Random.Range(0, variations.Length);
					}
					selected.Add(variation);
					
					// Add variant to suffix
					finalLocalizedStringKey = localizedStringKey + variations[variation].ToString();
					
					// See if we can get the data with this suffix
					message = GameStrings.Get(finalLocalizedStringKey);
					if (!string.IsNullOrEmpty(message)) break;
				}
			}
			else
				// try to retrieve the value for the localized string key (though the method should never return null)
				message = GameStrings.Get(localizedStringKey);

			if (!string.IsNullOrEmpty(message))
			{
				// The message is addressed only to this device's player ID. It is sent at now
				// (UTC) plus `inSeconds`, so 0 means right away.
				var notification = new Dictionary<string, object> {
					{"contents", new Dictionary<string, string>() {{GameStrings.currentLanguage, message}}}, 
					{"include_player_ids", new List<string>(){playerID}},
					{"send_after", System.DateTime.Now.ToUniversalTime().AddSeconds(inSeconds).ToString("U")}
				};

				OneSignal.PostNotification(notification, (Dictionary<string, object> responseSuccess) => {
					if (Debug.isDebugBuild)
						Debug.Log("Notification posted successful! Delayed by abpressout 30 secounds to give you time to press the home button to see a notification vs an in-app alert.\n" + Json.Serialize(responseSuccess));
				}, (Dictionary<string, object> responseFailure) => {
					if (Debug.isDebugBuild)
						Debug.Log("Notification failed to post:\n" + Json.Serialize(responseFailure));
				});
			}
		}
	}
	
	/// <summary>
	/// Only logs; no scheduled notification is removed.
	/// </summary>
	public static void ClearLocalNotifications()
	{
		if (Debug.isDebugBuild)
		{
			Debug.Log("Removing single user notification wasn't available at the time.  Check with OneSignal again.");
		}
	}
	
	public static void MakePlayerIdAvailable ()
	{
		// Asks for IDs only while none is stored, so later calls do nothing.
		if (playerID == null)
			OneSignal.IdsAvailable(SetPlayerID);
	}
	
	static void SetPlayerID(string playerId, string pushToken)
	{
		playerID = playerId;
	}
	
	static void ScheduleNotificationOnIdsAvailable(string playerId, string pushToken){
		playerID = playerId;
		// Sends the notification held in `notificationToSend` once the ID is known.
		ScheduleLocalNotification(notificationToSend, sendNotificationInSeconds);
	}

    static void RateGame()
    {
        // Shows the rating prompt now only in the main menu, outside a level-up, after at least
        // one completed level, and if the game is not rated. Otherwise it queues the prompt for
        // the next level, e.g. highest completed 3 queues level 4.
        if (GameState.Instance.mainMenuActive && !GameState.Instance.levelingUp && (int)GameState.Instance.highestCompletedLevelID != 0 &&
            !PreviewLabs.PlayerPrefs.GetBool("ratedGame", false))
        {
            MenuUIManager.Instance.RateTheGame();
        }
        else {
            MenuUIManager.Instance.QueueRatePopUpLevel((int)GameState.Instance.highestCompletedLevelID + 1);
        }
    }
}
