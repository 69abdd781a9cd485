/*
 * Takes a serializable snapshot of the player's progress and restores it later. It is built from
 * the game state, preference keys and progress rows in the Levels, LevelObjectives, Characters and
 * Upgrades tables. The constructor calls Refresh, which reads the revive count, preferences and
 * converted statistics, then runs one SELECT per table. Restore goes the other way: it writes
 * fields back into the game state and preferences, runs every table update in one batch, refreshes
 * the game's stats, then flushes preferences. Both methods use the same preference key strings, so
 * renaming a key in one means renaming it in the other.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Mono.Data.Sqlite;
using CodeStage.AntiCheat.ObscuredTypes;
using PreviewLabs;

/// <summary>
/// Player data is a serializable snapshot of the player's stored preferences, statistics and
/// progress held in the local database, which can be captured and later restored.
/// </summary>
[Serializable]
public class PlayerData
{
	public int revives;
	public int score;
	public int stars;
	public PlayStats lastStats;
	public PlayStats bestStats;
	public PlayerStats lifetimeStats;
	/// <summary>
	/// Refresh appends to these four lists and never clears them.
	/// </summary>
	public List<PlayerDataLevel> completedLevels = new List<PlayerDataLevel>();
	public List<int> completedObjectives = new List<int>();
	public List<int> unlockedCharacters = new List<int>();
	public List<int> appliedUpgrades = new List<int>();
	public int characterLevel;
	public int lastLevelUpPlayed;
	public int scoreMultiplier;
	public int shieldCount;
	public int magnetCount;
	public int multiplierCount;
	public int speedCount;
	public bool showAds;
	public bool useFacebook;
	public bool isFacebookStarsGranted;

	public PlayerData()
	{
		Refresh();
	}

	/// <summary>
	/// Refresh all the player's prefs.  Also query for certain second-tier game data.
	/// </summary>
	public void Refresh()
	{
		// On this early return every field keeps its default (zeros, false, empty lists), so a
		// snapshot taken before the game state is ready carries no progress.
		if (!Singlet<GameState>.IsReady() || GameParameters.Instance == null)
			return;

		revives = (int)Singlet<GameState>.Instance.playerRevives;

		score = PlayerPrefs.GetInt("score", 0);
		stars = PlayerPrefs.GetInt("stars", 0);
		// Missing keys fall back to defaults: ads on, character level 1 and score multiplier 1,
		// with zero or false for the rest.
		showAds = PlayerPrefs.GetBool("showAds", true);
		useFacebook = PlayerPrefs.GetBool("useFacebook", false);
		isFacebookStarsGranted = PlayerPrefs.GetBool("faceBookStarsGranted", false);
		characterLevel = PlayerPrefs.GetInt("characterLevel", 1);
		lastLevelUpPlayed = PlayerPrefs.GetInt("lastLevelUpPlayed", 0);
		scoreMultiplier = PlayerPrefs.GetInt("scoreMultiplier", 1);
		shieldCount = PlayerPrefs.GetInt("Shield", 0);
		magnetCount = PlayerPrefs.GetInt("Magnet", 0);
		multiplierCount = PlayerPrefs.GetInt("Multiplier", 0);
		speedCount = PlayerPrefs.GetInt("Speed", 0);

		lastStats = DataUtils.Convert<PlayStats>(Singlet<GameState>.Instance.GetLastStats());
		bestStats = DataUtils.Convert<PlayStats>(Singlet<GameState>.Instance.GetBestStats());
		lifetimeStats = DataUtils.Convert<PlayerStats>(Singlet<GameState>.Instance.GetLifetimeStats());

		//load second-tier game data

		//Levels
		SQLite db = SqlUtils.OpenDB();
		// LevelCompleted holds a completion count, so only levels completed at least once are
		// kept, each as a level ID paired with its count.
		SqliteDataReader levelReader = db.ExecuteQuery("SELECT LevelID, LevelCompleted FROM Levels WHERE LevelCompleted > 0");
		while (levelReader.Read())
		{
			completedLevels.Add(new PlayerDataLevel(levelReader.GetInt32(0), levelReader.GetInt32(1)));
		}
		levelReader.Close();
		levelReader = null;

		//Objectives
		SqliteDataReader objectiveReader = db.ExecuteQuery("SELECT ObjectiveID FROM LevelObjectives WHERE ObjectiveComplete = 1");
		while (objectiveReader.Read())
		{
			completedObjectives.Add(objectiveReader.GetInt32(0));
		}
		objectiveReader.Close();
		objectiveReader = null;

		//Characters
		SqliteDataReader charReader = db.ExecuteQuery("SELECT CharacterID FROM Characters WHERE CharacterActive = 1");
		while (charReader.Read())
		{
			unlockedCharacters.Add(charReader.GetInt32(0));
		}
		charReader.Close();
		charReader = null;

		//Upgrades
		SqliteDataReader upgradeReader = db.ExecuteQuery("SELECT UpgradeID FROM Upgrades WHERE Upgraded = 1");
		while (upgradeReader.Read())
		{
			appliedUpgrades.Add(upgradeReader.GetInt32(0));
		}
		upgradeReader.Close();
		upgradeReader = null;
	}

	/// <summary>
	/// Restore this instance of player data.
	/// </summary>
	public void Restore()
	{
		// The plain int is cast back to the ObscuredInt type the game state stores.
		Singlet<GameState>.Instance.playerRevives = (ObscuredInt)revives;
		PlayerPrefs.SetInt("score", score);
		PlayerPrefs.SetInt("stars", stars);
		PlayerPrefs.SetBool("showAds", showAds);
		PlayerPrefs.SetBool("useFacebook", useFacebook);
		PlayerPrefs.SetBool("faceBookStarsGranted", isFacebookStarsGranted);
		// Restore marks the intro as played whatever the snapshot held; Refresh never reads this
		// key.
		PlayerPrefs.SetBool("introPlayed", true);
		PlayerPrefs.SetInt("characterLevel", characterLevel);
		PlayerPrefs.SetInt("lastLevelUpPlayed", lastLevelUpPlayed);
		PlayerPrefs.SetInt("scoreMultiplier", scoreMultiplier);
		PlayerPrefs.SetInt("Shield", shieldCount);
		PlayerPrefs.SetInt("Magnet", magnetCount);
		PlayerPrefs.SetInt("Multiplier", multiplierCount);
		PlayerPrefs.SetInt("Speed", speedCount);

		// The saved last-run stats become the current play stats and are then stored as last
		// stats, so the two match after a restore.
		Singlet<GameState>.Instance.playStats = DataUtils.Convert<PlayStatsSecure>(lastStats);
		Singlet<GameState>.Instance.SetLastStats(Singlet<GameState>.Instance.playStats);
		Singlet<GameState>.Instance.SetBestStats(bestStats);
		Singlet<GameState>.Instance.SetLifetimeStats(lifetimeStats);

		StringBuilder query = new StringBuilder();

		//Levels
		for (int i = 0; i < completedLevels.Count; i++)
		{
			// One UPDATE per level; for example, levels (3, 2 completions) and (5, 1) give "UPDATE
			// Levels SET LevelCompleted = 2 WHERE LevelID = 3;" and the same with 1 and 5. Levels
			// not in the list keep their stored counts.
			query.Append("UPDATE Levels SET LevelCompleted = ");
			query.Append(completedLevels[i].timesCompleted);
			query.Append(" WHERE LevelID = ");
			query.Append(completedLevels[i].level);
			query.AppendLine(";");
		}
		//Objectives
		query.Append("UPDATE LevelObjectives SET ObjectiveComplete = 1 WHERE ObjectiveID IN (");
		for (int i = 0; i < completedObjectives.Count; i++)
		{
			// A comma goes before every ID except the first.
			if (i > 0)
				query.Append(",");
			query.Append(completedObjectives[i]);
		}
		query.AppendLine(");");

		//Characters
		query.Append("UPDATE Characters SET CharacterActive = 1 WHERE CharacterID IN (");
		for (int i = 0; i < unlockedCharacters.Count; i++)
		{
			if (i > 0)
				query.Append(",");
			query.Append(unlockedCharacters[i]);
		}
		query.AppendLine(");");

		//Upgrades
		query.Append("UPDATE Upgrades SET Upgraded = 1 WHERE UpgradeID IN (");
		for (int i = 0; i < appliedUpgrades.Count; i++)
		{
			if (i > 0)
				query.Append(",");
			query.Append(appliedUpgrades[i]);
		}
		query.AppendLine(");");

		SQLite db = SqlUtils.OpenDB();
		// All the statements built above run in a single ExecuteNonQuery call.
		db.ExecuteNonQuery(query.ToString());
		SqlUtils.CloseDB(false);

		Singlet<GameState>.Instance.gameStats.Refresh();
		// Writes the preference changes made above to storage.
		PlayerPrefs.Flush();
	}
}
