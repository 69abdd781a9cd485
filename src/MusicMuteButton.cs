/*
 * Shows the attached mute image only while GameState reports music muted, refreshing on enable and
 * whenever a ToggleMuteMusic notification is posted.
 */
using UnityEngine;
using UnityEngine.UI;
using PreviewLabs;

public class MusicMuteButton : MonoBehaviour
{
	public Image muteSign;

	void Awake() 
	{
		if (muteSign == null)
		{
			muteSign = GetComponent<Image>();
		}

		NotificationCenter.DefaultCenter.AddObserver(this, "ToggleMuteMusic");
	}

	void OnEnable()
	{
		ToggleMuteMusic();
	}

	void ToggleMuteMusic()
	{
		if (Singlet<GameState>.Instance.musicMuted)
		{
			muteSign.enabled = true;
		}
		else
		{
			muteSign.enabled = false;
		}
	}
}
