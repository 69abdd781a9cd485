/*
 * Wraps the Facebook SDK in a singleton that survives scene loads. It logs in, posts the player's
 * score, loads the app's score table into users, and logs app events. When the SDK is not
 * initialized, Login queues itself on OnInit, checks internet availability and initializes. Once
 * logged in, LoginCallback posts the score if publishAttemps is zero and then loads the table;
 * otherwise it only loads the table. Listeners learn each outcome through OnInit, OnAuthenticate
 * and OnScoreLoaded, and the first login grants a one-time star reward.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using Facebook.Unity;

public class FBManager : Singlet<FBManager>
{
	/// <summary>
	/// Set once a score table loads without error; only Logout clears it.
	/// </summary>
	public bool isScoreLoaded;
	/// <summary>
	/// Counts PostUserScore calls. Zero makes the next login post the score, and any higher value
	/// makes later logins only reload the table; FBHighScores resets it on enable.
	/// </summary>
	public int publishAttemps;

	/// <summary>
	/// Token cached during Login; userID and every permission check read it, so they report nothing
	/// until Login has run.
	/// </summary>
	private AccessToken accessToken;

	public Action<bool> OnInit;
	public Action<bool> OnAuthenticate;
	public Action<bool> OnScoreLoaded;
	public Action OnSignout;

	public Dictionary<string, FBUser> users = new Dictionary<string, FBUser>(); // Dictionary with Key as facebook userID String and Value as Data structure FBUser

	/// <summary>
	/// Start times taken from Time.time, keyed by event name, for events that are waiting for
	/// EndLogTimedAppEvent.
	/// </summary>
	private Dictionary<string, float> timedEvents = new Dictionary<string, float>();



	public string userID
	{
		get
		{
			if(accessToken != null) return accessToken.UserId;
			else return null;
		}
	}


	void Awake ()
	{
		// Kept across scene loads so subscribers, the token and loaded scores persist between
		// menus.
		DontDestroyOnLoad(gameObject);
	}



	/// <summary>
	/// The internet check runs first; only when it succeeds is the SDK initialized, and otherwise
	/// OnInit(false) is raised.
	/// </summary>
	public void Init()
	{
		if(Debug.isDebugBuild) Debug.Log("FBManager Init");
		Singlet<InternetAvailability>.Instance.OnCheckComplete += OnCheckComplete;
		Singlet<InternetAvailability>.Instance.CheckAvailability();
	}


	void OnCheckComplete (bool available)
	{
		// Detaches itself so each subscription receives a single answer.
		Singlet<InternetAvailability>.Instance.OnCheckComplete -= OnCheckComplete;
		if(Debug.isDebugBuild) Debug.Log("Internet available: "+ available);

		if(available)
		{
			FBInit();
		}
		else
		{
			if(Debug.isDebugBuild) Debug.Log("Unable to connect to the internet.");
			if(OnInit != null) OnInit(false);
		}
	}


	// These methods are used to initialize and login the user.

	public void FBInit()
	{
		// When the SDK is already initialized it is only reactivated, and OnInit(true) is raised
		// synchronously, so chained logins continue at once.
		if(!FB.IsInitialized)
		{
	    	FB.Init(InitCallback, OnHideUnity);
		}
		else
		{
			FB.ActivateApp();
			if(OnInit != null) OnInit(true);
		}
	}

	private void InitCallback ()
	{
		if (FB.IsInitialized) {
			FB.ActivateApp();
		} else {
			Debug.Log("Failed to Initialize the Facebook SDK");
		}
		if(OnInit != null) OnInit(FB.IsInitialized);
	}

	/// <summary>
	/// Game time freezes while an SDK dialog hides the game and resumes at normal speed when the
	/// game is shown again.
	/// </summary>
	private void OnHideUnity (bool isGameShown)
	{
		if (!isGameShown)
		{
			Time.timeScale = 0;
		}
		else
		{
			Time.timeScale = 1;
		}
	}



	public void Login(bool publish=false)
	{
		if(Debug.isDebugBuild && accessToken != null) Debug.Log("Log into Facebook - publish: "+ publish);

		// If the app has not been initialized, do so first.
		if(!FB.IsInitialized)
		{
			// Chain a login onto the init.
			if(publish)
			{
				// The chained handler detaches itself and calls Login again after init, so the
				// publish choice carries over.
				OnInit+= OnInitLoginWithPublish;
			}
			else
			{
				OnInit += OnInitLogin;
			}

			Init();
			return;
		}

		// Re-read from the SDK on each call so that the permission checks below see the current
		// grant.
		accessToken = AccessToken.CurrentAccessToken;
		// A cached token skips the read login dialog and jumps straight to LoginCallback, with result
		// left null.
		if((accessToken != null && !publish) || (FB.IsLoggedIn && ((publish && HasPublishPermissions()) || (!publish && HasReadPermissions()))))
 		{
			// If we did have cached permissions but got to this function
			// then the app must be re-initializing.  Call login completed
			// for the scene that depends on those permissions.
			if(Debug.isDebugBuild && accessToken != null) Debug.Log("Facebook already has access token: "+ accessToken.ToJson() +".  Skipping login.");
			LoginCallback();
			return;
		}

		if(publish)
		{
			List<string> permissions = new List<string>() {"publish_actions"};
			FB.LogInWithPublishPermissions(permissions, LoginCallback);
		}
		else
		{
			List<string> permissions = new List<string>() {"email", "user_friends"};
			FB.LogInWithReadPermissions(permissions, LoginCallback);
		}
	}


	// If the user isn't logged in, prompt them to.  If they are logged in, then proceed.
	private void LoginCallback (ILoginResult result=null)
	{
		if(Debug.isDebugBuild) Debug.Log("Facebook login callback - logged in: "+ FB.IsLoggedIn);

		if (FB.IsLoggedIn)
		{
			accessToken = AccessToken.CurrentAccessToken;

			// The first successful login sets the saved opt-in flag and grants the reward;
			// GrantReward also checks its own flag, so the stars are paid once.
			if(!PreviewLabs.PlayerPrefs.GetBool("useFacebook"))
			{
				PreviewLabs.PlayerPrefs.SetBool("useFacebook", true);
				GrantReward();
			}

			// Example: after publishAttemps is reset to 0, login calls PostUserScore, which raises
			// it to 1. If publish permission is missing, that call starts a publish login instead
			// of posting, and its callback sees 1 and only loads scores.
			if(publishAttemps == 0)
			{
				PostUserScore();
			}
			else
			{
				LoadAppScores();
			}
		}
		else
		{
			Debug.Log("Facebook login cancelled.");
			// Clearing the opt-in flag makes the screens fall back to the join and login buttons.
			PreviewLabs.PlayerPrefs.SetBool("useFacebook", false);
		}

		// Raised on both paths, after any score request has started but before its result arrives.
		if(OnAuthenticate != null) OnAuthenticate(FB.IsLoggedIn);
	}


	private void OnInitLogin(bool success)
	{
		// Detaches itself so a later init does not trigger another login. On failure the chain
		// simply stops here, while other OnInit listeners still see false.
		OnInit -= OnInitLogin;
		if(success)
		{
			Login();
		}
	}


	private void OnInitLoginWithPublish(bool success)
	{
		OnInit -= OnInitLoginWithPublish;
		if(success)
		{
			Login(true);
		}
	}


	public FBUser GetUserInfo()
	{
		// Indexes the table directly, so the user must already be loaded and userID must be
		// non-null, or the dictionary throws.
		return users[userID];
	}



	public void PostUserScore()
	{
		// Returns without counting an attempt when logged out.
		if(!FB.IsLoggedIn) return;
		publishAttemps++;

		if(!HasPublishPermissions())
		{
			Login(true);
			return;
		}

		int score = new GameStats().score;

		if(Debug.isDebugBuild) Debug.Log("Post User Score: "+ score);

		Dictionary<string, string> scoreData = new Dictionary<string, string>() { {"score", score.ToString()} };
		// The score is sent as a string form field; a successful post goes on to reload the table.
		FB.API("/me/scores", HttpMethod.POST, PostUserScoreCallback, scoreData);
	}



	public bool HasPublishPermissions()
	{
		return HasPermissions("publish_actions");
	}


	public bool HasReadPermissions()
	{
		return HasPermissions("user_friends");
	}


	/// <summary>
	/// Exact string match against the cached token's permission list; false when no token is
	/// cached.
	/// </summary>
	public bool HasPermissions(string permission)
	{
		if(accessToken == null) return false;

		IEnumerable<string> permissions = accessToken.Permissions;
		foreach (string perm in permissions)
		{
			if(perm == permission) return true;
		}
		return false;
	}


	private void PostUserScoreCallback (IGraphResult result)
	{
		if (string.IsNullOrEmpty(result.Error))
		{
			if(Debug.isDebugBuild) Debug.Log("Score successfully submited\nCurrent Player Score = " + result.RawResult);

			LoadAppScores();
		}
		else
		{
			if(Debug.isDebugBuild) if(result.Error != null) Debug.Log(result.Error);
		}
	}


	private void LoadAppScores()
	{
		if(Debug.isDebugBuild) Debug.Log("Get Scores for app id: "+ FB.AppId);

		FB.API("/" + FB.AppId + "/scores", HttpMethod.GET, LoadAppScoresCallback, null);
	}


	/// <summary>
	/// Rebuilds users from the response's data array. Each entry gives user.id, user.name and
	/// score, and the score is parsed from its string form, so either numeric or text JSON values
	/// work. The table is cleared first, so it holds only this response, in response order. A user
	/// ID listed twice would make Add throw.
	/// </summary>
	private void LoadAppScoresCallback (IGraphResult result)
	{
		if (string.IsNullOrEmpty(result.Error))
		{
			users.Clear();

			if(Debug.isDebugBuild) Debug.Log("LoadAppScores rawResult: "+ result.RawResult);

			// An empty result leaves users empty but still marks the scores as loaded.
			if(result.ResultDictionary.Count != 0)
			{
				List<object> scoresList = (List<object>)result.ResultDictionary["data"];

				for (int i =0; i < scoresList.Count; i++)
				{
					Dictionary<string, object> score = (Dictionary<string, object>)scoresList[i];
					Dictionary<string, object> scoreUser = (Dictionary<string, object>)score["user"];

					FBUser fbUser = new FBUser();
					fbUser.userId = (string)scoreUser["id"];
					fbUser.userName = (string)scoreUser["name"];
					fbUser.userScore = int.Parse(score["score"].ToString());
					users.Add(fbUser.userId, fbUser);
				}

				if(Debug.isDebugBuild) Debug.Log("Scores Loaded: "+ scoresList.Count +" scores.\nPlayer Score: "+ GetScoreByUserId(accessToken.UserId));
			}

			isScoreLoaded = true;
		}
		else
		{
			if(Debug.isDebugBuild) if(result.Error != null) Debug.Log("Response from Facebook: "+ result.Error);
		}

		// Raised after both success and error, so waiting screens are always released.
		if(OnScoreLoaded != null) OnScoreLoaded(result.Error == null);
	}


	/// <summary>
	/// Returns 0 for a null ID or for a user missing from the table, so 0 can also mean "no entry".
	/// </summary>
	public int GetScoreByUserId(string userid)
	{
		FBUser user = null;
		if(userid != null) users.TryGetValue(userid, out user);

		if(user != null)
			return user.userScore;

		return 0;
	}


	/// <summary>
	/// Starts a square-picture load for every loaded user; the handler here only detaches itself.
	/// </summary>
	public void LoadProfileImages()
	{
		if(users.Count == 0) return;

		foreach(KeyValuePair<string, FBUser> user in users)
		{
			user.Value.OnProfileImageLoaded += HandleOnProfileImageLoaded;
			user.Value.LoadProfileImage(FacebookProfileImageSize.square);
		}
	}
	private void HandleOnProfileImageLoaded(FBUser obj)
	{
		obj.OnProfileImageLoaded -= HandleOnProfileImageLoaded;
	}



	public void GrantReward()
	{
		// The faceBookStarsGranted flag makes the reward one-time across sessions. The new star
		// total is written to prefs at once but flushed to storage only while the main menu is
		// active.
		if(!PreviewLabs.PlayerPrefs.GetBool("faceBookStarsGranted"))
		{
			GameStatsSecure gameStats = Singlet<GameState>.Instance.gameStats;

			gameStats.stars += GameParameters.Instance.fbSigninReward;
			// don't flush here - only want it to flush if changed from main menu
			PreviewLabs.PlayerPrefs.SetInt("stars", Singlet<GameState>.Instance.gameStats.stars.GetDecrypted());
			PreviewLabs.PlayerPrefs.SetBool("faceBookStarsGranted", true);
			if(Singlet<GameState>.Instance.mainMenuActive) PreviewLabs.PlayerPrefs.Flush();

			// After the dialog closes, the fanfare plays 0.3 seconds later through Invoke, which
			// finds the method by name.
			DialogWindowManager.Open(string.Format(GameStrings.Get("YOUGOTSTARS"), GameParameters.Instance.fbSigninReward), (DialogWindowResult[])null, null, true, delegate(DialogWindowResult obj) {
				Invoke("UpdateStarCount", 0.3f);
			});
		}
	}


	private void UpdateStarCount()
	{
		DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget("fanFare", 1f, null, 0f, "fanFare1");
	}

		

	/// <summary>
	/// Only isScoreLoaded is reset; users and the cached token remain, so userID keeps returning
	/// the old ID until the next Login.
	/// </summary>
	public void Logout()
	{
		FB.LogOut();
		isScoreLoaded = false;

		if(OnSignout != null) OnSignout();
	}



	public int GetUserScore()
	{
		return GetScoreByUserId(userID);
	}



	//
	// app event logging functions
	//
	public void LogUnlockedAchievementEvent(string description)
	{
		if (!FB.IsInitialized) return;

		var parameters = new Dictionary<string, object>();
		parameters ["fb_description"] = description;
		FB.LogAppEvent (
			AppEventName.UnlockedAchievement,
			null,
			parameters
		);
	}



	public void LogInitiatedCheckoutEvent(string contentId, string contentType, int numItems, bool paymentInfoAvailable, string currency, double totalPrice)
	{
		if (!FB.IsInitialized) return;

		var parameters = new Dictionary<string, object>();
		parameters[AppEventParameterName.ContentID] = contentId;
		parameters[AppEventParameterName.ContentType] = contentType;
		parameters[AppEventParameterName.NumItems] = numItems;
		// The boolean is sent as 1 or 0.
		parameters[AppEventParameterName.PaymentInfoAvailable] = paymentInfoAvailable ? 1 : 0;
		parameters[AppEventParameterName.Currency] = currency;
		FB.LogAppEvent(
			AppEventName.InitiatedCheckout,
			(float)totalPrice,
			parameters
		);
	}


	/// <summary>
	/// Optional fields are added only when non-empty; a price of 0 still logs a purchase.
	/// </summary>
	public void LogPurchasedEvent(int numItems, string contentType=null, string contentId=null, double price=0, string currency=null)
	{
		if (!FB.IsInitialized) return;

		var parameters = new Dictionary<string, object>();
		parameters[AppEventParameterName.NumItems] = numItems;
		if(!String.IsNullOrEmpty(contentType)) parameters[AppEventParameterName.ContentType] = contentType;
		if(!String.IsNullOrEmpty(contentId)) parameters[AppEventParameterName.ContentID] = contentId;
		if(!String.IsNullOrEmpty(currency)) parameters[AppEventParameterName.Currency] = currency;
		FB.LogPurchase(
			(float)price,
			currency,
			parameters
		);
	}



	public void LogAppEvent(string eventToLog, float valueToSum=0, Dictionary<string, object> parameters=null)
	{
		if (!FB.IsInitialized) return;

		FB.LogAppEvent(
			eventToLog,
			valueToSum,
			parameters
		);
	}
	public void StartLogTimedAppEvent(string eventToLog)
	{
		if (!FB.IsInitialized) return;

		// A repeated start for an event that is already running is ignored, so the first start
		// time is kept.
		if(!timedEvents.ContainsKey(eventToLog))
		{
			timedEvents.Add(eventToLog, Time.time);
		}
	}
	public void EndLogTimedAppEvent(string eventToLog, Dictionary<string, object> parameters=null)
	{
		if (!FB.IsInitialized) return;

		float eventStart;
		// An end without a matching start logs nothing.
		if(timedEvents.TryGetValue(eventToLog, out eventStart))
		{
			// Elapsed seconds become the value to sum; a start at 12.5 and an end at 20 log 7.5.
			// The entry is then removed so the event can be timed again.
			FB.LogAppEvent(
				eventToLog,
				Time.time - eventStart,
				parameters
			);
			timedEvents.Remove(eventToLog);
		}
	}



}
