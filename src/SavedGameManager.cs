using System;
using UnityEngine;
using UnityEngine.SocialPlatforms;

/// <summary>
/// Cloud save and restore of the player's data: a PlayerData snapshot (SimpleSerializer) with its
/// SavedGameInfo (score, level, time), kept for the signed-in player by the platform's saved-game
/// store. Not connected (GameServices not signed in), every operation reports failure through its
/// event at once: GameState then resumes its preloader, HelpUI.RestoreGame takes the prefs backup
/// instead, and FBFriendProgress waits.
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
		bool connected = IsConnected();
		dataExistsOnServer = connected && Load() != null;

		if (OnGetInfoComplete != null)
			OnGetInfoComplete(connected);
	}

	public void RestoreGameData()
	{
		SavedGame game = IsConnected() ? Load() : null;
		if (game != null)
			SimpleSerializer.DeserializeFromBytes<PlayerData>(game.data).Restore();

		if (OnRestoreComplete != null)
			OnRestoreComplete(game != null);
	}

	/// <summary>
	/// firstSave is true when GameState saves the player's data to the server for the first time;
	/// the saved game is then checked.
	/// </summary>
	public void SaveGameData(bool firstSave = false)
	{
		bool saved = false;
		if (IsConnected())
		{
			PlayerData data = new PlayerData();
			saved = SavedGames.Save(new SavedGame { data = SimpleSerializer.SerializeToBytes(data), score = data.score, levelId = Singlet<GameState>.Instance.highestCompletedLevelID });
			dataExistsOnServer = Load() != null;
			if (saved && firstSave)
				PreviewLabs.PlayerPrefs.SetBool("hasCheckedSavedGame", true);
		}

		if (OnSaveComplete != null)
			OnSaveComplete(saved);
	}

	/// <summary>
	/// The signed-in player's saved game; its info is kept in info.
	/// </summary>
	SavedGame Load()
	{
		SavedGame game = SavedGames.Load();
		if (game != null)
			info = new SavedGameInfo { gameServicesId = Social.localUser.id, score = game.score, levelId = game.levelId, lastModified = game.lastModified };
		return game;
	}
}
