/*
 * Drives a friends high-score panel that reads its data from the FBManager singleton. On enable it
 * shows a join screen when the saved useFacebook flag is off. Otherwise it shows a loading state
 * and starts a login, and FBManager later raises OnInit, OnAuthenticate and OnScoreLoaded, which
 * decide between the score list and the no-connection screen. PopulateWindow turns FBManager.users
 * into rows, reusing the row objects kept in items across refreshes. Profile pictures arrive
 * later, as each FBUser raises OnProfileImageLoaded. Separate button handlers share a game link,
 * send app invites that add a revive, and post a text share through MyTwitter.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using Facebook.Unity;

public class FBHighScores : MonoBehaviour
{
	public GameObject joinScreen;
	public GameObject highScoreScreen;
	public GameObject highScoreContent;
	public GameObject highScoreLoading;
	public GameObject noConnection;
	public GameObject joinButton;
	public GameObject loginButton;
	public Transform itemPrefab;
	public Transform parent;
	public Transform trophy;
	/// <summary>
	/// Row backgrounds: the signed-in user's row takes userColor, any other row at index 0 takes
	/// topPlayerColor, and the remaining rows alternate, with dark on odd indexes and light on even
	/// ones.
	/// </summary>
	public Color topPlayerColor = new Color(1f, .35f, .2f, .745f);
	public Color userColor = new Color(1f, .984f, .0f, .745f);
	public Color lightColor = new Color(.55f, .847f, .98f, .745f);
	public Color darkColor = new Color(.15f, .575f, .77f, .745f);

	/// <summary>
	/// Running vertical offset for the next row. It starts at 0 and drops by each row's height, so
	/// after N rows of height h it equals -N*h, which is later used to size the content rect.
	/// </summary>
	private float itemYpos;
	private RectTransform parentRect;

	/// <summary>
	/// Row cache indexed by list position, so later refreshes reuse rows instead of instantiating
	/// new ones.
	/// </summary>
	private List<FBScoreItemGroup> items = new List<FBScoreItemGroup>();
	/// <summary>
	/// Counts FBInit calls since the last enable; OnApplicationPause retries only while it is still
	/// zero.
	/// </summary>
	private int loginAttempts;


	private void Awake()
	{
		// Cached once so PopulateWindow can resize the scroll content to the total row height.
		parentRect = parent.GetComponent<RectTransform>();
	}


	private void OnEnable()
	{
		// With publishAttemps at zero, FBManager's next successful login posts the current score
		// before it loads the table, instead of only reloading the table.
		Singlet<FBManager>.Instance.publishAttemps = 0;
		loginAttempts = 0;

		// Without the saved opt-in flag no login is attempted. The join button shows until the
		// sign-in reward has been granted, and after that the login button shows instead.
		if(!PreviewLabs.PlayerPrefs.GetBool("useFacebook"))
		{
			highScoreScreen.SetActive(false);
			joinScreen.SetActive(true);
			noConnection.SetActive(false);

			bool starsGranted = PreviewLabs.PlayerPrefs.GetBool("faceBookStarsGranted");
			joinButton.SetActive(!starsGranted);
			loginButton.SetActive(starsGranted);
			return;
		}

		joinScreen.SetActive(false);
		noConnection.SetActive(false);
		highScoreScreen.SetActive(true);
		// The list stays hidden behind the loading indicator until ShowHighScores receives a
		// result.
		highScoreContent.SetActive(false);
		if(highScoreLoading != null) highScoreLoading.SetActive(true);

		FBInit();
	}

	private void OnDisable()
	{
		if(Singlet<FBManager>.IsReady())
		{
			Singlet<FBManager>.Instance.OnAuthenticate -= DisplayLoginError;
			Singlet<FBManager>.Instance.OnScoreLoaded -= ShowHighScores;
		}

		// Image handlers still pending on any user are detached as well, so a late picture does
		// not write into rows of a hidden panel.
		foreach(FBUser user in Singlet<FBManager>.Instance.users.Values)
		{
			user.OnProfileImageLoaded -= HandleOnProfileImageLoaded;
		}
	}


	/// <summary>
	/// Each handler is removed before it is added, so repeated calls, such as the one from
	/// OnApplicationPause, leave a single subscription per event. DisplayLoginError listens to both
	/// init and authentication because either can fail before any scores are requested.
	/// </summary>
	public void FBInit()
	{
		Singlet<FBManager>.Instance.OnInit -= DisplayLoginError;
		Singlet<FBManager>.Instance.OnInit += DisplayLoginError;

		Singlet<FBManager>.Instance.OnAuthenticate -= DisplayLoginError;
		Singlet<FBManager>.Instance.OnAuthenticate += DisplayLoginError;

		Singlet<FBManager>.Instance.OnScoreLoaded -= ShowHighScores;
		Singlet<FBManager>.Instance.OnScoreLoaded += ShowHighScores;

		// Login may chain through an internet check and SDK init first; the outcome arrives later
		// through the events subscribed above.
		Singlet<FBManager>.Instance.Login();
		loginAttempts++;
	}


	private void ShowHighScores(bool isSucceeded)
	{
		// Unsubscribing at once means one load fills the panel once; a later refresh needs another
		// FBInit.
		Singlet<FBManager>.Instance.OnScoreLoaded -= ShowHighScores;

		if(Debug.isDebugBuild) Debug.Log("ShowHighScores");

		// Both values are checked because isScoreLoaded stays true after any earlier successful
		// load, while the flag describes this request.
		if(isSucceeded && Singlet<FBManager>.Instance.isScoreLoaded)
		{
			joinScreen.SetActive(false);
			noConnection.SetActive(false);
			highScoreScreen.SetActive(true);
			highScoreContent.SetActive(true);
			if(highScoreLoading != null) highScoreLoading.SetActive(false);

			PopulateWindow();
		}
		else
		{
			noConnection.SetActive(true);
			highScoreScreen.SetActive(false);
			joinScreen.SetActive(false);
		}
	}


	/// <summary>
	/// Success is ignored here because ShowHighScores handles that path. Only a failure detaches
	/// these listeners and switches to the no-connection screen.
	/// </summary>
	private void DisplayLoginError(bool success)
	{
		if(!success)
		{
			Singlet<FBManager>.Instance.OnInit -= DisplayLoginError;
			Singlet<FBManager>.Instance.OnAuthenticate -= DisplayLoginError;

			if(Debug.isDebugBuild) Debug.Log("Could not log into facebook.");

			noConnection.SetActive(true);
			highScoreScreen.SetActive(false);
			joinScreen.SetActive(false);
		}
	}


	/// <summary>
	/// Rows follow the order in which FBManager.users enumerates. Example with three users, the
	/// signed-in one second: row 0 gets topPlayerColor and the trophy, row 1 gets userColor with
	/// rank 2, and row 2 gets lightColor with rank 3.
	/// </summary>
	private void PopulateWindow()
	{
		FBScoreItemGroup item;

		bool grayed = false;
		int index = 0;
		itemYpos = 0f;

		// Captured before the loop so that rows appended during this pass are not treated as
		// cached ones.
		int itemCount = items.Count;
		foreach(KeyValuePair<string, FBUser> user in Singlet<FBManager>.Instance.users)
		{
			if(itemCount > index)
			{
				item = items[index];
			}
			else
			{
				// A new group has no theItem yet, so AddItem instantiates a prefab for it.
				item = new FBScoreItemGroup();
			}

			// The user's color takes priority even at index 0, while the trophy below goes to
			// index 0 whoever owns that row.
			if(user.Key == Singlet<FBManager>.Instance.userID)
			{
				item.theItem = AddItem(userColor, item.theItem, user.Value);
			}
			else
			{
				if(index == 0)
				{
					item.theItem = AddItem(topPlayerColor, item.theItem, user.Value);
				}
				else
				{
					if(grayed)
					{
						item.theItem = AddItem(darkColor, item.theItem, user.Value);
					}
					else
					{
						item.theItem = AddItem(lightColor, item.theItem, user.Value);
					}
				}
			}

			// The component lookup runs once per group; reused groups keep their cached reference.
			if(item.fbScoreItem == null)
			{
				item.fbScoreItem = item.theItem.GetComponent<FBScoreItem>();
			}

			if(itemCount <= index)
			{
				items.Add(item);
			}
			else
			{
				items[index] = item;
			}

			// The trophy is moved onto the first row's rank slot and that row's rank text is
			// hidden; every other row shows its 1-based rank.
			if(index == 0 && trophy != null)
			{
				trophy.SetParent(item.fbScoreItem.userRank.transform.parent, false);
				trophy.position = item.fbScoreItem.userRank.transform.position;
				item.fbScoreItem.userRank.enabled = false;
			}
			else
			{
				item.fbScoreItem.userRank.enabled = true;
				item.fbScoreItem.userRank.text = (index+1).ToString();
			}

			bool hasFBData = false;
			// The name is rewritten only when the row now holds a different user; the score is
			// rewritten every time, as the same user's score may have changed.
			if(item.fbScoreItem.userID != user.Value.userId)
			{
				item.fbScoreItem.userID = user.Value.userId;
				item.fbScoreItem.userName.text = user.Value.userName;
			}
			else
			{
				hasFBData = true;
			}
			item.fbScoreItem.userScore.text = user.Value.userScore.ToString();

			// A row that now holds a different user, or one whose picture never arrived, requests
			// the square image; the handler detaches itself after one delivery.
			if(!hasFBData || items[index].fbScoreItem.userImage.texture == null)
			{
				user.Value.OnProfileImageLoaded += HandleOnProfileImageLoaded;
				user.Value.LoadProfileImage(FacebookProfileImageSize.square);
			}



			// The toggle runs for every row, including the top and user rows, so shading depends
			// on position alone.
			grayed = !grayed;
			index++;

			if(Debug.isDebugBuild)
			{
				Debug.Log(item.fbScoreItem.userID +" name: "+ item.fbScoreItem.userName.text +" image: "+ item.fbScoreItem.userImage.name +" rank: "+ item.fbScoreItem.userRank.text +" score: "+ item.fbScoreItem.userScore.text);
			}
		}

		if(parentRect != null)
		{
			// itemYpos now equals minus the sum of row heights, so its negation is the content
			// height; the scroll position is reset to the top.
			parentRect.sizeDelta = new Vector2(parentRect.sizeDelta.x, -itemYpos);
			parentRect.anchoredPosition = Vector2.zero;
		}
	}


	/// <summary>
	/// Matches rows by user ID rather than by index, because rows may have been refilled with other
	/// users between the request and the load. Only the first matching row is updated.
	/// </summary>
	private void HandleOnProfileImageLoaded(FBUser obj)
	{
		obj.OnProfileImageLoaded -= HandleOnProfileImageLoaded;

		for(int i=0; i<items.Count; i++)
		{
			if(items[i].fbScoreItem.userID == obj.userId)
			{
				if(Debug.isDebugBuild) Debug.Log("Display facebook photo userID: "+ items[i].fbScoreItem.userID +" obj userID: "+ obj.userId);
				items[i].fbScoreItem.userImage.texture = obj.GetProfileImage(FacebookProfileImageSize.square);
				break;
			}
		}
	}


	/// <summary>
	/// Places the row at the current itemYpos, then moves itemYpos down by the row's height; rows
	/// 80 units tall land at 0, -80 and -160. A passed trans is reused, while a null one is
	/// instantiated under parent without keeping world position.
	/// </summary>
	private Transform AddItem(Color bgColor, Transform trans=null, FBUser fbScore=null)
	{
		if(trans == null)
		{
			trans = Instantiate(itemPrefab) as Transform;
			trans.SetParent(parent, false);
		}

		RectTransform rect = trans.GetComponent<RectTransform>();
		rect.anchoredPosition = new Vector2(0f, itemYpos);
		itemYpos -= rect.sizeDelta.y;

		trans.GetComponent<Image>().color = bgColor;

		return trans;
	}


	/// <summary>
	/// When not logged in, this subscribes itself to OnAuthenticate once and asks for publish login,
	/// so the share runs once login completes; a failed login ends it.
	/// </summary>
	public void OnFacebookButtonClicked(bool success = true)
	{
		// Removed first so this handler stays subscribed for at most one authentication result.
		Singlet<FBManager>.Instance.OnAuthenticate -= OnFacebookButtonClicked;
		if (FB.IsLoggedIn)
		{
			string str_Link = string.Empty;
			string str_Name = "Become a Star Chasers!";
			string str_Description = "Download Star Chaser now and help rescue the stars!";
			Uri link = new Uri("https://itunes.apple.com/us/app/the-star-chasers/id959747571");
			FB.FeedShare(
				str_Link,
				link,
				str_Name,
				str_Description,
				string.Empty,
				new Uri("http://vallavikstudios.example/images/starChasersIcon200.png"),
				string.Empty,
				null
			);
		}
		else if (success)
		{
			Singlet<FBManager>.Instance.OnAuthenticate += OnFacebookButtonClicked;

			Singlet<FBManager>.Instance.Login(true);
		}
	}


	/// <summary>
	/// A revive is granted only when the result carries a non-empty "to" list, meaning at least one
	/// recipient was chosen. The UpdatePlayerRevives notification lets other screens refresh the
	/// count.
	/// </summary>
	private void InviteFriendLogCallback(IAppRequestResult response)
	{
		if (Debug.isDebugBuild) Debug.Log(response.RawResult);

		if(response.ResultDictionary.ContainsKey("to"))
		{
			List<object> toIDs = response.ResultDictionary["to"] as List<object>;

			if(toIDs.Count > 0)
			{
				Singlet<GameState>.Instance.playerRevives += 1;
				NotificationCenter.DefaultCenter.PostNotification(this, "UpdatePlayerRevives");
			}
		}
	}


	/// <summary>
	/// When logged out this only starts a publish login. Nothing here sends the invite afterwards,
	/// so the button has to be pressed again.
	/// </summary>
	public void InviteFriend()
	{
		if (FB.IsLoggedIn)
		{
			FB.AppRequest(
				"This game called Star Chasers is awesome! Check it out!",
				null,
				null,
				null,
				null,
				string.Empty,
				string.Empty,
				InviteFriendLogCallback
			);
		}
		else
		{
			Singlet<FBManager>.Instance.Login(true);
		}
	}


	public void CloseWindow()
	{
		Singlet<MenuUIManager>.Instance.CloseFriends();
	}

	public void PostOnTwitter()
	{
		string str_noShare = null;

		str_noShare = "Playing an awesome game called Star Chasers.\nmarket://details?id=com.Vallavik.StarChasers #starchasers #mobilegame";

		MyTwitter.Share(str_noShare);
	}

	/// <summary>
	/// On resume, login is retried only if the panel shows the no-connection screen and no login
	/// has been started since the last enable.
	/// </summary>
	void OnApplicationPause(bool paused)
	{
		if(!paused)
		{
			if (noConnection.activeSelf && loginAttempts == 0)
			{
				FBInit();
			}
		}
	}
}
