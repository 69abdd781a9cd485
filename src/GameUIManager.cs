/*
 * Drives the in-level UI by reacting to NotificationCenter messages. It switches between the game,
 * pause, revive, replay, surprise and end menus and turns input on and off. Level exits run
 * through a camera mask transition. Start registers the observers and destroys whichever end menu
 * the level type does not use. Quit, replay and exit finish in a handler on the mask's OnEnd, and
 * each handler unsubscribes itself. Colliders under the game menu are disabled on death and
 * re-enabled on respawn or replay.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using DarkTonic.MasterAudio;

public class GameUIManager : MonoBehaviour {

	/// <summary>
	/// startMenu and one of endMenu or endlessMenu are destroyed in Start, so code touching them
	/// checks for null.
	/// </summary>
	public GameObject startMenu, powerUps, reviveMenu, freeReviveMenu, replayMenu, pauseMenu, shopMenu, gameMenu, endMenu, endlessMenu, speedMeter, surpriseScreen;
	public SwipeSensitivityGauge sensitivityGauge;
	public Camera mainCam, uiCam;
	public GameObject cameraTransition;
	public UICameraMask cameraMask;
	/// <summary>
	/// These are deactivated on death and reactivated on respawn or replay.
	/// </summary>
	public List<GameObject> hideOnDead = new List<GameObject>();
	/// <summary>
	/// Together with countdownOnStart, this picks what OnLevelStart does: show objectives, run the
	/// countdown, or start at once. Respawn and minigame end clear both flags, so the next level
	/// start goes straight to StartGame.
	/// </summary>
	private bool showObjectivesOnStart = false;
	private bool countdownOnStart = true;
	public GameObject inputManager, eventSystem;
	private GameState gameState;
	/// <summary>
	/// Colliders switched off in OnPlayerDead are kept here until they are switched back on, and
	/// then the list is cleared.
	/// </summary>
	private List<Collider> disabledColliders = new List<Collider>();

	void Awake()
	{
		// These are fallback lookups for when the fields are not assigned in the inspector.
		if(inputManager == null)
			inputManager = GameObject.FindGameObjectWithTag("UserInputManager");
		if(eventSystem == null)
			eventSystem = FindObjectOfType<UnityEngine.EventSystems.EventSystem>().gameObject;
	}

	// Use this for initialization
	void Start () {
	
		// Each message name matches a handler method on this class.
		NotificationCenter.DefaultCenter.AddObserver(this, "OnLevelStart");
		NotificationCenter.DefaultCenter.AddObserver(this, "OnGameStart");
		NotificationCenter.DefaultCenter.AddObserver(this, "OnRespawn");
		NotificationCenter.DefaultCenter.AddObserver(this, "StartUnPauseCountdown");
		NotificationCenter.DefaultCenter.AddObserver(this, "OnPlayerDead");
		NotificationCenter.DefaultCenter.AddObserver(this, "OnLevelEnd");
		NotificationCenter.DefaultCenter.AddObserver(this, "OnLevelComplete");
		NotificationCenter.DefaultCenter.AddObserver(this, "OnPlaySurprise");
		NotificationCenter.DefaultCenter.AddObserver(this, "OnSurpriseEnded");
		NotificationCenter.DefaultCenter.AddObserver(this, "OnQuitLevel");
		NotificationCenter.DefaultCenter.AddObserver(this, "OnReviveExpire");
		NotificationCenter.DefaultCenter.AddObserver(this, "PauseGame");
		NotificationCenter.DefaultCenter.AddObserver(this, "CompletedAd");
		NotificationCenter.DefaultCenter.AddObserver(this, "OnReplay");
        NotificationCenter.DefaultCenter.AddObserver(this, "OnMinigameEnd");

        // Once the first level modules are ready, the opening transition reveals the scene.
        Singlet<LevelBuilder>.Instance.OnFirstModulesLoaded += OnFirstModulesLoaded;

		gameState = Singlet<GameState>.Instance;
		
		if(gameState.speedMeterActive)
		{
			speedMeter.SetActive (true);
		}else
		{
			speedMeter.SetActive (false);
		}

		// Only the end menu for the current level type survives; the other is destroyed, which
		// leaves its field null.
		if (Singlet<LevelBuilder>.Instance.IsEndless) {
			Destroy(endMenu);
		} else {
			Destroy(endlessMenu);
		}

		if(!showObjectivesOnStart)
		{
			Destroy(startMenu);
		}

		if(mainCam == null) mainCam = Camera.main;
		if(uiCam == null) uiCam = GameObject.FindGameObjectWithTag("UICamera").GetComponent<Camera>();
		// Falls back to the UI camera's first child as the transition object.
		if(cameraTransition == null) cameraTransition = uiCam.transform.GetChild(0).gameObject;

		if(cameraTransition != null){
			cameraMask = cameraTransition.GetComponent<UICameraMask>();
		}

		HideMenus();

		//start cameraTransition with a black buffer cause of short load times
		if(cameraMask != null)
		{
			// Input and UI events stay off while the mask animates and come back when it ends.
			cameraMask.OnStart += DisableControls;
			cameraMask.OnEnd += EnableControls;
			cameraMask.reverse = false;
			cameraMask.triggerOnEnable = false;
			cameraTransition.SetActive(true);
			// Holds the mask at its start until OnFirstModulesLoaded plays the transition.
			cameraMask.GoToStart();
		}

		if(sensitivityGauge == null) sensitivityGauge = GetComponent<SwipeSensitivityGauge>();
	}

	void OnDisable()
	{
		// Also drops a pending ShowReviveMenu call if this object is disabled during the delay.
		CancelInvoke();
	}

	void OnFirstModulesLoaded()
	{
		PlayCameraTransition(false, true);
	}

	/// <summary>
	/// Refreshes every Text that uses the given font after that font's texture changes.
	/// </summary>
	void HandleTextureRebuilt (Font font)
	{
		Text[] matchingTexts = GameObject.FindObjectsOfType<Text>();
		for (int i = 0; i < matchingTexts.Length; i++) {
			
			if (matchingTexts[i].font == font) {
				matchingTexts[i].FontTextureChanged();
			}
		}
	}

	/// <summary>
	/// Menus that may be destroyed or unassigned are null-checked; the rest must be set.
	/// </summary>
	void HideMenus()
	{
        if (Debug.isDebugBuild)
		    Debug.Log("Hiding Menus");

		replayMenu.SetActive (false);
		reviveMenu.SetActive (false);
		freeReviveMenu.SetActive (false);
		pauseMenu.SetActive (false);
		gameMenu.SetActive (false);
	
		if (startMenu != null)
			startMenu.SetActive (false);
		if (endMenu != null)
			endMenu.SetActive (false);
		if (endlessMenu != null)
			endlessMenu.SetActive (false);
		if (shopMenu != null)
			shopMenu.SetActive (false);
		if (surpriseScreen != null)
			surpriseScreen.SetActive (false);
	}

	void DisableControls()
	{
		inputManager.SetActive(false);
		eventSystem.SetActive(false);
	}

	void EnableControls()
	{
		inputManager.SetActive(true);
		eventSystem.SetActive(true);
	}

	void OnLevelStart()
	{
		// For example, on first entry showObjectivesOnStart is false and countdownOnStart is true,
		// so the respawn countdown is posted. After a respawn both are false, so StartGame posts
		// OnGameStart directly.
		if(showObjectivesOnStart)
		{
			if (startMenu != null)
				startMenu.SetActive (true);

			if (inputManager != null)
				inputManager.SetActive (false);

			if(GameParameters.Instance.gaugeSensitivity && sensitivityGauge != null)
			{		
				GaugeSensitivity();
			}

		}
		else if (countdownOnStart){
			StartRespawnCountdown ();
		}
		else
		{
			StartGame();
		}
	}

	public void PauseGameButton() {
        NotificationCenter.DefaultCenter.PostNotification(this, "PauseGame");
    }

	public void PauseGame() 
	{

		// Acts only while the game is running and its HUD is showing, so a repeated pause request
		// does nothing.
		if (gameState.gameStarted && gameMenu.activeSelf) {
			gameMenu.SetActive (false);
			pauseMenu.SetActive (true);
			Singlet<ScreenCapture>.Instance.ShowCapture(pauseMenu);
		}
	}

	void StartUnPauseCountdown()
	{
		// Swaps the pause menu back for the game menu directly, and acts only while the game is
		// running and paused.
		if(gameState.gameStarted && pauseMenu.activeSelf){
			pauseMenu.SetActive(false);
			gameMenu.SetActive(true);
			Singlet<ScreenCapture>.Instance.HideCapture(pauseMenu);
			
			if(inputManager != null)
			{
				inputManager.SetActive(true);
			}
		}
	}

	void OnGameStart()
	{
		if(startMenu != null)
			startMenu.SetActive(false);

        gameMenu.SetActive(true);


        if(inputManager != null)
		{
			inputManager.SetActive(true);
		}

		if(GameParameters.Instance.gaugeSensitivity && sensitivityGauge != null)
		{
			sensitivityGauge.StopGauging();
		}

		// Requires gameState.playerMotor to be set by the time the game starts.
		gameState.playerMotor.StartRunning ();	
	}

	void OnRespawn()
	{
		// Restores the colliders switched off on death before play resumes.
		for (int i = 0; i < disabledColliders.Count; i++) {
			disabledColliders[i].enabled = true;
		}
		disabledColliders.Clear();

		NotificationCenter.DefaultCenter.PostNotification(this, "StopReviveProgressBar");

		reviveMenu.SetActive(false);
		freeReviveMenu.SetActive(false);
		for (int i = 0; i < hideOnDead.Count; i++) {
			hideOnDead[i].SetActive (true);
		}
		showObjectivesOnStart = false;
		countdownOnStart = false;

		PlayCameraTransition(false, true);
	}

	void OnPlayerDead()
	{
		for (int i = 0; i < hideOnDead.Count; i++) {
			hideOnDead[i].SetActive (false);
		}

		// Collects the HUD's colliders so the HUD cannot be hit while the player is dead; they are
		// tracked so they can be re-enabled.
		disabledColliders.AddRange(gameMenu.GetComponentsInChildren<Collider>());
		for (int i = 0; i < disabledColliders.Count; i++) {
			disabledColliders[i].enabled = false;
		}

		// The revive menu appears after one second.
		Invoke("ShowReviveMenu", 1.0f);

	}

	void OnReplay()
	{
		showObjectivesOnStart = false;
		// A replay restarts with the countdown, unlike a respawn.
		countdownOnStart = true;
		for (int i = 0; i < disabledColliders.Count; i++) {
			disabledColliders[i].enabled = true;
		}
		disabledColliders.Clear();
		Singlet<ScreenCapture>.Instance.HideCapture(true);
		gameState.ResetTimeScale(true);
	
		if (inputManager != null)
			inputManager.SetActive (true);

		for (int i = 0; i < hideOnDead.Count; i++) {
			hideOnDead[i].SetActive (true);
		}
		
		PlayCameraTransition(false, true);
	}

    void OnMinigameEnd()
    {
        showObjectivesOnStart = false;
        countdownOnStart = false;
    }

	void ShowReviveMenu()
	{
        if (Debug.isDebugBuild)
		    Debug.Log("ShowReviveMenu invoked");

		// When revivesWaved is set, the free revive menu is shown instead of the regular one.
		if (gameState.revivesWaved) {
			freeReviveMenu.SetActive (true);
		} else {
			reviveMenu.SetActive (true);
		}

		CancelInvoke("ShowReviveMenu");
	}

	void OnReviveExpire()
	{
		reviveMenu.SetActive(false);
		freeReviveMenu.SetActive(false);
		gameMenu.SetActive(false);
		MasterAudio.StopPlaylist("MusicPlaylistController");
		MasterAudio.StopMixer();

		// Non-endless levels show the replay menu over a capture and freeze time. Endless levels
		// go to the completion flow. A non-endless level without a replay menu quits.
		if(!Singlet<LevelBuilder>.Instance.IsEndless && replayMenu != null)
		{
			Singlet<ScreenCapture>.Instance.ShowCapture(replayMenu);
			replayMenu.SetActive(true);
			Singlet<AdsManager>.Instance.ShowBannerAd();
			gameState.SetTimeScale(0.0f);
		} else if (Singlet<LevelBuilder>.Instance.IsEndless)
		{
			OnLevelComplete();
		} else
		{
			OnQuitLevel();
		}
	}
	
	void OnLevelEnd()
	{
		gameMenu.SetActive(false);
	}

	public void OnLevelComplete()
	{
		// A nonzero surprise count shows the surprise screen first, while zero goes straight to
		// the end menu through OnSurpriseEnded.
		if(gameState.playStats.surprises != 0)
			NotificationCenter.DefaultCenter.PostNotification(this, "OnPlaySurprise");
		else
			NotificationCenter.DefaultCenter.PostNotification(this, "OnSurpriseEnded");
	}

	void OnPlaySurprise()
	{
		if(surpriseScreen != null)
		{
            if (Debug.isDebugBuild)
			    Debug.Log("Play Surprise");

			surpriseScreen.SetActive(true);
			SurpriseItemManager sim = surpriseScreen.GetComponent<SurpriseItemManager>();
			sim.characterLevel = gameState.characterLevel;
			sim.PlaySurprise();
			if(inputManager != null)
				inputManager.SetActive(true);

			// The UI camera is off while the surprise screen shows and is turned back on in
			// OnSurpriseEnded.
			if(uiCam != null)
				uiCam.gameObject.SetActive(false);
		}
	}

	void OnSurpriseEnded()
	{
		
		if(surpriseScreen != null && surpriseScreen.activeSelf)
		{
			surpriseScreen.SetActive(false);
		}

		if(Singlet<LevelBuilder>.Instance.IsEndless){
			Singlet<ScreenCapture>.Instance.ShowCapture(endlessMenu);
			if(endlessMenu != null)
				endlessMenu.SetActive(true);
		} else{
			if(endMenu != null)
				endMenu.SetActive(true);
		}

		if(uiCam != null)
			uiCam.gameObject.SetActive(true);
		
	}

	void OnQuitLevel()
	{
		Singlet<AdsManager>.Instance.HideBannerAd();
		
		if(cameraTransition != null)
		{
			// Closes the view first; the quit completes in HandleQuitCameraTransitionEnd when the
			// mask ends.
			PlayCameraTransition(true, false, null, HandleQuitCameraTransitionEnd);
		} else
		{
			HandleQuitCameraTransitionEnd();
		}
	}

	void HandleQuitCameraTransitionEnd()
	{
		if(cameraMask != null)
		{
			// Unsubscribes itself so that a later transition does not quit again.
			cameraMask.OnEnd -= HandleQuitCameraTransitionEnd;
		}
		// Time scale is reset before leaving, since OnReviveExpire may have set it to zero.
		gameState.ResetTimeScale(true);
		gameState.QuitLevel();
		Singlet<AdsManager>.Instance.ShowInterstitialAd(AdPlacement.Home);
	}
	

	public void StartGame()
	{
		NotificationCenter.DefaultCenter.PostNotification(this, "OnGameStart");
	}

	void CompletedAd()
	{
		// Acts only when the ad was watched from the replay menu: time resumes, input returns and
		// the revive menu is shown again.
		if(replayMenu.activeSelf)
		{
			gameState.ResetTimeScale(true);
			
			if(inputManager != null)
			{
				inputManager.SetActive(true);
			}
			Singlet<ScreenCapture>.Instance.HideCapture(replayMenu);
			replayMenu.SetActive(false);
			reviveMenu.SetActive(true);
		}

        if (Debug.isDebugBuild)
		    Debug.Log("Watch Ad Finished");
	}

	public void QuitGame()
	{
        NotificationCenter.DefaultCenter.PostNotification(this, "OnQuitLevel");
    }

	public void Replay()
	{
		Singlet<AdsManager>.Instance.HideBannerAd();
		
		if(inputManager != null)
		{
			inputManager.SetActive(true);
		}
		reviveMenu.SetActive (false);	
		freeReviveMenu.SetActive (false);	

		replayMenu.SetActive(false);
		pauseMenu.SetActive(false);
		if(endMenu != null)
			endMenu.SetActive(false);
		if(endlessMenu != null)
			endlessMenu.SetActive(false);

		if(cameraTransition != null)
		{
			// The restart waits for the closing transition, and RestartLevel unsubscribes itself
			// from OnEnd.
			PlayCameraTransition(true, false, null, RestartLevel);
		} else
		{
			RestartLevel();
		}
	}

	public void RestartLevel()
	{
		if(cameraMask != null)
		{
			cameraMask.OnEnd -= RestartLevel;
		}
		gameState.ResetTimeScale(true);
		Singlet<AdsManager>.Instance.ShowInterstitialAd(AdPlacement.Replay);
		gameState.RestartLevel();
	}

	public void Resume()
	{
        NotificationCenter.DefaultCenter.PostNotification(this, "StartUnPauseCountdown");
    }

	public void StartRespawnCountdown()
	{
		NotificationCenter.DefaultCenter.PostNotification(this, "StartRespawnCountdown");
	}

	public void EndLevelContinue()
	{
		PlayCameraTransition(true, false, null, ExitLevel);
	}

	/// <summary>
	/// Called from the surprise screen: it keeps showing surprises while any remain, and otherwise
	/// moves on to the end menu.
	/// </summary>
	public void EndSurpriseContinue()
	{
		if(gameState.playStats.surprises == 0)
			NotificationCenter.DefaultCenter.PostNotification(this, "OnSurpriseEnded");
		else
			NotificationCenter.DefaultCenter.PostNotification(this, "OnPlaySurprise");
	}

	public void ExitLevel()
	{
		if(cameraMask != null)
		{
			// Unsubscribes itself so that a later transition does not exit again.
			cameraMask.OnEnd -= ExitLevel;
		}
		gameState.ResetTimeScale(true);
		Singlet<AdsManager>.Instance.ShowInterstitialAd(AdPlacement.Home);
		gameState.ExitLevel();
	}
	
	public void PauseMusic()
	{
		gameState.ToggleMuteMusic();
	}

	public void PauseSound()
	{
		gameState.ToggleMuteSound();
	}

	public void GaugeSensitivity()
	{
		if(sensitivityGauge != null)
		{
			sensitivityGauge.StartGauging();
		}
	}

	/// <summary>
	/// Setting close plays the mask in reverse. Each callback is removed before it is added, so
	/// repeated calls never attach the same handler twice.
	/// </summary>
	public void PlayCameraTransition(bool close = false, bool hideWhenDone = false, System.Action actionOnStart = null, System.Action actionOnEnd = null)
	{
		if(cameraTransition != null)
		{
			if(cameraMask != null)
			{
				cameraMask.reverse = close;
				cameraMask.hideWhenDone = hideWhenDone;
				if(actionOnStart != null)
				{
					cameraMask.OnStart -= actionOnStart;
					cameraMask.OnStart += actionOnStart;
				}

				if(actionOnEnd != null)
				{
					cameraMask.OnEnd -= actionOnEnd;
					cameraMask.OnEnd += actionOnEnd;
				}
			}
			
			cameraTransition.SetActive(true);
			cameraMask.PlayTransition();
		}
	}

}
