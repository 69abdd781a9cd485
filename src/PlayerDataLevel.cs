using System;

/// <summary>
/// A completed level in a PlayerData snapshot: the level id and how many times it was completed.
/// </summary>
[Serializable]
public class PlayerDataLevel
{
	public int level;
	public int timesCompleted;

	public PlayerDataLevel(int level, int timesCompleted)
	{
		this.level = level;
		this.timesCompleted = timesCompleted;
	}
}
