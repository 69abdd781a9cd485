using System;
using UnityEngine;

/// <summary>
/// The game-services layer: sign-in, achievements, leaderboards and the player's saved game, over
/// Unity's social platform (Social and its local user) and SavedGameManager. OnFinish is raised when
/// a sign-in attempt is over, so GameState can resume the preloader it paused. OnCheckForPastSaves
/// and OnRestoreGame are one-shot: GameState only adds to them, so they are cleared before they are
/// raised.
/// </summary>
public class GameServices : Singlet<GameServices>
{
	public Action<bool> OnAuthenticate;
	public Action OnSignout;
	public Action OnFinish;
	public Action<bool> OnAchievementsLoaded;
	public Action<bool> OnCheckForPastSaves;
	public Action<bool> OnRestoreGame;

	public bool isAuthenticated { get; private set; }

	void Awake()
	{
		DontDestroyOnLoad(gameObject);
	}

	public void Initialize()
	{
		isAuthenticated = Social.localUser.authenticated;
	}

	/// <summary>
	/// silent is true for the automatic sign-in at start (GameState) and false when the player
	/// asks for it (HelpUI). Once signed in, the achievements are loaded when the settings ask to
	/// check them.
	/// </summary>
	public void SignIn(bool silent)
	{
		Social.localUser.Authenticate(success => {
			isAuthenticated = success;

			if (Debug.isDebugBuild)
				Debug.Log("GameServices: sign-in " + (silent ? "(silent) " : "") + (success ? "granted." : "not granted."));

			if (OnAuthenticate != null)
				OnAuthenticate(success);

			if (success && GameParameters.Instance.checkAchievements)
				Social.LoadAchievements(achievements => {
					if (OnAchievementsLoaded != null)
						OnAchievementsLoaded(achievements != null);
				});

			if (OnFinish != null)
				OnFinish();
		});
	}

	/// <summary>
	/// The social platform has no sign-out, so only this layer's state is dropped.
	/// </summary>
	public void SignOut()
	{
		isAuthenticated = false;

		if (OnSignout != null)
			OnSignout();
	}

	public void ShowAchievements()
	{
		if (isAuthenticated)
			Social.ShowAchievementsUI();
		else if (Debug.isDebugBuild)
			Debug.Log("GameServices: not signed in; achievements not shown.");
	}

	public void ShowLeaderboard()
	{
		if (isAuthenticated)
			Social.ShowLeaderboardUI();
		else if (Debug.isDebugBuild)
			Debug.Log("GameServices: not signed in; leaderboard not shown.");
	}

	/// <summary>
	/// The game names no achievement, so there is none to report.
	/// </summary>
	public void CheckAchievements()
	{
		if (!isAuthenticated && Debug.isDebugBuild)
			Debug.Log("GameServices: not signed in; achievements not checked.");
	}

	/// <summary>
	/// Called after a purchase: the player's data goes to the saved game.
	/// </summary>
	public void SavePlayerGameData()
	{
		Singlet<SavedGameManager>.Instance.SaveGameData();
	}

	/// <summary>
	/// Reports whether the player's saved game has a higher score than the local one.
	/// </summary>
	public void CheckForPastSaves()
	{
		Action<bool> handler = OnCheckForPastSaves;
		OnCheckForPastSaves = null;
		SavedGameManager saves = Singlet<SavedGameManager>.Instance;
		Action<bool> loaded = null;
		loaded = success => {
			saves.OnGetInfoComplete -= loaded;
			if (handler != null)
				handler(success && saves.dataExistsOnServer && saves.info.score > Singlet<GameState>.Instance.gameStats.score);
		};
		saves.OnGetInfoComplete += loaded;
		saves.GetSavedGameInfo();
	}

	/// <summary>
	/// Restores the saved game found by CheckForPastSaves.
	/// </summary>
	public void ConfirmFirstRestore()
	{
		Action<bool> handler = OnRestoreGame;
		OnRestoreGame = null;
		SavedGameManager saves = Singlet<SavedGameManager>.Instance;
		Action<bool> restored = null;
		restored = success => {
			saves.OnRestoreComplete -= restored;
			if (handler != null)
				handler(success);
		};
		saves.OnRestoreComplete += restored;
		saves.RestoreGameData();
	}
}
