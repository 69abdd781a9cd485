using UnityEngine;

/// <summary>
/// Plain-int twin of GameStatsSecure over the same "stars" and "score" keys.
/// </summary>
public class GameStats {
	public int score = 0;		// current score in the game coins picked this run
	public int stars = 0;		// current "coins" amount collected this run
	
	public GameStats(){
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
		// Both values go out together and Flush commits them, so a crash after this keeps the pair
		// consistent.
		PreviewLabs.PlayerPrefs.SetInt("stars", this.stars);
		PreviewLabs.PlayerPrefs.SetInt("score", this.score);

		PreviewLabs.PlayerPrefs.Flush();
	}
}
