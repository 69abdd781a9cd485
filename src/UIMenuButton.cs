/*
 * Base menu button that plays the press and release sounds through MasterAudio, but only once
 * sounds are ready; subclasses call base.OnRelease before their own action.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

public class UIMenuButton : UIButton {
	protected override void OnPress() {
		if (MasterAudio.SoundsReady) { MasterAudio.PlaySoundAndForget("buttonPress"); }
	}
	
	protected override void OnRelease() {
		if (MasterAudio.SoundsReady) { MasterAudio.PlaySoundAndForget("buttonRelease"); }
	}
}
