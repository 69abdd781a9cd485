/*
 * Plain record of one saved game: user and linked account IDs, score, level and modification time.
 */
using System;

public class SavedGameInfo
{
	public int userId;
	public string facebookId = null;
	public string facebookEmail = null;
	public string gameCenterId = null;
	public string gameServicesId = null;
	public int score;
	public int levelId;
	public DateTime lastModified;
}
