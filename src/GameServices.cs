using System;
using UnityEngine;

/// <summary>
/// The game-services layer: sign-in, achievements, leaderboards and the player's saved game.
/// This build has no game-services platform, so it answers as a platform with no signed-in player
/// does: a sign-in is not granted, isAuthenticated stays false, the achievements and leaderboard
/// screens are not shown, and saves go to SavedGameManager, which saves only when connected.
/// OnFinish is raised when a sign-in attempt is over, so GameState can resume the preloader it
/// paused. OnCheckForPastSaves and OnRestoreGame are one-shot: GameState only adds to them, so
/// they are cleared before they are raised.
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
		isAuthenticated = false;

		if (Debug.isDebugBuild)
			Debug.Log("GameServices: no game-services platform in this build; sign-in will not be granted.");
	}

	/// <summary>
	/// silent is true for the automatic sign-in at start (GameState) and false when the player
	/// asks for it (HelpUI). Neither is granted here. Achievements are loaded only for a
	/// signed-in player, so OnAchievementsLoaded is not raised.
	/// </summary>
	public void SignIn(bool silent)
	{
		isAuthenticated = false;

		if (Debug.isDebugBuild)
			Debug.Log("GameServices: sign-in " + (silent ? "(silent) " : "") + "not granted.");

		if (OnAuthenticate != null)
			OnAuthenticate(false);

		if (OnFinish != null)
			OnFinish();
	}

	public void SignOut()
	{
		isAuthenticated = false;

		if (OnSignout != null)
			OnSignout();
	}

	public void ShowAchievements()
	{
		if (!isAuthenticated && Debug.isDebugBuild)
			Debug.Log("GameServices: not signed in; achievements not shown.");
	}

	public void ShowLeaderboard()
	{
		if (!isAuthenticated && Debug.isDebugBuild)
			Debug.Log("GameServices: not signed in; leaderboard not shown.");
	}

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
	/// Reports whether the platform holds an older save with a higher score. There is no platform
	/// save here, so the answer is false.
	/// </summary>
	public void CheckForPastSaves()
	{
		Action<bool> handler = OnCheckForPastSaves;
		OnCheckForPastSaves = null;

		if (Debug.isDebugBuild)
			Debug.Log("GameServices: no past saves on the platform.");

		if (handler != null)
			handler(false);
	}

	/// <summary>
	/// Restores the platform save found by CheckForPastSaves. There is none to restore, so the
	/// restore reports failure.
	/// </summary>
	public void ConfirmFirstRestore()
	{
		Action<bool> handler = OnRestoreGame;
		OnRestoreGame = null;

		if (Debug.isDebugBuild)
			Debug.Log("GameServices: no platform save to restore.");

		if (handler != null)
			handler(false);
	}
}
