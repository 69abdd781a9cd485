/*
 * Drives difficulty and content progression in an endless-runner scene by applying configured game
 * events once their triggers are reached. Awake snapshots the tunable values of the level builder,
 * the player motor and the item managers. It then parses trigger thresholds, binds one handler per
 * event type by reflection, loads the prefabs that events name, and pre-pools them. Distance and
 * play-time triggers are polled every half second by a coroutine that dispatches through
 * SendMessage. Module-loaded and module-crossed triggers run from event subscriptions through the
 * cached delegates. ResetGame restores the snapshot and clears every trigger and event flag, so a
 * new run starts from the same baseline.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public class GameManager: MonoBehaviour
{
    /// <summary>
    /// Configured progression steps. Each trigger holds a threshold string, its parsed
    /// triggerValue, a trigger kind and an array of events, and it counts as done once every one of
    /// its events is flagged triggered.
    /// </summary>
    public List<GameEventTrigger> gameEventTriggers;
    public ParticleSystem particleObject;
    public ObstacleManager obstacleManager;
    public PickupItemManager pickupItemManager;
    public PropManager propManager;
    public PowerUpManager powerUpManager;
    public RareItemManager rareItemManager;
    public PropLayoutManager propLayoutManager;
    public TutorialManager tutorialManager;
    public CharacterMotor playerMotor;

    /// <summary>
    /// True only while the parameterless CreateObjectPool runs in Awake, and false again once it
    /// returns.
    /// </summary>
    public bool pooling{ get; protected set;}
    /// <summary>
    /// Running total of pooled objects requested or created by CreateObjectPool. Nothing in this
    /// class resets it, so a second pooling pass would add to the same total.
    /// </summary>
    public int poolSize{ get; protected set;}

    /// <summary>
    /// Set by TriggerEvent once every trigger is done, which ends its polling loop. ResetGame sets
    /// it back to false.
    /// </summary>
    private bool allTriggered;

    private GameState gameState;
    private LevelBuilder levelBuilder;
    /// <summary>
    /// This and the value fields and item arrays below make up the baseline that
    /// CacheOriginalValues records in Awake and RestoreOriginalValues writes back in ResetGame.
    /// </summary>
    private float obstacleRatio;
    private float originalSpeed;
    private int maxPerModule;
    private int maxPerLane;
    private int totalModules;

    private LevelModuleSet[] moduleSets;
    private WorldItem[] obstacleItems;
    private WorldItem[] pickupItems;
    private WorldItem[] propItems;
    private WorldItem[] powerUpItems;

    private bool scatterItems;
    private int scatterDensity;
    private int modulesOnScreen;
    private bool rareItemManagerActive;
    private int minDist;
    private float offsetModuleFrequency;

    /// <summary>
    /// One delegate per distinct GameEventType, keyed by type and bound to the method of the same
    /// name. Filled by CreateCallbacks and used by the module-loaded and module-crossed paths.
    /// </summary>
    private Dictionary<GameEventType, Action<GameEvent>> callbacks = new Dictionary<GameEventType, Action<GameEvent>> ();

    void Awake ()
    {
        // The level builder and game state come from shared singletons rather than from the
        // inspector. Every method below reads them through these fields.
        gameState = Singlet<GameState>.Instance;
        levelBuilder = Singlet<LevelBuilder>.Instance;

        // The obstacle and pickup managers have no null check on the tag lookup.
        // CacheOriginalValues and RestoreOriginalValues read both of them unconditionally, so the
        // scene must provide them.
        if (obstacleManager == null) {
            obstacleManager = GameObject.FindGameObjectWithTag ("ObstacleManager").GetComponent<ObstacleManager> ();
        }

        // Replaces any motor assigned in the inspector with the one held by the game state.
        playerMotor = gameState.playerMotor;

        if (pickupItemManager == null) {
            pickupItemManager = GameObject.FindGameObjectWithTag ("PickupItemManager").GetComponent<PickupItemManager> ();
        }

        // Prop, power-up, prop-layout, rare-item and tutorial managers are optional. When a lookup
        // finds nothing the field stays null, and the handlers that use it check for that.
        if (propManager == null) {
            GameObject playerConfigGameObject = GameObject.FindGameObjectWithTag ("PropManager");
            if (playerConfigGameObject != null) {
                propManager = playerConfigGameObject.GetComponent<PropManager> ();
            }
        }

        if (powerUpManager == null) {
            GameObject pwrUpManagerGameObject = GameObject.FindGameObjectWithTag ("PowerUpManager");
            if (pwrUpManagerGameObject != null) {
                powerUpManager = pwrUpManagerGameObject.GetComponent<PowerUpManager> ();
            }
        }

        if (propLayoutManager == null) {
            propLayoutManager = FindObjectOfType<PropLayoutManager> ();
        }

        if (rareItemManager == null) {
            rareItemManager = FindObjectOfType<RareItemManager> ();
        }

        if (tutorialManager == null) {
            GameObject tutorialGameObject = GameObject.FindGameObjectWithTag ("TutorialManager");
            if (tutorialGameObject != null) {
                tutorialManager = tutorialGameObject.GetComponent<TutorialManager> ();
            }
        }

        // The order matters. The baseline must be cached before any event changes it.
        // LoadResources fills the inputObject arrays that CreateObjectPool then reads.
        // CreateCallbacks needs every event type used to have a matching method, or CreateDelegate
        // throws here.
        CacheOriginalValues ();
        ParseTriggerValues ();
        CreateCallbacks ();
        LoadResources ();
        CreateObjectPool ();

        // The notification center calls OnPlayerInit by name, which is what starts the polling
        // coroutine.
        NotificationCenter.DefaultCenter.AddObserver (this, "OnPlayerInit");
    }

    /// <summary>
    /// Subscribes only to the sources that some trigger needs. OnEnable runs after Awake, so
    /// levelBuilder and playerMotor are already set.
    /// </summary>
    void OnEnable ()
    {
        if (Singlet<LevelBuilder>.IsReady ()) {
            // The break keeps the handler from being added more than once, however many
            // ModuleIndex triggers exist.
            for (int i = 0; i < gameEventTriggers.Count; i++) {
                if (gameEventTriggers [i].trigger == GameTriggerType.ModuleIndex) {
                    levelBuilder.OnModuleLoaded += NewModuleLoaded;
                    break;
                }
            }
        }

        // Same pattern for PlayerModuleIndex triggers. Without the break, each matching trigger
        // would add another copy of the handler.
        if (playerMotor != null) {
            for (int i = 0; i < gameEventTriggers.Count; i++) {
                if (gameEventTriggers [i].trigger == GameTriggerType.PlayerModuleIndex) {
                    playerMotor.OnModuleCrossed += OnPlayerModuleCrossed;
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Removing a handler that was never added has no effect on a C# event, so both removals run
    /// without checking which subscriptions OnEnable made.
    /// </summary>
    void OnDisable ()
    {
        if (Singlet<LevelBuilder>.IsReady ()) {
            levelBuilder.OnModuleLoaded -= NewModuleLoaded;
        }
        if (playerMotor != null) {
            playerMotor.OnModuleCrossed -= OnPlayerModuleCrossed;
        }
        // Cancels any module loads still scheduled through Invoke by LoadModule.
        CancelInvoke ();
    }

    /// <summary>
    /// Unity calls this when the component is added or reset in the editor. It fills in the same
    /// references as Awake. It leaves playerMotor alone, because Awake takes that from the game
    /// state.
    /// </summary>
    void Reset ()
    {
        if (obstacleManager == null) {
            obstacleManager = GameObject.FindGameObjectWithTag ("ObstacleManager").GetComponent<ObstacleManager> ();
        }

        if (pickupItemManager == null) {
            pickupItemManager = GameObject.FindGameObjectWithTag ("PickupItemManager").GetComponent<PickupItemManager> ();
        }

        if (propManager == null) {
            GameObject playerConfigGameObject = GameObject.FindGameObjectWithTag ("PropManager");
            if (playerConfigGameObject != null) {
                propManager = playerConfigGameObject.GetComponent<PropManager> ();
            }
        }

        if (powerUpManager == null) {
            GameObject pwrUpManagerGameObject = GameObject.FindGameObjectWithTag ("PowerUpManager");
            if (pwrUpManagerGameObject != null) {
                powerUpManager = pwrUpManagerGameObject.GetComponent<PowerUpManager> ();
            }
        }

        if (propLayoutManager == null) {
            propLayoutManager = FindObjectOfType<PropLayoutManager> ();
        }

        if (rareItemManager == null) {
            rareItemManager = FindObjectOfType<RareItemManager> ();
        }

        if (tutorialManager == null) {
            GameObject tutorialGameObject = GameObject.FindGameObjectWithTag ("TutorialManager");
            if (tutorialGameObject != null) {
                tutorialManager = tutorialGameObject.GetComponent<TutorialManager> ();
            }
        }
    }


    /// <summary>
    /// Records the values and lists that event handlers change, so ResetGame can undo all
    /// progression. Lists are copied with ToArray, which takes a new array, so later Add, Insert or
    /// Remove calls on a manager list do not change the snapshot.
    /// </summary>
    private void CacheOriginalValues ()
    {
        originalSpeed = playerMotor.originalSpeed;
        obstacleRatio = levelBuilder.obstacleRatio;
        totalModules = levelBuilder.totalModules;
        modulesOnScreen = levelBuilder.modulesOnScreen;
        offsetModuleFrequency = levelBuilder.offsetModuleFrequency;
        moduleSets = levelBuilder.moduleSets.ToArray ();
        maxPerModule = obstacleManager.maxPerModule;
        maxPerLane = obstacleManager.maxPerLane;
        obstacleItems = obstacleManager.itemPrefabs.ToArray ();
        scatterItems = pickupItemManager.scatterItems;
        scatterDensity = pickupItemManager.scatterDensity;
        pickupItems = pickupItemManager.itemPrefabs.ToArray ();

        // The optional managers leave their snapshot fields at default when absent.
        // RestoreOriginalValues applies the same null checks, so those defaults are never written
        // back.
        if (propManager != null) {
            propItems = propManager.itemPrefabs.ToArray ();
        }

        if (powerUpManager != null) {
            minDist = powerUpManager.minDistanceApart;
            powerUpItems = powerUpManager.itemPrefabs.ToArray ();
        }

        if (rareItemManager != null) {
            rareItemManagerActive = rareItemManager.isActive;
        }
    }

    /// <summary>
    /// Writes the baseline back into the live objects. Lists are refilled with Clear and AddRange
    /// rather than replaced, so any code holding a reference to a manager's list sees the restored
    /// contents.
    /// </summary>
    private void RestoreOriginalValues ()
    {
        playerMotor.originalSpeed = originalSpeed;
        levelBuilder.obstacleRatio = obstacleRatio;
        levelBuilder.totalModules = totalModules;
        levelBuilder.modulesOnScreen = modulesOnScreen;
        levelBuilder.offsetModuleFrequency = offsetModuleFrequency;
        levelBuilder.moduleSets.Clear ();
        levelBuilder.moduleSets.AddRange (moduleSets);
        obstacleManager.maxPerModule = maxPerModule;
        obstacleManager.maxPerLane = maxPerLane;
        obstacleManager.itemPrefabs.Clear ();
        obstacleManager.itemPrefabs.AddRange (obstacleItems);

        pickupItemManager.scatterItems = scatterItems;
        pickupItemManager.scatterDensity = scatterDensity;
        pickupItemManager.itemPrefabs.Clear ();
        pickupItemManager.itemPrefabs.AddRange (pickupItems);

        if (propManager != null) {
            propManager.itemPrefabs.Clear ();
            propManager.itemPrefabs.AddRange (propItems);
        }

        if (powerUpManager != null) {
            powerUpManager.minDistanceApart = minDist;
            powerUpManager.itemPrefabs.Clear ();
            powerUpManager.itemPrefabs.AddRange (powerUpItems);
        }

        if (rareItemManager != null) {
            rareItemManager.isActive = rareItemManagerActive;
        }
    }

    /// <summary>
    /// Returns the scene to its first-run state. It stops event processing, tears down spawned
    /// items, restores tunables and trigger flags, rebuilds the level, then revives the player and
    /// loads the opening modules.
    /// </summary>
    public void ResetGame ()
    {
        if (Debug.isDebugBuild) {
            Debug.Log ("<b>Reset Game Manager.</b>");
        }

        // Stops the TriggerEvent loop and any pending Invoke calls, so no event fires halfway
        // through the reset. The loop starts again only when OnPlayerInit runs.
        StopAllCoroutines ();
        CancelInvoke ();

        // Keeps the motor from updating while items and the level are being cleared under it.
        playerMotor.enabled = false;

        if (tutorialManager) {
            tutorialManager.ResetTutorials ();
        }

        if (propLayoutManager != null) {
            propLayoutManager.ResetItems ();
        }

        if (rareItemManager != null) {
            rareItemManager.ResetItems ();
        }

        if (powerUpManager != null) {
            powerUpManager.ResetItems ();
        }

        if (propManager != null) {
            propManager.ResetItems ();
        }

        if (pickupItemManager != null) {
            pickupItemManager.ResetItems ();
        }

        if (obstacleManager != null) {
            obstacleManager.ResetItems ();
        }

        // Restoring comes after the managers' ResetItems calls and before ResetLevel and
        // LoadFirstModules, so the new opening modules are built with the original settings.
        RestoreOriginalValues ();
        // Both trigger and event flags have to be cleared. Trigger flags are checked first and
        // events are skipped while flagged, so leaving either set would stop the step from firing
        // in the next run.
        for (int i = 0; i < gameEventTriggers.Count; i++) {
            gameEventTriggers [i].triggered = false;
            for (int j = 0; j < gameEventTriggers[i].gameEvents.Length; j++) {
                gameEventTriggers [i].gameEvents[j].triggered = false;
            }
        }
                
        Singlet<LevelBuilder>.Instance.ResetLevel ();

        playerMotor.gameObject.SetActive (true);
        // The motor is enabled and reset before the first modules load, in the same way it was
        // disabled before teardown.
        playerMotor.enabled = true;
        playerMotor.ResetCharacter ();

        Singlet<LevelBuilder>.Instance.LoadFirstModules();
        // Cleared last. The coroutine stopped above can run its loop again when it is restarted.
        allTriggered = false;
    }

    private void OnPlayerInit ()
    {
        StartCoroutine (TriggerEvent ());
    }

    /// <summary>
    /// Polls every half second until all triggers are done, and does work only while the player
    /// state reports running. With a Distance trigger at 500, a tick at distance 480 does nothing
    /// and the first tick at or past 500 dispatches its pending events. An event whose handler
    /// returns early without flagging itself is sent again on later ticks.
    /// </summary>
    private IEnumerator TriggerEvent ()
    {
        if (Debug.isDebugBuild) {
            Debug.Log ("<b>Start Game Manager.</b>");
        }

        // allTriggered is assumed true at the start of each running tick and cleared by any
        // unfinished trigger. ModuleIndex and PlayerModuleIndex triggers are not dispatched here,
        // but they still keep the loop alive until their own handlers finish them.
        while (!allTriggered) {
            if (playerMotor.state.running) {
                allTriggered = true;
                for (int i = 0; i < gameEventTriggers.Count; i++) {
                    if (!gameEventTriggers [i].triggered) {
                        allTriggered = false;

                        if (gameEventTriggers [i].trigger == GameTriggerType.Distance) {
                            if (gameState.playStats.distance >= gameEventTriggers [i].triggerValue) {
                                for (int j = 0; j < gameEventTriggers[i].gameEvents.Length; j++) {
                                    if (!gameEventTriggers [i].gameEvents[j].triggered) {
                                        // SendMessage calls the method named after the event type
                                        // on this GameObject's components, and the handler sets
                                        // the event's triggered flag itself.
                                        SendMessage (gameEventTriggers [i].gameEvents[j].type.ToString(), gameEventTriggers[i].gameEvents[j]);
                                    }
                                }
                            }
                        } else if (gameEventTriggers [i].trigger == GameTriggerType.PlayTime) {
                            // Same dispatch as the distance branch, with the game's elapsed time
                            // compared against the threshold.
                            if (gameState.GetGameElapsedTime() >= gameEventTriggers [i].triggerValue) {
                                for (int j = 0; j < gameEventTriggers[i].gameEvents.Length; j++) {
                                    if (!gameEventTriggers [i].gameEvents[j].triggered) {
                                        SendMessage (gameEventTriggers [i].gameEvents[j].type.ToString(), gameEventTriggers[i].gameEvents[j]);
                                    }
                                }
                            }
                        }

                        // Runs for every unfinished trigger on each running tick, including those
                        // whose threshold has not been reached. It promotes the trigger only when
                        // all its events are flagged.
                        MarkTriggerEventTriggered (gameEventTriggers [i]);
                    }
                }
            }

            yield return Yielders.Get (0.5f);
        }
    }

    /// <summary>
    /// Pre-creates instances of everything events will later add, so they need not be instantiated
    /// mid-run. Counts are based on the level builder's values at Awake time.
    /// </summary>
    private void CreateObjectPool ()
    {
        pooling = true;
        for (int i = 0; i < gameEventTriggers.Count; i++) {
            for (int j = 0; j < gameEventTriggers[i].gameEvents.Length; j++) {
                

                if (gameEventTriggers [i].gameEvents [j].type == GameEventType.AddModule) {
                    // Half the obstacle ratio, floored at zero. It shadows the field of the same
                    // name within this block.
                    float obstacleRatio = Mathf.Max (levelBuilder.obstacleRatio / 2f, 0);
                    // Road modules get the share not taken by obstacle modules. With obstacleRatio
                    // 0.6 and five modules on screen, the halved ratio is 0.3 and the count is
                    // CeilToInt(5 × 0.7) = CeilToInt(3.5) = 4.
                    int count = Mathf.CeilToInt (levelBuilder.modulesOnScreen * (1 - obstacleRatio));

                    for (int k = 0; k < gameEventTriggers [i].gameEvents [j].inputObject.Length; k++) {
                        levelBuilder.CreateObjectPool ((LevelModule) gameEventTriggers [i].gameEvents [j].inputObject [k], count, true);
                        // Adds the requested count per module, not the number the builder actually
                        // created.
                        poolSize += count;
                    }
                }

                if (gameEventTriggers [i].gameEvents [j].type == GameEventType.AddObstacleModule) {
                    float obstacleRatio = Mathf.Max (levelBuilder.obstacleRatio / 2f, 0);
                    // The obstacle share of the same example is CeilToInt(5 × 0.3) =
                    // CeilToInt(1.5) = 2.
                    int count = Mathf.CeilToInt (levelBuilder.modulesOnScreen * (obstacleRatio));

                    for (int k = 0; k < gameEventTriggers [i].gameEvents [j].inputObject.Length; k++) {
                        levelBuilder.CreateObjectPool ((LevelModule) gameEventTriggers [i].gameEvents [j].inputObject [k], count, true);
                        poolSize += count;
                    }
                }

                // Items are pooled only when their manager exists and its GameObject is active
                // itself.
                if (gameEventTriggers [i].gameEvents [j].type == GameEventType.AddObstacle &&
                    obstacleManager != null && obstacleManager.gameObject.activeSelf) {
                    CreateObjectPool (obstacleManager, i, j, levelBuilder.modulesOnScreen);
                }

                if (gameEventTriggers [i].gameEvents [j].type == GameEventType.AddPickupItem &&
                    pickupItemManager != null && pickupItemManager.gameObject.activeSelf) {
                    // Per-module pickups are capped at 20, scaled by modules on screen and spread
                    // across the existing prefabs plus the new one, using integer division. With
                    // maxPerModule 30, five modules and four prefabs, this is 20 × 5 / 5 = 20 per
                    // item.
                    CreateObjectPool (pickupItemManager, i, j, Mathf.Min (pickupItemManager.maxPerModule, 20) * levelBuilder.modulesOnScreen / (pickupItemManager.itemPrefabs.Count + 1));
                }

                if (gameEventTriggers [i].gameEvents [j].type == GameEventType.AddProp &&
                    propManager != null && propManager.gameObject.activeSelf) {
                    CreateObjectPool (propManager, i, j, levelBuilder.modulesOnScreen);
                }

                if (gameEventTriggers [i].gameEvents [j].type == GameEventType.AddPowerUp &&
                    powerUpManager != null && powerUpManager.gameObject.activeSelf) {
                    // Power-ups are pooled at a fixed two instances per prefab.
                    CreateObjectPool (powerUpManager, i, j, 2);
                }
            }
        }
        pooling = false;
    }

    /// <summary>
    /// Pools every loaded prefab of one event through the given manager. Entries left null by a
    /// failed Resources.Load are skipped.
    /// </summary>
    private void CreateObjectPool (WorldItemManager manager, int gameEventTriggerIndex, int gameEventIndex, int count = 1)
    {
        for (int i = 0; i < gameEventTriggers[gameEventTriggerIndex].gameEvents [gameEventIndex].inputObject.Length; i++) {
            if (gameEventTriggers [gameEventTriggerIndex].gameEvents [gameEventIndex].inputObject [i] != null) {
                WorldItem[] createdObjects = manager.CreateObjectPool ((WorldItem) gameEventTriggers [gameEventTriggerIndex].gameEvents [gameEventIndex].inputObject [i], count, true, true);
                if (createdObjects != null) {
                    // Adds the count the manager actually returned, and nothing when it returns
                    // null.
                    poolSize += createdObjects.Length;
                }
            }
        }
    }

    #region On Event Triggered

    /// <summary>
    /// Unparsable input parses to 0, so the ratio is unchanged but the event is still marked done.
    /// </summary>
    private void IncreaseObstacleToRoadRatio (GameEvent pe)
    {
        float value = StringToFloat (pe.inputValue);
        levelBuilder.obstacleRatio += value;
        pe.triggered = true;
        if (Debug.isDebugBuild) {
            Debug.Log ("Progress: Increased Obstacle Ratio by " + pe.inputValue);
        }
    }

    /// <summary>
    /// While the motor is tweening, the handler returns without flagging the event, so the polling
    /// or module path retries it on a later call.
    /// </summary>
    private void IncreaseCharacterSpeed (GameEvent pe)
    {
        if (playerMotor.tweenManager.tweening) {
            return;
        }

        float value = StringToFloat (pe.inputValue);
        playerMotor.originalSpeed += value;
        pe.triggered = true;

        if (Debug.isDebugBuild) {
            Debug.Log ("Progress: Increased Character Speed by " + pe.inputValue);
        }
    }

    /// <summary>
    /// Like the other Increase handlers, it adds to the current value, so the total depends on
    /// every change applied before it in the run.
    /// </summary>
    private void IncreaseModuleObstacleCount (GameEvent pe)
    {
        int value = StringToInt (pe.inputValue);
        obstacleManager.maxPerModule += value;
        pe.triggered = true;

        if (Debug.isDebugBuild) {
            Debug.Log ("Progress: Increased Module Obstacle Count by " + pe.inputValue);
        }
    }

    private void IncreaseLaneObstacleCount (GameEvent pe)
    {
        int value = StringToInt (pe.inputValue);
        obstacleManager.maxPerLane += value;
        pe.triggered = true;

        if (Debug.isDebugBuild) {
            Debug.Log ("Progress: Increased Lane Obstacle Count by " + pe.inputValue);
        }
    }

    private void IncreaseTotalModules (GameEvent pe)
    {
        int value = StringToInt (pe.inputValue);
        levelBuilder.totalModules += value;
        pe.triggered = true;

        if (Debug.isDebugBuild) {
            Debug.Log ("Progress: Increased Total Modules Count by " + pe.inputValue);
        }
    }

    /// <summary>
    /// Each loaded module is added to the current set's road list. If the module belongs to a set
    /// other than the active levelBuilder.levelModuleSet, it is also added to that set's list,
    /// whose index must be within moduleSets.
    /// </summary>
    private void AddModule (GameEvent pe)
    {
        for (int k = 0; k < pe.inputObject.Length; k++) {
            if (pe.inputObject [k] != null) {
                LevelModule levelModule = (LevelModule) pe.inputObject [k];
                if (levelModule != null) {
                    levelBuilder.currentModuleSet.roadLevelModules.Add (levelModule);

                    // Make sure we add to the proper Module Set
                    int moduleSet = levelModule.moduleSetNumber;
                    if (levelBuilder.levelModuleSet != moduleSet) {
                        levelBuilder.moduleSets [moduleSet].roadLevelModules.Add (levelModule);
                    }
                }
            }
        }
        pe.triggered = true;

        if (Debug.isDebugBuild) {
            Debug.Log ("Progress: Added module(s): " + pe.inputValue);
        }
    }

    /// <summary>
    /// New obstacle prefabs are inserted at random positions instead of appended.
    /// </summary>
    private void AddObstacle (GameEvent pe)
    {
        // Captured before the loop, so each insert index is drawn from [0, original count),
        // because the integer Random.Range excludes its maximum. With an empty list, Range(0, 0)
        // returns 0.
        int itemCount = obstacleManager.itemPrefabs.Count;

        for (int k = 0; k < pe.inputObject.Length; k++) {
            if (pe.inputObject [k] != null) {
                obstacleManager.itemPrefabs.Insert (UnityEngine.Random.Range (0, itemCount), (WorldItem) pe.inputObject [k]);
            }
        }
        pe.triggered = true;

        if (Debug.isDebugBuild) {
            Debug.Log ("Progress: Added obstacle(s): " + pe.inputValue);
        }
    }

    /// <summary>
    /// Unlike AddModule, the module always goes into its own set's obstacle list. It also goes into
    /// the current set's list only when its set number matches the active set.
    /// </summary>
    private void AddObstacleModule (GameEvent pe)
    {
        for (int k = 0; k < pe.inputObject.Length; k++) {
            if (pe.inputObject [k] != null) {
                LevelModule levelModule = (LevelModule) pe.inputObject [k];
                if (levelModule != null) {

                    // Make sure we add to the proper Module Set
                    int moduleSet = levelModule.moduleSetNumber;
                    if (levelBuilder.levelModuleSet == moduleSet) {
                        levelBuilder.currentModuleSet.obsacleLevelModules.Add (levelModule);
                    }
                    levelBuilder.moduleSets [moduleSet].obsacleLevelModules.Add (levelModule);
                }
            }
        }
        pe.triggered = true;

        if (Debug.isDebugBuild) {
            Debug.Log ("Progress: Added ObstacleModule(s): " + pe.inputValue);
        }
    }

    /// <summary>
    /// With no pickup manager, the event stays unflagged, so its trigger never completes and the
    /// polling loop keeps running. The same holds for AddProp and AddPowerUp.
    /// </summary>
    private void AddPickupItem (GameEvent pe)
    {
        if (pickupItemManager == null) {
            return;
        }

        for (int k = 0; k < pe.inputObject.Length; k++) {
            if (pe.inputObject [k] != null) {
                pickupItemManager.itemPrefabs.Add ((WorldItem) pe.inputObject [k]);
            }
        }
        pe.triggered = true;

        if (Debug.isDebugBuild) {
            Debug.Log ("Progress: Added pickup item(s): " + pe.inputValue);
        }
    }

    private void AddProp (GameEvent pe)
    {
        if (propManager == null) {
            return;
        }

        for (int k = 0; k < pe.inputObject.Length; k++) {
            if (pe.inputObject [k] != null) {
                propManager.itemPrefabs.Add ((WorldItem) pe.inputObject [k]);
            }
        }
        pe.triggered = true;

        if (Debug.isDebugBuild) {
            Debug.Log ("Progress: Added prop(s): " + pe.inputValue);
        }
    }

    private void AddPowerUp (GameEvent pe)
    {
        if (powerUpManager == null) {
            return;
        }

        for (int k = 0; k < pe.inputObject.Length; k++) {
            if (pe.inputObject [k] != null) {
                powerUpManager.itemPrefabs.Add ((WorldItem) pe.inputObject [k]);
            }
        }
        pe.triggered = true;

        if (Debug.isDebugBuild) {
            Debug.Log ("Progress: Added powerUp(s): " + pe.inputValue);
        }
    }

    private void AddPropLayout (GameEvent pe)
    {
        pe.triggered = true;

        if (Debug.isDebugBuild) {
            Debug.LogWarning ("AddPropLayout is not yet implemented");
        }
    }

    /// <summary>
    /// An empty inputValue clears every road module of the current set. Otherwise each loaded
    /// module removes at most one entry with the same prefab ID, and only from the current set.
    /// </summary>
    private void RemoveModule (GameEvent pe)
    {
        if (string.IsNullOrEmpty (pe.inputValue)) {
            levelBuilder.currentModuleSet.roadLevelModules.Clear ();
        } else {
            for (int i = 0; i < pe.inputObject.Length; i++) {
                int prefabId = pe.inputObject [i].GetPrefabID ();

                // The break after RemoveAt stops the loop before indices shift, and it limits
                // removal to the first match.
                for (int k = 0; k < levelBuilder.currentModuleSet.roadLevelModules.Count; k++) {
                    if (levelBuilder.currentModuleSet.roadLevelModules [k].GetPrefabID () == prefabId) {
                        levelBuilder.currentModuleSet.roadLevelModules.RemoveAt (k);
                        break;
                    }
                }
            }
        }
        pe.triggered = true;

        if (Debug.isDebugBuild) {
            Debug.Log ("Progress: Removed Module(s): " + pe.inputValue);
        }
    }

    /// <summary>
    /// Empty inputValue clears all obstacle prefabs. Otherwise one matching prefab is removed per
    /// loaded entry.
    /// </summary>
    private void RemoveObstacle (GameEvent pe)
    {
        if (string.IsNullOrEmpty (pe.inputValue)) {
            obstacleManager.itemPrefabs.Clear ();
        } else {
            RemoveWorldManagerItem (obstacleManager, pe.inputObject);
        }
        pe.triggered = true;

        if (Debug.isDebugBuild) {
            Debug.Log ("Progress: Removed Obstacle(s): " + pe.inputValue);
        }
    }

    /// <summary>
    /// Each listed module removes one matching obstacle module, searching the current set first.
    /// </summary>
    private void RemoveObstacleModule (GameEvent pe)
    {
        if (string.IsNullOrEmpty (pe.inputValue)) {
            levelBuilder.currentModuleSet.obsacleLevelModules.Clear ();
        } else {
            for (int i = 0; i < pe.inputObject.Length; i++) {
                int prefabId = pe.inputObject [i].GetPrefabID ();

                // First check current module set
                bool isRemoved = false;
                for (int k = 0; k < levelBuilder.currentModuleSet.obsacleLevelModules.Count; k++) {
                    if (levelBuilder.currentModuleSet.obsacleLevelModules [k].GetPrefabID () == prefabId) {
                        levelBuilder.currentModuleSet.obsacleLevelModules.RemoveAt (k);
                        isRemoved = true;
                        break;
                    }
                }

                // If not found in current module set, check the others
                if (!isRemoved) {
                    // The fallback scans the sets in index order and stops at the first set that
                    // held a match, so at most one entry is removed per input.
                    for (int k = 0; k < levelBuilder.moduleSets.Count; k++) {
                        for (int j = 0; j < levelBuilder.moduleSets [k].obsacleLevelModules.Count; j++) {
                            if (levelBuilder.moduleSets [k].obsacleLevelModules [j].GetPrefabID () == prefabId) {
                                levelBuilder.moduleSets [k].obsacleLevelModules.RemoveAt (j);
                                isRemoved = true;
                                break;
                            }
                        }
                        if (isRemoved) {
                            break;
                        }
                    }
                }
            }
        }
        pe.triggered = true;

        if (Debug.isDebugBuild) {
            Debug.Log ("Progress: Removing ObstacleModule(s): " + pe.inputValue);
        }
    }

    /// <summary>
    /// Unlike RemoveProp and RemovePowerUp, this marks the event done even when the pickup manager
    /// is missing.
    /// </summary>
    private void RemovePickupItem (GameEvent pe)
    {
        if (pickupItemManager != null) {
            if (string.IsNullOrEmpty (pe.inputValue)) {
                pickupItemManager.itemPrefabs.Clear ();
            } else {
                RemoveWorldManagerItem (pickupItemManager, pe.inputObject);
            }
        }
        pe.triggered = true;

        if (Debug.isDebugBuild) {
            Debug.Log ("Progress: Removing PickupItem(s): " + pe.inputValue);
        }
    }

    /// <summary>
    /// A missing prop manager leaves the event unflagged, in the same way as the Add handlers.
    /// </summary>
    private void RemoveProp (GameEvent pe)
    {
        if (propManager == null) {
            return;
        }

        if (string.IsNullOrEmpty (pe.inputValue)) {
            propManager.itemPrefabs.Clear ();
        } else {
            RemoveWorldManagerItem (propManager, pe.inputObject);
        }
        pe.triggered = true;

        if (Debug.isDebugBuild) {
            Debug.Log ("Progress: Removed Prop " + pe.inputValue);
        }
    }

    private void RemovePowerUp (GameEvent pe)
    {
        if (powerUpManager == null) {
            return;
        }

        if (string.IsNullOrEmpty (pe.inputValue)) {
            powerUpManager.itemPrefabs.Clear ();
        } else {
            RemoveWorldManagerItem (powerUpManager, pe.inputObject);
        }
        pe.triggered = true;

        if (Debug.isDebugBuild) {
            Debug.Log ("Progress: Removed Powerup " + pe.inputValue);
        }
    }

    private void RemovePropLayout (GameEvent pe)
    {
        pe.triggered = true;

        if (Debug.isDebugBuild) {
            Debug.LogWarning ("RemovePropLayout is not yet implemented");
        }
    }

    private void SetObstacleToRoadRatio (GameEvent pe)
    {
        float value = StringToFloat (pe.inputValue);
        // The ratio is parsed as a float here, as IncreaseObstacleToRoadRatio also does.
        levelBuilder.SetObstacleRatio (value, levelBuilder.modulesLoaded, 0);
        pe.triggered = true;

        if (Debug.isDebugBuild) {
            Debug.Log ("Progress: Set Obstacle to road ratio to " + pe.inputValue);
        }
    }

    /// <summary>
    /// Replaces the base speed outright instead of adding to it. The tween guard works as it does
    /// in IncreaseCharacterSpeed.
    /// </summary>
    private void SetCharacterSpeed (GameEvent pe)
    {
        if (playerMotor.tweenManager.tweening) {
            return;
        }

        float value = StringToFloat (pe.inputValue);
        playerMotor.originalSpeed = value;
        pe.triggered = true;

        if (Debug.isDebugBuild) {
            Debug.Log ("Progress: Set Character speed to " + pe.inputValue);
        }
    }

    private void SetModuleObstacleCount (GameEvent pe)
    {
        int value = StringToInt (pe.inputValue);
        obstacleManager.maxPerModule = value;
        pe.triggered = true;

        if (Debug.isDebugBuild) {
            Debug.Log ("Progress: Set Module Obstacle Count to " + pe.inputValue);
        }
    }

    private void SetLaneObstacleCount (GameEvent pe)
    {
        int value = StringToInt (pe.inputValue);
        obstacleManager.maxPerLane = value;
        pe.triggered = true;

        if (Debug.isDebugBuild) {
            Debug.Log ("Progress: Set Lane Obstacle Count to " + pe.inputValue);
        }
    }

    private void SetTotalModules (GameEvent pe)
    {
        int value = StringToInt (pe.inputValue);
        levelBuilder.totalModules = value;
        pe.triggered = true;

        if (Debug.isDebugBuild) {
            Debug.Log ("Progress: Set Total Modules to " + pe.inputValue);
        }
    }

    /// <summary>
    /// Any positive integer turns scattering on. Zero, negative or unparsable input turns it off.
    /// </summary>
    private void SetScatterStars (GameEvent pe)
    {
        int value = StringToInt (pe.inputValue);
        if (value > 0) {
            pickupItemManager.scatterItems = true;
        } else {
            pickupItemManager.scatterItems = false;
        }
        pe.triggered = true;

        if (Debug.isDebugBuild) {
            Debug.Log ("Progress: Set scatter stars to " + pe.inputValue);
        }
    }

    private void SetScatterDensity (GameEvent pe)
    {
        int value = StringToInt (pe.inputValue);
        pickupItemManager.scatterDensity = value;
        pe.triggered = true;

        if (Debug.isDebugBuild) {
            Debug.Log ("Progress: Set scatter stars to " + pe.inputValue);
        }
    }

    /// <summary>
    /// The parsed increment goes both to the scene objects that have a CollectorAnimator and to the
    /// obstacle prefab entry named exactly "Collector". Only the first such entry is changed.
    /// </summary>
    private void SetCollectorAllowedRotation (GameEvent pe)
    {
        int value = StringToInt (pe.inputValue);

        // FindObjectsOfType without arguments skips inactive objects.
        CollectorAnimator[] collectorAnimators = GameObject.FindObjectsOfType<CollectorAnimator> ();
        for (int i = 0; i < collectorAnimators.Length; i++) {
            Obstacle obstacle = collectorAnimators [i].GetComponent<Obstacle> ();
            if (obstacle != null) {
                obstacle.allowedRotationIncrement = value;
            }
        }

        // The cast to Obstacle assumes the matching prefab entry is an Obstacle. Any other type
        // would throw here.
        for (int i = 0; i < obstacleManager.itemPrefabs.Count; i++) {
            if (obstacleManager.itemPrefabs [i].name == "Collector") {
                ((Obstacle) obstacleManager.itemPrefabs [i]).allowedRotationIncrement = value;
                break;
            }
        }

        pe.triggered = true;
        if (Debug.isDebugBuild) {
            Debug.Log ("Progress: Set collector's allowed rotation to " + pe.inputValue);
        }
    }

    /// <summary>
    /// Same pattern as SetCollectorAllowedRotation, applied to FlyerAnimator objects and the prefab
    /// named exactly "Flyer".
    /// </summary>
    private void SetFlyerAllowedRotation (GameEvent pe)
    {
        int value = StringToInt (pe.inputValue);

        FlyerAnimator[] collectorAnimators = GameObject.FindObjectsOfType<FlyerAnimator> ();
        for (int i = 0; i < collectorAnimators.Length; i++) {
            Obstacle obstacle = collectorAnimators [i].GetComponent<Obstacle> ();
            if (obstacle != null) {
                obstacle.allowedRotationIncrement = value;
            }
        }

        for (int i = 0; i < obstacleManager.itemPrefabs.Count; i++) {
            if (obstacleManager.itemPrefabs [i].name == "Flyer") {
                ((Obstacle) obstacleManager.itemPrefabs [i]).allowedRotationIncrement = value;
                break;
            }
        }

        pe.triggered = true;
        if (Debug.isDebugBuild) {
            Debug.Log ("Progress: Set flyer's allowed rotation to " + pe.inputValue);
        }
    }

    /// <summary>
    /// Without a particle system assigned, the event stays unflagged and is retried.
    /// </summary>
    private void SetParticleEmissionRate (GameEvent pe)
    {
        if (particleObject == null) {
            return;
        }

        float value = StringToFloat (pe.inputValue);

        // Unity's module structs point at the native particle system, so setting rateOverTime on
        // this local copy changes the live emitter. The float converts to a constant curve.
        ParticleSystem.EmissionModule emissionModule = particleObject.emission;
        emissionModule.rateOverTime = (ParticleSystem.MinMaxCurve) value;

        pe.triggered = true;
        if (Debug.isDebugBuild) {
            Debug.Log ("Progress: Set particle emissionRate to: " + pe.inputValue);
        }
    }

    /// <summary>
    /// inputValue names a field on the motor's state object, which is looked up by reflection.
    /// GetField with only a name finds public fields only.
    /// </summary>
    private void ToggleCharacterState (GameEvent pe)
    {

        FieldInfo field = playerMotor.state.GetType ().GetField (pe.inputValue);
        bool currentState = false;
        // An unknown name toggles nothing, but the event is still marked done. The field has to be
        // a bool, or the cast throws.
        if (field != null) {
            currentState = (bool) field.GetValue (playerMotor.state);
            field.SetValue (playerMotor.state, !currentState);
        }
        pe.triggered = true;
        if (Debug.isDebugBuild) {
            Debug.Log ("Progress: Toggled PlayerMotor.state." + pe.inputValue + " to " + !currentState);
        }
    }

    /// <summary>
    /// Lowering the count loads nothing. Raising it while the builder is still loading loads the
    /// difference at once, so going from 5 to 7 loads 2 modules.
    /// </summary>
    private void SetModulesOnScreen (GameEvent pe)
    {
        int value = StringToInt (pe.inputValue);
        int modulesOnScreen = levelBuilder.modulesOnScreen;
        levelBuilder.modulesOnScreen = value;

        if (value > modulesOnScreen && !levelBuilder.doneLoading) {
            LoadModule (value - modulesOnScreen);
        }
        pe.triggered = true;
        if (Debug.isDebugBuild) {
            Debug.LogWarning ("Progress: Set Modules on Screen: " + pe.inputValue + "  Use this carefully, specially when using in a scene that uses Look-Back Gameplay");
        }
    }

    private void SetRareItemManagerActive (GameEvent pe)
    {
        if (rareItemManager != null) {
            // Input longer than one character after trimming is parsed as a boolean word. A single
            // character is parsed as an integer, where 0 means inactive and any other digit means
            // active. Both Parse calls throw on other input.
            if (pe.inputValue.Trim ().Length > 1) {
                rareItemManager.isActive = bool.Parse (pe.inputValue);
            } else {
                rareItemManager.isActive = (int.Parse (pe.inputValue) == 0) ? false : true;
            }
        }
    }

    private void DeactivateTutorial (GameEvent pe)
    {
        if (tutorialManager != null) {
            // int.Parse throws on non-numeric input, and the index must be within the tutorials
            // list.
            int tutorialIndex = int.Parse (pe.inputValue);
            tutorialManager.MarkAsCompleted (tutorialManager.tutorials [tutorialIndex], true);
            pe.triggered = true;

            if (Debug.isDebugBuild) {
                Debug.Log ("Progress: Deactivate tutorial at index: " + pe.inputValue);
            }
        }
    }

    private void SetPowerUpMinDistance (GameEvent pe)
    {
        if (powerUpManager == null) {
            return;
        }

        int value = 0;
        // Unparsable input leaves the distance unchanged, yet the event is still marked done.
        if (int.TryParse (pe.inputValue, out value)) {
            powerUpManager.minDistanceApart = value;
        }
        pe.triggered = true;

        if (Debug.isDebugBuild) {
            Debug.Log ("Progress: Set PowerUp Min Distance to: " + pe.inputValue);
        }
    }

    private void SetModuleOffsetFrequency(GameEvent pe){
        if (powerUpManager == null) {
            return;
        }

        float value = 0f;
        // Unparsable input leaves the frequency unchanged.
        if (float.TryParse (pe.inputValue, out value)) {
            levelBuilder.offsetModuleFrequency = value;
        }
        pe.triggered = true;

        if (Debug.isDebugBuild) {
            Debug.Log ("Progress: Set Offset Module Frequency to: " + pe.inputValue);
        }
    }


    #endregion

    /// <summary>
    /// When delay is zero, which is the default and the only value used in this class, the modules
    /// load right away through LoadModules.
    /// </summary>
    private void LoadModule (int count, float delay = 0)
    {
        if (delay > 0) {
            for (int i = 0; i < count; i++) {
                Invoke ("LoadingModules", delay);
            }
        } else {
            LoadModules (count);
        }
    }

    private void LoadModules (int count = 1)
    {
        levelBuilder.LoadModules (count);
    }

    /// <summary>
    /// Returns 0 for null or unparsable text instead of throwing. Callers rely on this, so a bad
    /// value becomes a no-op increase or a zero setting.
    /// </summary>
    private float StringToFloat (string str)
    {
        float value;
        if (float.TryParse (str, out value)) {
            return value;
        } else {
            return 0;
        }
    }

    private int StringToInt (string str)
    {
        int value;
        if (int.TryParse (str, out value)) {
            return value;
        } else {
            return 0;
        }
    }

    #region Utility

    /// <summary>
    /// Turns each event's comma-separated inputValue into loaded prefabs. "A,B" on an AddObstacle
    /// event loads Obstacles/A and Obstacles/B into a two-entry inputObject array.
    /// </summary>
    private void LoadResources ()
    {
        for (int i = 0; i < gameEventTriggers.Count; i++) {
            for (int j = 0; j < gameEventTriggers[i].gameEvents.Length; j++) {
                // RemoveEmptyEntries drops blanks, so "A,,B" yields two ids and a lone "," yields
                // none.
                string[] ids = gameEventTriggers [i].gameEvents [j].inputValue.Split (new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                if (ids.Length > 0) {
                    // The array is sized for every id, even for event types that load nothing.
                    // Numeric events such as speed changes therefore get arrays of nulls, and
                    // handlers that read inputObject skip the null entries.
                    gameEventTriggers [i].gameEvents [j].inputObject = new Instancable[ids.Length];
                    if (gameEventTriggers [i].gameEvents [j].type == GameEventType.AddModule ||
                        gameEventTriggers [i].gameEvents [j].type == GameEventType.AddObstacleModule ||
                        gameEventTriggers [i].gameEvents [j].type == GameEventType.RemoveModule ||
                        gameEventTriggers [i].gameEvents [j].type == GameEventType.RemoveObstacleModule) {
                        for (int k = 0; k < ids.Length; k++) {
                            // Resources.Load returns null for a missing path, and the as cast
                            // gives null if the asset is not Instancable. Such entries stay null
                            // in the array.
                            gameEventTriggers [i].gameEvents [j].inputObject [k] = Resources.Load<LevelModule> ("Modules/" + ids [k]) as Instancable;
                        }
                    } else if (gameEventTriggers [i].gameEvents [j].type == GameEventType.AddObstacle ||
                               gameEventTriggers [i].gameEvents [j].type == GameEventType.RemoveObstacle) {
                        for (int k = 0; k < ids.Length; k++) {
                            gameEventTriggers [i].gameEvents [j].inputObject [k] = Resources.Load<WorldItem> ("Obstacles/" + ids [k]) as Instancable;
                        }
                    } else if (gameEventTriggers [i].gameEvents [j].type == GameEventType.AddPickupItem ||
                        gameEventTriggers [i].gameEvents [j].type == GameEventType.AddPowerUp ||
                        gameEventTriggers [i].gameEvents [j].type == GameEventType.AddProp ||
                        gameEventTriggers [i].gameEvents [j].type == GameEventType.RemovePickupItem ||
                        gameEventTriggers [i].gameEvents [j].type == GameEventType.RemovePowerUp ||
                        gameEventTriggers [i].gameEvents [j].type == GameEventType.RemoveProp) {
                        for (int k = 0; k < ids.Length; k++) {
                            gameEventTriggers [i].gameEvents [j].inputObject [k] = Resources.Load<WorldItem> ("Items/" + ids [k]) as Instancable;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Binds one delegate per event type used in the triggers. The method is found by the enum
    /// name, public or private. A type with no matching method gives a null MethodInfo, and
    /// CreateDelegate then throws during Awake.
    /// </summary>
    private void CreateCallbacks ()
    {
        Type myType = this.GetType ();
        for (int i = 0; i < gameEventTriggers.Count; i++) {
            for (int j = 0; j < gameEventTriggers[i].gameEvents.Length; j++) {
                // The key check means the first event of a type creates the binding and later
                // events of that type reuse it.
                if (!callbacks.ContainsKey (gameEventTriggers [i].gameEvents [j].type)) {
                    MethodInfo mi = myType.GetMethod (gameEventTriggers [i].gameEvents [j].type.ToString (), BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    Action<GameEvent> method = (Action<GameEvent>) Delegate.CreateDelegate (typeof(Action<GameEvent>), this, mi);
                    callbacks.Add (gameEventTriggers [i].gameEvents [j].type, method);
                }
            }
        }
    }

    /// <summary>
    /// float.Parse throws on any threshold string that is not a number, so every trigger value must
    /// be numeric before Awake runs.
    /// </summary>
    private void ParseTriggerValues ()
    {
        for (int i = 0; i < gameEventTriggers.Count; i++) {
            gameEventTriggers [i].triggerValue = float.Parse (gameEventTriggers [i].value);
        }
    }

    /// <summary>
    /// Called each time the builder loads a module. It fires the pending events of unfinished
    /// ModuleIndex triggers whose threshold has been reached.
    /// </summary>
    private void NewModuleLoaded (LevelModule levelModule)
    {
        for (int i = 0; i < gameEventTriggers.Count; i++) {
            if (!gameEventTriggers [i].triggered) {
                // The +1 offsets the threshold against the load count, and the int cast truncates.
                // A triggerValue of 3 fires once modulesLoaded reaches 4, and 2.7 fires at 3.
                if (gameEventTriggers [i].trigger == GameTriggerType.ModuleIndex &&
                    levelBuilder.modulesLoaded >= (int)(gameEventTriggers [i].triggerValue + 1)) {
                    for (int j = 0; j < gameEventTriggers[i].gameEvents.Length; j++) {
                        if (!gameEventTriggers [i].gameEvents[j].triggered) {
                            callbacks [gameEventTriggers [i].gameEvents[j].type] (gameEventTriggers[i].gameEvents[j]);
                        }
                    }
                }
            }
            // Runs for every trigger, whatever its kind, so triggers of other kinds finished
            // elsewhere are also promoted here.
            MarkTriggerEventTriggered (gameEventTriggers [i]);
        }
    }

    /// <summary>
    /// Called each time the player crosses a module. It mirrors NewModuleLoaded for
    /// PlayerModuleIndex triggers.
    /// </summary>
    private void OnPlayerModuleCrossed ()
    {
        for (int i = 0; i < gameEventTriggers.Count; i++) {
            if (!gameEventTriggers [i].triggered) {
                if (gameEventTriggers [i].trigger == GameTriggerType.PlayerModuleIndex &&
                    playerMotor.modulesCrossed >= (int)(gameEventTriggers [i].triggerValue) ) {
                    for (int j = 0; j < gameEventTriggers[i].gameEvents.Length; j++) {
                        if (!gameEventTriggers [i].gameEvents[j].triggered) {
                            callbacks [gameEventTriggers [i].gameEvents[j].type] (gameEventTriggers[i].gameEvents[j]);
                        }
                    }
                }
            }
            MarkTriggerEventTriggered (gameEventTriggers [i]);
        }
    }

    /// <summary>
    /// Sets the trigger done only when every event in it is flagged, and it never clears the flag.
    /// A trigger with no events is marked done on its first check.
    /// </summary>
    public void MarkTriggerEventTriggered (GameEventTrigger theGameEventTrigger)
    {
        bool finishTrigger = true;
        for (int i = 0; i < theGameEventTrigger.gameEvents.Length; i++) {
            if (!theGameEventTrigger.gameEvents [i].triggered) {
                finishTrigger = false;
                break;
            }
        }
        if (finishTrigger) {
            theGameEventTrigger.triggered = finishTrigger;
        }
    }

    /// <summary>
    /// For each non-null prefab, this removes the first manager entry with the same prefab ID.
    /// Listing the same prefab twice removes two matching entries, and a prefab with no match is
    /// ignored.
    /// </summary>
    public void RemoveWorldManagerItem (WorldItemManager manager, Instancable[] items)
    {
        for (int i = 0; i < items.Length; i++) {
            if (items [i] == null) {
                continue;
            }

            int prefabId = items [i].GetPrefabID ();
            // The break after RemoveAt prevents index shifting and limits removal to one entry for
            // each input.
            for (int k = 0; k < manager.itemPrefabs.Count; k++) {
                if (manager.itemPrefabs [k].GetPrefabID () == prefabId) {
                    manager.itemPrefabs.RemoveAt (k);
                    break;
                }
            }
        }
    }

    #endregion
}
