/*
 * Runs the "look-back" stretches of a module-based level, where the camera controller's RunCam is
 * called, controls are mirrored and the audio listener is turned 180 degrees for a configured
 * range of modules. Level-builder load events drive the spawning side. Before a stretch, the
 * obstacle, pickup, power-up and rare-item managers stop populating and the level builder settings
 * are saved and zeroed. They are restored once loading passes the end plus endBuffer. Player
 * module-crossing events move each entry from prepping to started to complete. Prep points are
 * recomputed from modules on screen, and a replay notification resets every entry.
 */
using UnityEngine;
using System.Collections;

public class LookBackGameManager : MonoBehaviour {

	public LookBackGameplay[] lookBackGameplays;
	public CameraController cameraController;
	public ObstacleManager obstacleManager;
	public PickupItemManager pickupManager;
	public PowerUpManager powerupManager;
	public RareItemManager rareItemManager;
	public LightningAnimator lightningAnimator;
	public FallingStarsHandler fallingStars;

	private CharacterMotor playerMotor;
	private LevelBuilder levelBuilder;
	/// <summary>
	/// Modules-on-screen count of the module set that was current when a look-back started;
	/// LevelSetChangedHandler reapplies it while that stretch is running.
	/// </summary>
	private int activeGameplayModulesOnScreen;
	private GameObject audioListner;

	/// <summary>
	/// Values saved from the lightning animator and level builder; RestoreManagerStates writes them
	/// back only when the matching Saved flag is set.
	/// </summary>
	private bool lightningAnimatorStrikesObjects;
	private int forceObstacleEveryNth;
	private float offsetModuleFrequency;

	/// <summary>
	/// Index of the most recently started look-back, or -1 when none is pending; it also tells
	/// whether CheckForEndOfLookback is already subscribed.
	/// </summary>
	private int lastGameplayIndex = -1;
	private bool lightningStateSaved;
	private bool levelBuilderStateSaved;

	/// <summary>
	/// Extra modules before startModuleNumber and after endModuleNumber that get no obstacles and
	/// whose loading drives the pause and restore of populating.
	/// </summary>
	public int startBuffer = 1;
	public int endBuffer = 1;

	/// <summary>
	/// True while any entry is not complete and is prepping or started, the same test
	/// GetFirstActiveGameplay uses.
	/// </summary>
	public bool isActive {
		get {
			for(int i=0; i<lookBackGameplays.Length; i++) {
				if(!lookBackGameplays[i].isComplete && (lookBackGameplays[i].isPreping || lookBackGameplays[i].isStarted)) {
					return(true);
				}
			}
			return(false);
		}
	}

	public bool isPreping {
		get {
			for(int i=0; i<lookBackGameplays.Length; i++) {
				if(lookBackGameplays[i].isPreping) {
					return(true);
				}
			}
			return(false);
		}
	}

	void OnEnable() {
		levelBuilder = Singlet<LevelBuilder>.Instance;
		playerMotor = Singlet<GameState>.Instance.playerMotor;
		// Subscribed here and removed in OnDisable, which also drops CheckForEndOfLookback in case
		// a look-back was still pending.
		playerMotor.OnModuleCrossed += ModuleCrossedHandler;
		levelBuilder.OnModuleLoaded += ModuleLoadedHandler;
		levelBuilder.OnFirstModulesLoaded += FirstModulesLoadedHandler;
	}

	void OnDisable() {
		if(playerMotor != null) {
			playerMotor.OnModuleCrossed -= ModuleCrossedHandler;
		}
		if(levelBuilder != null) {
			levelBuilder.OnModuleLoaded -= ModuleLoadedHandler;
			levelBuilder.OnModuleLoaded -= CheckForEndOfLookback;
			levelBuilder.OnFirstModulesLoaded -= FirstModulesLoadedHandler;
		}
	}

	void Start () 
	{
		if(cameraController == null) {
			cameraController = Camera.main.GetComponentInParent<CameraController>();
		}
		if(obstacleManager == null) {
			obstacleManager = GameObject.FindGameObjectWithTag("ObstacleManager").GetComponent<ObstacleManager>();
		}
		if(pickupManager == null) {
			pickupManager = GameObject.FindGameObjectWithTag("PickupItemManager").GetComponent<PickupItemManager>();
		}
		if(powerupManager == null) {
			powerupManager = GameObject.FindGameObjectWithTag("PowerUpManager").GetComponent<PowerUpManager>();
		}
		if(lightningAnimator == null) {
			lightningAnimator = levelBuilder.GetComponent<LightningAnimator>();
		}
		if(fallingStars == null) {
			fallingStars = FindObjectOfType<FallingStarsHandler>();
		}

		// An AudioListener must exist in the scene, or this throws.
		audioListner = FindObjectOfType<AudioListener>().gameObject;

		// Example: start 10, end 15 and both buffers 1 pass the range 9 to 16 with a zero obstacle
		// ratio.
		for(int i=0; i<lookBackGameplays.Length; i++) {
			levelBuilder.SetObstacleRatio(0f, lookBackGameplays[i].startModuleNumber - startBuffer, lookBackGameplays[i].endModuleNumber + endBuffer);
		}

		// OnReplayStart is called by name when that notification is posted.
		NotificationCenter.DefaultCenter.AddObserver(this, "OnReplayStart");
	}

	void ModuleLoadedHandler(LevelModule newLevelModule) {
		// Look for when we want to start preparing
		for(int i=0; i<lookBackGameplays.Length; i++) {
			if(!lookBackGameplays[i].isComplete && !lookBackGameplays[i].isStarted) {
				// Prep gameplay
				if(levelBuilder.modulesLoaded-1 == lookBackGameplays[i].startModuleNumber - startBuffer) {
					// A previous look-back whose end check is still pending is closed and restored
					// first, so its saved values are not overwritten by the new save below.
					if(lastGameplayIndex != -1) {
						levelBuilder.OnModuleLoaded -= CheckForEndOfLookback;
						RestoreManagerStates();
					}
					if(lookBackGameplays[i].disableObstacles) {
						obstacleManager.StopPopulating();
					}
					if(lookBackGameplays[i].disablePickups) {
						pickupManager.StopPopulating();
					}
					if(powerupManager != null) {
						powerupManager.StopPopulating();
					}
					if(rareItemManager != null) {
						rareItemManager.StopPopulating();
					}
					// Saved before zeroing so RestoreManagerStates can put the original values
					// back.
					forceObstacleEveryNth = levelBuilder.forceObstacleEveryNth;
					levelBuilder.forceObstacleEveryNth = 0;
					offsetModuleFrequency = levelBuilder.offsetModuleFrequency;
					levelBuilder.offsetModuleFrequency = 0;
					levelBuilderStateSaved = true;
					// Only one entry is handled per loaded module.
					break;
				}
				// Start gameplay
				else if(levelBuilder.modulesLoaded == lookBackGameplays[i].startModuleNumber - startBuffer) 
				{
					if(lightningAnimator != null) {
						lightningAnimatorStrikesObjects = lightningAnimator.strikeObjects;
						lightningAnimator.strikeObjects = false;
						lightningStateSaved = true;
					}
					break;
				}
			}
		}
	}

	void ModuleCrossedHandler() {
		// Crossings are ignored until at least two modules have loaded.
		if(levelBuilder.modulesLoaded < 2) {
			return;
		}
		int currentModuleIndex = playerMotor.modulesCrossed;
		for(int i=0; i<lookBackGameplays.Length; i++) {
			// First look to see if it's time to start
			if(lookBackGameplays[i].isComplete) {
				continue;
			} else if(!lookBackGameplays[i].isStarted) {
				// If it's not time to start, check to see if we should prep the next upcoming
				if(!lookBackGameplays[i].isPreping && currentModuleIndex >= lookBackGameplays[i].prepModuleNumber) {
					if(Debug.isDebugBuild) {
						Debug.Log("Prep Look-back gameplay index: "+i);
					}
					lookBackGameplays[i].isPreping = true;
					if(levelBuilder.modulesOnScreen < lookBackGameplays[i].modulesOnScreenAtPrep) {
						levelBuilder.modulesOnScreen = lookBackGameplays[i].modulesOnScreenAtPrep;
					}
					// Removing before adding keeps the handler from being subscribed twice when
					// several entries prep.
					levelBuilder.OnLevelSetChanged -= LevelSetChangedHandler;
					levelBuilder.OnLevelSetChanged += LevelSetChangedHandler;
				} else if(lookBackGameplays[i].isPreping && currentModuleIndex >= lookBackGameplays[i].startModuleNumber) {
					if(Debug.isDebugBuild) {
						Debug.Log("Start Look-back gameplay index: "+i);
					}
					lookBackGameplays[i].isStarted = true;
					lookBackGameplays[i].isPreping = false;
					// Reset the gameplay type so other managers know we're looking back.
					Singlet<GameState>.Instance.gameplayType = GameplayType.LookBack;
					activeGameplayModulesOnScreen = levelBuilder.currentModuleSet.modulesOnScreen;
					levelBuilder.modulesOnScreen = activeGameplayModulesOnScreen;
					cameraController.RunCam();
					Singlet<GameState>.Instance.mirrorControls = true;
					// Turns the listener 180 degrees about Y over one second so sound follows the
					// mirrored view; StopLookback turns it back.
					LeanTween.rotateLocal(audioListner, new Vector3(0f, 180f, 0f), 1f);
					// WAIT UNTIL THE ACTUAL LEVEL STATE CHANGES
					if(lastGameplayIndex == -1) {
						levelBuilder.OnModuleLoaded += CheckForEndOfLookback;
					}
					lastGameplayIndex = i;
					if(fallingStars != null) {
						fallingStars.DisableFallingStars();
					}

					// See if we're ready to stop
				} 
			} else if(lookBackGameplays[i].endModuleNumber > 0 && currentModuleIndex >= lookBackGameplays[i].endModuleNumber) {
				// An endModuleNumber of zero or less means the stretch never ends by crossing. On
				// ending, front modules are loaded over several frames.
				StopLookback(i);
				StartCoroutine(LoadFrontModules());
			}
		}	
	}

	/// <summary>
	/// Marks the entry complete and undoes the gameplay type, mirrored controls and listener
	/// rotation; replay passes 0 so the rotation resets at once.
	/// </summary>
	void StopLookback(int lookbackIndex, float restoreTransitionTime = 1f) {
		if(Debug.isDebugBuild) {
			Debug.Log("Complete Look-back gameplay index: "+lookbackIndex);
		}
		lookBackGameplays[lookbackIndex].isComplete = true;
		lookBackGameplays[lookbackIndex].isStarted = false;
		lookBackGameplays[lookbackIndex].isPreping = false;
		Singlet<GameState>.Instance.gameplayType = GameplayType.Normal;
		cameraController.RunCam();
		Singlet<GameState>.Instance.mirrorControls = false;
		LeanTween.rotateLocal(audioListner, Vector3.zero, restoreTransitionTime);
	}

	void CheckForEndOfLookback(LevelModule newLevelModule) {
		// Example: end 15 and endBuffer 1 match when modulesLoaded reaches 17. This relies on
		// lastGameplayIndex being set while subscribed.
		if(levelBuilder.modulesLoaded-1 == lookBackGameplays[lastGameplayIndex].endModuleNumber + endBuffer) {
			levelBuilder.OnModuleLoaded -= CheckForEndOfLookback;
			RestoreManagerStates();
		}
	}

	/// <summary>
	/// Restarts every manager's populating whether or not it was stopped, resets modulesOnScreen to
	/// the current set's value and clears lastGameplayIndex.
	/// </summary>
	void RestoreManagerStates() {
		levelBuilder.modulesOnScreen = levelBuilder.currentModuleSet.modulesOnScreen;
		pickupManager.StartPopulating();
		if(powerupManager != null) {
			powerupManager.StartPopulating();
		}
		if(rareItemManager != null) {
			rareItemManager.StartPopulating();
		}
		obstacleManager.StartPopulating();
		if(lightningAnimator != null && lightningStateSaved) {
			lightningAnimator.strikeObjects = lightningAnimatorStrikesObjects;
			lightningStateSaved = false;
		}
		if(levelBuilderStateSaved) {
			levelBuilder.forceObstacleEveryNth = forceObstacleEveryNth;
			levelBuilder.offsetModuleFrequency = offsetModuleFrequency;
			levelBuilderStateSaved = false;
		}
		lastGameplayIndex = -1;
	}

	/// <summary>
	/// Advances the level builder one module every 0.05 seconds until loading is done or the
	/// player's module index drops to desiredIndex. desiredIndex is the next active entry's
	/// modulesInTheBack, or 0 if none is active. The loop keeps looking for an entry that becomes
	/// active meanwhile.
	/// </summary>
	IEnumerator LoadFrontModules() {
		if(Debug.isDebugBuild) {
			Debug.Log("Load Front Modules");
		}
		int progress = 0;
		int desiredIndex = 0;
		LookBackGameplay activeGameplay = GetFirstActiveGameplay();
		if(activeGameplay != null) {
			if(Debug.isDebugBuild) {
				Debug.Log("THERE IS ACTIVE GAMEPLAY 1");
			}
			levelBuilder.modulesOnScreen = activeGameplay.modulesOnScreenAtPrep;
			desiredIndex = activeGameplay.modulesInTheBack;
		}
		while(!levelBuilder.doneLoading && playerMotor.currentModuleIndex > desiredIndex) {
			levelBuilder.MoveToNextModule();
			progress++;
			yield return Yielders.Get(0.05f);
			if(activeGameplay == null) {
				activeGameplay = GetFirstActiveGameplay();
				if(activeGameplay != null) {
					if(Debug.isDebugBuild) {
						Debug.Log("THERE IS ACTIVE GAMEPLAY 2");
					}
					levelBuilder.modulesOnScreen = activeGameplay.modulesOnScreenAtPrep;
					desiredIndex = activeGameplay.modulesInTheBack;
				}
			}
		}
		if(fallingStars != null) {
			fallingStars.EnableFallingStars();
		}
		if(Debug.isDebugBuild) {
			Debug.Log(progress+" modules added to the front");
		}
		// After every entry completes, the crossing and level-set handlers are dropped;
		// OnReplayStart subscribes the crossing handler again.
		if(IsAllDone()) {
			levelBuilder.OnLevelSetChanged -= LevelSetChangedHandler;
			playerMotor.OnModuleCrossed -= ModuleCrossedHandler;
		}
	}

	LookBackGameplay GetFirstActiveGameplay() {
		for(int i=0; i<lookBackGameplays.Length; i++) {
			if(!lookBackGameplays[i].isComplete && (lookBackGameplays[i].isPreping || lookBackGameplays[i].isStarted)) {
				return(lookBackGameplays[i]);
			}
		}
		return(null);
	}

	LookBackGameplay GetLastActiveGameplay() {
		// Scans from the end, so a later prepping entry wins over an earlier started one.
		for(int i=lookBackGameplays.Length-1; i>=0; i--) {
			if(!lookBackGameplays[i].isComplete && (lookBackGameplays[i].isPreping || lookBackGameplays[i].isStarted)) {
				return(lookBackGameplays[i]);
			}
		}
		return(null);
	}

	int GetFirstActiveGameplayIndex() {
		for(int i=0; i<lookBackGameplays.Length; i++) {
			if(!lookBackGameplays[i].isComplete && (lookBackGameplays[i].isPreping || lookBackGameplays[i].isStarted)) {
				return(i);
			}
		}
		// -1 when no entry is prepping or started.
		return(-1);
	}

	void LevelSetChangedHandler(int levelSetIndex) {
		// Prep numbers are recomputed first, then the last active entry's on-screen count
		// overrides whatever the new set applied.
		UpdatePrepTimes(levelBuilder.modulesOnScreen);
		LookBackGameplay lastGameplay = GetLastActiveGameplay();
		if(lastGameplay != null) {
			if(lastGameplay.isStarted) {
				levelBuilder.modulesOnScreen = activeGameplayModulesOnScreen;
			} else if(lastGameplay.isPreping) {
				levelBuilder.modulesOnScreen = lastGameplay.modulesOnScreenAtPrep;
			}
		}
	}

	void FirstModulesLoadedHandler() {
		// One-shot: it unsubscribes itself, and OnReplayStart subscribes it again.
		levelBuilder.OnFirstModulesLoaded -= FirstModulesLoadedHandler;
		UpdatePrepTimes(levelBuilder.modulesOnScreen);
	}

	void UpdatePrepTimes(int moduleCount) {
		// Example: moduleCount 5, start 10 and startBuffer 1 give modulesInTheBack 3,
		// modulesOnScreenAtPrep 8 and prepModuleNumber 6. Only entries with isReady set are
		// changed.
		for(int i=0; i<lookBackGameplays.Length; i++) {
			if(lookBackGameplays[i].isReady) {
				lookBackGameplays[i].modulesInTheBack = moduleCount - 2;
				lookBackGameplays[i].modulesOnScreenAtPrep = moduleCount + lookBackGameplays[i].modulesInTheBack;
				lookBackGameplays[i].prepModuleNumber = lookBackGameplays[i].startModuleNumber - lookBackGameplays[i].modulesInTheBack - startBuffer;
				// The difference equals modulesInTheBack plus startBuffer; below 1 the entry is
				// marked complete so it never runs.
				if(lookBackGameplays[i].startModuleNumber - lookBackGameplays[i].prepModuleNumber < 1) {
					if(Debug.isDebugBuild) {
						Debug.LogWarning("Not enough modules for looking back. Set the Start Module Number to "+(lookBackGameplays[i].startModuleNumber+(1-lookBackGameplays[i].prepModuleNumber))+".");
					}
					lookBackGameplays[i].isComplete = true;
				}
			}
		}
	}

	bool IsAllDone() {
		for(int i=0; i<lookBackGameplays.Length; i++) {
			if(!lookBackGameplays[i].isComplete) {
				return(false);
			}
		}
		return(true);
	}

	void ResetMaxObstacles(LevelModule module) {
		// One-shot handler that restarts obstacles only when no look-back is prepping or running.
		levelBuilder.OnModuleLoaded -= ResetMaxObstacles;
		if(!isActive) {
			obstacleManager.StartPopulating();
		}
	}

	void OnReplayStart() {
		if(Debug.isDebugBuild) {
			Debug.Log("OnReplay from LookBackGameManager: lastGameplayIndex"+lastGameplayIndex);
		}
		// Stops a running look-back with no transition so the listener rotation resets
		// immediately.
		if(lastGameplayIndex >= 0 && lookBackGameplays[lastGameplayIndex].isStarted) {
			StopLookback(lastGameplayIndex, 0f);
		}
		levelBuilder.OnModuleLoaded -= CheckForEndOfLookback;
		RestoreManagerStates();
		for(int i=0; i<lookBackGameplays.Length; i++) {
			lookBackGameplays[i].isPreping = false;
			lookBackGameplays[i].isStarted = false;
			lookBackGameplays[i].isComplete = false;
				
		}
		// Every handler is removed before being added again, so none is doubled. This restores
		// those that LoadFrontModules or FirstModulesLoadedHandler removed.
		levelBuilder.OnLevelSetChanged -= LevelSetChangedHandler;
		playerMotor.OnModuleCrossed -= ModuleCrossedHandler;
		levelBuilder.OnModuleLoaded -= ModuleLoadedHandler;
		levelBuilder.OnFirstModulesLoaded -= FirstModulesLoadedHandler;

		playerMotor.OnModuleCrossed += ModuleCrossedHandler;
		levelBuilder.OnModuleLoaded += ModuleLoadedHandler;
		levelBuilder.OnFirstModulesLoaded += FirstModulesLoadedHandler;
	}
}
