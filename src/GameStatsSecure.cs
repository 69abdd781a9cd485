using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// Same stored keys as GameStats, held in obscured ints so the in-memory values are not plain; the
/// two classes share the "stars" and "score" entries.
/// </summary>
public class GameStatsSecure {
	public ObscuredInt score = 0;		// current score in the game coins picked this run
	public ObscuredInt stars = 0;		// current "coins" amount collected this run
	
	public GameStatsSecure(){
		Refresh();
	}
	
	// refresh the stars var
	public void RefreshStars() {
		this.stars = PreviewLabs.PlayerPrefs.GetInt("stars", 0);
	}
	
	// refresh the score var
	public void RefreshScore() {
		this.score = PreviewLabs.PlayerPrefs.GetInt("score", 0);
	}
	
	// refresh all the vars
	public void Refresh() {
		this.RefreshStars();
		this.RefreshScore();
	}
	
	// save the current stars and score
	public void Save() {
		// Decrypt before writing, since the prefs store plain ints; Flush makes the write reach
		// disk now.
		PreviewLabs.PlayerPrefs.SetInt("stars", this.stars.GetDecrypted());
		PreviewLabs.PlayerPrefs.SetInt("score", this.score.GetDecrypted());

		PreviewLabs.PlayerPrefs.Flush();
	}
}
