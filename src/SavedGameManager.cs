using System;
using UnityEngine;

/// <summary>
/// Cloud save and restore of the player's data (PlayerData) on the game's server, keyed to the
/// signed-in player. This build has no save server and no player is signed in (GameServices does
/// not grant a sign-in), so IsConnected() is false and every operation reports failure through
/// its event at once: GameState then resumes its preloader, HelpUI.RestoreGame takes the prefs
/// backup instead, and FBFriendProgress waits for data that never comes. dataExistsOnServer stays
/// false and info stays null.
/// </summary>
public class SavedGameManager : Singlet<SavedGameManager>
{
	public Action<bool> OnGetInfoComplete;
	public Action<bool> OnRestoreComplete;
	public Action<bool> OnSaveComplete;

	public bool dataExistsOnServer;
	public SavedGameInfo info;

	public bool IsConnected()
	{
		return Singlet<GameServices>.Instance.isAuthenticated;
	}

	public void GetSavedGameInfo()
	{
		dataExistsOnServer = false;
		LogNoServer("saved-game info not fetched");

		if (OnGetInfoComplete != null)
			OnGetInfoComplete(false);
	}

	public void RestoreGameData()
	{
		LogNoServer("game not restored");

		if (OnRestoreComplete != null)
			OnRestoreComplete(false);
	}

	/// <summary>
	/// firstSave is true when GameState saves the player's data to the server for the first time.
	/// </summary>
	public void SaveGameData(bool firstSave = false)
	{
		LogNoServer(firstSave ? "first save not made" : "game not saved");

		if (OnSaveComplete != null)
			OnSaveComplete(false);
	}

	void LogNoServer(string what)
	{
		if (Debug.isDebugBuild)
			Debug.Log("SavedGameManager: " + (IsConnected() ? "no save server" : "not connected") + "; " + what + ".");
	}
}
