/*
 * Shows the mute sign exactly when GameState reports sound muted, rechecking on each enable and on
 * every ToggleMuteSound notification.
 */
using UnityEngine;
using UnityEngine.UI;

public class SoundMuteButton : MonoBehaviour {

	public Image muteSign;

	void Awake () {
		if (muteSign == null)
			muteSign = GetComponent<Image> ();

		NotificationCenter.DefaultCenter.AddObserver(this, "ToggleMuteSound");
	}
	
	void OnEnable(){
		ToggleMuteSound ();
	}

	void ToggleMuteSound(){
		if (GameState.Instance.soundMuted) {
			muteSign.enabled = true;
		} else {
			muteSign.enabled = false;
		}
	}
}
