/*
 * On release, plays the base release sound, then acts on continueType: EndLevel exits the level,
 * EndSurprise posts a notification, and None does nothing further.
 */
using UnityEngine;

public class UIContinueButton : UIMenuButton {
	public UIContinueButtonType continueType;
	
	public enum UIContinueButtonType {
		None,
		EndLevel,
		EndSurprise,
		
	}
	
	protected override void OnRelease() {
		base.OnRelease();
		
		if (continueType == UIContinueButtonType.EndLevel) {
			Singlet<GameState>.Instance.ExitLevel();
		} else if (continueType == UIContinueButtonType.EndSurprise) {
			// A surprises count of zero posts OnSurpriseEnded, and any other count posts
			// OnPlaySurprise.
			if (Singlet<GameState>.Instance.playStats.surprises == 0) {
				NotificationCenter.DefaultCenter.PostNotification(this, "OnSurpriseEnded");
			} else {
				NotificationCenter.DefaultCenter.PostNotification(this, "OnPlaySurprise");
			}
		} else {
			return;
		}
	}
}
