/*
 * Runs a timed bonus sequence in which the player hovers through a tunnel under its own camera.
 * Awake caches shared singletons and removes the object at once if the player is already dead.
 * Init takes the player and UI away from normal play, saves what it changes, pauses the playing
 * playlists with their positions, and schedules an end 66.5 seconds later. The end comes through
 * the OnMinigameEnd notification: OnMinigameEnd plays the closing effects, and ReturnToGame then
 * restores the saved state and destroys the object. Disabling the object before then goes straight
 * to ReturnToGame. The sequenceEnded flag makes sure the ending runs only once.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using DarkTonic.MasterAudio;

public class LightTunnel : MonoBehaviour {
	public Transform playerStartPoint;
	public GameObject screenCover;
	public CameraController camController;

	private CharacterMotor playerMotor;
	private Camera mainCam;
	private CameraController mainCamController;
	private GameUIManager uiManager;
	private bool speedMeterState;
	private float laneWidth;
	private bool sequenceEnded;
	private float startTime;
	private float endTime;
	private PlaylistController bonusPlaylist;
	private PlaylistController musicPlaylist;
	private PlaylistController ambientPlaylist;
	private GameState gameState;
	private LevelBuilder levelBuilder;

	/// <summary>
	/// Holds the clip name and sample position of a playlist stopped in Init, so ReturnToGame can
	/// restart the same clip at the same point.
	/// </summary>
	class PlaylistInfo {
		public string clip;
		public int timeSample;
	}
	/// <summary>
	/// Only playlists that were playing when Init ran get an entry, and ReturnToGame resumes only
	/// those.
	/// </summary>
	private Dictionary<PlaylistController,PlaylistInfo> playlistInfo = new Dictionary<PlaylistController,PlaylistInfo>();


	void Awake() {

		gameState = Singlet<GameState>.Instance;
		levelBuilder = Singlet<LevelBuilder>.Instance;
		playerMotor = gameState.playerMotor;
		// The flag is set before Destroy so that OnDisable, which runs when the object is
		// destroyed, skips ReturnToGame, and so that Init returns early.
		if (playerMotor.state.dead) {
			sequenceEnded = true;
			Destroy(gameObject);
			return;
		}

		mainCam = Camera.main;
		// The controller on the main camera's root is the one switched off while the tunnel camera
		// is in use.
		mainCamController = mainCam.transform.root.GetComponent<CameraController>();
		if (uiManager == null) uiManager = GameObject.FindGameObjectWithTag("UIManager").GetComponent<GameUIManager>();
	}

	public void Init() {
		if (sequenceEnded) return;
		mainCamController.enabled = false;
		mainCam.enabled = false;
		// Stopping the coroutine by name only affects one that was started by name on the motor.
		playerMotor.StopCoroutine("CheckForEndOfModule");
		playerMotor.swipeDownSuspended = true;
		playerMotor.swipeUpSuspended = true;
		playerMotor.tapSuspended = true;
		playerMotor.state.running = false;
		playerMotor.state.runningInPlace = true;
		playerMotor.state.miniGameActive = true;
		playerMotor.transform.position = playerStartPoint.position;
		playerMotor.transform.rotation = playerStartPoint.rotation;
		playerMotor.currentLane = 0;
		playerMotor.currentOffset = 0;
		// The normal lane width is kept here so ReturnToGame can put it back after the tunnel's
		// fixed width of 4.8.
		laneWidth = playerMotor.laneWidth;
		playerMotor.laneWidth = 4.8f;
		if (Debug.isDebugBuild) Debug.Log("LightTunnel is starting Hover Anim");
		playerMotor.SetAnimBool(HashIDs.hover, true);
		playerMotor.SetAnimBool(HashIDs.jumping, false);
		playerMotor.SetAnimBool(HashIDs.isFalling, false);
		playerMotor.animator.speed = 1;
		playerMotor.animator.Play(HashIDs.navHover);
		playerMotor.SetShadowActive(false);
		// Remembers whether the speed meter was showing so it can be restored exactly as it was.
		speedMeterState = gameState.speedMeterActive;
		if (speedMeterState) {
			gameState.speedMeterActive = false;
			uiManager.speedMeter.SetActive(false);
		}
		if (gameState.tutorialActive && gameState.tutorial.playing) gameState.tutorial.Stop();
		// Screen captures use the tunnel camera until ReturnToGame switches them back to the main
		// camera.
		Singlet<ScreenCapture>.Instance.SetCamera(camController.GetComponentInChildren<Camera>());
		uiManager.powerUps.SetActive(false);
		// ReturnToGame stops this effect with the same index, 3.
		playerMotor.fxHandler.PlayFX(3, false, Vector3.zero, Vector3.zero, playerMotor.transform);
		camController.target = playerMotor.cameraTarget;
		camController.SetDistance(4,1);
		camController.SetHeight(1.5f);


		bonusPlaylist = PlaylistController.InstanceByName("BonusPlaylistController", false);
		musicPlaylist = PlaylistController.InstanceByName("MusicPlaylistController", false);
		ambientPlaylist = PlaylistController.InstanceByName("AmbientPlaylistController", false);
		// pause in-game playlists
		if (ambientPlaylist != null && ambientPlaylist.PlaylistState == PlaylistController.PlaylistStates.Playing) {
			// The clip name and timeSamples are read before stopping, while the playlist still
			// reports its current clip.
			playlistInfo.Add(ambientPlaylist, new PlaylistInfo() {clip = ambientPlaylist.CurrentPlaylistClip.name, timeSample = ambientPlaylist.CurrentPlaylistSource.timeSamples});
			ambientPlaylist.StopPlaylist();
		}
		// start minigame playlist
		if (bonusPlaylist != null) {
			// Music is paused only when a bonus playlist exists to replace it. Without one, the
			// music keeps playing and gets no entry to resume.
			if (musicPlaylist != null && musicPlaylist.PlaylistState == PlaylistController.PlaylistStates.Playing) {
				playlistInfo.Add(musicPlaylist, new PlaylistInfo() {clip = musicPlaylist.CurrentPlaylistClip.name, timeSample = musicPlaylist.CurrentPlaylistSource.timeSamples}) ;
				musicPlaylist.StopPlaylist();
			}
			bonusPlaylist.RestartPlaylist();
		}
		// The start time is paired with endTime in OnMinigameEnd to measure how long this run
		// lasted.
		startTime = gameState.GetGameElapsedTime();
		NotificationCenter.DefaultCenter.AddObserver(this, "OnMinigameEnd");
		// This is the fallback end. OnMinigameEnd cancels it if the notification arrives sooner
		// from somewhere else.
		Invoke("EndMinigame", 66.5f);
	}

	void OnDisable() {
		// sequenceEnded is set before ReturnToGame, so when its Destroy disables the object again,
		// this method does nothing.
		if (!sequenceEnded){
			CancelInvoke();
			playerMotor.StopCoroutine("CheckForEndOfModule");
			sequenceEnded = true;
			ReturnToGame();
		}
	}

	void EndMinigame() {
		// Ending through the notification center lets every OnMinigameEnd observer react, such as
		// LightningStrike resetting, and not only this object.
		NotificationCenter.DefaultCenter.PostNotification(this, "OnMinigameEnd");
	}

	void OnMinigameEnd() {
		// The guard drops repeat notifications once the ending has started.
		if (!sequenceEnded) {
			CancelInvoke("EndMinigame");
			sequenceEnded = true;
			if (screenCover != null) {
				ParticleSystem screenCoverParticle = screenCover.GetComponent<ParticleSystem>();
				var main = screenCoverParticle.main;
				// Five cover particles, each living 1.2 seconds, hide the switch back to the main
				// camera.
				main.startLifetime = 1.2f;
				screenCoverParticle.Emit(5);
			}
			MasterAudio.PlaySoundAndForget("PercSusroll3");
			if (bonusPlaylist != null) bonusPlaylist.StopPlaylist();
			endTime = gameState.GetGameElapsedTime();
			// portalTime keeps the longest run. For example, a stored 40 is replaced by a run of
			// 66.5, but a stored 70 stays.
			if ((float)gameState.playStats.portalTime < (endTime - startTime)) gameState.playStats.portalTime = (float)(endTime - startTime);
			// The 0.75 second wait gives the cover effect and sound time to play before the player
			// moves.
			Invoke("ReturnToGame", 0.75f);
		}
	}

	void ReturnToGame() {
		mainCamController.enabled = true;
		mainCam.enabled = true;
		mainCamController.GetComponent<SkyAndFogManager>().ResetFog();
		Singlet<ScreenCapture>.Instance.SetCamera(mainCam);
		playerMotor.swipeDownSuspended = false;
		playerMotor.swipeUpSuspended = false;
		playerMotor.tapSuspended = false;
		uiManager.powerUps.SetActive(true);
		int closestModuleIndex = playerMotor.currentModuleIndex;
		// The loop ends only once the module at the player's index is not an obstacle, so it
		// relies on each inserted road module changing what sits at that index.
		while (levelBuilder.IsActiveModuleObstacle(closestModuleIndex)) {
			levelBuilder.InsertRoadModuleAtStart();
		}
		Vector3 forward = Vector3.forward;
		Vector3 position = Vector3.zero;
		// If the index is past the active modules, the player restarts at the world origin facing
		// world forward.
		if (levelBuilder.activeModules.Count > closestModuleIndex) {
			Transform closestModule = levelBuilder.activeModules[closestModuleIndex].transform;
			if (gameState.gameManager.obstacleManager != null) {
				gameState.gameManager.obstacleManager.RemoveConsecutiveByParent(closestModule);
				gameState.gameManager.obstacleManager.RemoveBroken();
			}
			forward = closestModule.forward;
			// The player is placed 2 units ahead along the module's forward direction.
			position = closestModule.position + forward * 2;
		}
		playerMotor.laneWidth = laneWidth;
		playerMotor.state.runningInPlace = false;
		playerMotor.state.miniGameActive = false;	
		playerMotor.Initialize(false, position, forward);
		playerMotor.SetShadowActive(true);
		gameState.speedMeterActive = speedMeterState;
		if (speedMeterState) uiManager.speedMeter.SetActive(true);
		playerMotor.fxHandler.StopFX(3);
		// The star streak is set to 100 and then locked at that value.
		gameState.starStreak = 100;
		gameState.LockStarStreak();
		// The camera is moved to the player's new position plus the camera target's local offset,
		// so it does not sweep over from the tunnel.
		mainCamController.ResetCamera(position + playerMotor.cameraTarget.localPosition, true);

		// resume other playlists
		if (musicPlaylist != null && musicPlaylist.PlaylistState == PlaylistController.PlaylistStates.Stopped && playlistInfo.ContainsKey(musicPlaylist)) {
			// The music restarts silent, jumps to the saved sample, and then fades back to its old
			// volume over 3.
			float volume = musicPlaylist.PlaylistVolume;
			musicPlaylist.PlaylistVolume = 0;
			musicPlaylist.TriggerPlaylistClip(playlistInfo[musicPlaylist].clip);
			musicPlaylist.ActiveAudioSource.timeSamples = playlistInfo[musicPlaylist].timeSample;
			musicPlaylist.FadeToVolume(volume, 3);

		}
		if (ambientPlaylist != null && ambientPlaylist.PlaylistState == PlaylistController.PlaylistStates.Stopped && playlistInfo.ContainsKey(ambientPlaylist)) {
			// Ambient sound resumes at its saved position at full volume, with no fade.
			ambientPlaylist.TriggerPlaylistClip(playlistInfo[ambientPlaylist].clip);
			ambientPlaylist.ActiveAudioSource.timeSamples = playlistInfo[ambientPlaylist].timeSample;
		}


		// The object is destroyed before a forced garbage collection reclaims what the sequence
		// left behind.
		Destroy(gameObject);
		GC.Collect();
	}
}
