/*
 * Drives a help and settings panel by swapping which child screen is active. On wake and on each
 * enable it shows or hides optional buttons from GameParameters flags and refreshes the login
 * labels. Logout from FB and sign-in or sign-out with GameServices are asynchronous: each action
 * sets a busy flag and subscribes a one-shot handler, and that handler unsubscribes itself,
 * updates the label and clears the flag. It also handles game-data restore, the sound and music
 * mute prefs, and opening links.
 */
using UnityEngine;
using UnityEngine.UI;
using CodeStage.AntiCheat.ObscuredTypes;
using Facebook.Unity;
using PreviewLabs;
using PlayerPrefs = PreviewLabs.PlayerPrefs;

public class HelpUI : MonoBehaviour 
{
	public GameObject mainMenuScreen;
	public GameObject helpScreen;
	public GameObject creditScreen;
	public GameObject languageScreen;
	public GameObject promoBar;
	public GameObject promoCodeButton;
	public GameObject helpButton;
	public GameObject helpRod;
	public GameObject recoverButton;
	public GameObject recoverRod;
	public GameObject loginButton;
	public GameObject loginRod;
	public Text loginLabel;
	public GameObject languageButton;
	public GameObject languageRod;
	public Image loginImage;
	public Sprite gameCenterSprite;
	public GameObject facebookButton;
	public GameObject facebookBar;
	public Text fbLoginLabel;
	public ObscuredString facebookURL;
	public ObscuredString twitterURL;
	public ObscuredString websiteURL;
	/// <summary>
	/// Counts taps on the game services button; only a successful sign-in or a completed sign-out
	/// puts it back to 0.
	/// </summary>
	int signinAttempts = 0;
	/// <summary>
	/// True from a FB logout request until OnFBSignout runs; ToggleFBLogin ignores taps meanwhile.
	/// </summary>
	bool fbLoginBusy = false;
	bool loginBusy = false;

	/// <summary>
	/// Each optional button is switched together with its bar or rod, but only when the button
	/// itself is assigned; if the button is null, its bar or rod is left untouched.
	/// </summary>
	void Awake()
	{
		if (promoCodeButton != null) 
		{
			if (GameParameters.Instance.promoCodeActive) 
			{
				promoCodeButton.SetActive(true);
				if (promoBar) 
				{
					promoBar.SetActive(true);
				}
			} 
			else 
			{
				promoCodeButton.SetActive(false);
				if (promoBar) 
				{
					promoBar.SetActive(false);
				}
			}
		}

		if (languageButton != null) 
		{
			if (GameParameters.Instance.localizationActive) 
			{
				languageButton.SetActive(true);
				if (languageRod) 
				{
					languageRod.SetActive(true);
				}
			} 
			else 
			{ 
				languageButton.SetActive(false);
				if (languageRod) 
				{
					languageRod.SetActive(false);
				}
			}
		}
	}

	/// <summary>
	/// Runs every time the panel is shown, so the labels reflect the current login state, and the
	/// panel always opens on the main menu screen.
	/// </summary>
	void OnEnable()
	{
		if (!GameParameters.Instance.menuFriendsActive) 
		{
			// Destroy removes these objects for good, unlike the SetActive(false) used for the
			// other buttons, so they stay gone even if the flag changes later.
			Destroy(facebookButton);
			Destroy(facebookBar);
			}
		else
		{
			if (fbLoginLabel != null)
			{
				if(Debug.isDebugBuild)
					Debug.Log ("FB LOGGED IN: " + FB.IsLoggedIn.ToString());

				if(FB.IsLoggedIn)
				{
					fbLoginLabel.text = GameStrings.Get("LOGOUT");
				}
				else
				{
					fbLoginLabel.text = GameStrings.Get("LOGIN");
				}
			}

		}

		// When game services are off, the login button and its rod are hidden and loginLabel is
		// not touched.
		if (GameParameters.Instance.gameCenterActive) 
		{
			if (Singlet<GameServices>.Instance.isAuthenticated) 
			{
				if (loginLabel != null) 
				{
					loginLabel.text = GameStrings.Get("LOGOUT");
				}
			} 
			else if (loginLabel != null) 
			{
				loginLabel.text = GameStrings.Get("LOGIN");
			}
		} 
		else 
		{
			if (loginButton != null) 
			{
				loginButton.SetActive(false);
			}

			if (loginRod != null) 
			{
				loginRod.SetActive(false);
			}
		}

		if (GameParameters.Instance.helpButtonOnEnglishOnly && PreviewLabs.PlayerPrefs.GetString("systemLanguage") != "en")
		{
			if (helpButton != null)
			{
				helpButton.SetActive(false);
			}

			if (helpRod != null)
			{
				helpRod.SetActive(false);
			}
		}

		// languageScreen is not reset here, so it keeps whatever state it had when the panel was
		// last closed.
		helpScreen.SetActive(false);
		creditScreen.SetActive(false);
		mainMenuScreen.SetActive(true);
	}
		
	/// <summary>
	/// Acts as a back action: it closes the first open sub-screen in the order help, credits,
	/// language. The whole help window closes only when none of them is open.
	/// </summary>
	public void CloseWindow()
	{
		if (helpScreen.activeSelf)
		{
			OnHelpClose();
		}
		else if (creditScreen.activeSelf)
		{
			OnCreditsClose();
		}
		else if (languageScreen.activeSelf)
		{
			OnLanguageScreenClose();
		}
		else
		{
			Singlet<MenuUIManager>.Instance.CloseHelp();
		}
	}

	public void GoToFacebookURL()
	{
		Application.OpenURL(facebookURL.GetDecrypted());
	}

	public void GoToTwitterURL()
	{
		Application.OpenURL(twitterURL.GetDecrypted());
	}

	public void GoToVallavikURL()
	{
		Application.OpenURL(websiteURL.GetDecrypted());
	}

	public void OnHelpOpen()
	{
		mainMenuScreen.SetActive(false);
		helpScreen.SetActive(true);
	}
		
	public void OnHelpClose()
	{
		helpScreen.SetActive(false);
		mainMenuScreen.SetActive(true);
	}

	public void OnRate()
	{
		Singlet<MenuUIManager>.Instance.RateTheGame();
	}
		
	/// <summary>
	/// While logged out, no login happens here: the help window closes and the friends window opens
	/// instead. While logged in, the useFacebook pref is cleared before the logout request is sent.
	/// </summary>
	public void ToggleFBLogin()
	{
		if (fbLoginBusy)
			return;

		if(!FB.IsLoggedIn)
		{
			Singlet<MenuUIManager>.Instance.CloseHelp();
			Singlet<MenuUIManager>.Instance.OpenFriends();
		}
		else
		{
			PlayerPrefs.SetBool("useFacebook", false);
			fbLoginBusy = true;
			// Removing the handler before adding it keeps exactly one subscription, even if this
			// branch runs again before the signout event fires.
			Singlet<FBManager>.Instance.OnSignout -= OnFBSignout;
			Singlet<FBManager>.Instance.OnSignout += OnFBSignout;
			Singlet<FBManager>.Instance.Logout();
		}
	}

	void OnFBSignout()
	{
		Singlet<FBManager>.Instance.OnSignout -= OnFBSignout;
		fbLoginBusy = false;
		fbLoginLabel.text = GameStrings.Get("LOGIN");
		DialogWindowManager.Open(GameStrings.Get("FBLOGOUTSUCCESSFUL"));
	}

	/// <summary>
	/// On success it waits for the next window-closed event before opening friends, so the friends
	/// window opens only after the help window has closed.
	/// </summary>
	void OnFBAuthenticate(bool success)
	{
		Singlet<FBManager>.Instance.OnAuthenticate -= OnFBAuthenticate;
		fbLoginBusy = false;
		if (success) 
		{
			fbLoginLabel.text = GameStrings.Get("LOGOUT");
			Singlet<MenuUIManager>.Instance.OnWindowClosed -= OnWindowCloseOpenFriends;
			Singlet<MenuUIManager>.Instance.OnWindowClosed += OnWindowCloseOpenFriends;
			Singlet<MenuUIManager>.Instance.CloseHelp();
		}
	}

	void OnWindowCloseOpenFriends(string obj)
	{
		Singlet<MenuUIManager>.Instance.OnWindowClosed -= OnWindowCloseOpenFriends;
		Singlet<MenuUIManager>.Instance.OpenFriends();
	}

	public void OnCreditsOpen()
	{
		mainMenuScreen.SetActive(false);
		creditScreen.SetActive(true);
	}
		
	public void OnCreditsClose()
	{
		creditScreen.SetActive(false);
		mainMenuScreen.SetActive(true);
	}

	public void OnLanguageScreenOpen()
	{
		languageScreen.SetActive(true);
		mainMenuScreen.SetActive(false);
	}

	public void OnLanguageScreenClose()
	{
		languageScreen.SetActive(false);
		mainMenuScreen.SetActive(true);
	}

	/// <summary>
	/// The stored flag is inverted and saved, and GameState is toggled only when its own flag
	/// differs. This way GameState always ends up matching the pref. Example: the pref reads false,
	/// so muted becomes true; if GameState.soundMuted is already true, nothing is toggled.
	/// </summary>
	public void ToggleSound()
	{
		var muted = !PlayerPrefs.GetBool("soundMuted", false);
		PlayerPrefs.SetBool("soundMuted", muted);
		if (Singlet<GameState>.Instance.soundMuted != muted)
			Singlet<GameState>.Instance.ToggleMuteSound();
	}

	public void ToggleMusic()
	{
		var musicMuted = !PlayerPrefs.GetBool("musicMuted", false);
		PlayerPrefs.SetBool("musicMuted", musicMuted);
		if (Singlet<GameState>.Instance.musicMuted != musicMuted)
			Singlet<GameState>.Instance.ToggleMuteMusic();
	}

	/// <summary>
	/// Only the first tap goes through until a sign-in succeeds or a sign-out completes. Further
	/// taps, also after a refused sign-in, show a dialog and clear the busy flag instead.
	/// </summary>
	public void ToggleSignIntoGameServices()
	{
		if(Debug.isDebugBuild)
			Debug.Log ("authenticated: " + Singlet<GameServices>.Instance.isAuthenticated + " loginBusy: " + loginBusy);

		// Counted before the busy check, so a tap that arrives while a request is pending still
		// counts as an attempt.
		signinAttempts++;
		if (signinAttempts > 1)
		{
			DialogWindowManager.Open(GameStrings.Get("SIGNINATTEMPTS"));
			loginBusy = false;
			return;
		}

		if (loginBusy) 
			return;

		// Set before the asynchronous call; HandleSignIntoGameServices or
		// HandleSignOutOfGameServices clears it.
		loginBusy = true;
		if (Singlet<GameServices>.Instance.isAuthenticated) 
		{
			Singlet<GameServices>.Instance.OnSignout -= HandleSignOutOfGameServices;
			Singlet<GameServices>.Instance.OnSignout += HandleSignOutOfGameServices;
			Singlet<GameServices>.Instance.SignOut();
		}
		else 
		{
			Singlet<GameServices>.Instance.OnAuthenticate -= HandleSignIntoGameServices;
			Singlet<GameServices>.Instance.OnAuthenticate += HandleSignIntoGameServices;
			Singlet<GameServices>.Instance.SignIn(false);
		}
	}

	/// <summary>
	/// Restores from the saved-game service when it is connected, and only after the player
	/// confirms. Otherwise it falls back to a local PlayerPrefs backup if one exists. If neither is
	/// available, it shows a message telling the player to log in.
	/// </summary>
	public void RestoreGame()
	{
		if (Singlet<SavedGameManager>.Instance.IsConnected()) 
		{
			DialogWindowManager.Open(GameStrings.Get("CONFIRMRESTORE"), new DialogWindowResult[2]{DialogWindowResult.YES,DialogWindowResult.CANCEL}, null, true, r =>
				{
					if(r == DialogWindowResult.YES)
					{
						Singlet<SavedGameManager>.Instance.OnRestoreComplete -= OnRestoreGame;
						Singlet<SavedGameManager>.Instance.OnRestoreComplete += OnRestoreGame;
						Singlet<SavedGameManager>.Instance.RestoreGameData();
					}
				});
		} 
		else if (PlayerPrefs.IsBackupAvailable())
		{
			PlayerPrefs.RestoreBackedupPlayerState();
		}
		else 
		{
			string platformSpecificWord = null;
			platformSpecificWord = GameStrings.Get("GOOGLEPLAY");
			DialogWindowManager.Open(string.Format(GameStrings.Get("MUSTBELOGGEDIN"), platformSpecificWord));
		}
	}

	void HandleOnAuthenticate(bool success)
	{
		Singlet<GameServices>.Instance.OnAuthenticate -= HandleOnAuthenticate;
		if (success)
		{
			RestoreGame();
		}
	}

	/// <summary>
	/// Moves the backup file whether the restore reported success or failure.
	/// </summary>
	void OnRestoreGame(bool success)
	{
		PlayerPrefs.MoveBackupFile();
	}

	/// <summary>
	/// After a failed sign-in the busy flag is cleared but signinAttempts is not reset.
	/// </summary>
	void HandleSignIntoGameServices(bool success)
	{
		Singlet<GameServices>.Instance.OnAuthenticate -= HandleSignIntoGameServices;
		if (success) 
		{
			loginLabel.text = GameStrings.Get("LOGOUT");
			DialogWindowManager.Open(GameStrings.Get("LOGGEDINTOPLAYSERVICES"));
			signinAttempts = 0;
		}
		loginBusy = false;
	}

	void HandleSignOutOfGameServices()
	{
		Singlet<GameServices>.Instance.OnSignout -= HandleSignOutOfGameServices;
		loginLabel.text = GameStrings.Get("LOGIN");
		DialogWindowManager.Open(GameStrings.Get("LOGGEDOUTOFPLAYSERVICES"));
		loginBusy = false;
		signinAttempts = 0;
	}
}
