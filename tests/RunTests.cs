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
        GameObject go = Engine.BuildPrefab(() =>
        {
            GameObject m = new GameObject(name);
            Child(m, "hook").transform.localPosition = new Vector3(0, 0, 10);
            foreach (string lane in new[] { "left", "center", "right" })
            {
                GameObject points = Child(m, lane + "Points/" + lane + "GenericPoints");
                for (int i = 0; i < 3; i++)
                {
                    GameObject p = Child(points, "p" + i);
                    p.transform.localPosition = new Vector3(0, 0, 2 + 3 * i);
                    p.AddComponent<Point>();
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
        Resources.AddPrefab("Characters/" + name, go);
        return go;
    }

    public static void AddScene()
    {
        Engine.SceneNames.Add(Scene);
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
        if (Resources.Load("Characters/player00") == null) CharacterPrefab("player00");

        GameObject camRig = new GameObject("CameraRig");
        camRig.AddComponent<CameraController>();
        GameObject mainCam = Child(camRig, "Main Camera");
        mainCam.tag = "MainCamera";
        mainCam.AddComponent<Camera>();
        mainCam.AddComponent<CameraShake>();

        GameObject uiCam = new GameObject("UICamera");
        uiCam.tag = "UICamera";
        uiCam.AddComponent<Camera>();
        GameObject mask = Child(uiCam, "transition");
        UICameraMask cameraMask = mask.AddComponent<UICameraMask>();
        cameraMask.cover = Child(mask, "cover");
        cameraMask.mask = Child(mask, "mask");

        DarkTonic.MasterAudio.MasterAudio audio = new GameObject("MasterAudio").AddComponent<DarkTonic.MasterAudio.MasterAudio>();
        DarkTonic.MasterAudio.MasterAudio.Playlist music = new DarkTonic.MasterAudio.MasterAudio.Playlist();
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
        builder.modulesOnScreen = 4;
        builder.totalModules = 12;
        builder.obstacleRatio = 0.5f;
        builder.finalModule = ModulePrefab("final", false);

        GameObject om = new GameObject("ObstacleManager");
        om.tag = "ObstacleManager";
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

        new GameObject("EventSystem").AddComponent<UnityEngine.EventSystems.EventSystem>();
        GameObject input = new GameObject("Input");
        input.tag = "UserInputManager";
        input.AddComponent<SwipeGesture>();
        input.AddComponent<TapGesture>();
        input.AddComponent<GameInputHandler>();

        GameObject ui = new GameObject("GameUI");
        GameUIManager uiManager = ui.AddComponent<GameUIManager>();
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
        if (load) SceneManager.LoadScene(Scene);
        // The spawn animation, played once the level has loaded, fires ActivateStartMenu at its end.
        Assert.True(Engine.RunUntil(() => Singlet<GameState>.IsReady() && State.levelLoaded && Motor.animator.GetBool(HashIDs.spawn), 20f), "the character did not spawn");
        Motor.gameObject.SendMessage("ActivateStartMenu");
        Assert.True(Engine.RunUntil(() => Singlet<GameState>.IsReady() && Motor != null && Motor.state.running, 20f), "the run did not start");
    }
}

public class RunTests : GameTest
{
    public RunTests()
    {
        GameParameters.InitDefault();
        Level.AddScene();
    }

    [Fact]
    public void ALevelStartsFromTheMenuAndTheCharacterRuns()
    {
        Application.internetReachability = NetworkReachability.NotReachable;
        Engine.SceneBuilders["Menu"] = () => Level.BuildMenu();
        SceneManager.LoadScene("Menu");
        Assert.True(Engine.RunUntil(() => MenuCharacterManager.Instance.characterSpawned, 5f));

        Singlet<MenuUIManager>.Instance.StartLevel(Level.Scene);
        Assert.True(Engine.RunUntil(() => SceneManager.GetActiveScene().name == Level.Scene, 10f), "the level scene was not loaded");
        Assert.Equal(Level.Scene, Engine.LoadedScenes[Engine.LoadedScenes.Count - 1]);
        // The menu's level map is not built here (area B): StartLevel's Singlet LevelMap fails in its Start.
        Engine.ExceptionsLogged.Clear();
        Level.StartRunning(false);

        Assert.Equal(1, Level.State.activeLevelID);
        Assert.True(Level.State.gameStarted);
        Assert.Equal(Level.Builder.modulesOnScreen, Level.Builder.activeModules.Count);
        Vector3 start = Level.Motor.transform.position;
        Engine.Run(1f);
        Assert.True(Level.Motor.transform.position.z > start.z + 5f, "the character did not run forward");
        Assert.True(Level.State.playStats.distance > 5f);
        foreach (var e in Engine.ExceptionsLogged) System.Console.WriteLine(e);
        Assert.Empty(Engine.ExceptionsLogged);
    }

    static void Swipe(float x, float y)
    {
        Object.FindObjectOfType<GameInputHandler>().swipeGesture.PerformSwipe(new Vector2(x, y), new Vector2(300, 300));
    }

    [Fact]
    public void SwipesChangeLanesAndJumpWhileDistanceAndScoreAddUp()
    {
        Level.StartRunning();
        Engine.Run(1.5f);
        Swipe(200, 10);
        Engine.Run(0.5f);
        Assert.Equal(1, Level.Motor.currentLane);
        Swipe(200, 10);
        Engine.Run(0.5f);
        Assert.Equal(1, Level.Motor.currentLane);
        Swipe(-200, 10);
        Swipe(-200, 10);
        Engine.Run(0.5f);
        Assert.Equal(-1, Level.Motor.currentLane);

        Swipe(0, 200);
        Engine.Step();
        Assert.True(Level.Motor.state.inAir || Level.Motor.state.jumping);

        Engine.Run(2f);
        Assert.True(Level.State.playStats.distance > 20f);
        Assert.True(Level.State.playStats.score >= (int)Level.State.playStats.distance - 1);
        Assert.True(Level.Builder.modulesLoaded > Level.Builder.modulesOnScreen, "no module was loaded ahead");
        Assert.Empty(Engine.ExceptionsLogged);
    }

    [Fact]
    public void DeathOffersARevivePaidInRevivesThatRespawns()
    {
        Level.StartRunning();
        Engine.Run(1f);
        int revives = Level.State.playerRevives;

        Level.Motor.PlayerDead("test");
        Engine.Run(1.5f);
        Assert.True(Level.Motor.state.dead);
        Assert.Equal(1, Level.State.GetRevivesNeeded());

        NotificationCenter.DefaultCenter.PostNotification(null, "OnRespawn");
        Engine.Run(0.5f);
        Assert.False(Level.Motor.state.dead);
        Assert.Equal(1, (int)Level.State.playStats.revives);
        Assert.Equal(2, Level.State.GetRevivesNeeded());
        foreach (var e in Engine.ExceptionsLogged) System.Console.WriteLine(e);
        Assert.Empty(Engine.ExceptionsLogged);
    }
}
