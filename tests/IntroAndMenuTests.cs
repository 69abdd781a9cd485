/*
 * Exercises the intro, the level map and the main menu by building their scenes in code and
 * stepping the engine. Each test first sets up what earlier play would have left: database rows
 * through Exec and values through PlayerPrefs. It then builds the menu through MenuScene.Build,
 * whose optional callback lets a test add its own objects or change fields as part of the build.
 * Time moves only through Engine.Run, Step and RunUntil, and input arrives as simulated touches,
 * gesture taps and button clicks. Results are read back from scene objects, prefs, Scalar queries
 * and Engine.ExceptionsLogged, which most tests expect to stay empty.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using Mono.Data.Sqlite;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TouchScript.Gestures;
using Xunit;
using static MenuScene;

/// <summary>The intro, the level map and the menu, built as their scenes would hold them.</summary>
public class IntroAndMenuTests : GameTest
{
    /// <summary>
    /// One MenuScene per test instance; the four properties below forward to its parts, so tests
    /// read them after BuildMenu has run.
    /// </summary>
    readonly MenuScene scene;
    GameState state { get { return scene.state; } }
    LevelMap map { get { return scene.map; } }
    MenuUIManager menu { get { return scene.menu; } }
    ObjectivesWindow objectives { get { return scene.objectives; } }

    /// <summary>
    /// The base GameTest constructor runs first, so the MenuScene is created only after the engine,
    /// the data folder and the dialog lists have been reset.
    /// </summary>
    public IntroAndMenuTests()
    {
        scene = new MenuScene();
    }

    /// <summary>
    /// The callback is how tests put extra objects into the menu, such as characters, dialog
    /// templates or displays, or adjust map settings during the build.
    /// </summary>
    void BuildMenu(Action more = null) { scene.Build(more); }

    // ---- the intro ----

    void AddIntro(bool withTransition = true)
    {
        // Registers a builder for the Intro scene, so StartGame's wait for "Intro" finds this
        // controller in place. The timings set below drive IntroPlaysThenLoadsTheMenuOnItsTimer:
        // music after 1 s, the exit animation at 15 s, and the menu at 20 s.
        Engine.SceneBuilders["Intro"] = () =>
        {
            IntroController intro = new GameObject("Intro").AddComponent<IntroController>();
            // An empty animators array gives the controller no animators to drive.
            intro.animators = new Behaviour[0];
            intro.city = new GameObject("City").transform;
            // The runner needs an Animator on its own object, which is added right after it is
            // made.
            intro.charMotor = Make<CharacterMotorMenu>("Runner");
            intro.charMotor.gameObject.AddComponent<Animator>();
            intro.musicDelay = 1f;
            intro.exitAnimDelay = 15f;
            intro.menuStartDelay = 20f;
            intro.tapToSkipText = Make<Text>("TapToSkip").gameObject;
            // A camera mask with its camera, cover and mask objects and a 0.5 s duration. Passing
            // false leaves cameraTransition null, which
            // ASkipWithoutACameraTransitionStillLoadsTheMenu relies on.
            UICameraMask mask = Make<UICameraMask>("Transition");
            mask.uiCam = Make<Camera>("UICamera");
            mask.cover = new GameObject("cover");
            mask.mask = new GameObject("mask");
            mask.duration = 0.5f;
            intro.cameraTransition = withTransition ? mask : null;
        };
    }

    /// <summary>
    /// After 19 s the intro must still be running, since menuStartDelay is 20 s. Within the next 3
    /// s the menu must load, so the scene change has to fall near the 20 s mark.
    /// </summary>
    [Fact]
    public void IntroPlaysThenLoadsTheMenuOnItsTimer()
    {
        AddIntro();
        StartGame();
        Engine.Run(19f);
        Assert.NotEqual("Menu", SceneManager.GetActiveScene().name);

        Assert.True(Engine.RunUntil(() => SceneManager.GetActiveScene().name == "Menu", 3f));
        // The default of -1 makes the check meaningful: a result of 0 shows the intro actually
        // wrote toMenuFrom rather than leaving it unset.
        Assert.Equal(0, PreviewLabs.PlayerPrefs.GetInt("toMenuFrom", -1));
        Assert.Empty(Engine.ExceptionsLogged);
    }

    /// <summary>
    /// A tap at 1 s must be ignored. A second tap at 2.5 s, after the 2 s threshold noted below,
    /// must bring up the menu within 3 s.
    /// </summary>
    [Fact]
    public void ATapDuringTheIntroSkipsToTheMenu()
    {
        AddIntro();
        StartGame();
        Engine.Run(1f);
        // A single default Touch stands for one finger on the screen during this frame.
        Input.SetTouches(new Touch());
        Engine.Step();
        Assert.NotEqual("Menu", SceneManager.GetActiveScene().name); // taps count only after 2 s

        // 1 s plus 1.5 s puts the second tap 2.5 s after the Intro scene was reached, past the
        // point where taps start to count.
        Engine.Run(1.5f);
        Input.SetTouches(new Touch());
        Assert.True(Engine.RunUntil(() => SceneManager.GetActiveScene().name == "Menu", 3f));
        Assert.Empty(Engine.ExceptionsLogged);
    }

    [Fact]
    public void ASkipWithoutACameraTransitionStillLoadsTheMenu()
    {
        // The same skip as above but with cameraTransition null, so the menu must load without the
        // mask's animation.
        AddIntro(false);
        StartGame();
        Engine.Run(2.5f);
        Input.SetTouches(new Touch());
        Assert.True(Engine.RunUntil(() => SceneManager.GetActiveScene().name == "Menu", 3f));
        Assert.Empty(Engine.ExceptionsLogged);
    }

    // ---- the level map ----

    [Fact]
    public void MapMarksCompletedAndActiveLevelsAndTheirStars()
    {
        // Level 1 is marked completed and objective 2 met. The map should then show level 1 as
        // Complete, level 2 as Active with the ping on it, and level 3 in neither state.
        Exec("UPDATE Levels SET LevelCompleted = @p0 WHERE LevelID = @p1", 1, 1);
        Exec("UPDATE LevelObjectives SET ObjectiveComplete = @p0 WHERE ObjectiveID = @p1", 1, 2);
        BuildMenu();

        Assert.True(map.initComplete);
        LevelMapPoint first = map.GetLevelMapPoint(1), second = map.GetLevelMapPoint(2);
        Assert.Equal(LevelMapPointStatus.Complete, first.status);
        Assert.Equal(LevelMapPointStatus.Active, second.status);
        // Casting 0 to the enum gives its default value, which is the status level 3 should have:
        // neither complete nor active.
        Assert.Equal((LevelMapPointStatus)0, map.GetLevelMapPoint(3).status);
        // The expected star prefabs are listed per level in order. Level 1 shows three and level 2
        // shows two, all empty.
        Assert.Equal(new[] { "fullStar(Clone)", "emptyStar(Clone)", "fullStar(Clone)" }, Array.ConvertAll(first.objectives, t => t.name));
        Assert.Equal(new[] { "emptyStar(Clone)", "emptyStar(Clone)" }, Array.ConvertAll(second.objectives, t => t.name));
        // The Vector2 cast drops z, so only the on-screen x and y of the ping and the point are
        // compared.
        Assert.Equal((Vector2)second.point.position, (Vector2)map.ping.position);
        Assert.NotNull(second.button);
        // With the data set up above, only the first constellation is shown.
        Assert.True(map.constellations[0].obj.activeSelf);
        Assert.False(map.constellations[1].obj.activeSelf);
        Assert.Empty(Engine.ExceptionsLogged);
    }

    /// <summary>
    /// Levels 1 and 2 are both completed, but no objectives are met. The prefs mimic the menu
    /// returning right after level 2 was completed.
    /// </summary>
    [Fact]
    public void ConstellationUnlocksOnlyWithEnoughObjectivesMet()
    {
        // Level 2 just completed (the last of Aries): Taurus needs the objectives Aries asks for (2 stars).
        Exec("UPDATE Levels SET LevelCompleted = @p0 WHERE LevelID IN (@p1, @p2)", 1, 1, 2);
        PreviewLabs.PlayerPrefs.SetInt("levelCompleted", 1);
        PreviewLabs.PlayerPrefs.SetInt("lastCompletedLevelID", 2);
        PreviewLabs.PlayerPrefs.SetInt("lastLevelUpPlayed", 9);
        // The build callback raises the second constellation's requirement to 3. The 2 stars
        // earned from level completions fall short, so the switch is wanted but not allowed.
        BuildMenu(() => map.constellations[1].requiredObjectives = 3);
        Assert.True(map.switchConstellations);
        Assert.False(map.allowConstellationSwitching); // 2 level stars of 3
        Assert.False(map.constellations[1].obj.activeSelf);
        Assert.Equal((Vector2)map.GetLevelMapPoint(2).point.position, (Vector2)map.ping.position); // the last level with open objectives

        // Meeting objective 1 makes a third star. Engine.Reset and Program.AddScenes repeat the
        // constructor's engine setup, so the menu is built again against the updated row.
        Exec("UPDATE LevelObjectives SET ObjectiveComplete = @p0 WHERE ObjectiveID = @p1", 1, 1);
        Engine.Reset(); Program.AddScenes();
        BuildMenu(() => map.constellations[1].requiredObjectives = 3);
        Assert.True(map.allowConstellationSwitching);
        // Eight seconds give the constellation switch time to play. Afterwards the second
        // constellation is visible and switchConstellations is cleared.
        Engine.Run(8f);
        Assert.True(map.constellations[1].obj.activeSelf);
        Assert.False(map.switchConstellations);
        Assert.Empty(Engine.ExceptionsLogged);
    }

    // ---- pick a level ----

    [Fact]
    public void TappingALevelShowsItsObjectives()
    {
        // Taps level 1's button through its gesture, and one step lets the menu react to it.
        BuildMenu();
        map.GetLevelMapPoint(1).button.tapGesture.PerformTap(Vector2.zero);
        Engine.Step();

        Assert.True(objectives.gameObject.activeSelf);
        Assert.False(menu.mainMenu.activeSelf);
        Assert.Equal(1, state.activeLevelID);
        List<string> labels = new List<string>();
        // Labels are collected in child order, so the expected array also checks the order of the
        // objectives.
        foreach (UIObjectiveItem item in objectives.GetComponentsInChildren<UIObjectiveItem>()) labels.Add(item.label.text);
        Assert.Equal(new[] { "Collect 100 stars", "Run 500 m" }, labels);
        // Opening the window only reads the objectives: none becomes complete in the database.
        Assert.Equal(0, Scalar("SELECT COUNT(*) FROM LevelObjectives WHERE ObjectiveComplete = @p0", 1));
        Assert.Empty(Engine.ExceptionsLogged);
    }

    // ---- choose a character ----

    void AddCharacters()
    {
        // Registers three character prefabs under "Characters/<name>". Each has an Animator and an
        // FXHandler holding twelve effect entries, and each effect has an empty particle-system
        // array.
        foreach (string name in new[] { "player00HiRes", "player01HiRes", "blankCharacter" })
        {
            FXHandler fx = Template(name, typeof(Animator), typeof(FXHandler)).GetComponent<FXHandler>();
            for (int i = 0; i < 12; i++)
            {
                FxController effect = Make<FxController>("fx");
                effect.particleSystems = new ParticleSystem[0];
                fx.fxList.Add(new FXHandler.CharacterFX { fx = effect.transform });
            }
            // The menu's character manager loads these by resource path, so the key must match
            // "Characters/" plus the name.
            Resources.AddPrefab("Characters/" + name, fx.gameObject);
        }
    }

    /// <summary>
    /// chars is assigned inside the callback, so it stays null if the build never calls it.
    /// </summary>
    MenuCharacterManager BuildCharacterMenu()
    {
        MenuCharacterManager chars = null;
        BuildMenu(() => { AddCharacters(); chars = Make<MenuCharacterManager>("Characters"); chars.spotLight = new GameObject("Spot"); });
        return chars;
    }

    [Fact]
    public void TappingAnUnlockedCharacterSelectsIt()
    {
        // Setting CharacterActive to 1 unlocks player01 before the menu is built. Tapping its
        // button should then select it and store it in the selectedCharacter pref.
        Exec("UPDATE Characters SET CharacterActive = @p0 WHERE Character = @p1", 1, "player01");
        MenuCharacterManager chars = BuildCharacterMenu();
        chars.GetCharacter("player01").GetComponent<UICharacterButton>().tapGesture.PerformTap(Vector2.zero);
        Engine.Run(3f);

        Assert.Equal("player01", chars.selectedCharacterName);
        Assert.Equal("player01", PreviewLabs.PlayerPrefs.GetString("selectedCharacter", ""));
        Assert.Empty(Engine.ExceptionsLogged);
    }

    [Fact]
    public void ALockedCharacterIsShownButNotSelected()
    {
        // Without that update, player01 stays locked. Focusing on it changes selectedCharacterName
        // but not the stored pref, and focusing back on player00 stores player00.
        MenuCharacterManager chars = BuildCharacterMenu();
        chars.FocusOnNextCharacter();
        Engine.Run(3f);
        Assert.Equal("player01", chars.selectedCharacterName);
        Assert.True(chars.IsCharacterLocked("player01"));
        Assert.NotEqual("player01", PreviewLabs.PlayerPrefs.GetString("selectedCharacter", ""));

        chars.FocusOnPreviousCharacter();
        Engine.Run(3f);
        Assert.Equal("player00", PreviewLabs.PlayerPrefs.GetString("selectedCharacter", ""));
        Assert.Empty(Engine.ExceptionsLogged);
    }

    // ---- options ----

    [Fact]
    public void OptionsMuteAndUnmuteSoundAndMusic()
    {
        // Builds a HelpUI with three screens and two buttons under it. The buttons are wired to
        // the toggles after the build, so their clicks run exactly those handlers.
        HelpUI help = null;
        Button sound = null, music = null;
        BuildMenu(() =>
        {
            help = Make<HelpUI>("Help");
            help.mainMenuScreen = new GameObject("Main");
            help.helpScreen = new GameObject("HelpScreen");
            help.creditScreen = new GameObject("Credits");
            sound = Make<Button>("Sound", help.transform);
            music = Make<Button>("Music", help.transform);
        });
        sound.onClick.AddListener(help.ToggleSound);
        music.onClick.AddListener(help.ToggleMusic);

        sound.onClick.Invoke();
        music.onClick.Invoke();
        // GetBool's default of false means a true result proves the pref was written as muted.
        // Muting sound should also mute the PlayerSounds bus.
        Assert.True(PreviewLabs.PlayerPrefs.GetBool("soundMuted", false) && state.soundMuted);
        Assert.True(DarkTonic.MasterAudio.MasterAudio.IsBusMuted("PlayerSounds"));
        Assert.True(PreviewLabs.PlayerPrefs.GetBool("musicMuted", false) && state.musicMuted);

        sound.onClick.Invoke();
        music.onClick.Invoke();
        // Here the default is true, so a false result proves the pref was written back as unmuted.
        Assert.False(PreviewLabs.PlayerPrefs.GetBool("soundMuted", true) || state.soundMuted || state.musicMuted);
        Assert.False(DarkTonic.MasterAudio.MasterAudio.IsBusMuted("PlayerSounds"));

        // The sound button is rewired to open help. The music button only gains a listener, so its
        // next click also toggles music again.
        sound.onClick.RemoveAllListeners();
        sound.onClick.AddListener(help.OnHelpOpen);
        sound.onClick.Invoke();
        Assert.True(help.helpScreen.activeSelf && !help.mainMenuScreen.activeSelf);
        // A local URL is used so that opening it only has to show up in Engine.OpenedURLs.
        help.facebookURL = "https://localhost/page";
        music.onClick.AddListener(help.GoToFacebookURL);
        music.onClick.Invoke();
        Assert.Contains("https://localhost/page", Engine.OpenedURLs);
        Assert.Empty(Engine.ExceptionsLogged);
    }

    // ---- language ----

    [Fact]
    public void ChoosingALanguageRestartsInItsStrings()
    {
        // Choosing dropdown index 1 and confirming with Yes should store zh-Hans, restart from the
        // first scene, and load that language's strings.
        Dropdown dropdown = null;
        BuildMenu(() => { AddDialogTemplate(); dropdown = Make<LanguageDropdown>("Languages").GetComponent<Dropdown>(); });
        dropdown.value = 1;
        Engine.Step();
        ClickDialog("Yes");
        Engine.Run(0.5f);

        Assert.Equal("zh-Hans", PreviewLabs.PlayerPrefs.GetString("systemLanguage", ""));
        // The first scene was loaded at startup, before the menu. Its last index coming after
        // Menu's first index shows it was loaded again after the menu.
        Assert.True(Engine.LoadedScenes.LastIndexOf(Program.FirstScene) > Engine.LoadedScenes.IndexOf("Menu"));
        Assert.Equal("确定", GameStrings.Get("OK"));
        // The string stays the same after Refresh, so the stored language, not just what is in
        // memory, selects it.
        GameStrings.Refresh();
        Assert.Equal("确定", GameStrings.Get("OK"));
        Dropdown shown = Make<LanguageDropdown>("Languages").GetComponent<Dropdown>();
        Engine.Step();
        Assert.Equal(1, shown.value); // the stored language is the one shown
    }

    // ---- dialogs ----

    [Fact]
    public void QueuedDialogsOpenInTurnAndReturnTheChosenResult()
    {
        // No menu is built in this test, so default settings are loaded directly before the dialog
        // template is added.
        GameParameters.InitDefault();
        AddDialogTemplate();
        List<DialogWindowResult> results = new List<DialogWindowResult>();
        // Both dialogs are queued, but only the first opens. The shared callback records each
        // chosen result in the order the dialogs close.
        DialogWindowManager.Queue("first", new[] { DialogWindowResult.YES, DialogWindowResult.NO }, null, true, results.Add);
        // The cast picks the overload that takes a result array. With null, the box offers the
        // single OK button that is clicked below.
        DialogWindowManager.Queue("second", (DialogWindowResult[])null, null, true, results.Add);
        Assert.Equal(1, DialogWindowManager.openDialogCount);
        Assert.Equal("first", DialogWindowManager.windows[0].text.text);

        ClickDialog("No");
        Engine.Step();
        Assert.Equal("second", DialogWindowManager.windows[0].text.text);
        ClickDialog("OK");
        Engine.Step();

        // The first box was closed with No and the second with OK, in that order.
        Assert.Equal(new[] { DialogWindowResult.NO, DialogWindowResult.OK }, results.ToArray());
        Assert.False(DialogWindowManager.isDialogWindowOpen);

        // A box that hides the other screens stays open under one that does not: they stay hidden until it closes.
        GameObject screen = Make<Canvas>("Screen").gameObject;
        DialogWindowManager.Open("hides", (DialogWindowResult[])null);
        DialogWindowManager.Open("over", (DialogWindowResult[])null, null, false);
        ClickDialog("OK");
        // The first OK closes the box opened with false. The screen stays hidden while the hiding
        // box is still open.
        Assert.False(screen.activeSelf);
        ClickDialog("OK");
        Assert.True(screen.activeSelf);
        Assert.Empty(Engine.ExceptionsLogged);
    }

    // ---- rate the game ----

    [Fact]
    public void RatePromptAfterAnInternetCheckOpensTheStorePage()
    {
        // The network is reported as reachable and level 1 as completed, with the rate prompt set
        // to follow level 1.
        Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        Exec("UPDATE Levels SET LevelCompleted = @p0 WHERE LevelID = @p1", 1, 1);
        PreviewLabs.PlayerPrefs.SetInt("ratePopUpLevel", 1);
        PreviewLabs.PlayerPrefs.SetInt("lastLevelUpPlayed", 9);
        HttpListener server = new HttpListener();
        // Random.Next's upper bound is exclusive, so the port falls between 20000 and 39999.
        int port = new System.Random().Next(20000, 40000);
        server.Prefixes.Add("http://localhost:" + port + "/");
        server.Start();
        // The callback answers "1.0" and never calls BeginGetContext again, so only the first
        // request to the server gets a reply.
        server.BeginGetContext(r => { HttpListenerContext c = server.EndGetContext(r); byte[] b = Encoding.ASCII.GetBytes("1.0"); c.Response.OutputStream.Write(b, 0, b.Length); c.Response.Close(); }, null);
        // The finally block closes the listener even when an assertion fails, which frees the
        // port.
        try
        {
            // A check that just succeeded (the update check at the start) is reused for 3 s.
            bool? online = null;
            Engine.Step();
            // The completion callback is replaced so the test can see the check's result.
            Singlet<InternetAvailability>.Instance.OnCheckComplete = ok => online = ok;
            Singlet<InternetAvailability>.Instance.CheckAvailability(true, "http://localhost:" + port + "/versionFile.txt");
            // Fails if no result arrives within 2 s or if the check reports being offline.
            Assert.True(Engine.RunUntil(() => online.HasValue, 2f) && online.Value);
            // Building the menu right after the check leaves it inside the 3 s reuse window
            // mentioned above, so the prompt opens within 1.5 s.
            BuildMenu(AddDialogTemplate);
            Engine.Run(1.5f);
            Assert.True(DialogWindowManager.isDialogWindowOpen);
            ClickDialog("Rate now");

            // Choosing "Rate now" should store ratedGame and open the store page.
            Assert.True(PreviewLabs.PlayerPrefs.GetBool("ratedGame", false));
            Assert.Contains(Engine.OpenedURLs, u => u.StartsWith("market://details?id="));
            Assert.Empty(Engine.ExceptionsLogged);
        }
        finally { server.Close(); }
    }

    [Fact]
    public void BackFromALevelAfterManyReplaysWithoutRevivesSuggestsBuyingSome()
    {
        // Returning from a level after five replays with no revives should offer revives.
        PreviewLabs.PlayerPrefs.SetInt("toMenuFrom", (int)LoadMenuFrom.Level);
        PreviewLabs.PlayerPrefs.SetInt("levelReplayCount", 5);
        PreviewLabs.PlayerPrefs.SetInt("playerRevives", 0);
        PreviewLabs.PlayerPrefs.SetInt("ratePopUpLevel", 1); // the rate prompt waits for a level not yet completed
        // The rate prompt is held back by the setting above, so the open dialog can only be the
        // revive offer.
        BuildMenu(AddDialogTemplate);
        Engine.Run(1.5f);

        Assert.True(DialogWindowManager.isDialogWindowOpen);
        Assert.Equal("Get more revives?", DialogWindowManager.windows[0].text.text);
        Assert.Empty(Engine.ExceptionsLogged);
    }

    // ---- character level-up ----

    [Fact]
    public void LevelUpRunsWhenItsDisplayEnds()
    {
        // Level 1 is completed, so the menu should start a character level-up. Its state is
        // checked before and after the display runs.
        Exec("UPDATE Levels SET LevelCompleted = @p0 WHERE LevelID = @p1", 1, 1);
        GameObject levelUp = null;
        BuildMenu(() =>
        {
            AddCharacters();
            Make<MenuCharacterManager>("Characters").spotLight = new GameObject("Spot");
            levelUp = new GameObject("LevelUp");
            // LevelUp starts inactive, so its components do nothing until the test shows it. This
            // is the way the animation would reveal it.
            levelUp.SetActive(false);
            levelUp.AddComponent<VisibilityToggler>().targets = new[] { new GameObject("Badge") };
            levelUp.AddComponent<CharacterLevelUp>();
        });
        Assert.True(state.levelingUp);
        Assert.False(menu.mainMenu.activeSelf); // "LevelUpCharacter" posted once the character spawned

        // It is shown, hidden and shown again before 2.5 s pass. The expected character level is
        // 2, not 3: one level-up despite two showings.
        levelUp.SetActive(true); // the level-up animation shows it
        levelUp.SetActive(false);
        levelUp.SetActive(true); // shown again before its end: still one level
        Engine.Run(2.5f);

        Assert.False(state.levelingUp);
        Assert.Equal(2, PreviewLabs.PlayerPrefs.GetInt("characterLevel"));
        Assert.Equal(2, PreviewLabs.PlayerPrefs.GetInt("lastLevelUpPlayed"));
        Assert.True(menu.mainMenu.activeSelf);
        Assert.Empty(Engine.ExceptionsLogged);
    }

    // ---- tips and version ----

    [Fact]
    public void TipAndVersionDisplaysShowTheirData()
    {
        // Each display gets its Text after the display component itself, on the same object.
        Text tip = null, version = null;
        BuildMenu(() => { tip = Make<TipManager>("Tip").gameObject.AddComponent<Text>(); version = Make<AppVersionDisplay>("Version").gameObject.AddComponent<Text>(); });

        Assert.Equal("Swipe up to jump.", tip.text); // the only tip for a new player
        Assert.Equal(1, PreviewLabs.PlayerPrefs.GetInt("lastTipID"));
        // A second tip display made after the first must not repeat tip 1. Its preset "stale" text
        // shows that it really wrote an empty string.
        Text next = Make<TipManager>("NextTip").gameObject.AddComponent<Text>();
        next.text = "stale";
        Engine.Step();
        Assert.Equal("", next.text); // the last tip is not repeated, the other is for later levels
        // The version text starts with the build label and ends with the data version.
        Assert.EndsWith("Data: 1.0.0", version.text);
        Assert.StartsWith("Build: ", version.text);
        Assert.Empty(Engine.ExceptionsLogged);
    }

    // ---- the rules they rest on ----

    [Fact]
    public void LocalizedTextKeepsItsOwnTextWhenTheKeyIsMissing()
    {
        // Loads zh-Hans strings without building a menu, so LocalizedString can be checked on its
        // own.
        GameParameters.InitDefault();
        PreviewLabs.PlayerPrefs.SetString("systemLanguage", "zh-Hans");
        GameStrings.Refresh();
        Text known = Make<Text>("Known"), unknown = Make<Text>("Unknown");
        unknown.text = "as designed";
        // Both objects are deactivated before the component is added, so it only acts once its key
        // is set and the objects are activated again.
        known.gameObject.SetActive(false);
        unknown.gameObject.SetActive(false);
        known.gameObject.AddComponent<LocalizedString>().key = "OK";
        unknown.gameObject.AddComponent<LocalizedString>().key = "NO-SUCH-KEY";
        known.gameObject.SetActive(true);
        unknown.gameObject.SetActive(true);
        Assert.Equal("确定", known.text);
        // The missing key leaves the Text's own content in place instead of clearing it.
        Assert.Equal("as designed", unknown.text);
    }
}
