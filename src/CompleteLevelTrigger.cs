/*
 * Runs the end-of-level sequence the first time something enters this trigger after it is enabled.
 * The player is moved to the center lane, its tweens are cleared, and stomp and dodge-down are
 * turned off. The fog is faded out over frames, power-ups are deactivated and OnLevelEnd is
 * posted. A bell sound plays, the music switches to the playlist's last clip, and the renderer on
 * the main camera's first child is hidden. Half a second later StopCamera stops the camera
 * following and tweens it toward its look target; disabling the object cancels that pending call.
 */
using System.Collections;
using DarkTonic.MasterAudio;
using UnityEngine;

public class CompleteLevelTrigger : MonoBehaviour {
	public CameraController camController;

	public Renderer[]       curvedObjectsToChange;

	private bool            triggered;
	private CharacterMotor  playerMotor;
	
	void Start() {
		if (camController == null) {
			camController = Camera.main.transform.root.GetComponent<CameraController>();
		}
	}

	void OnEnable() {
		triggered = false;
	}

	void OnDisable() {
		CancelInvoke();
	}

	void OnTriggerEnter() {
		if (triggered)
			return;

		Invoke ("StopCamera", 0.5f);

		playerMotor = Singlet<GameState>.Instance.playerMotor;
		if (playerMotor.currentLane != (int)Lane.Center) playerMotor.ChangeLane(Lane.Center);

		playerMotor.tweenManager.Clear();
		playerMotor.state.stompEnabled    = false;
		playerMotor.state.dodgeDownEnabled = false;
		// A player still in the air is flagged to dodge once grounded.
		if (playerMotor.state.inAir)
			playerMotor.shouldDodgeWhenGrounded = true;

		// Fog drops by a fixed 0.0002 per frame regardless of frame time, so a density of 0.01
		// takes 50 frames to clear.
		StartCoroutine(DecreaseFog(0f, 0.0002f));

		playerMotor.powerUpper.DeactivateAll();

		NotificationCenter.DefaultCenter.PostNotification(this, "OnLevelEnd");

		if (MasterAudio.SoundsReady) {
			MasterAudio.PlaySoundAndForget("BellTree");

			var musicCtrl = PlaylistController.InstanceByName("MusicPlaylistController", true).CurrentPlaylist;
			musicCtrl.crossFadeTime = 0.5f;
			// Uses the playlist's final entry, triggered by its clip name when it has a clip and
			// otherwise by its resource file name.
			var lastClip = musicCtrl.MusicSettings[musicCtrl.MusicSettings.Count - 1];

			if (lastClip.clip != null) {
				MasterAudio.TriggerPlaylistClip("MusicPlaylistController", lastClip.clip.name);
			}
			else if (!string.IsNullOrEmpty(lastClip.resourceFileName)) {
				MasterAudio.TriggerPlaylistClip("MusicPlaylistController", lastClip.resourceFileName);
			}
		}

		// Counts completions reached while a sync move is active.
		if (playerMotor.state.syncMoveActive)
			Singlet<GameState>.Instance.playStats.levelCompleteWithFlyer++;

		Camera.main.transform.GetChild(0).GetComponent<Renderer>().enabled = false;

		triggered = true;
	}

	void StopCamera() {
		camController.StopFollowing(false);
		camController.SetHeight(2f);
		camController.TweenLookAtTarget(0.95f);
	}

	/// <summary>
	/// Any overshoot below the target on the last step is replaced by the final assignment.
	/// </summary>
	IEnumerator DecreaseFog(float density, float rate) {
		float currentDensity = RenderSettings.fogDensity;
		while (currentDensity > density) {
			currentDensity   -= rate;
			RenderSettings.fogDensity = currentDensity;
			yield return null;
		}
		RenderSettings.fogDensity = density;
	}

	/// <summary>
	/// Lerps the _QOffset vector of each listed renderer's shared material from its starting value
	/// toward curvature over transitionDuration seconds. Because shared materials are edited, every
	/// renderer using the same material changes as well.
	/// </summary>
	IEnumerator ChangeCurvature(Vector3 curvature, float transitionDuration) {
		float t = 0;

		int count        = curvedObjectsToChange.Length;
		var propertyName = "_QOffset";
		var mats         = new Material[count];
		var origVectors  = new Vector3[count];

		for (int i = 0; i < count; i++) {
			mats[i]        = curvedObjectsToChange[i].sharedMaterial;
			origVectors[i] = mats[i].GetVector(propertyName);
		}

		while (t < 1) {
			for (int i = 0; i < mats.Length; i++) {
				mats[i].SetVector(propertyName,
					Vector3.Lerp(origVectors[i], curvature, t));
			}

			t += Time.deltaTime / transitionDuration;

			yield return null;
		}
	}
}
