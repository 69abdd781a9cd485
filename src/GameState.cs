using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

using UnityEngine;
using UnityEngine.SceneManagement;

using CodeStage.AntiCheat.ObscuredTypes;

using DarkTonic.MasterAudio;

using Mono.Data.Sqlite;
using Facebook.Unity;

public class GameState : Singlet<GameState> 
{
	public bool playMusic = true;
	
	[Tooltip("Whether revives are waived when the player fails and need to revive.")]
	[SerializeField]
	private ObscuredBool m_revivesWaved = false;

	[SerializeField]
	private ObscuredInt m_revivesWaveMaxLevel = 0;
	
	public bool revivesWaved
	{
		get {
			return (bool) m_revivesWaved
					&& ((int) m_revivesWaveMaxLevel == 0 || (int) highestCompletedLevelID <= (int) m_revivesWaveMaxLevel);
		}
	}

	public ObscuredInt playerRevives
	{
		get {
			return PreviewLabs.PlayerPrefs.GetInt("playerRevives");
		}
		set {
    		PreviewLabs.PlayerPrefs.SetInt("playerRevives", Mathf.Max(0, value));
		}
	}

	public bool speedMeterActive = true;
	public int starStreakLock = -1;
	public int starStreakDescreaseSpeed = 2;

	public ObscuredInt starMultiplier = 1;
	public ObscuredInt scoreMultiplier = 1;
	
	public CharacterMotor playerMotor;
	public GameManager gameManager;

	public GameplayType gameplayType;
	public int characterLevel = 1;

	private int[] m_levelUpAfter;
	public int[] levelUpAfter
	{
		get { return m_levelUpAfter; }
	}
	public bool levelingUp = false;

	public bool mirrorControls = false;
	public bool mainMenuActive = false;
	public bool gamePaused = false;
	public bool gameStarted = false;
	public bool levelLoaded = false;
	public bool levelEnded = false;

	public float levelStartTime;

	private bool startingLevel = false;

	public int playerLevel;

	public bool musicMuted = false;
	public bool soundMuted = false;

	public string selectedCharacter = "player00";

	public string activeLevel = string.Empty;
	public int activeLevelID = -1;

	public ObscuredInt lastCompletedLevelID = 0;
	public ObscuredInt highestCompletedLevelID = 0;
	public ObscuredInt levelCompleted = 0;

	public bool timedLevel;

	public int[] starStreakMarks;
	public float[] starStreakDurations;
	public int starStreak = 0;
	private float starStreakTimer = 0f;
	private bool starStreakDepleting = false;
	private float starStreakDepleteTime = 0f;

	public CameraController cam;

	public bool tutorialActive = false;
	private bool tutorialActiveOrig;
	public TutorialManager tutorial;
	private bool reactivateTutorial = false;
	
	private Transform playerTransform;

	private AsyncOperation asyncOp;

	private float lastTimeScale;

	private float fixedDeltaTime = 0.02f;
	private float maximumDeltaTime = 0.3333333f;

	private string FLURRY_API = "YOUR_FLURRY_API_KEY";

	private List<int> reviveGrantOdds = new List<int>();

	private bool doneWithSurprise = false;

	#region Distance Score
	private float distanceWholeUnits = 0f;
	#endregion

	public PlayStatsSecure playStats;
	public GameStatsSecure gameStats;

	private SQLite sql;

	private DarkTonic.MasterAudio.PlaylistController.PlaylistStates[] playlistControllerStates;

	#region Initializations
	void Awake()
	{
		if (Debug.isDebugBuild)
			Debug.Log("awake");

		Screen.sleepTimeout = SleepTimeout.NeverSleep;
		Application.targetFrameRate = 60;

		fixedDeltaTime = Time.fixedDeltaTime;
		maximumDeltaTime = Time.maximumDeltaTime;

		// Make sure the gameparameters are loaded, particularly in Mainmenu if this is a replay.
		if (!GameParameters.hasInstance)
			GameParameters.InitDefault();

		// Init NerdFlurry.
		NerdFlurry.Instance.StartSession(FLURRY_API);
		
		// Level up after completitng the following level IDs.
		m_levelUpAfter = new int[] {1, 2, 4, 7, 10, 14, 17, 22, 27};

		highestCompletedLevelID = GetHighestLevelCompletedID();
		scoreMultiplier = PreviewLabs.PlayerPrefs.GetInt("scoreMultiplier", 1);

		lastCompletedLevelID = PreviewLabs.PlayerPrefs.GetInt("lastCompletedLevelID", 0);
		selectedCharacter = PreviewLabs.PlayerPrefs.GetString("selectedCharacter", selectedCharacter);

		levelCompleted = PreviewLabs.PlayerPrefs.GetInt("levelCompleted", 0);

		SetCharacterLevel();
		gameStats = new GameStatsSecure();

		if (!mainMenuActive)
		{
			if (GameParameters.Instance.adjustResolution)
			{
    			float screenMultiplier = PreviewLabs.PlayerPrefs.GetFloat("screenResMultiplier", 1f);
    			if (!Mathf.Approximately(screenMultiplier, 1f))
    				Screen.SetResolution(Mathf.CeilToInt(PreviewLabs.PlayerPrefs.GetInt("screenWidth", Screen.width) * screenMultiplier),
    					Mathf.CeilToInt(PreviewLabs.PlayerPrefs.GetInt("screenHeight", Screen.height) * screenMultiplier), true);
			}

			if (activeLevel == string.Empty)
				SetLevel(SceneManager.GetActiveScene().name);

			if (cam == null)
				cam = Camera.main.transform.root.GetComponent<CameraController>();

			playStats = new PlayStatsSecure();

			if (PreviewLabs.PlayerPrefs.GetInt("lastGameFlowAction") == (int)GameFlowAction.Replay)
				playStats.replays = Convert.ToUInt16(PreviewLabs.PlayerPrefs.GetInt("levelReplayCount", 0) + 1);

			PreviewLabs.PlayerPrefs.SetInt("levelReplayCount", playStats.replays);

			SpawnPlayer();
			
			if (Debug.isDebugBuild)
				Debug.Log("spawned player");
		}
		else
		{
			if (GameParameters.Instance.adjustResolution)
			{
    			float screenMultiplier = PreviewLabs.PlayerPrefs.GetFloat("screenResMultiplier", 1f);
    			if (!Mathf.Approximately(screenMultiplier, 1f))
    				Screen.SetResolution(PreviewLabs.PlayerPrefs.GetInt("screenWidth", Screen.width),
    					PreviewLabs.PlayerPrefs.GetInt("screenHeight", Screen.height), true);
			}

			if (!PreviewLabs.PlayerPrefs.HasKey("playerRevives"))
			{
				// Give revives for new save
				playerRevives = 20;
			}

			if (PreviewLabs.PlayerPrefs.GetInt("toMenuFrom") == 0)
			{
				// Clear out the saved game flag if this is a new save.
				PreviewLabs.PlayerPrefs.SetBool("hasCheckedSavedGame", false);
			}
			else
			{
				playStats = new PlayStatsSecure();
				playStats.replays = Convert.ToUInt16(PreviewLabs.PlayerPrefs.GetInt("levelReplayCount", 0));
			}
			PreviewLabs.PlayerPrefs.SetInt("levelReplayCount", 0);
		}
	}

	public void Start()
	{
		levelStartTime = Time.time;

		if (!mainMenuActive)
		{
			if(gameManager == null)
				gameManager = GameObject.FindGameObjectWithTag("ProgressManager").GetComponent<GameManager>();
			if (gameManager == null)
				gameManager = UnityEngine.Object.FindObjectOfType<GameManager>();
			
			NotificationCenter.DefaultCenter.AddObserver(this, "OnPlayerDead");

			NotificationCenter.DefaultCenter.AddObserver(this, "PauseGame");
			NotificationCenter.DefaultCenter.AddObserver(this, "UnPauseGame");

			NotificationCenter.DefaultCenter.AddObserver(this, "OnRespawn");
			NotificationCenter.DefaultCenter.AddObserver(this, "SpeedActive");
			NotificationCenter.DefaultCenter.AddObserver(this, "SpeedInactive");
			NotificationCenter.DefaultCenter.AddObserver(this, "OnGameStart");
			NotificationCenter.DefaultCenter.AddObserver(this, "OnLevelEnd");
			NotificationCenter.DefaultCenter.AddObserver(this, "OnLevelComplete");

			NotificationCenter.DefaultCenter.AddObserver(this, "OnSurpriseEnded");

			NotificationCenter.DefaultCenter.AddObserver(this, "ResetStarStreak");

			NotificationCenter.DefaultCenter.AddObserver(this, "OnReviveExpire");
			
			NotificationCenter.DefaultCenter.AddObserver(this, "StaminaUsed");

			playStats.levelID = activeLevelID;
			
			if (tutorialActive && tutorial == null)
			{
				GameObject t = GameObject.FindGameObjectWithTag("TutorialManager");

				if (t == null)
				{
					tutorialActive = false;
				}
				else
				{
					tutorial = t.GetComponent<TutorialManager>();
				}
			}

			tutorialActiveOrig = tutorialActive;

			if (starStreakMarks == null || starStreakMarks.Length == 0)
			{
				starStreakMarks = new int[3] { 33, 65, 100 };
			}

			starStreakLock = -1;
			
			if (musicMuted)
				DarkTonic.MasterAudio.MasterAudio.ToggleMuteAllPlaylists();

			if (GameParameters.Instance.flurryActive)
			{
				Dictionary<string,string> param = new Dictionary<string, string>();
				param.Add("Level", activeLevel);
				param.Add("Times Level Completed", levelCompleted.ToString());
				param.Add("Character", selectedCharacter);
				NerdFlurry.Instance.LogEvent("Level_Started", param, true);
			}
		}
		else
		{
			if (GameParameters.Instance.flurryActive)
			{
				NerdFlurry.Instance.LogEvent("Main_Menu", true);
			}

			int lastShownID = PreviewLabs.PlayerPrefs.GetInt("lastLevelUpPlayed");

			// Update Character Level
			for (int i = 0; i < m_levelUpAfter.Length; i++)
			{
				if (highestCompletedLevelID >= m_levelUpAfter[i] && lastShownID < characterLevel)
				{
					levelingUp = true;
					characterLevel--;
					break;
				}
			}
			
			// Use replay and level until highest multipler is reached to determine further multiplier character changes.
			if (!levelingUp && highestCompletedLevelID > m_levelUpAfter[m_levelUpAfter.Length-1])
			{
				PlayerStatsSecure stats = GetLifetimeStats();
				if (stats != null)
				{
					float distPart = (float) GetLifetimeStats().distance;
					float distanceMinusStart = distPart - 300000f;
					int currentPart = 0;
	
					while (distanceMinusStart >= 0f)
					{
						distanceMinusStart -= 30000 + ( currentPart * 10000);
						currentPart++;
					}
	
					if (currentPart > scoreMultiplier)
					{
						levelingUp = true;
					}
				}
			}

			// Try to reconnect to Internet as the player prepares to play.
			CheckInternet();
			
			NotificationCenter.DefaultCenter.AddObserver(this, "StartLevel");
			NotificationCenter.DefaultCenter.AddObserver(this, "CompletedAd");
		}

		if (PreviewLabs.PlayerPrefs.GetBool("soundMuted", false))
		{
			Invoke("ToggleMuteSound", 0.01f);
		}

		if (PreviewLabs.PlayerPrefs.GetBool("musicMuted", false))
		{
			Invoke("ToggleMuteMusic", 0.01f);
		}
		
		// Notify components that GameState is ready.
		NotificationCenter.DefaultCenter.PostNotification(this, "GameStateInited");
	}

	private void OnDisable()
	{
		CancelInvoke();
	}

	private void OnAchievementsLoaded(bool success)
	{
		Singlet<GameServices>.Instance.OnAchievementsLoaded -= OnAchievementsLoaded;
		
		if (success && !checkingAchievements)
		{
			if (Singlet<GameServices>.Instance != null)
				Singlet<GameServices>.Instance.CheckAchievements ();
			checkingAchievements = true;
		}
	}

	bool checkingAchievements = false;
	private void OnFinishResumePreloader()
	{
		Singlet<GameServices>.Instance.OnFinish -= OnFinishResumePreloader;
		
		NotificationCenter.DefaultCenter.PostNotification(this, "UnpausePreloader");
	}

	private void CheckInternet()
	{
		Singlet<InternetAvailability>.Instance.OnCheckComplete -= OnInternetCheckHandler;
		Singlet<InternetAvailability>.Instance.OnCheckComplete += OnInternetCheckHandler;
		Singlet<InternetAvailability>.Instance.CheckAvailability(true);
	}

	/// <summary>
	/// Raises the internet check handler event.
	/// </summary>
	/// <param name="internetAvailable">If set to <c>true</c> internet available.</param>
	private void OnInternetCheckHandler(bool internetAvailable)
	{
		if (!internetAvailable)
			return;
		
		Singlet<InternetAvailability>.Instance.OnCheckComplete -= OnInternetCheckHandler;
		
#if !UNITY_EDITOR
		if (highestCompletedLevelID > 1 && !Singlet<Store>.Instance.isInited)
			Singlet<Store>.Instance.Init();
#endif

		Singlet<FBManager>.Instance.FBInit();
		if (!levelingUp)
			Invoke("SignIntoOnlineServices", 3f);
		else
			NotificationCenter.DefaultCenter.AddObserver(this, "LevelUpCharacterComplete");
	}

	private void SignIntoOnlineServices()
	{
		bool restoreState = true;
		if (GameParameters.Instance.menuFriendsActive && PreviewLabs.PlayerPrefs.GetBool("useFacebook"))
		{
			Singlet<FBManager>.Instance.OnScoreLoaded -= CheckAndSaveGame;
			Singlet<FBManager>.Instance.OnScoreLoaded += CheckAndSaveGame;

			Singlet<FBManager>.Instance.Login(false);
		}
		else
		{
			restoreState = false;
		}
		
		if (GameParameters.Instance.gameCenterActive && highestCompletedLevelID != 0 && PreviewLabs.PlayerPrefs.GetBool("initGameServices", true))
		{
			NotificationCenter.DefaultCenter.PostNotification(this, "PausePreloader");
			
			Singlet<GameServices>.Instance.OnFinish -= OnFinishResumePreloader;
			Singlet<GameServices>.Instance.OnFinish += OnFinishResumePreloader;
			
			if (GameParameters.Instance.checkAchievements)
			{
				Singlet<GameServices>.Instance.OnAchievementsLoaded -= OnAchievementsLoaded;
				Singlet<GameServices>.Instance.OnAchievementsLoaded += OnAchievementsLoaded;
			}
			
			if (!restoreState)
			{
				Singlet<GameServices>.Instance.OnAuthenticate -= CheckAndSaveGame;
				Singlet<GameServices>.Instance.OnAuthenticate += CheckAndSaveGame;
			}
			
			Singlet<GameServices>.Instance.SignIn(true);
		}
	}

	private void CheckAndSaveGame(bool success = true)
	{
		Singlet<InternetAvailability>.Instance.OnCheckComplete -= CheckAndSaveGame;
		Singlet<GameServices>.Instance.OnAuthenticate -= CheckAndSaveGame;
		Singlet<FBManager>.Instance.OnScoreLoaded -= CheckAndSaveGame;
		
		if (!success)
			return;
		
		if (PreviewLabs.PlayerPrefs.GetBool("hasCheckedSavedGame"))
			Singlet<SavedGameManager>.Instance.SaveGameData();
		else
		{
			try
			{
				Singlet<SavedGameManager>.Instance.OnGetInfoComplete += OnGetSavedGameInfoComplete;
				Singlet<SavedGameManager>.Instance.GetSavedGameInfo();
			}
			catch
			{
				if (Debug.isDebugBuild)
					Debug.LogWarning("SavedGameManager.GetSavedGameInfo Errored out.. Must check");
			}
		}
	}

	private void OnGetSavedGameInfoComplete(bool getInfoSuccessful)
	{
		Singlet<SavedGameManager>.Instance.OnGetInfoComplete -= OnGetSavedGameInfoComplete;
		
		if(getInfoSuccessful)
		{
			if (Debug.isDebugBuild)
				Debug.Log("Successfully retrieved info.");
			
			//check to see if save data exists on server
			if(Singlet<SavedGameManager>.Instance.dataExistsOnServer)
			{
				// Only prompt if score was better.
				if (Singlet<SavedGameManager>.Instance.info.score > Singlet<GameState>.Instance.gameStats.score)
				{
					DialogWindow dialog = DialogWindowManager.Open(GameStrings.Get("CONFIRMFIRSTRESTORE"),
						new DialogWindowResult[] { DialogWindowResult.YES, DialogWindowResult.NO }, null, true, null);
					dialog.OnDialogClose += (result) => {
						if (result == DialogWindowResult.YES)
						{
							Singlet<SavedGameManager>.Instance.RestoreGameData();
						}
						else
						{
							PreviewLabs.PlayerPrefs.SetBool("hasCheckedSavedGame", true);
							OnFinishResumePreloader();
						}
					};
				}
				else
				{
					if (Debug.isDebugBuild)
						Debug.Log("Save first data on Server.");
					
					Singlet<SavedGameManager>.Instance.SaveGameData(true);
				}
			}
			else
			{
				if (Singlet<GameServices>.Instance.isAuthenticated)
				{
					if (Debug.isDebugBuild)
						Debug.Log("Check Google Play for saved game.");
					
					Singlet<GameServices>.Instance.OnCheckForPastSaves += HandleOnCheckForPastSaves;
					Singlet<GameServices>.Instance.CheckForPastSaves();
				}
				else
				{
					if (Debug.isDebugBuild)
						Debug.Log("Save first data on Server.");
					
					Singlet<SavedGameManager>.Instance.SaveGameData(true);
				}
			}
		}
		else
		{
			if (Debug.isDebugBuild)
				Debug.Log("Couldn't get info.  Resume preload.");
			
			OnFinishResumePreloader();
		}
	}

	void HandleOnCheckForPastSaves(bool objExistsWithHigherScore)
	{
		if (objExistsWithHigherScore)
		{
			if (Debug.isDebugBuild)
				Debug.Log("Perform first restore from Google Play.");
			
			Singlet<GameServices>.Instance.OnRestoreGame += HandleOnRestoreGame;
			Singlet<GameServices>.Instance.ConfirmFirstRestore();
		}
	}

	void HandleOnRestoreGame(bool success)
	{
		if (success)
		{
			if (Debug.isDebugBuild)
				Debug.Log("Save game on server.");
			
			Singlet<SavedGameManager>.Instance.SaveGameData();
		}
	}
	
	private void OnGameStart()
	{
		gameStarted = true;

		if (playStats.revives == 0 && playMusic && MasterAudio.SoundsReady)
		{
			// Queue upbeat music if this is a new start.
			List<DarkTonic.MasterAudio.MusicSetting> playlist = DarkTonic.MasterAudio.PlaylistController.InstanceByName("MusicPlaylistController", true).CurrentPlaylist.MusicSettings;
			if (playlist.Count > 2)
			{
				if (playlist[2].clip != null || !string.IsNullOrEmpty(playlist[2].resourceFileName))
				{
					MasterAudioExtensions.QueuePlaylistClip("MusicPlaylistController", 2);
				}
			}
			
			MasterAudio.PlaySoundAndForget("BellTree", 1f);
		}
	}

#endregion

	public void FixedUpdate()
	{
		if (!mainMenuActive && !gamePaused && gameStarted && !levelEnded)
		{
			playStats.elapsedTime += Time.fixedDeltaTime;

			UpdateGameDistance();

			if (playerMotor.state.running && speedMeterActive && !starStreakDepleting)
			{
				DecreaseStarStreak ();
			}
		}
	}

	#region Utilities
	public void PauseGame ()
	{
		if (gameStarted && !gamePaused)
		{
			int controllerCount = DarkTonic.MasterAudio.PlaylistController.Instances.Count;
			playlistControllerStates = new DarkTonic.MasterAudio.PlaylistController.PlaylistStates[controllerCount];
			for (int i = 0; i < controllerCount; i++)
			{
				playlistControllerStates[i] = DarkTonic.MasterAudio.PlaylistController.Instances[i].PlaylistState;
			}

			MasterAudio.PauseEverything ();
			Singlet<GameState>.Instance.SetTimeScale (0f);
			gamePaused = true;
			
			PreviewLabs.PlayerPrefs.SetInt("lastGameFlowAction", (int) GameFlowAction.Pause);
		}
	}
	
	public void UnPauseGame ()
	{
		if (gameStarted && gamePaused)
		{
			ResetTimeScale ();
			MasterAudio.UnpauseMixer ();

			for (int i = 0; i < playlistControllerStates.Length; i++)
			{
				if (playlistControllerStates[i] == DarkTonic.MasterAudio.PlaylistController.PlaylistStates.Playing ||
					playlistControllerStates[i] == DarkTonic.MasterAudio.PlaylistController.PlaylistStates.Paused ||
					playlistControllerStates[i] == DarkTonic.MasterAudio.PlaylistController.PlaylistStates.Crossfading)
				{
					DarkTonic.MasterAudio.PlaylistController.Instances[i].UnpausePlaylist();
				}
			}

			playlistControllerStates = null;

			System.GC.Collect();

			Singlet<AdsManager>.Instance.LoadRewardVideoAds();

			gamePaused = false;
			
			PreviewLabs.PlayerPrefs.SetInt("lastGameFlowAction", (int)GameFlowAction.Unpause);
		}
	}

	public void SetTimeScale (float scaleFactor = 0.5f) 
	{
		lastTimeScale = Time.timeScale;
		
		Time.timeScale = scaleFactor;
		Time.fixedDeltaTime = fixedDeltaTime * scaleFactor;
		Time.maximumDeltaTime = maximumDeltaTime * scaleFactor;
	}

	public void ResetTimeScale (bool resetToOne = false)
	{
		float restoreScale = lastTimeScale;
		lastTimeScale = Time.timeScale;
		
		if (resetToOne)
			Time.timeScale = 1f;
		else
			Time.timeScale = restoreScale;
		
		Time.fixedDeltaTime = fixedDeltaTime * Time.timeScale;
		Time.maximumDeltaTime = maximumDeltaTime * Time.timeScale;
	}
	
	public bool IsTimeScaled ()
	{
		if (Time.timeScale == 1f)
		{
			return false;
		}
		
		return true;
	}
	
	public void AddScore (int score = 1)
	{
		int multipliedScore = score * scoreMultiplier;
		playStats.score += multipliedScore;
	}

	public void AddStar (int points = 1)
	{
		int addTo = points * starMultiplier;
		playStats.stars += addTo;
		AddScore(addTo);
	
		AddStarStreak(addTo);
	}
	
	public void AddStarStreak (int stars = 1)
	{
		if (starStreakMarks.Length == 0)
			return;

		if (speedMeterActive && !starStreakDepleting && starStreakLock < starStreakMarks.Length - 1 && !playerMotor.powerUpper.IsSpeedActive())
		{
			starStreak += stars;
			LockStarStreak();
		}
	}

	public bool LockStarStreak()
	{
		for (int i = starStreakMarks.Length - 1; i > starStreakLock; i--)
		{
			if (starStreak >= starStreakMarks[i])
			{
				starStreakLock = i;
				if (starStreakLock == starStreakMarks.Length - 1)
				{
					starStreak = starStreakMarks[i];
				}

				NotificationCenter.DefaultCenter.PostNotification(this, "StarStreakLocked");
				return true;
			}
		}

		return false;
	}

	public void RemoveStar (int points = 1)
	{
		if (playStats.stars >= points)
		{
			playStats.stars -= points;
		}
	}

	public void DecreaseStarStreak ()
	{
		if (starStreak <= 0)
			return;
		
		starStreakTimer += Time.deltaTime * starStreakDescreaseSpeed;
		if ( starStreakTimer >= 1f) 
		{ 
			// Only want to do this if the threshold value is not locked in yet.
			if (starStreakLock == -1 || starStreak > starStreakMarks[starStreakLock])
			{
				--starStreak; 
				starStreakTimer = 0f;
			}
		}
	}
	
	public void UseStarStreak (bool fromInventory = false)
	{
		if (!speedMeterActive || playerMotor.state.dead || (!fromInventory && starStreakLock == -1))
			return;
		
		float duration = 0f;
		if (fromInventory)
		{
			duration = playerMotor.powerUpper.Activate(ItemType.Speed, fromInventory);
		}
		else
		{
			if (starStreakDurations.Length > 0)
			{
				duration = starStreakDurations[starStreakLock];
			}
			else
			{
				PowerUp power = playerMotor.powerUpper.GetPowerUp(ItemType.Speed);
				if (power != null)
					duration = power.GetDuration() * (starStreak / 100f);
			}
			
			if (duration > 0)
			{
				playerMotor.powerUpper.Activate(ItemType.Speed, duration);
			}
		}

		starStreakDepleteTime = duration;

		depleteCoroutine = DepleteStarStreak();
		StartCoroutine(depleteCoroutine);
	}
	
	public void ResetStarStreak ()
	{
		starStreak = 0;
		starStreakLock = -1;
		starStreakTimer = 0f;
		
		NotificationCenter.DefaultCenter.PostNotification(this, "StarStreakLocked");
	}

	public void StopUsingStarStreak ()
	{
		if (!speedMeterActive)
			return;

		if (depleteCoroutine != null)
			StopCoroutine(depleteCoroutine);

		starStreakDepleting = false;
		if (starStreak < starStreakMarks[0])
		{
			starStreakLock = -1;
			NotificationCenter.DefaultCenter.PostNotification(this, "StarStreakLocked");
			return;
		}
		else
		{
			for(int i = starStreakMarks.Length - 1; i >= 0; i--) 
			{
				if (starStreak >= starStreakMarks[i])
				{
					starStreakLock = i;
					NotificationCenter.DefaultCenter.PostNotification(this, "StarStreakLocked");
					break;
				}
			}
		}
	}

	private IEnumerator depleteCoroutine; 
	private IEnumerator DepleteStarStreak()
	{
		if (!speedMeterActive)
			yield break;
		
		int startStreak = starStreak;
		float factor = 1f / starStreakDepleteTime * startStreak;
		
		float timeElapsed = 0f;
		starStreakDepleting = true;
		
		while (timeElapsed < starStreakDepleteTime)
		{
			timeElapsed += Time.deltaTime;
			starStreak = startStreak - Mathf.CeilToInt(timeElapsed * factor);

			yield return null;
		}

		starStreakDepleting = false;
		ResetStarStreak();
		NotificationCenter.DefaultCenter.PostNotification(this, "StarStreakDepleted");
	}

	public void SetScoreMultiplier (int multiplier)
	{
		scoreMultiplier = PreviewLabs.PlayerPrefs.GetInt("scoreMultiplier", 1) * multiplier;
	}

	public void SetStarMultiplier (int multiplier)
	{
		starMultiplier = PreviewLabs.PlayerPrefs.GetInt("starMultiplier", 1) * multiplier;
	}
	
	public void ResetStarMultiplier ()
	{
		starMultiplier = PreviewLabs.PlayerPrefs.GetInt("starMultiplier", 1);
	}

	public void ResetScoreMultiplier ()
	{
		scoreMultiplier = PreviewLabs.PlayerPrefs.GetInt("scoreMultiplier", 1);
	}

	public void LoadMenuAsync ()
	{
		asyncOp = SceneManager.LoadSceneAsync("Menu");
		asyncOp.allowSceneActivation = false;
	}

	public void ExitLevel ()
	{
		if (Debug.isDebugBuild)
			Debug.Log("Removing all recognizers");

		NotificationCenter.DefaultCenter.PostNotification(this, "ResetStarStreak");

		CancelInvoke();
		StopAllCoroutines();
		
		NotificationCenter.DefaultCenter.Clear();

		if (sql != null && sql.IsConnectionOpen())
		{
			sql.CloseSqlConnection(true);
		}
		
		// Save stats and save pref state
		SavePlayerPrefs();
		
		if (asyncOp != null)
		{
			asyncOp.allowSceneActivation = true;
		}
		else
		{
			SceneManager.LoadScene("Menu");
		}
	}

	public void QuitLevel ()
	{
		if (GameParameters.Instance.flurryActive)
		{
			Dictionary<string,string> param = new Dictionary<string, string>();
			param.Add("Level", activeLevel);
			param.Add("Level Completed", false.ToString());
			param.Add("First Time Playing", levelCompleted == 0 ? "True" : "False");
			param.Add("Time Played", GetGameElapsedTime().ToString());
			param.Add("Revives Used", playStats.revives.ToString());
			param.Add("Stars Collected", playStats.stars.ToString());
			param.Add("Score", playStats.score.ToString());
			param.Add("Enemy Takedowns", playStats.enemies.ToString());
			param.Add("Module Name", Singlet<LevelBuilder>.Instance.activeModules[playerMotor.currentModuleIndex].name);
			param.Add("Module Index", (playerMotor.modulesCrossed - 1).ToString());
			
			NerdFlurry.Instance.LogEvent("Level_Ended", param, false);
			NerdFlurry.Instance.EndTimedEvent("Level_Started");
		}
		
		if (GameParameters.Instance.facebookAnalyticsActive)
		{
			Dictionary<string, object> tokens = new Dictionary<string, object>();
			
			tokens.Add("fb_level", activeLevel);
			tokens.Add("fb_success", 0);
			tokens.Add("TimeSpent", GetGameElapsedTime());
			tokens.Add("Character", selectedCharacter);
			tokens.Add("RevivesUsed", playStats.revives);
			tokens.Add("StarsCollected", playStats.stars);
			tokens.Add("Score", playStats.score);
			tokens.Add("EnemyTakedowns", playStats.enemies);
			
			Singlet<FBManager>.Instance.LogAppEvent("fb_mobile_level_achieved", 0f, tokens);
		}
		
		ResetTimeScale (true);
		levelCompleted = 0;
		PreviewLabs.PlayerPrefs.SetInt("toMenuFrom", (int) LoadMenuFrom.ExitLevel);
		gameStats.score += playStats.score;

		UseStamina();
		ExitLevel();
	}

	private void OnLevelComplete()
	{
		gameStarted = false;
		
		// Mark Level Completed in DB.
		MarkLevelCompleted ();

		if (GameParameters.Instance.flurryActive)
		{
			Dictionary<string,string> param = new Dictionary<string, string>();
			param.Add("Level", activeLevel);
			param.Add("Level Completed", true.ToString());
			param.Add("First Time Playing", levelCompleted == 0 ? "True" : "False");
			param.Add("Time Played", GetGameElapsedTime().ToString());
			param.Add("Revives Used", playStats.revives.ToString());
			param.Add("Stars Collected", playStats.stars.ToString());
			param.Add("Score", playStats.score.ToString());
			param.Add("Enemy Takedowns", playStats.enemies.ToString());
			param.Add("Objectives Completed", playStats.objectivesCompleted.ToString());
			
			NerdFlurry.Instance.LogEvent("Level_Ended", param, false);
			NerdFlurry.Instance.EndTimedEvent("Level_Started");
		}
		
		if (GameParameters.Instance.facebookAnalyticsActive)
		{
			Dictionary<string, object> tokens = new Dictionary<string, object>();

			tokens.Add("fb_level", activeLevel);
			tokens.Add("fb_success", 1);
			tokens.Add("TimeSpent", GetGameElapsedTime());
			tokens.Add("Character", selectedCharacter);
			tokens.Add("RevivesUsed", playStats.revives);
			tokens.Add("StarsCollected", playStats.stars);
			tokens.Add("Score", playStats.score);
			tokens.Add("EnemyTakedowns", playStats.enemies);
			tokens.Add("CompletedObjectives", playStats.objectivesCompleted);

			Singlet<FBManager>.Instance.LogAppEvent("fb_mobile_level_achieved", 1f, tokens);
		}
		
		if (GameParameters.Instance.kochavaActive)
		{
			// Track user completing a level
			KochavaUnity.Tracker.SendEvent(new KochavaUnity.KochavaEvent(KochavaUnity.KochavaEventType.LEVEL_COMPLETE)
			                               {
				level = activeLevel
			});
		}
	}
	
	public void MarkLevelCompleted ()
	{
		sql = SqlUtils.OpenDB();
		
		//Update LevelTable
		string query = "SELECT LevelID, LevelCompleted FROM Levels WHERE LevelFile = '" + EscapeSqlValue(activeLevel) + "'";
		SqliteDataReader reader = sql.ExecuteQuery(query);

		if (reader.Read())
		{
			lastCompletedLevelID = reader.GetInt16(0);
			levelCompleted = reader.GetInt16(1) + 1;

			sql.ExecuteNonQuery("UPDATE Levels SET LevelCompleted = " + levelCompleted + " WHERE LevelID = '" + lastCompletedLevelID + "'");
			
			// For Retry Menu
			if (levelCompleted == 1)
			{
				// to retrymenu from level
				PreviewLabs.PlayerPrefs.SetInt("toMenuFrom", (int) LoadMenuFrom.Level);
			}
			else
			{
				// to retrymenu true ie: from retry menu, not first time completed
				PreviewLabs.PlayerPrefs.SetInt("toMenuFrom", (int) LoadMenuFrom.ReplayCompleted);
			}
		}

		// Clean up.
		reader.Close ();
		reader = null;
		
		sql.CloseSqlConnection(true);
	}

	private void OnSurpriseEnded()
	{
		gameStats.stars += playStats.stars;
		gameStats.score += playStats.score;
		SavePlayerPrefs();
	}

	public void SavePlayerPrefs()
	{
		SetLastStats (playStats);

		// Save Best, and Lifetime stats.
		SaveBestStats ();
		SaveLifetimeStats ();

		PreviewLabs.PlayerPrefs.SetString("selectedCharacter", selectedCharacter);
	
		PreviewLabs.PlayerPrefs.SetInt("levelCompleted", levelCompleted);
		PreviewLabs.PlayerPrefs.SetInt("lastCompletedLevelID", lastCompletedLevelID);
		
		PreviewLabs.PlayerPrefs.SetInt("score", gameStats.score.GetDecrypted());
		PreviewLabs.PlayerPrefs.SetInt("stars", gameStats.stars.GetDecrypted());
	}
	
	public PlayStatsSecure GetLastStats ()
	{
		PlayStats ps = PlayerPrefsSerializer.Load<PlayStats> ("lastPlayStats");
		if (ps == null)
			return new PlayStatsSecure();

		return DataUtils.Convert<PlayStatsSecure>(ps);
	}

	public void SetLastStats (PlayStatsSecure stats)
	{
		SetLastStats(DataUtils.Convert<PlayStats>(stats));
	}

	public void SetLastStats (PlayStats stats)
	{
		PlayerPrefsSerializer.Save ("lastPlayStats", stats);
	}

	public void SaveBestStats ()
	{
		PlayStatsSecure bestStats = GetBestStats ();
		if (bestStats == null)
			bestStats = new PlayStatsSecure();

		if (bestStats.score < playStats.score)
		{
			bestStats.levelID = playStats.levelID;
			bestStats.score = playStats.score;
		}

		// Only record and save best time for endless
		if (Singlet<LevelBuilder>.Instance.IsEndless && timedLevel && bestStats.elapsedTime < playStats.elapsedTime)
		{
			bestStats.elapsedTime = playStats.elapsedTime;
			bestStats.startTime = playStats.startTime;
			bestStats.endTime = playStats.endTime;
		}
		
		if (bestStats.stars < playStats.stars)
			bestStats.stars = playStats.stars;
		
		if (bestStats.giantStars < playStats.giantStars)
			bestStats.giantStars = playStats.giantStars;
		
		if (bestStats.surprises < playStats.surprises)
			bestStats.surprises = playStats.surprises;
		
		if (bestStats.collectableItems < playStats.collectableItems)
			bestStats.collectableItems = playStats.collectableItems;
		
		if (bestStats.collectors < playStats.collectors)
			bestStats.collectors = playStats.collectors;
		
		if (bestStats.guards < playStats.guards)
			bestStats.guards = playStats.guards;
		
		if (bestStats.flyers < playStats.flyers)
			bestStats.flyers = playStats.flyers;
		
		if (bestStats.syncedTakeDowns < playStats.syncedTakeDowns)
			bestStats.syncedTakeDowns = playStats.syncedTakeDowns;

		if (bestStats.goldenEnemies < playStats.goldenEnemies)
			bestStats.goldenEnemies = playStats.goldenEnemies;

		if (bestStats.stomps < playStats.stomps)
			bestStats.stomps = playStats.stomps;
		
		if (bestStats.pitStomps < playStats.pitStomps)
			bestStats.pitStomps = playStats.pitStomps;
		
		if (bestStats.wallRuns < playStats.wallRuns)
			bestStats.wallRuns = playStats.wallRuns;
		
		if (bestStats.flyerRides < playStats.flyerRides)
			bestStats.flyerRides = playStats.flyerRides;
		
		if (bestStats.rocketBoosts < playStats.rocketBoosts)
			bestStats.rocketBoosts = playStats.rocketBoosts;
		
		if (bestStats.starSpeed < playStats.starSpeed)
			bestStats.starSpeed = playStats.starSpeed;
		
		if (bestStats.magnets < playStats.magnets)
			bestStats.magnets = playStats.magnets;
		
		if (bestStats.multipliers < playStats.multipliers)
			bestStats.multipliers = playStats.multipliers;
		
		if (bestStats.shields < playStats.shields)
			bestStats.shields = playStats.shields;
		
		if (bestStats.revives > playStats.revives)
			bestStats.revives = playStats.revives;
		
		if (bestStats.highestStreak < playStats.highestStreak)
			bestStats.highestStreak = playStats.highestStreak;
		
		if (bestStats.streakCount < playStats.streakCount)
			bestStats.streakCount = playStats.streakCount;
		
		if (bestStats.objectivesCompleted < playStats.objectivesCompleted)
			bestStats.objectivesCompleted = playStats.objectivesCompleted;
		
		if (bestStats.quickEvades < playStats.quickEvades)
			bestStats.quickEvades = playStats.quickEvades;
		
		if (bestStats.inAirMoves < playStats.inAirMoves)
			bestStats.inAirMoves = playStats.inAirMoves;
		
		if (bestStats.swipeUp < playStats.swipeUp)
			bestStats.swipeUp = playStats.swipeUp;
		
		if (bestStats.swipeDown < playStats.swipeDown)
			bestStats.swipeDown = playStats.swipeDown;
		
		if (bestStats.swipeLeft < playStats.swipeLeft)
			bestStats.swipeLeft = playStats.swipeLeft;
		
		if (bestStats.swipeRight < playStats.swipeRight)
			bestStats.swipeRight = playStats.swipeRight;
		
		if (bestStats.maxSpeed < playStats.maxSpeed)
			bestStats.maxSpeed = playStats.maxSpeed;
		
		if (bestStats.crystals < playStats.crystals)
			bestStats.crystals = playStats.crystals;
		
		if (bestStats.sinkHoles < playStats.sinkHoles)
			bestStats.sinkHoles = playStats.sinkHoles;
		
		if (bestStats.struggleFailed > playStats.struggleFailed)
			bestStats.struggleFailed = playStats.struggleFailed;
		
		if (bestStats.stingers < playStats.stingers)
			bestStats.stingers = playStats.stingers;

		if (bestStats.stung > playStats.stung)
			bestStats.stung = playStats.stung;
		
		if (bestStats.distance < playStats.distance)
			bestStats.distance = playStats.distance;
		
		if (bestStats.levelDuration < playStats.levelDuration)
			bestStats.levelDuration = playStats.levelDuration;
		
		if (bestStats.paused < playStats.paused)
			bestStats.paused = playStats.paused;
		
		if (bestStats.musicMuted < playStats.musicMuted)
			bestStats.musicMuted = playStats.musicMuted;
		
		if (bestStats.soundMuted < playStats.soundMuted)
			bestStats.soundMuted = playStats.soundMuted;
		
		if (bestStats.starsGenerated < playStats.starsGenerated)
			bestStats.starsGenerated = playStats.starsGenerated;
		
		if (bestStats.obstacleGenerated < playStats.obstacleGenerated)
			bestStats.obstacleGenerated = playStats.obstacleGenerated;
		
		if (bestStats.powerupsGenerated < playStats.powerupsGenerated)
			bestStats.powerupsGenerated = playStats.powerupsGenerated;
		
		if (bestStats.modulesPlayed < playStats.modulesPlayed)
			bestStats.modulesPlayed = playStats.modulesPlayed;
		
		if (bestStats.portal < playStats.portal)
			bestStats.portal = playStats.portal;

		if (bestStats.portalTime < playStats.portalTime)
			bestStats.portalTime = playStats.portalTime;

		SetBestStats (DataUtils.Convert<PlayStats>(bestStats));
	}
	
	public void SetBestStats (PlayStats stats)
	{
		PlayerPrefsSerializer.Save ("bestPlayStats", stats);
	}

	public PlayStatsSecure GetBestStats ()
	{
		PlayStats ps = PlayerPrefsSerializer.Load<PlayStats> ("bestPlayStats");
		if (ps == null)
			return new PlayStatsSecure();


		return DataUtils.Convert<PlayStatsSecure>(ps);
	}
	
	public void SetLifetimeStats (PlayerStatsSecure stats)
	{
		SetLifetimeStats(DataUtils.Convert<PlayerStats>(stats));
	}
	
	public void SetLifetimeStats (PlayerStats stats)
	{
		PlayerPrefsSerializer.Save ("lifePlayStats", stats);
	}

	public void SaveLifetimeStats ()
	{
		PlayerStatsSecure lifetimeStats = GetLifetimeStats ();
		if (lifetimeStats == null)
		{
			lifetimeStats = new PlayerStatsSecure();
			lifetimeStats.firstPlayDate = DateTime.Now;
		}

		lifetimeStats.collectableItems += playStats.collectableItems;
		lifetimeStats.collectors += playStats.collectors;
		lifetimeStats.distance += playStats.distance;
		lifetimeStats.flyerRides += playStats.flyerRides;
		lifetimeStats.flyers += playStats.flyers;
		lifetimeStats.giantStars += playStats.giantStars;
		lifetimeStats.guards += playStats.guards;
		lifetimeStats.lastLevelPlayed = playStats.levelID;
		lifetimeStats.lastPlayDate = DateTime.Now;
		lifetimeStats.modulesPlayed += playStats.modulesPlayed;
		lifetimeStats.obstacleBreaks += playStats.obstacles;
		lifetimeStats.pitsStomps += playStats.pitStomps;
		lifetimeStats.revives += playStats.revives;
		lifetimeStats.rocketBoosts += playStats.rocketBoosts;
		lifetimeStats.score = gameStats.score.GetDecrypted();
		lifetimeStats.stars += playStats.stars.GetDecrypted();
		lifetimeStats.stomps += playStats.stomps;
		lifetimeStats.surprises += playStats.surprises;
		lifetimeStats.enemies += playStats.enemies;
		lifetimeStats.totalPlayTime += playStats.elapsedTime;
		lifetimeStats.wallRuns += playStats.wallRuns;
		lifetimeStats.fails += playStats.fails;
		lifetimeStats.failByLaser += playStats.failByLaser;
		lifetimeStats.portals += playStats.portal;
		lifetimeStats.portalTime += playStats.portalTime;
		lifetimeStats.stung += playStats.stung;
		lifetimeStats.quickEvades += playStats.quickEvades;

		if (lifetimeStats.highestStreak < playStats.highestStreak)
			lifetimeStats.highestStreak = playStats.highestStreak;
		
		SetLifetimeStats (lifetimeStats);
	}
	
	public PlayerStatsSecure GetLifetimeStats ()
	{
		PlayerStats ps = PlayerPrefsSerializer.Load<PlayerStats> ("lifePlayStats");
		if (ps == null)
			return new PlayerStatsSecure();

		return DataUtils.Convert<PlayerStatsSecure>(ps);
	}
	
	public void RestartLevel()
	{
		NotificationCenter.DefaultCenter.PostNotification(this, "OnReplayStart");
		
		highestCompletedLevelID = GetHighestLevelCompletedID();
		
		int lifetimeReplays = PreviewLabs.PlayerPrefs.GetInt("lifetimeReplayCount", 0) + 1;
		PreviewLabs.PlayerPrefs.SetInt("lifetimeReplayCount", lifetimeReplays);

		gameStats.score += playStats.score;
		if (Singlet<LevelBuilder>.Instance.IsEndless || (levelEnded && levelCompleted > 0 && lastCompletedLevelID == activeLevelID))
			gameStats.stars += playStats.stars;

		if (GameParameters.Instance.flurryActive)
		{
			Dictionary<string,string> param = new Dictionary<string, string>();
		
			param.Add("Level", activeLevel);
			param.Add("Level Completed", (levelCompleted == 0 ? "True" : "False"));
			param.Add("Time Played", GetGameElapsedTime().ToString());
			param.Add("Revives Used", playStats.revives.ToString());
			param.Add("Stars", playStats.stars.ToString());
			param.Add("Score", playStats.score.ToString());
			param.Add("Enemy Takedowns", playStats.enemies.ToString());
			param.Add("Module Name", Singlet<LevelBuilder>.Instance.activeModules[playerMotor.currentModuleIndex].name);
			param.Add("Module Index", (playerMotor.modulesCrossed - 1).ToString());
	
			NerdFlurry.Instance.LogEvent("Replay_Level", param, false);
		}
		
		if (GameParameters.Instance.facebookAnalyticsActive)
		{
			Dictionary<string, object> tokens = new Dictionary<string, object>();
			
			tokens.Add("fb_level", activeLevel);
			tokens.Add("fb_success", 0);
			tokens.Add("TimeSpent", GetGameElapsedTime());
			tokens.Add("Character", selectedCharacter);
			tokens.Add("RevivesUsed", playStats.revives);
			tokens.Add("StarsCollected", playStats.stars);
			tokens.Add("Score", playStats.score);
			tokens.Add("EnemyTakedowns", playStats.enemies);

			Singlet<FBManager>.Instance.LogAppEvent("fb_mobile_level_achieved", 0f, tokens);
		}
		
		StopAllCoroutines ();
		CancelInvoke ();
		
		playStats = new PlayStatsSecure();
		playStats.levelID = activeLevelID;
		gamePaused = false;
		levelEnded = false;
		gameStarted = false;

		// Clear framing target on replay.
		GameObject replayTar = GameObject.Find("newCameraTarget");
		if (replayTar != null)
		{
			Destroy(replayTar);
		}

		tutorialActive = tutorialActiveOrig;

		gameManager.ResetGame();

		UseStamina();
		
		NotificationCenter.DefaultCenter.PostNotification(this, "ResetStarStreak");
		
		// Actions
		PreviewLabs.PlayerPrefs.SetInt("lastGameFlowAction", (int) GameFlowAction.Replay);
		
		NotificationCenter.DefaultCenter.PostNotification(this, "OnReplay");
		FlushAndClear();
	}

	public void ScaleTime ()
	{
		// Scale time based on keyboard commands
		if (Input.GetKeyDown(KeyCode.Comma) )
		{
			if (Time.timeScale > 0)
			{
				Time.timeScale -= 0.1f;
			}
		}
		else if (Input.GetKeyDown(KeyCode.Period) )
		{
			Time.timeScale += 0.1f;
		}
		else if (Input.GetKeyDown(KeyCode.Slash) )
		{
			Time.timeScale = 1f;
		}
		
		Time.fixedDeltaTime = fixedDeltaTime * Time.timeScale;
		Time.maximumDeltaTime = maximumDeltaTime * Time.timeScale;
	}

	private void UpdateGameDistance()
	{
		float distCrossed = playerMotor.GetDistanceCrossed();
		playStats.distance += distCrossed;
		
		distanceWholeUnits += distCrossed;
		if (distanceWholeUnits >= 1f)
		{
			float wholeUnitsDiv = Mathf.Floor(distanceWholeUnits);
			
			AddScore((int)wholeUnitsDiv);
			distanceWholeUnits -= wholeUnitsDiv;
		}
	}

	private void OnPlayerDead()
	{
		ResetTimeScale (true);
		
		if(tutorialActive && tutorial != null)
		{
			tutorial.Fail();
		}
		
		StopUsingStarStreak();

		if (MasterAudio.SoundsReady)
		{
			MasterAudio.PausePlaylist("MusicPlaylistController");
			MasterAudio.PlaySoundAndForget ("die");
		}
	}
	
	private void FlushAndClear()
	{
		PreviewLabs.PlayerPrefs.Flush();
		GC.Collect ();
	}
#endregion

	public void SpawnPlayer()
	{
		playerTransform = ((GameObject) Instantiate(Resources.Load("Characters/" + selectedCharacter))).transform;
		playerTransform.tag = "Player";
		playerMotor = playerTransform.GetComponent<CharacterMotor>();

		cam.target = playerTransform.Find("cameraTarget");
	}

	private void OnRespawn()
	{
		FlushAndClear();
		LevelBuilder lb = Singlet<LevelBuilder>.Instance;

		// Search backwards for a module not part of a pattern to serve as the revive location.
		int modPos = Mathf.Max(0, playerMotor.currentModuleIndex);
		LevelModule safeRespawnMod = null;
		bool foundRespawnMod = false;
		while (modPos >= 0)
		{
			safeRespawnMod = lb.activeModules[modPos];

			if (safeRespawnMod.moduleSetSwitch || !safeRespawnMod.obstacle)
			{
				foundRespawnMod = true;
				break;
			}

			modPos--;
		}

		if (!foundRespawnMod)
		{
			// No safe respawn mod found. Insert a new one and remove that initial obstacle module if it was invalid.
			lb.InsertModuleAtStart(lb.moduleSets[safeRespawnMod.moduleSetNumber].roadLevelModules[0]);
			playerMotor.modulesCrossed--; // Shouldn't increment this time.
			safeRespawnMod = lb.GetActiveModule(0);
		}
		else
		{
			// Found a respawn point. Ensure there are no obstacles in the path anywhere ahead.
			gameManager.obstacleManager.RemoveConsecutiveByParent(safeRespawnMod.transform);
		}

		if (GameParameters.Instance.flurryActive)
		{
			Dictionary<string,string> param = new Dictionary<string, string>();
			param.Add("Level", activeLevel);
			param.Add("Revives Needed", GetRevivesNeeded().ToString());
			param.Add("Module Index", (lb.modulesLoaded - lb.modulesOnScreen + playerMotor.currentModuleIndex).ToString());
			param.Add("Module Name", safeRespawnMod.name);

			NerdFlurry.Instance.LogEvent("Player_Revived", param, false);
		}
		
		if (GameParameters.Instance.facebookAnalyticsActive)
		{
			Dictionary<string, object> tokens = new Dictionary<string, object>();
			
			tokens.Add("fb_level", activeLevel);
			tokens.Add("fb_num_items", GetRevivesNeeded());
			tokens.Add("ModuleIndex", lb.modulesLoaded - lb.modulesOnScreen + playerMotor.currentModuleIndex);
			tokens.Add("ModuleName", safeRespawnMod.name);
			
			Singlet<FBManager>.Instance.LogAppEvent("player_revived", 1f, tokens);
		}
		
		Vector3 forward = safeRespawnMod.transform.forward;
		Vector3 newPos = safeRespawnMod.transform.position + 2.5f * forward;
		gameManager.obstacleManager.Remove(newPos, 10f);

		playerMotor.enabled = true;
		playerMotor.Initialize(false, newPos, forward);

		playStats.revives++;

		if (MasterAudio.SoundsReady)
		{
			DarkTonic.MasterAudio.PlaylistController controller =
				DarkTonic.MasterAudio.PlaylistController.InstanceByName("MusicPlaylistController", true);
			
			int clipIdx = - 1;
			string currentSongName = controller.CurrentPlaylistClip.name;
			for (int i = 0; i < controller.CurrentPlaylist.MusicSettings.Count; i++)
			{
				if (currentSongName == controller.CurrentPlaylist.MusicSettings[i].songName)
				{
					clipIdx = i;
					break;
				}
			}
			
			if (clipIdx >= 2)
			{
				controller.PlaylistVolume = 0f;
				MasterAudio.FadePlaylistToVolume("MusicPlaylistController", 1f, 1f);
				MasterAudio.UnpausePlaylist("MusicPlaylistController");
			}
			else
			{
				// Play Suspensful Music or the first song in the list.
				MasterAudioExtensions.QueuePlaylistClip("MusicPlaylistController", 2);
			}
		}

	}

	private static string EscapeSqlValue(string value)
	{
		return value == null ? null : value.Replace("'", "''");
	}

	public void SetLevel(string levelName)
	{
		activeLevel = levelName;

		if (string.IsNullOrEmpty(levelName))
		{
			activeLevelID = -1;
			return;
		}

		// Set levelID using db connection.
		sql = SqlUtils.OpenDB();
		activeLevelID = sql.ExecuteScalar("SELECT LevelID FROM Levels WHERE LevelFile = '" + EscapeSqlValue(activeLevel) + "'");

		if (Debug.isDebugBuild && activeLevelID == 0)
			Debug.LogWarning("Couldn't get LevelID from Database for LevelFile '" + activeLevel + "'");
	}

	public void SetCharacter(string charName, Transform trans = null)
	{
		selectedCharacter = charName;

		if (trans != null)
		{
			playerTransform = trans;
		}

		PreviewLabs.PlayerPrefs.SetString("selectedCharacter", selectedCharacter);
	}

	public void StartLevel()
	{
		StartLevel(activeLevel);
	}

	public void StartLevel(string levelName)
	{
		if (!startingLevel)
		{
			startingLevel = true;
			SetLevel(levelName);
			
			CancelInvoke ();
			Invoke ("PlayExitMenuMusic", 0.5f);
			Invoke ("PlayScreenTransition", 2.3f);
			Invoke ("ExitMenuWhenReady", 3.8f);

			PreviewLabs.PlayerPrefs.SetInt("lastGameFlowAction", (int) GameFlowAction.Play);

			if (GameParameters.Instance.flurryActive)
				NerdFlurry.Instance.EndTimedEvent("Main_Menu");
			
			if (GameParameters.Instance.facebookAnalyticsActive)
			{
				Dictionary<string, object> tokens = new Dictionary<string, object>();
				
				tokens.Add("Elapsed Time", Time.time - levelStartTime);
				
				Singlet<FBManager>.Instance.LogAppEvent("menu", 1f, tokens);
			}
		}
	}

	private void PlayExitMenuMusic()
	{
		MasterAudio.FadeAllPlaylistsToVolume(0f, 1f);
		MasterAudio.PlaySound("PlayerExit", 1f, null, 0.7f);
	}
	
	private IEnumerator LoadLevelAsync(string levelToLoad)
	{
		Application.backgroundLoadingPriority = ThreadPriority.Low;

		asyncOp = SceneManager.LoadSceneAsync(levelToLoad);
		asyncOp.allowSceneActivation = false;

		if (Debug.isDebugBuild)
			Debug.Log("Loading Level - UNITY WILL CRASH IF YOU STOP EDITOR NOW");
		
		yield return asyncOp;
	}
	
	IEnumerator CheckLevelLoadProgress()
	{
		bool doneLoadingScene = false;
		while (!doneLoadingScene)
		{
			if (asyncOp != null)
			{
				if (Debug.isDebugBuild)
					Debug.Log ("Scene Load Progress: " + (asyncOp.progress * 100f));
				
				if (asyncOp.isDone)
				{
					doneLoadingScene = true;
					if (Debug.isDebugBuild)
						Debug.Log ("SCENE DONE LOADING!");
					
					yield break;
				}
			}
			
			yield return null;
		}
	}

	public UICameraMask GetScreenTransition ()
	{
		GameObject uiCameraObj = GameObject.FindGameObjectWithTag("UICamera");
		if (uiCameraObj != null)
		{
			Transform maskTransform = uiCameraObj.transform.GetChild(0);
			
			if (maskTransform != null)
			{
				return uiCameraObj.transform.GetChild(0).GetComponent<UICameraMask>();
			}
		}

		return null;
	}

	private void PlayScreenTransition()
	{
		UICameraMask mask = GetScreenTransition();
		if (mask != null)
		{
			mask.reverse = true;
			mask.hideWhenDone = false;
			mask.gameObject.SetActive(true);
			mask.PlayTransition();
		}
	}
	
	private void ExitMenuWhenReady()
	{
		NotificationCenter.DefaultCenter.Clear();
		
		StopAllCoroutines();
		CancelInvoke ();
		MasterAudio.StopEverything();
		SqlUtils.CloseDB(true);
		
		if (Debug.isDebugBuild)
			Debug.Log("Will now switch scenes");
		
		SceneManager.LoadScene(activeLevel);
	}

	public float GetGameElapsedTime()
	{
		return playStats.elapsedTime;
	}

	#region Game Objectives
	public bool HasLevelObjective(int levelID, string objective = null)
	{
		if (GetLevelObjectiveCount(levelID, objective) > 0)
		{
			return true;
		}
		
		return false;
	}
	
	public int GetLevelObjectiveCount(int levelID, string objective = null)
	{
		sql = SqlUtils.OpenDB();
		string query;

		query = "SELECT COUNT(LevelID) FROM ObjectiveCompareFactors WHERE LevelID = " + levelID;

		if (objective != null)
		{
			query += " AND CompareFactor = '" + EscapeSqlValue(objective) + "'";
		}

		int result = sql.ExecuteScalar(query);
		
		return result;
	}

	public bool IsLevelObjectiveComplete (int levelID, string objective = null)
	{
		sql = SqlUtils.OpenDB();
		string query;
		
		query = "SELECT ObjectiveComplete FROM ObjectiveCompareFactors WHERE LevelID = " + levelID;
		
		if (objective != null)
		{
			query += " AND CompareFactor = '" + EscapeSqlValue(objective) + "'";
		}
		
		SqliteDataReader reader = sql.ExecuteQuery(query);
		
		bool result = true;
		if (reader.Read())
		{
			result = reader.GetBoolean(0);
		}
		
		reader.Close();
		reader = null;

		return result;
	}

	public int GetLevelCompletedCount ()
	{
		return GetLevelCompletedCount (activeLevelID);
	}
	
	public int GetLevelCompletedCount (int levelID)
	{
		sql = SqlUtils.OpenDB();
		string query = "SELECT LevelCompleted FROM Levels WHERE LevelID = " + levelID;
		
		int result = sql.ExecuteScalar(query);
		
		return result;
	}
	
	public string GetLevelSceneName (int levelID)
	{
		sql = SqlUtils.OpenDB();
		string query = "SELECT LevelFile FROM Levels WHERE LevelID = " + levelID;
		
		SqliteDataReader reader = sql.ExecuteQuery(query);
		
		string result = null;
		if (reader.Read())
		{
			result = reader.GetString(0);
		}
		
		reader.Close();
		reader = null;
		
		return result;
	}

	public bool IsObjectiveNowComplete (string factor, string operand, int value)
	{
		int firstValue = 0;
		
		MemberInfo pInfo = playStats.GetType().GetField(factor);
		if (pInfo == null)
			pInfo = playStats.GetType().GetProperty(factor);
		
		if (pInfo.MemberType == MemberTypes.Field)
		{
			FieldInfo temp = (FieldInfo)pInfo;
			
			if (temp == null)
			{
				if (Debug.isDebugBuild)
					Debug.LogWarning("PlayStats Field " + factor + " was not found. Objective Skipped.");
				
				return false;
			}
			
			if (temp.FieldType == typeof(bool))
			{
				firstValue = 1;
			}
			else if (temp.FieldType == typeof(float))
			{
				firstValue =  (int)((float)temp.GetValue(playStats));
			}
			else if (temp.FieldType == typeof(int))
			{
				firstValue =  (int)temp.GetValue(playStats);
			}
			else if (temp.FieldType == typeof(byte))
			{
				firstValue =  (byte)temp.GetValue(playStats);
			}
			else if (temp.FieldType == typeof(ushort))
			{
				firstValue =  (ushort)temp.GetValue(playStats);
			}
			else if (temp.FieldType == typeof(ObscuredBool))
			{
				firstValue = 1;
			}
			else if (temp.FieldType == typeof(ObscuredFloat))
			{
				firstValue =  (int)((ObscuredFloat)temp.GetValue(playStats)).GetDecrypted();
			}
			else if (temp.FieldType == typeof(ObscuredInt))
			{
				firstValue =  ((ObscuredInt)temp.GetValue(playStats)).GetDecrypted();
			}
			else if (temp.FieldType == typeof(ObscuredUInt))
			{
				firstValue =  (int)((ObscuredUInt)temp.GetValue(playStats)).GetDecrypted();
			}
			else if (temp.FieldType == typeof(ObscuredUShort))
			{
				firstValue =  ((ObscuredUShort)temp.GetValue(playStats)).GetDecrypted();
			}
			else if (temp.FieldType == typeof(ObscuredShort))
			{
				firstValue =  ((ObscuredShort)temp.GetValue(playStats)).GetDecrypted();
			}
			else if (temp.FieldType == typeof(ObscuredByte))
			{
				firstValue =  ((ObscuredByte)temp.GetValue(playStats)).GetDecrypted();
			}
		}
		else if (pInfo.MemberType == MemberTypes.Property)
		{		
			System.Reflection.PropertyInfo temp = (PropertyInfo)pInfo;
			
			if (temp == null)
			{
				if (Debug.isDebugBuild)
					Debug.LogWarning("PlayStats Property " + factor + " was not found. Objective Skipped.");
				
				return false;
			}
			
			if (temp.CanRead)
			{
				if (temp.PropertyType == typeof(bool))
				{
					firstValue = 1;
				}
				else if (temp.PropertyType == typeof(float))
				{
					firstValue =  (int)((float)temp.GetValue(playStats, null));
				}
				else if (temp.PropertyType == typeof(int))
				{
					firstValue =  (int)temp.GetValue(playStats, null);
				}
				else if (temp.PropertyType == typeof(byte))
				{
					firstValue =  (byte)temp.GetValue(playStats, null);
				}
				else
				{
					firstValue =  (ushort)temp.GetValue(playStats, null);
				}				
			}
		}
		
		if (Debug.isDebugBuild)
		{
			Debug.Log(factor + " " + firstValue.ToString() + " " + operand + " " + value.ToString());
		}

		return CompareValues (operand, firstValue, value);
	}

	public bool CompareValues (string operand, int firstValue, int secondValue)
	{
		if (operand == "LE")
		{
			if (firstValue <= secondValue)
			{
				return true;
			}
		}
		else if (operand == "GE")
		{
			if (firstValue >= secondValue)
			{
				return true;
			}
		}
		else if (operand == "EQ")
		{
			if (firstValue == secondValue)
			{
				return true;
			}
		}
		else if (operand == "NE")
		{
			if (firstValue != secondValue)
			{
				return true;
			}
		}
		else if (operand == "LT")
		{
			if (firstValue < secondValue)
			{
				return true;
			}
		}
		else if (operand == "GT")
		{
			if (firstValue > secondValue)
			{
				return true;
			}
		}

		return false;
	}

	public int Compare (string operand, int firstValue, int secondValue)
	{
		if (operand == "LE")
		{
			if (firstValue <= secondValue)
			{
				return 1;
			}
		}
		else if (operand == "GE")
		{
			if (firstValue >= secondValue)
			{
				return 1;
			}
		}
		else if (operand == "EQ")
		{
			if (firstValue == secondValue)
			{
				return 1;
			}
			else if (firstValue > secondValue)
			{
				return -1;
			}
		}
		else if (operand == "NE")
		{
			if (firstValue != secondValue)
			{
				return 1;
			}
			if (firstValue == secondValue)
			{
				return -1;
			}
		}
		else if (operand == "LT")
		{
			if (firstValue < secondValue)
			{
				return 1;
			}
		}
		else if (operand == "GT")
		{
			if (firstValue > secondValue)
			{
				return 1;
			}
		}
		
		return 0;
	}
	
	public int GetCompletedObjectivesCount ()
	{
		sql = SqlUtils.OpenDB();
		string query = "SELECT COUNT(ObjectiveComplete) FROM LevelObjectives WHERE ObjectiveComplete = 1";
		
		int result = sql.ExecuteScalar(query);

		// need to add 1 for each level to account for the level completed objective.		
		string getCompletedCountsQuery = "SELECT COUNT(LevelCompleted) FROM Levels WHERE LevelCompleted > 0";
		int levelCompletedCount = sql.ExecuteScalar(getCompletedCountsQuery);
		
		return levelCompletedCount + result;
	}
	
	public int GetCompletedObjectivesCount (int theLevelId)
	{
		sql = SqlUtils.OpenDB();
		string query = "SELECT COUNT(ObjectiveComplete) FROM LevelObjectives WHERE LevelID = " + theLevelId + " AND LevelCompleted = 1 AND ObjectiveComplete = 1";
		
		int result = sql.ExecuteScalar(query);
		
		return result + 1;
	}

	public bool IsObjectivePresent (string objectiveCondition)
	{
		if (objectiveCondition == null)
			return false;

		string LANGUAGE = PreviewLabs.PlayerPrefs.GetString("systemLanguage", "en");
		
		int idCount = sql.ExecuteScalar("SELECT COUNT(*) FROM LevelObjectiveConditions WHERE CompareFactor = '" + EscapeSqlValue(objectiveCondition) + "' AND ObjectiveID IN (SELECT ObjectiveID FROM LevelObjectives WHERE LevelID = " + activeLevelID + ") ");
		
		return (idCount > 0);
	}
	#endregion
	
	private void SpeedActive()
	{
		reactivateTutorial = tutorialActive;
		tutorialActive = false;
	}
	
	private void SpeedInactive()
	{
		tutorialActive = reactivateTutorial;
	}

	public void ToggleMuteMusic()
	{
		MasterAudio.ToggleMuteAllPlaylists();
		
		musicMuted = !musicMuted;
		if (musicMuted && !mainMenuActive)
			playStats.musicMuted++;
		
		NotificationCenter.DefaultCenter.PostNotification(this, "ToggleMuteMusic");
	}
	
	public void ToggleMuteSound()
	{
		if (soundMuted)
		{
			MasterAudio.UnmuteBus("EventSounds",true);
			MasterAudio.UnmuteBus("CharacterSounds",true);
			MasterAudio.UnmuteBus("PlayerSounds",true);
			soundMuted = false;
		}
		else
		{
			MasterAudio.MuteBus("EventSounds");
			MasterAudio.MuteBus("CharacterSounds");
			MasterAudio.MuteBus("PlayerSounds");
			soundMuted = true;
			
			if (!mainMenuActive)
				playStats.soundMuted++;
		}
		
		NotificationCenter.DefaultCenter.PostNotification(this, "ToggleMuteSound");
	}
	#region App Pause
	private void RecoverFromApplicationPause()
	{
		// Starsession first then pause.
		NerdFlurry.Instance.StartSession(FLURRY_API);
		
		if (Debug.isDebugBuild)
			Debug.Log("gameStarted: " + gameStarted + " gamePaused: " + gamePaused);
		
		if (mainMenuActive)
		{
			NotificationCenter.DefaultCenter.PostNotification(this, "UnPauseGame");
		}
		else if (gameStarted && !playerMotor.state.dead && !gamePaused)
		{
			NotificationCenter.DefaultCenter.PostNotification(this, "PauseGame");
		}
		
		if (Debug.isDebugBuild)
			Debug.Log("RESUMING...");
		
		if (PreviewLabs.PlayerPrefs.GetBool("registerPushNotification", true))
		{
			OneSignal.RegisterForPushNotifications();
			PreviewLabs.PlayerPrefs.SetBool("registerPushNotification", false);
		}
		
		PushNotificationManager.ClearLocalNotifications();
	}

	/// <summary>
	/// Raises the application pause event.
	/// </summary>
	/// <param name="paused">If set to <c>true</c> paused.</param>
	private void OnApplicationPause(bool paused)
	{
		if (gamePaused && paused)
		{
			//close the DB to prevent corruption
			SqlUtils.CloseDB(false);
			PreviewLabs.PlayerPrefs.Flush();
		}

		if (!gamePaused)
		{
			if (!paused)
			{
				// Game will be "un-paused" via application resume.
				Invoke("RecoverFromApplicationPause", 0.02f);
			}
			else
			{
				
				GameParameters parameters = GameParameters.Instance;
				StaminaManager staminaM = Singlet<StaminaManager>.Instance;
				
				if (parameters.useStamina && parameters.notifyWhenStaminaFull && !staminaM.hasStamina)
				{
					PushNotificationManager.ScheduleLocalNotification("STAMINAFULL" + UnityEngine.Random.Range(1,5), (int) TimeSpan.FromTicks(staminaM.GetRemainingTimeToFull()).TotalSeconds + 10, new int[] { 1, 2, 3 });
				}
				
				if(mainMenuActive)
				{
					NotificationCenter.DefaultCenter.PostNotification(this, "PauseGame");
				}
				
				NerdFlurry.Instance.EndSession();
				
				//close the DB to prevent corruption
				SqlUtils.CloseDB(false);
				
				// Must save prefs to avoid data corruption (ie PlayerPrefs must Flush() before destroyed else Corrupt PlayerPrefs = game crash)
				PreviewLabs.PlayerPrefs.Flush();
				
				if (Debug.isDebugBuild)
					Debug.Log("PAUSING...");
			}
		}
	}

	/// <summary>
	/// Raises the application quit event.
	/// </summary>
	private void OnApplicationQuit()
	{
		if (GameParameters.hasInstance && Singlet<StaminaManager>.IsReady() && gameStarted)
		{
			UseStamina();
		}

		NerdFlurry.Instance.EndSession();

		//close the DB to prevent corruption
		SqlUtils.CloseDB(false);

		// Must save prefs to avoid data corruption (ie PlayerPrefs must Flush() before destroyed else Corrupt PlayerPrefs = game crash)
		PreviewLabs.PlayerPrefs.Flush();

		if (Debug.isDebugBuild)
			Debug.Log("QUITING...");
	}
#endregion

	/// <summary>
	/// Uses the stamina.
	/// </summary>
	public void UseStamina()
	{
		if(GameParameters.Instance.useStamina)
		{
			if (!GameParameters.Instance.staminaForNewLevelsOnly || activeLevelID > highestCompletedLevelID)
				Singlet<StaminaManager>.Instance.UseStamina();
		}
	}

	/// <summary>
	/// Gets the highest level completed name.
	/// </summary>
	/// <returns>The highest level completed name.</returns>
	public int GetHighestLevelCompletedID()
	{
		sql = SqlUtils.OpenDB();
		return sql.ExecuteScalar("SELECT LevelID FROM Levels WHERE LevelCompleted > 0 ORDER BY LevelOrder DESC LIMIT 1");
	}

	private void CompletedAd()
	{
		if (mainMenuActive)
		{
			GrantRevives();
			
			PreviewLabs.PlayerPrefs.Flush();
		}
		
		NotificationCenter.DefaultCenter.PostNotification(this, "UpdatePlayerRevives");
	}

	/// <summary>
	/// Grants the revives.
	/// </summary>
	private void GrantRevives()
	{
		if (reviveGrantOdds.Count == 0)
		{
			for(int i = 0; i < 11; ++i){
				reviveGrantOdds.Add(1);
			}
			for(int i = 0; i < 8; ++i){
				reviveGrantOdds.Add(2);
			}
			reviveGrantOdds.Add(5);
		}

		ExtensionMethods.Shuffle(reviveGrantOdds);
		playerRevives += reviveGrantOdds[UnityEngine.Random.Range(0,20)];
	}

	private void OnLevelEnd()
	{
		levelEnded = true;
	}

	private void OnReviveExpire()
	{
		gameStarted = false;
	}

	public int GetRevivesNeeded()
	{
		if (revivesWaved)
			return 0;

		int needed = playStats.revives + 1;
		if (playerMotor.skipsFirstRevive)
			needed--;
		
		if (needed >= 3)
		{
			needed = 5 * (needed - 2);
		}
		
		return needed;
	}
	
	private void SetCharacterLevel()
	{
		characterLevel = 1;
		
		if (Debug.isDebugBuild)
			Debug.Log("highestCompletedLevelID: " + highestCompletedLevelID + " m_levelUpAfter.Length: " + m_levelUpAfter.Length);
		
		for (int i = 0; i < m_levelUpAfter.Length; i++)
		{
			if (highestCompletedLevelID >= m_levelUpAfter[i])
			{
				characterLevel++;
			}
			else
			{
				break;
			}
		}

		// Adjust on multiplers, which is based on distance.
		characterLevel += PreviewLabs.PlayerPrefs.GetInt("scoreMultiplier", 1) - 1;
		
		if (characterLevel == 0)
			characterLevel = 1;

		PreviewLabs.PlayerPrefs.SetInt("characterLevel", characterLevel);
	}
	
	public void LevelUpCharacter()
	{
		levelingUp = false;

		characterLevel++;
		PreviewLabs.PlayerPrefs.SetInt("characterLevel", characterLevel);
		PreviewLabs.PlayerPrefs.SetInt("lastLevelUpPlayed", characterLevel);

		// If a new score multipler is earned set current score multiplier to it.
		int newMultiplier = characterLevel - levelUpAfter.Length;
		if (newMultiplier > PreviewLabs.PlayerPrefs.GetInt("scoreMultiplier"))
		{
			PreviewLabs.PlayerPrefs.SetInt("scoreMultiplier", newMultiplier);
		}

		NotificationCenter.DefaultCenter.PostNotification(this, "LevelUpCharacterComplete");
	}
	
	private void LevelUpCharacterComplete()
	{
		Invoke("SignIntoOnlineServices", 1f);
	}

	private void StaminaUsed()
	{
		if (GameParameters.Instance.notifyWhenStaminaFull)
			PushNotificationManager.MakePlayerIdAvailable();
	}
	
	public void ResetGame()
	{
		PreviewLabs.PlayerPrefs.Flush();
		
		GameStrings.Refresh();
		
		// Reload Scene then destroy all headless objects.
		DestroyPersistantObjects();
		GC.Collect();
		
		SceneManager.LoadScene(0);
	}
	
	public void DestroyPersistantObjects()
	{
		Transform[] transforms = UnityEngine.Object.FindObjectsOfType<Transform>();
		List<GameObject> allRoots = new List<GameObject>();
		for (int i = 0; i < transforms.Length; i++)
		{
			if (transforms[i].parent == null && transforms[i].hideFlags == HideFlags.None)
			{
				allRoots.Add(transforms[i].gameObject);
			}
		}

		List<GameObject> loadedRoots = new List<GameObject>();
		for (int i = 0; i < SceneManager.sceneCount; i++)
		{
			loadedRoots.AddRange(SceneManager.GetSceneAt(i).GetRootGameObjects());
		}
		
		List<GameObject> trimmed = new List<GameObject> ();
		for (int i = 0; i < allRoots.Count; i++)
		{
			if (!loadedRoots.Contains(allRoots[i]))
				trimmed.Add(allRoots[i]);
		}

		// Destroy any persisted gameobjects that were not part of a loaded scene.
		for (int i = 0; i < trimmed.Count; i++)
		{
			if (Debug.isDebugBuild)
				Debug.Log("Destroying: " + trimmed[i]);
			
			Destroy (trimmed[i]);
		}
	}
}
