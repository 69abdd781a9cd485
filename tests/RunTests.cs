/*
 * Runs the level scene end to end on the test engine: lanes, jumps, deaths and revives, track
 * building, items, game events, power-ups, and the pause, replay and quit menus. Level builds what
 * the scene needs through a builder registered under Level.Scene and makes the character and
 * module prefabs. Its StartRunning loads the scene and advances the engine until the character has
 * spawned and then runs. RunTests registers that builder after GameTest has reset the engine; a
 * test needing more replaces Engine.SceneBuilders[Level.Scene] with a lambda that calls
 * Level.Build or BuildTrack and then adds its own objects. Tests act through gestures,
 * SendMessage, notifications and onClick, check GameState, the motor, the managers and
 * PlayerPrefs, and every one ends expecting no logged exception.
 */
using System.Collections.Generic;
using TouchScript.Gestures;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The fewest objects a level scene holds, built as the host (the scene file) would: cameras, GameState, the
/// LevelBuilder with its module prefabs, the item managers, GameManager, ObjectPreloader, the input handler with
/// its gestures, the in-game UI with its countdown; and the prefabs it loads (the character with its motor, the
/// modules with their hook and lane points). Reusable by other areas' tests.
/// </summary>
public static class Level
{
    public const string Scene = "Level1";

    /// <summary>
    /// Walks a slash-separated path one name at a time, matching among direct children only. Any
    /// missing step is created and parented, keeping its local values. So Child(m,
    /// "leftPoints/leftGenericPoints") makes two nested objects the first time, and any later call
    /// finds the same inner one. The last object on the path is returned.
    /// </summary>
    public static GameObject Child(GameObject parent, string path)
    {
        Transform t = parent.transform;
        foreach (string name in path.Split('/'))
        {
            Transform c = t.Find(name);
            if (c == null)
            {
                c = new GameObject(name).transform;
                c.SetParent(t, false);
            }
            t = c;
        }
        return t.gameObject;
    }

    /// <summary>A module prefab 10 units long: its hook at the end and three lanes of points.</summary>
    public static LevelModule ModulePrefab(string name, bool obstacle)
    {
        // Built through Engine.BuildPrefab from a factory. The module runs along z from 0 to its
        // hook at 10, with three lanes of three points.
        GameObject go = Engine.BuildPrefab(() =>
        {
            GameObject m = new GameObject(name);
            Child(m, "hook").transform.localPosition = new Vector3(0, 0, 10);
            Point[,] grid = new Point[3, 3];
            string[] lanes = { "left", "center", "right" };
            for (int l = 0; l < 3; l++)
            {
                GameObject points = Child(m, lanes[l] + "Points/" + lanes[l] + "GenericPoints");
                for (int i = 0; i < 3; i++)
                {
                    GameObject p = Child(points, "p" + i);
                    // Lane l sits at x = l - 1 and point i at z = 2 + 3i. So grid[0, 2] (left
                    // lane, last point) lands at (-1, 0, 8), and every point lies within the
                    // module's 10 units.
                    p.transform.localPosition = new Vector3(l - 1, 0, 2 + 3 * i);
                    Point point = grid[l, i] = p.AddComponent<Point>();
                    point.itemMask = ItemMask.Exclude; // any item may stand on it
                    point.itemList = new string[0];
                }
            }
            // The links a designer sets between neighbouring points.
            for (int l = 0; l < 3; l++)
            {
                for (int i = 0; i < 3; i++)
                {
                    Point p = grid[l, i];
                    // Links stop at the grid's edges: grid[0, 0] gets a next and a right point but
                    // no previous or left one. Each link sets the point and its transform
                    // together.
                    if (i > 0) { p.previousPoint = grid[l, i - 1]; p.previousTransform = p.previousPoint.transform; }
                    if (i < 2) { p.nextPoint = grid[l, i + 1]; p.nextTransform = p.nextPoint.transform; }
                    if (l > 0) { p.leftPoint = grid[l - 1, i]; p.leftTransform = p.leftPoint.transform; }
                    if (l < 2) { p.rightPoint = grid[l + 1, i]; p.rightTransform = p.rightPoint.transform; }
                }
            }
            LevelModule module = m.AddComponent<LevelModule>();
            module.obstacle = obstacle;
            return m;
        });
        return go.GetComponent<LevelModule>();
    }

    /// <summary>The character prefab Resources/Characters/name: motor, controller, animator, power-ups.</summary>
    public static GameObject CharacterPrefab(string name)
    {
        GameObject go = Engine.BuildPrefab(() =>
        {
            GameObject c = new GameObject(name);
            c.AddComponent<CharacterController>();
            c.AddComponent<Animator>();
            Child(c, "cameraTarget").transform.localPosition = new Vector3(0, 2, 0);
            Child(c, "listener").AddComponent<AudioListener>();
            c.AddComponent<TweenManager>();
            c.AddComponent<RaycastEveryFrame>();
            PowerUpper powerUpper = c.AddComponent<PowerUpper>();
            powerUpper.powerUps = new PowerUp[0];
            powerUpper.attachTo = new Transform[0];
            FXHandler fx = c.AddComponent<FXHandler>();
            // fxList gets ten entries, each with its own empty prefab as fx.
            for (int i = 0; i < 10; i++)
            {
                FXHandler.CharacterFX effect = new FXHandler.CharacterFX();
                effect.fx = Engine.BuildPrefab(() => new GameObject("fx" + i)).transform;
                fx.fxList.Add(effect);
            }
            CharacterMotor motor = c.AddComponent<CharacterMotor>();
            motor.cameraTarget = c.transform.Find("cameraTarget");
            motor.state.jumpEnabled = motor.state.dodgeDownEnabled = motor.state.laneChangeEnabled = true;
            return c;
        });
        // Registered under "Characters/" + name, which is where Build looks for player00 before
        // making one.
        Resources.AddPrefab("Characters/" + name, go);
        return go;
    }

    public static void AddScene()
    {
        Engine.SceneNames.Add(Scene);
        // Any later assignment to Engine.SceneBuilders[Scene], such as one in a test body,
        // replaces this default builder.
        Engine.SceneBuilders[Scene] = () => Build();
    }

    public static GameObject UI(string name, GameObject parent = null)
    {
        GameObject go = new GameObject(name);
        if (parent != null) go.transform.SetParent(parent.transform, false);
        return go;
    }

    public static void Build()
    {
        CharacterController.GroundHeight = 0f;
        // Built only when no player00 is registered yet. A test that registers its own before the
        // scene loads, as the power-up test does, keeps its version and that version's power-ups.
        if (Resources.Load("Characters/player00") == null) CharacterPrefab("player00");

        GameObject camRig = new GameObject("CameraRig");
        camRig.AddComponent<CameraController>();
        GameObject mainCam = Child(camRig, "Main Camera");
        mainCam.tag = "MainCamera";
        mainCam.AddComponent<Camera>();
        mainCam.AddComponent<CameraShake>();

        GameObject uiCam = new GameObject("UICamera");
        // UICamera carries the transition mask with its cover and mask children, as in BuildMenu.
        uiCam.tag = "UICamera";
        uiCam.AddComponent<Camera>();
        GameObject mask = Child(uiCam, "transition");
        UICameraMask cameraMask = mask.AddComponent<UICameraMask>();
        cameraMask.cover = Child(mask, "cover");
        cameraMask.mask = Child(mask, "mask");

        DarkTonic.MasterAudio.MasterAudio audio = new GameObject("MasterAudio").AddComponent<DarkTonic.MasterAudio.MasterAudio>();
        DarkTonic.MasterAudio.MasterAudio.Playlist music = new DarkTonic.MasterAudio.MasterAudio.Playlist();
        // One playlist named "game" with three songs, each clip loaded from Resources under the
        // song's name. The controller is set to start that playlist on awake.
        music.playlistName = "game";
        foreach (string song in new[] { "intro", "run", "upbeat" })
        {
            DarkTonic.MasterAudio.MusicSetting setting = new DarkTonic.MasterAudio.MusicSetting();
            setting.songName = setting.resourceFileName = song;
            setting.clip = Resources.Load<AudioClip>(song);
            music.MusicSettings.Add(setting);
        }
        audio.musicPlaylists.Add(music);
        DarkTonic.MasterAudio.PlaylistController player = new GameObject("MusicPlaylistController").AddComponent<DarkTonic.MasterAudio.PlaylistController>();
        player.startPlaylistName = "game";
        player.startPlaylistOnAwake = true;

        new GameObject("GameState").AddComponent<GameState>();

        LevelBuilder builder = new GameObject("LevelBuilder").AddComponent<LevelBuilder>();
        LevelModuleSet set = new LevelModuleSet();
        set.modulesOnScreen = 4;
        set.roadLevelModules.Add(ModulePrefab("road", false));
        set.obsacleLevelModules.Add(ModulePrefab("obstacle", true));
        builder.moduleSets.Add(set);
        // With 4 modules on screen, the first test expects 4 active modules as the run starts. The
        // 12 total modules are what the track test's IncreaseTotalModules trigger raises by 4, to
        // 16.
        builder.modulesOnScreen = 4;
        builder.totalModules = 12;
        builder.obstacleRatio = 0.5f;
        builder.finalModule = ModulePrefab("final", false);

        GameObject om = new GameObject("ObstacleManager");
        om.tag = "ObstacleManager";
        // Each item manager gets an empty milestone array; BuildTrack adds the item prefabs.
        om.AddComponent<ObstacleManager>().milestones = new ItemMilestone[0];
        GameObject pm = new GameObject("PickupItemManager");
        pm.tag = "PickupItemManager";
        pm.AddComponent<PickupItemManager>().milestones = new ItemMilestone[0];
        GameObject gm = new GameObject("GameManager");
        gm.tag = "ProgressManager";
        gm.AddComponent<GameManager>().gameEventTriggers = new List<GameEventTrigger>();

        ObjectPreloader preloader = new GameObject("ObjectPreloader").AddComponent<ObjectPreloader>();
        preloader.screenCover = Child(preloader.gameObject, "cover").transform;
        preloader.progressBar = Child(preloader.gameObject, "bar").AddComponent<Slider>();
        preloader.additionalObjects = new GameObject[0];
        preloader.additionalMaterials = new Material[0];

        new GameObject("ScreenCapture").AddComponent<ScreenCapture>().material = new Material();
        new GameObject("EventSystem").AddComponent<UnityEngine.EventSystems.EventSystem>();
        GameObject input = new GameObject("Input");
        input.tag = "UserInputManager";
        input.AddComponent<SwipeGesture>();
        input.AddComponent<TapGesture>();
        input.AddComponent<GameInputHandler>();

        GameObject ui = new GameObject("GameUI");
        GameUIManager uiManager = ui.AddComponent<GameUIManager>();
        // Ten empty menu objects under GameUI. Tests hang their own content under them, such as
        // the revive menu or the pause buttons.
        uiManager.startMenu = UI("startMenu", ui);
        uiManager.powerUps = UI("powerUps", ui);
        uiManager.reviveMenu = UI("reviveMenu", ui);
        uiManager.freeReviveMenu = UI("freeReviveMenu", ui);
        uiManager.replayMenu = UI("replayMenu", ui);
        uiManager.pauseMenu = UI("pauseMenu", ui);
        uiManager.gameMenu = UI("gameMenu", ui);
        uiManager.endMenu = UI("endMenu", ui);
        uiManager.endlessMenu = UI("endlessMenu", ui);
        uiManager.speedMeter = UI("speedMeter", ui);
        GameObject countdown = UI("countdown", ui);
        countdown.AddComponent<Animator>();
        countdown.AddComponent<Countdown>();
    }

    /// <summary>The menu scene's part in starting a level: GameState, MenuUIManager, MenuCharacterManager.</summary>
    public static MenuUIManager BuildMenu()
    {
        // Two character prefabs holding only an Animator, registered under "Characters/" with the
        // HiRes names.
        foreach (string name in new[] { "player00HiRes", "player01HiRes" })
        {
            Resources.AddPrefab("Characters/" + name, Engine.BuildPrefab(() =>
            {
                GameObject c = new GameObject(name);
                c.AddComponent<Animator>();
                return c;
            }));
        }
        GameObject uiCam = new GameObject("UICamera");
        uiCam.tag = "UICamera";
        uiCam.AddComponent<Camera>();
        UICameraMask mask = Child(uiCam, "transition").AddComponent<UICameraMask>();
        mask.cover = Child(mask.gameObject, "cover");
        mask.mask = Child(mask.gameObject, "mask");
        new GameObject("GameState").AddComponent<GameState>().mainMenuActive = true;
        new GameObject("EventSystem").AddComponent<UnityEngine.EventSystems.EventSystem>();
        MenuCharacterManager characters = new GameObject("Characters").AddComponent<MenuCharacterManager>();
        characters.charactersOnScreen = 1;
        characters.spotLight = new GameObject("spotLight");
        // Only the menu side of a level start: MenuUIManager with a main menu object, the camera
        // mask and empty shop arrays. The first test uses this as the Menu scene's builder and
        // calls StartLevel on the manager.
        MenuUIManager menu = new GameObject("MenuUI").AddComponent<MenuUIManager>();
        menu.mainMenu = UI("mainMenu", menu.gameObject);
        menu.cameraMask = mask;
        menu.hideOnShopOpen = new GameObject[0];
        menu.buyButtons = new GameObject[0];
        return menu;
    }

    public static GameState State { get { return Singlet<GameState>.Instance; } }
    public static CharacterMotor Motor { get { return State.playerMotor; } }

    /// <summary>Loads the level scene directly (as StartLevel ends) and runs it until the character runs.</summary>
    public static LevelBuilder Builder { get { return Singlet<LevelBuilder>.Instance; } }

    public static void StartRunning(bool load = true)
    {
        // With load false, the level scene must already be loaded, as it is after StartLevel, a
        // replay or a respawn.
        if (load) SceneManager.LoadScene(Scene);
        // The spawn animation, played once the level has loaded, fires ActivateStartMenu at its end.
        Assert.True(Engine.RunUntil(() => Singlet<GameState>.IsReady() && State.levelLoaded && Motor.animator.GetBool(HashIDs.spawn), 20f), "the character did not spawn");
        // Sent by hand here, doing what the end of the spawn animation does.
        Motor.gameObject.SendMessage("ActivateStartMenu");
        // A second wait of up to 20 s, this time for Motor.state.running.
        Assert.True(Engine.RunUntil(() => Singlet<GameState>.IsReady() && Motor != null && Motor.state.running, 20f), "the run did not start");
    }
}

public class RunTests : GameTest
{
    public RunTests()
    {
        // Runs after GameTest's constructor has reset the engine and added the program's scenes,
        // so Level1 is added to the fresh engine.
        GameParameters.InitDefault();
        Level.AddScene();
    }

    [Fact]
    public void ALevelStartsFromTheMenuAndTheCharacterRuns()
    {
        Application.internetReachability = NetworkReachability.NotReachable;
        Engine.SceneBuilders["Menu"] = () => Level.BuildMenu();
        SceneManager.LoadScene("Menu");
        // Waits up to 5 s for the menu character to spawn before the level is started.
        Assert.True(Engine.RunUntil(() => MenuCharacterManager.Instance.characterSpawned, 5f));

        Singlet<MenuUIManager>.Instance.StartLevel(Level.Scene);
        Assert.True(Engine.RunUntil(() => SceneManager.GetActiveScene().name == Level.Scene, 10f), "the level scene was not loaded");
        // Level1 must also be the last scene the engine loaded, not only the active one.
        Assert.Equal(Level.Scene, Engine.LoadedScenes[Engine.LoadedScenes.Count - 1]);
        // The menu's level map is not built here (IntroAndMenuTests builds it): StartLevel's Singlet LevelMap fails in its Start.
        Engine.ExceptionsLogged.Clear();
        // StartLevel has already loaded the scene, so StartRunning only waits.
        Level.StartRunning(false);

        Assert.Equal(1, Level.State.activeLevelID);
        Assert.True(Level.State.gameStarted);
        // All the modules set to be on screen (4) are active as the run starts.
        Assert.Equal(Level.Builder.modulesOnScreen, Level.Builder.activeModules.Count);
        Vector3 start = Level.Motor.transform.position;
        Engine.Run(1f);
        // One second of running moves the character more than 5 units along z, and the run's
        // distance agrees.
        Assert.True(Level.Motor.transform.position.z > start.z + 5f, "the character did not run forward");
        Assert.True(Level.State.playStats.distance > 5f);
        Assert.Empty(Engine.ExceptionsLogged);
    }

    static void Swipe(float x, float y)
    {
        // Swipes through the GameInputHandler's swipe gesture. The test below treats (200, 10) as
        // a swipe right, (-200, 10) as left and (0, 200) as up.
        Object.FindObjectOfType<GameInputHandler>().swipeGesture.PerformSwipe(new Vector2(x, y), new Vector2(300, 300));
    }

    [Fact]
    public void SwipesChangeLanesAndJumpWhileDistanceAndScoreAddUp()
    {
        Level.StartRunning();
        Engine.Run(1.5f);
        Swipe(200, 10);
        Engine.Run(0.5f);
        // From the middle lane 0, one swipe right gives lane 1.
        Assert.Equal(1, Level.Motor.currentLane);
        Swipe(200, 10);
        Engine.Run(0.5f);
        // A second swipe right at lane 1 leaves the runner in lane 1.
        Assert.Equal(1, Level.Motor.currentLane);
        Swipe(-200, 10);
        Swipe(-200, 10);
        Engine.Run(0.5f);
        // Two left swipes in the same frame both count: from 1 to 0, then to -1.
        Assert.Equal(-1, Level.Motor.currentLane);

        Swipe(0, 200);
        Engine.Step();
        // One engine step after an upward swipe, the motor is already jumping or in the air.
        Assert.True(Level.Motor.state.inAir || Level.Motor.state.jumping);

        Engine.Run(2f);
        Assert.True(Level.State.playStats.distance > 20f);
        // Score keeps pace with distance: it is at least the whole units run, minus one.
        Assert.True(Level.State.playStats.score >= (int)Level.State.playStats.distance - 1);
        Assert.True(Level.Builder.modulesLoaded > Level.Builder.modulesOnScreen, "no module was loaded ahead");
        Assert.Empty(Engine.ExceptionsLogged);
    }

    [Fact]
    public void DeathOffersARevivePaidInRevivesThatRespawns()
    {
        Level.StartRunning();
        GameObject rock = new GameObject("rock");
        rock.tag = "DeathCollider";
        Collider obstacle = rock.AddComponent<BoxCollider>();

        for (int i = 1; i <= 2; i++)
        {
            // After the start or a revive the runner is invulnerable a while; once back on the ground, a head-on hit kills.
            Assert.True(Engine.RunUntil(() => Level.Motor.state.running && !Level.Motor.state.invulnerable, 5f), "the runner stayed invulnerable");
            Level.Motor.GetComponent<CharacterController>().HostHit(obstacle, Level.Motor.transform.forward);
            Engine.Run(1.5f);
            Assert.True(Level.Motor.state.dead);
            // The revives needed grow with each death: 1 for the first, 2 for the second.
            Assert.Equal(i, Level.State.GetRevivesNeeded());

            // The respawn is requested by the OnRespawn notification; StartRunning(false) then
            // waits for the run in the same scene.
            NotificationCenter.DefaultCenter.PostNotification(null, "OnRespawn");
            Level.StartRunning(false);
            // Each respawn adds one to the run's revives count.
            Assert.Equal(i, (int)Level.State.playStats.revives);
        }
        Assert.Empty(Engine.ExceptionsLogged);
    }
    static T Item<T>(string name, ItemType type = default(ItemType)) where T : WorldItem
    {
        // Built as a prefab through Engine.BuildPrefab. The object named "star" also gets a
        // PickupItem with no item transforms, added before the T component.
        return Engine.BuildPrefab(() =>
        {
            GameObject g = new GameObject(name);
            if (name == "star") g.AddComponent<PickupItem>().items = new Transform[0];
            T item = g.AddComponent<T>();
            item.itemType = type;
            item.belongsTo = (LevelSet)1;
            return g;
        }).GetComponent<T>();
    }

    static GameEventTrigger Trigger(GameTriggerType trigger, string value, GameEventType type, string input)
    {
        // A trigger of the given kind and value holding one GameEvent with its type and input.
        // Both values are strings, for instance Distance "15" with IncreaseCharacterSpeed "2".
        GameEventTrigger t = new GameEventTrigger();
        t.trigger = trigger;
        t.value = value;
        GameEvent e = new GameEvent();
        e.type = type;
        e.inputValue = input;
        t.gameEvents = new[] { e };
        return t;
    }

    /// <summary>The level with items for each manager: an obstacle, a star, a prop, a magnet, a rare item.</summary>
    static void BuildTrack()
    {
        // Level.Build comes first. Then the obstacle and pickup managers each get one item prefab,
        // and a prop manager, a power-up manager and a rare item manager are made here, each with
        // an empty milestone array.
        Level.Build();
        Object.FindObjectOfType<ObstacleManager>().itemPrefabs.Add(Item<Obstacle>("rock"));
        Object.FindObjectOfType<PickupItemManager>().itemPrefabs.Add(Item<WorldItem>("star"));
        GameObject props = new GameObject("PropManager");
        props.tag = "PropManager";
        props.AddComponent<PropManager>().milestones = new ItemMilestone[0];
        props.GetComponent<PropManager>().itemPrefabs.Add(Item<PropItem>("bush"));
        GameObject powerUps = new GameObject("PowerUpManager");
        powerUps.tag = "PowerUpManager";
        PowerUpManager powerUpManager = powerUps.AddComponent<PowerUpManager>();
        powerUpManager.milestones = new ItemMilestone[0];
        // Power-up spacing and obstacle buffer are 0, and the gem below has odds 1 and no minimum
        // distance. The track test expects each of the five managers to place at least one item
        // within four seconds.
        powerUpManager.minDistanceApart = 0;
        powerUpManager.obstacleBuffer = 0;
        powerUpManager.itemPrefabs.Add(Item<PowerUpItem>("magnet", ItemType.Magnet));
        RareItemManager rare = new GameObject("RareItemManager").AddComponent<RareItemManager>();
        rare.milestones = new ItemMilestone[0];
        RareItem gem = new RareItem();
        gem.worldItem = Item<WorldItem>("gem");
        gem.item = gem.worldItem.gameObject.transform;
        gem.oddsOfAppearing = 1;
        gem.minimumDistanceAppart = 0;
        rare.rareItems.Add(gem);
        rare.itemPrefabs.Add(gem.worldItem);
    }

    [Fact]
    public void TheTrackIsBuiltAheadFilledWithItemsAndChangedByGameEvents()
    {
        Engine.SceneBuilders[Level.Scene] = () =>
        {
            BuildTrack();
            // Distance 15 raises the speed by 2, one second of play sets the obstacle ratio to 0,
            // and module index 5 adds 4 to the 12 total modules.
            Object.FindObjectOfType<GameManager>().gameEventTriggers = new List<GameEventTrigger>
            {
                Trigger(GameTriggerType.Distance, "15", GameEventType.IncreaseCharacterSpeed, "2"),
                Trigger(GameTriggerType.PlayTime, "1", GameEventType.SetObstacleToRoadRatio, "0"),
                Trigger(GameTriggerType.ModuleIndex, "5", GameEventType.IncreaseTotalModules, "4"),
            };
        };
        Level.StartRunning();
        float speed = Level.Motor.originalSpeed;
        Engine.Run(4f);

        LevelBuilder builder = Level.Builder;
        Assert.True(builder.modulesLoaded > 7, "modules were not loaded ahead: " + builder.modulesLoaded);
        // 12 from Level.Build plus 4 from the ModuleIndex trigger.
        Assert.Equal(16, builder.totalModules);
        // The original speed before the run, plus the Distance trigger's 2.
        Assert.Equal(speed + 2, Level.Motor.originalSpeed);
        // All three triggers have fired within the 4 s.
        Assert.All(Object.FindObjectOfType<GameManager>().gameEventTriggers, t => Assert.True(t.triggered));
        foreach (WorldItemManager manager in new WorldItemManager[] { Object.FindObjectOfType<ObstacleManager>(),
            Object.FindObjectOfType<PickupItemManager>(), Object.FindObjectOfType<PropManager>(),
            Object.FindObjectOfType<PowerUpManager>(), Object.FindObjectOfType<RareItemManager>() })
        {
            Assert.True(manager.itemsGenerated > 0, manager.name + " placed nothing");
            // Items of modules already passed were taken back with their module.
            Assert.All(manager.itemParents, p => Assert.True(p.gameObject.activeSelf, manager.name + " kept an item of an unloaded module"));
        }
        Assert.Empty(Engine.ExceptionsLogged);
    }

    [Fact]
    public void EveryOtherModuleGetsAPropEvenWhenSeveralLoadAtOnce()
    {
        PropManager props = null;
        Engine.SceneBuilders[Level.Scene] = () =>
        {
            BuildTrack();
            props = Object.FindObjectOfType<PropManager>();
            // Setting min and max to the same value leaves a single interval, 2, so props fall on
            // every second module.
            props.everyNthModuleMin = props.everyNthModuleMax = 2;
            // Seven modules on screen instead of four: three more load in the same frame as the sixth.
            Object.FindObjectOfType<GameManager>().gameEventTriggers = new List<GameEventTrigger>
            {
                Trigger(GameTriggerType.ModuleIndex, "5", GameEventType.SetModulesOnScreen, "7"),
            };
        };
        Level.StartRunning();
        LevelBuilder builder = Level.Builder;
        // Waits until 9 modules are loaded, counting the sixth and the three loaded with it, and
        // until the prop manager's queue is empty.
        Assert.True(Engine.RunUntil(() => builder.modulesLoaded == 9 && props.moduleQueue.Count == 0, 10f), "the modules were not loaded together");

        // The last four active modules are the ones loaded together. With a prop every second
        // module, two of the four carry one.
        List<LevelModule> together = builder.activeModules.GetRange(builder.activeModules.Count - 4, 4);
        Assert.Equal(2, together.FindAll(m => props.itemParents.Contains(m.transform)).Count);
        Assert.Empty(Engine.ExceptionsLogged);
    }
    static void Touch(Component item)
    {
        // Sends OnTriggerEnter to the item with the character's controller as the argument, as a
        // contact with the runner.
        item.gameObject.SendMessage("OnTriggerEnter", Level.Motor.GetComponent<CharacterController>());
    }

    [Fact]
    public void StarsTouchedAddScoreAStreakBonusAndFillTheSpeedMeter()
    {
        // Streak marks at 5, 10 and 100 stars.
        Engine.SceneBuilders[Level.Scene] = () => { Level.Build(); Object.FindObjectOfType<GameState>().starStreakMarks = new[] { 5, 10, 100 }; };
        Level.StartRunning();
        Engine.Run(0.5f);
        Counter locks = new GameObject("meter").AddComponent<Counter>();
        // Counter receives each StarStreakLocked notification posted while the stars are touched.
        NotificationCenter.DefaultCenter.AddObserver(locks, "StarStreakLocked");
        PickupItem star = Item<WorldItem>("star").GetComponent<PickupItem>();
        int score = Level.State.playStats.score;
        // Twelve fresh star copies, each touched twice.
        for (int i = 0; i < 12; i++)
        {
            PickupItem copy = Object.Instantiate(star);
            Touch(copy);
            Touch(copy); // a second contact of the same star counts nothing
            Assert.True(copy.wasPickedUp);
        }
        GameState state = Level.State;
        Assert.Equal(12, (int)state.playStats.stars);
        Assert.True(state.playStats.score >= score + 12);
        // 12 passes the marks 5 and 10 but not 100: starStreakLock is 1, and two lock
        // notifications have arrived.
        Assert.Equal(1, state.starStreakLock);
        Assert.Equal(2, locks.count);
        Assert.Equal(12, PickupItemManager.streak);

        // Half a second without a star ends the streak: 12 at least 10 scores a bonus of 12.
        score = state.playStats.score;
        Engine.Run(0.7f);
        Assert.Equal(0, PickupItemManager.streak);
        Assert.Equal(12, (int)state.playStats.highestStreak);
        Assert.True(state.playStats.score >= score + 12, "no streak bonus");
        // The bonus shows as a "+12" message that is still active.
        Assert.Contains(Singlet<GameMessageManager>.Instance.messages, m => m.textMesh.text == "+12" && m.messageObject.activeSelf);
        Assert.Empty(Engine.ExceptionsLogged);
    }
    static T PowerUpPrefab<T>(ItemType type) where T : PowerUp
    {
        return Engine.BuildPrefab(() =>
        {
            T power = new GameObject(type.ToString()).AddComponent<T>();
            power.type = type;
            return power.gameObject;
        }).GetComponent<T>();
    }

    [Fact]
    public void PowerUpsFromTheTrackOrTheInventoryRunForTheirUpgradedTime()
    {
        // Built before the scene loads, so Level.Build keeps this player00 and its two power-ups.
        GameObject character = Level.CharacterPrefab("player00");
        character.GetComponent<PowerUpper>().powerUps = new PowerUp[] { PowerUpPrefab<PowerUpMagnet>(ItemType.Magnet), PowerUpPrefab<PowerUpMultiplier>(ItemType.Multiplier) };
        // One multiplier in the inventory: the button shows it as "1", and tapping spends it.
        PreviewLabs.PlayerPrefs.SetInt("Multiplier", 1);
        UIPowerUpButton button = null;
        Engine.SceneBuilders[Level.Scene] = () =>
        {
            Level.Build();
            Object.FindObjectOfType<LevelBuilder>().totalModules = 0; // endless: the run outlasts the power-ups
            // The button sits under a new root object named powerUps, not under GameUIManager's
            // powerUps.
            button = Level.UI("multiplierButton", Level.UI("powerUps")).AddComponent<UIPowerUpButton>();
            button.powerupType = ItemType.Multiplier;
            button.countText = Level.UI("count", button.gameObject).AddComponent<Text>();
            // Tapping means onClick.Invoke, which runs ActivatePowerup.
            button.gameObject.AddComponent<Button>().onClick.AddListener(button.ActivatePowerup);
        };
        Level.StartRunning();
        PowerUpper powerUpper = Level.Motor.powerUpper;
        PowerUp magnet = powerUpper.GetPowerUp(ItemType.Magnet);

        // A magnet on the track, touched: the bought upgrade (8 s) is its time, not the one still in the shop.
        Touch(Object.Instantiate(Item<PowerUpItem>("magnet", ItemType.Magnet)));
        Assert.True(magnet.isActive);
        Assert.Equal(8f, magnet.GetDuration());
        Assert.Equal(1, (int)Level.State.playStats.magnets);
        // Still active after 6 s and gone by 8.5 s, which brackets its 8 s.
        Engine.Run(6f);
        Assert.True(magnet.isActive, "the magnet ended before its time");
        Engine.Run(2.5f);
        Assert.False(magnet.isActive, "the magnet did not expire");

        // The inventory's multiplier, tapped: one is spent, stars count double for the default 5 s.
        Assert.Equal("1", button.countText.text);
        button.GetComponent<Button>().onClick.Invoke();
        PowerUp multiplier = powerUpper.GetPowerUp(ItemType.Multiplier);
        Assert.True(multiplier.isActive);
        Assert.Equal(0, PreviewLabs.PlayerPrefs.GetInt("Multiplier", 0));
        Assert.False(button.gameObject.activeSelf, "the empty button stays");
        // Stars count double while the multiplier runs, and the multiplier is back to 1 after 5.5
        // s, past its 5 s.
        Assert.Equal(2, (int)Level.State.starMultiplier);
        Engine.Run(5.5f);
        Assert.False(multiplier.isActive);
        Assert.Equal(1, (int)Level.State.starMultiplier);
        Assert.Empty(Engine.ExceptionsLogged);
    }
    static Button ButtonOn(GameObject parent, string name, UnityEngine.Events.UnityAction click)
    {
        Button b = Level.UI(name, parent).AddComponent<Button>();
        b.onClick.AddListener(click);
        return b;
    }

    /// <summary>The revive menu's content under GameUIManager's reviveMenu, as the scene holds it.</summary>
    static UIReviveMenu BuildReviveMenu()
    {
        GameUIManager ui = Object.FindObjectOfType<GameUIManager>();
        // The revive menu is hidden and gets its UIReviveMenu, texts, buttons and a 3 s countdown
        // meter. The replay menu gets its replay and quit buttons.
        ui.reviveMenu.SetActive(false);
        UIReviveMenu menu = ui.reviveMenu.AddComponent<UIReviveMenu>();
        menu.revivesNeededText = Level.UI("needed", ui.reviveMenu).AddComponent<Text>();
        menu.revivesHaveText = Level.UI("have", ui.reviveMenu).AddComponent<Text>();
        menu.addRevivesButton = Level.UI("addRevives", ui.reviveMenu);
        // watchAd and revive are wired to the menu's WatchAd and Revive; Tap finds them by these
        // names.
        menu.watchAdButton = ButtonOn(ui.reviveMenu, "watchAd", menu.WatchAd).gameObject;
        ButtonOn(ui.reviveMenu, "revive", menu.Revive);
        GameObject meter = Level.UI("meter", ui.reviveMenu);
        meter.AddComponent<Slider>();
        menu.reviveCountdown = meter.AddComponent<ReviveCountdown>();
        menu.reviveCountdown.seconds = 3f;
        ButtonOn(ui.replayMenu, "replay", ui.Replay);
        ButtonOn(ui.replayMenu, "quit", ui.QuitGame);
        return menu;
    }

    static void Tap(GameObject menu, string button)
    {
        // Finds the button among the menu's direct children by name and invokes its onClick. With
        // an unknown name, Find gives null and the GetComponent call on it throws.
        menu.transform.Find(button).GetComponent<Button>().onClick.Invoke();
    }

    [Fact]
    public void TheReviveMenuRevivesForRevivesOrNotOfflineAndExpiresToTheReplayMenu()
    {
        // Starts with no revives, so the first death cannot be paid for.
        PreviewLabs.PlayerPrefs.SetInt("playerRevives", 0);
        UIReviveMenu menu = null;
        Engine.SceneBuilders[Level.Scene] = () => { Level.Build(); menu = BuildReviveMenu(); };
        Level.StartRunning();
        ServicesTests.DialogPrefab();
        GameState state = Level.State;
        GameObject window = menu.gameObject;

        Level.Motor.PlayerDead("test");
        Engine.Run(1.2f);
        Assert.True(window.activeSelf, "no revive menu");
        // First death: one revive needed, none owned.
        Assert.Equal("1", menu.revivesNeededText.text);
        Assert.Equal("0", menu.revivesHaveText.text);
        Assert.False(menu.watchAdButton.activeSelf, "an ad is offered while none is filled");
        Assert.True(menu.reviveCountdown.IsCountingDown);

        // Too few revives: offline, the shop's revive pack cannot be bought; a notice, and the meter restarts.
        Application.internetReachability = NetworkReachability.NotReachable;
        Tap(window, "revive");
        // Exactly one dialog is open, showing the NOMOREREVIVES string.
        Assert.Single(DialogWindowManager.windows);
        Assert.Equal(GameStrings.Get("NOMOREREVIVES"), DialogWindowManager.windows[0].text.text);
        ServicesTests.Click(DialogWindowManager.windows[0], DialogWindowResult.OK);
        Assert.True(menu.reviveCountdown.IsCountingDown);

        // With revives the revive is paid for and the runner respawns.
        state.playerRevives = 3;
        Tap(window, "revive");
        Engine.Run(0.5f);
        // 3 owned minus the 1 needed leaves 2.
        Assert.Equal(2, (int)state.playerRevives);
        Assert.False(Level.Motor.state.dead);
        Assert.False(window.activeSelf);

        // The next death costs 2; the ad asked for fails (no fill): the meter restarts and runs out.
        state.playerRevives = 0;
        Level.Motor.PlayerDead("test");
        Engine.Run(1.2f);
        // The second death needs 2.
        Assert.Equal("2", menu.revivesNeededText.text);
        // The button is shown by hand so it can be tapped; tapping pauses the meter until the ad's
        // outcome arrives.
        menu.watchAdButton.SetActive(true);
        Tap(window, "watchAd");
        Assert.True(menu.reviveCountdown.IsPaused);
        // FailedAd hides the ad button and lets the meter run again.
        NotificationCenter.DefaultCenter.PostNotification(null, "FailedAd");
        Assert.False(menu.watchAdButton.activeSelf);
        Assert.True(menu.reviveCountdown.IsCountingDown);
        GameObject replay = Object.FindObjectOfType<GameUIManager>().replayMenu;
        // Within 5 s the 3 s meter runs out and the replay menu replaces the revive menu, with
        // time stopped at scale 0.
        Assert.True(Engine.RunUntil(() => replay.activeSelf, 5f), "the expired meter did not show the replay menu");
        Assert.False(window.activeSelf);
        Assert.Equal(0f, Time.timeScale);
        Assert.Empty(Engine.ExceptionsLogged);
    }
    internal static T GestureButton<T>(GameObject menu, string name) where T : UIButton
    {
        // A UI object with a BoxCollider, press, transform and release gestures, and the UIButton
        // subclass T.
        GameObject b = Level.UI(name, menu);
        b.AddComponent<BoxCollider>();
        b.AddComponent<TouchScript.Gestures.PressGesture>();
        b.AddComponent<TouchScript.Gestures.TransformGesture>();
        b.AddComponent<TouchScript.Gestures.ReleaseGesture>();
        return b.AddComponent<T>();
    }

    internal static void Press(UIButton button)
    {
        // A press followed by a release at the same point, as one tap on the button.
        button.GetComponent<TouchScript.Gestures.PressGesture>().PerformPress(new Vector2(10, 10));
        button.GetComponent<TouchScript.Gestures.ReleaseGesture>().PerformRelease(new Vector2(10, 10));
    }

    [Fact]
    public void PauseResumeReplayAndQuitThroughTheirButtons()
    {
        UIButton pause = null, resume = null, replay = null, quit = null;
        Engine.SceneBuilders[Level.Scene] = () =>
        {
            Level.Build();
            GameUIManager ui = Object.FindObjectOfType<GameUIManager>();
            pause = GestureButton<UIPauseButton>(ui.gameMenu, "pause");
            resume = GestureButton<UIResumeButton>(ui.pauseMenu, "resume");
            replay = GestureButton<UIReplayButton>(ui.pauseMenu, "replay");
            quit = GestureButton<UIQuitButton>(ui.pauseMenu, "quit");
        };
        // An empty Menu builder, so quitting loads a Menu scene with nothing in it.
        Engine.SceneBuilders["Menu"] = () => { };
        Level.StartRunning();
        GameState state = Level.State;
        GameUIManager menus = Object.FindObjectOfType<GameUIManager>();
        Engine.Run(1f);

        Press(pause);
        Assert.True(state.gamePaused);
        Assert.Equal(0f, Time.timeScale);
        Assert.True(menus.pauseMenu.activeSelf && !menus.gameMenu.activeSelf);
        float distance = state.playStats.distance;
        Engine.Run(1f);
        // While paused, the distance stays exactly the same over a second.
        Assert.Equal(distance, (float)state.playStats.distance);

        // Resume counts down, then the run goes on.
        Press(resume);
        // Resume swaps the menus at once, while gamePaused turns false only after the countdown.
        Assert.True(menus.gameMenu.activeSelf && !menus.pauseMenu.activeSelf);
        Assert.True(Engine.RunUntil(() => !state.gamePaused, 10f), "the game stayed paused");
        Engine.Run(0.5f);
        Assert.True(state.playStats.distance > distance);

        // Replay: a fresh run of the same level.
        Press(pause);
        Press(replay);
        // One replay is counted in lifetimeReplayCount, the distance is reset and the game is
        // unpaused at once.
        Assert.Equal(1, PreviewLabs.PlayerPrefs.GetInt("lifetimeReplayCount", 0));
        Assert.True(state.playStats.distance < 1f);
        Assert.False(state.gamePaused);
        // A replay stays in the loaded scene, so StartRunning waits without loading.
        Level.StartRunning(false);
        Engine.Run(0.5f);
        Assert.True(state.playStats.distance > 1f);

        // Quit: back to the menu.
        Press(pause);
        Press(quit);
        Assert.True(Engine.RunUntil(() => SceneManager.GetActiveScene().name == "Menu", 5f), "the menu was not loaded");
        // Quitting restores time scale 1 and records ExitLevel as toMenuFrom.
        Assert.Equal(1f, Time.timeScale);
        Assert.Equal((int)LoadMenuFrom.ExitLevel, PreviewLabs.PlayerPrefs.GetInt("toMenuFrom", 0));
        // The replayed run's stats are saved as level 1's.
        Assert.Equal(1, PlayerPrefsSerializer.Load<PlayStats>("bestPlayStats").levelID);
        Assert.Equal(1, PlayerPrefsSerializer.Load<PlayerStats>("lifePlayStats").lastLevelPlayed);
        Assert.Empty(Engine.ExceptionsLogged);
    }

    [Fact]
    public void AReplayAfterADeathKeepsThePauseButtonWorking()
    {
        UIButton pause = null;
        Engine.SceneBuilders[Level.Scene] = () =>
        {
            Level.Build();
            BuildReviveMenu();
            pause = GestureButton<UIPauseButton>(Object.FindObjectOfType<GameUIManager>().gameMenu, "pause");
        };
        Level.StartRunning();
        GameUIManager menus = Object.FindObjectOfType<GameUIManager>();
        Level.Motor.PlayerDead("test");
        // The revive meter is left to run out; within 10 s the replay menu comes up.
        Assert.True(Engine.RunUntil(() => menus.replayMenu.activeSelf, 10f), "no replay menu");
        // Taps the replay button that BuildReviveMenu put on the replay menu.
        Tap(menus.replayMenu, "replay");
        Level.StartRunning(false);

        // Touches reach a button through its collider, which the death switched off.
        Assert.True(pause.GetComponent<Collider>().enabled, "the pause button's collider stayed off");
        Press(pause);
        Assert.True(Level.State.gamePaused);
        Assert.Empty(Engine.ExceptionsLogged);
    }
}

/// <summary>Counts the notifications it observes.</summary>
public class Counter : MonoBehaviour
{
    /// <summary>
    /// The number of StarStreakLocked calls so far.
    /// </summary>
    public int count;
    /// <summary>
    /// Runs, by name, for the StarStreakLocked notification that the stars test registers this
    /// object for; that test expects two calls.
    /// </summary>
    void StarStreakLocked() { count++; }
}
