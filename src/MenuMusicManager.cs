/*
 * Loops the main menu playlist clip. It starts either 0.2 seconds after Start or when the camera
 * mask transition begins, and the start offset depends on how the menu was reached. After each
 * play it schedules itself again for the end of the clip.
 */
using UnityEngine;
using DarkTonic.MasterAudio;
using PlayerPrefs = PreviewLabs.PlayerPrefs;

public class MenuMusicManager : MonoBehaviour {
	private int timesPlayed;


	// Use this for initialization
	void Start () {
		if (Singlet<MenuUIManager>.Instance.cameraMask == null) {
			Invoke("PlayMusic", 0.2f);
		}
		else {
			Singlet<MenuUIManager>.Instance.cameraMask.OnTransitionStart += HandleOnTransitionStart;
		}

	}

	void HandleOnTransitionStart() {
		// The handler unsubscribes itself, so only the first transition starts the music and later
		// loops run through Invoke.
		Singlet<MenuUIManager>.Instance.cameraMask.OnTransitionStart -= HandleOnTransitionStart;
		PlayMusic();
	}

	private void PlayMusic() {
		float startingTime = 0.0f;
		if (!Singlet<GameState>.Instance.levelingUp) {
			// While leveling up, no case runs and the start time stays at 0.
			switch(PlayerPrefs.GetInt("toMenuFrom", 0)) {
				case 0:	// initial load
					// jump to groove if we've seen the bass intro
					if (PlayerPrefs.GetBool("introPlayed", false)) startingTime = 18.0f;
					else startingTime = 0.0f;
					break;
				case (int)LoadMenuFrom.ExitLevel: 
					startingTime = 18.0f;
					break;
				case (int)LoadMenuFrom.Level:
					startingTime = 52.753f;
					break;
				case (int)LoadMenuFrom.ReplayCompleted:
					startingTime = 52.753f;
					break;
			}
		}
		// For example, a loop after the first one that would start at 0 starts at 18 instead.
		if (timesPlayed > 0 && startingTime < 18.0f) startingTime = 18.0f;	// if we have played before, we want to skip the intro
		if (Debug.isDebugBuild) Debug.Log("Music Start Time: " + startingTime + " because timesPlayed: " + timesPlayed + " introPlayed: " + PlayerPrefs.GetBool("introPlayed"));
		MasterAudioExtensions.TriggerPlaylistClip("SGMainMenu", startingTime);
		// The next play is timed for the end of the clip. A 120 second clip started at 52.753 is
		// played again after 67.247 seconds.
		float invokeDelay = MasterAudio.OnlyPlaylistController.CurrentPlaylistClip.length - startingTime;
		Invoke("PlayMusic", invokeDelay);
		timesPlayed += 1;
	}

	void OnDisable() {
		CancelInvoke();
	}
}
