/*
 * Fills the star streak to 100 and, if it can be locked, spends it and posts "DepleteStarMeter".
 */
using UnityEngine;

public class UIPowerUpSpeedButton : MonoBehaviour {

	public void Execute() {
		Singlet<GameState>.Instance.starStreak = 100;
		if (Singlet<GameState>.Instance.LockStarStreak()) {
			Singlet<GameState>.Instance.UseStarStreak(true);
			NotificationCenter.DefaultCenter.PostNotification(this, "DepleteStarMeter");
		}
	}
}
