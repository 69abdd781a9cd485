/*
 * Tests the end of a level and the rules of a run by building the level scene in code. Default
 * settings are loaded and the level scene is registered for every test. A test that needs extra
 * objects, such as the results window, end triggers, objective meters or builder settings,
 * replaces the Level.Scene builder and then calls Level.StartRunning. Events are fed as trigger
 * messages, notifications and swipe gestures while the engine is stepped. GameState, the database
 * through Scalar, and PlayerPrefs are then checked.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The end of a level (objectives met, next level, stats saved) and the run's rules.</summary>
public class LevelEndAndRulesTests : GameTest
{
    public LevelEndAndRulesTests()
    {
        // The base constructor clears the loaded settings, so defaults are loaded again here
        // before anything reads them.
        GameParameters.InitDefault();
        Level.AddScene();
    }

    /// <summary>The results screen's objectives window under GameUIManager's endMenu: its item template and score.</summary>
    static ObjectivesWindow BuildResults()
    {
        // Needs the GameUIManager that Level.Build creates. The window is placed under its
        // endMenu, so it is shown when that menu is.
        GameObject end = Object.FindObjectOfType<GameUIManager>().endMenu;
        ObjectivesWindow window = Level.UI("objectives", end).AddComponent<ObjectivesWindow>();
        window.windowType = ObjectiveWindowType.EndWindow;
        GameObject item = new GameObject("item", typeof(RectTransform));
        item.transform.SetParent(Level.UI("list", window.gameObject).transform, false);
        UIObjectiveItem objective = item.AddComponent<UIObjectiveItem>();
        objective.label = Level.UI("label", item).AddComponent<Text>();
        objective.objectiveIcon = Level.UI("icon", item).AddComponent<Image>();
        objective.emptyIcon = Level.UI("empty", item).AddComponent<Image>();
        objective.completeIcon = Level.UI("complete", item).AddComponent<Image>();
        // The item built here is the template the window copies for each objective.
        window.objectiveItem = item.GetComponent<RectTransform>();
        GameObject score = Level.UI("score", window.gameObject);
        score.AddComponent<Text>();
        score.AddComponent<ScoreDisplay>();
        // The score text carries a ScoreDisplay and a PlayStatDisplay that reads the "score" stat.
        window.score = score.AddComponent<PlayStatDisplay>();
        window.score.stat = "score";
        return window;
    }

    static void Enter(Component trigger)
    {
        // Sends the trigger its enter message with the runner's CharacterController, as if the
        // runner had run into it.
        trigger.SendMessage("OnTriggerEnter", Level.Motor.GetComponent<CharacterController>());
    }

    /// <summary>
    /// These fields are set by the scene builder each time it runs, so they hold that build's
    /// objects.
    /// </summary>
    ObjectivesWindow results;
    ElevatePlayerTrigger elevate;
    CompleteLevelTrigger complete;

    /// <summary>The level with its results screen and the two triggers that end it.</summary>
    void BuildLevelEnd()
    {
        // The builder creates the level, the results window, and the two triggers that end the
        // run.
        Engine.SceneBuilders[Level.Scene] = () =>
        {
            Level.Build();
            results = BuildResults();
            complete = new GameObject("complete").AddComponent<CompleteLevelTrigger>();
            elevate = new GameObject("elevate").AddComponent<ElevatePlayerTrigger>();
            // GetField without binding flags finds only public instance fields. Each of the three
            // effect fields gets its own child object.
            foreach (string fx in new[] { "elevateFX", "starSpreadFX", "booster" }) typeof(ElevatePlayerTrigger).GetField(fx).SetValue(elevate, Level.UI(fx, elevate.gameObject));
            elevate.elevateLightFX = Level.UI("light", elevate.gameObject).AddComponent<ParticleSystem>();
            elevate.starDustFX = Level.UI("dust", elevate.gameObject).AddComponent<ParticleSystem>();
            elevate.finalDestination = Level.UI("top", elevate.gameObject).transform;
            // The main camera gets a child "sky" object with a MeshRenderer.
            Level.Child(GameObject.FindGameObjectWithTag("MainCamera"), "sky").AddComponent<MeshRenderer>();
        };
    }

    [Fact]
    public void TheEndWindowMarksTheObjectivesMetUnlocksTheNextLevelAndSavesTheStats()
    {
        BuildLevelEnd();
        Level.StartRunning();
        GameState state = Level.State;
        Engine.Run(1f);
        // With 120 stars, objective 1 (stars ≥ 100) is met and objective 2 (distance ≥ 500) is
        // not.
        for (int i = 0; i < 120; i++) state.AddStar(); // as each star touched adds one: 'stars >= 100' is met, 'distance >= 500' not
        // The score is read before the end, so the 2000 bonus can be checked as a difference: a
        // score S before should be S + 2000 after.
        int score = state.playStats.score;

        // Entering the completion trigger and then the elevate trigger ends the run. Results must
        // then appear within 10 s.
        Enter(complete);
        Enter(elevate);
        Assert.False(Level.Motor.state.running);
        Assert.True(Engine.RunUntil(() => results.gameObject.activeInHierarchy, 10f), "no results");
        Assert.False(state.gameStarted);
        Assert.Equal(1, (int)state.levelCompleted);
        Assert.Equal((int)LoadMenuFrom.Level, PreviewLabs.PlayerPrefs.GetInt("toMenuFrom", 0));
        // Two seconds let the results window finish, so the database, bonus and item colours can
        // be checked.
        Engine.Run(2f);

        Assert.Equal(1, Scalar("SELECT ObjectiveComplete FROM LevelObjectives WHERE ObjectiveID = @p0", 1));
        Assert.Equal(0, Scalar("SELECT ObjectiveComplete FROM LevelObjectives WHERE ObjectiveID = @p0", 2));
        Assert.Equal(1, (int)state.playStats.objectivesCompleted);
        Assert.Equal(2000, (int)state.playStats.bonusScore);
        Assert.Equal(score + 2000, (int)state.playStats.score);
        UIObjectiveItem[] items = results.GetComponentsInChildren<UIObjectiveItem>();
        Assert.Equal(new[] { "Collect 100 stars", "Run 500 m" }, System.Array.ConvertAll(items, t => t.label.text));
        // Only the objective met in this run is lit; the unmet one stays white.
        Assert.Equal(new Color(1.0f, 0.8f, 0.4f, 1.0f), items[0].label.color); // lit as just completed
        Assert.Equal(Color.white, items[1].label.color);

        // Saved: the database reopens as written (its hash kept), and the map's next playable level is level 2.
        SqlUtils.CloseDB();
        SqlUtils.OpenDB();
        Assert.Equal(1, Scalar("SELECT LevelCompleted FROM Levels WHERE LevelID = @p0", 1));
        Assert.Equal(1, Scalar("SELECT ObjectiveComplete FROM LevelObjectives WHERE ObjectiveID = @p0", 1));
        Assert.Equal(2, Scalar("SELECT LevelID FROM Levels WHERE LevelActive = @p0 AND LevelCompleted = @p1 ORDER BY LevelID LIMIT 1", 1, 0));
        Assert.Equal(1, state.GetHighestLevelCompletedID());
        Assert.Equal(1, PreviewLabs.PlayerPrefs.GetInt("lastCompletedLevelID", 0));
        Assert.Equal(1, PreviewLabs.PlayerPrefs.GetInt("levelCompleted", 0));

        // The run's stats: the last run, the best and the lifetime ones, and the banked score with the bonus.
        PlayStats last = PlayerPrefsSerializer.Load<PlayStats>("lastPlayStats");
        Assert.Equal(120, last.stars);
        Assert.Equal(1, last.objectivesCompleted);
        Assert.Equal(score + 2000, last.score);
        Assert.Equal(120, PlayerPrefsSerializer.Load<PlayStats>("bestPlayStats").stars);
        // Lifetime stats add the run at each save (the results window's and GameState's), so only the kept values are checked.
        PlayerStats life = PlayerPrefsSerializer.Load<PlayerStats>("lifePlayStats");
        Assert.Equal(1, life.lastLevelPlayed);
        Assert.Equal(score + 2000, life.score);
        Assert.Equal(score + 2000, PreviewLabs.PlayerPrefs.GetInt("score", 0));
        Assert.Equal(120, PreviewLabs.PlayerPrefs.GetInt("stars", 0));
        Assert.Empty(Engine.ExceptionsLogged);
    }

    [Fact]
    public void AReplayRightAfterTheResultsCountsTheObjectivesMetOnlyOnce()
    {
        // Replay is called as soon as the results appear, before their animation runs. Objective 1
        // must already be stored as met by then.
        BuildLevelEnd();
        Level.StartRunning();
        GameState state = Level.State;
        for (int i = 0; i < 120; i++) state.AddStar(); // 'stars >= 100' met
        Enter(complete);
        Enter(elevate);
        Assert.True(Engine.RunUntil(() => results.gameObject.activeInHierarchy, 10f), "no results");
        Object.FindObjectOfType<GameUIManager>().Replay(); // before the results' animation has run
        Assert.Equal(1, Scalar("SELECT ObjectiveComplete FROM LevelObjectives WHERE ObjectiveID = @p0", 1));

        // After the second ending, the run reports no objectives met and no bonus, so objective 1
        // is not counted twice.
        Level.StartRunning(false);
        Enter(complete);
        Enter(elevate);
        Assert.True(Engine.RunUntil(() => results.gameObject.activeInHierarchy, 10f), "no results after the replay");
        Engine.Run(2f);
        Assert.Equal(0, (int)state.playStats.objectivesCompleted);
        Assert.Equal(0, (int)state.playStats.bonusScore);
        Assert.Empty(Engine.ExceptionsLogged);
    }

    [Fact]
    public void EachReviveOfARunCostsTheNextTier()
    {
        // Five deaths, each revived through the OnRespawn notification. The runner must not be
        // dead after each revive.
        Level.StartRunning();
        GameState state = Level.State;
        List<int> costs = new List<int>();
        for (int i = 0; i < 5; i++)
        {
            Level.Motor.PlayerDead("test");
            Engine.Run(1.5f);
            // The cost is read after the death and before the revive, so each entry is the price
            // of that revive: 1 for the first, 15 for the fifth.
            costs.Add(state.GetRevivesNeeded());
            NotificationCenter.DefaultCenter.PostNotification(null, "OnRespawn");
            Engine.Run(0.5f);
            Assert.False(Level.Motor.state.dead);
        }
        Assert.Equal(new[] { 1, 2, 5, 10, 15 }, costs);
        // Five revives were used, so the sixth is next; the free-revive case then prices it one
        // tier lower.
        Assert.Equal(5, (int)state.playStats.revives);
        // A runner whose first revive is free is a tier behind: the sixth costs 15, not 20.
        Level.Motor.skipsFirstRevive = true;
        Assert.Equal(15, state.GetRevivesNeeded());
        Assert.Empty(Engine.ExceptionsLogged);
    }

    /// <summary>An objective meter as the in-game objectives show one: a condition on stars and its icons.</summary>
    static UIObjectiveMeter Meter(string operand, int value)
    {
        GameObject go = new GameObject(operand);
        go.SetActive(false);
        UIObjectiveMeter meter = go.AddComponent<UIObjectiveMeter>();
        meter.animateThreshold = false;
        meter.emptyIcon = Level.UI("empty", go);
        meter.fullIcon = Level.UI("full", go);
        meter.completeIcon = Level.UI("complete", go);
        meter.failedIcon = Level.UI("failed", go);
        foreach (GameObject icon in new[] { meter.emptyIcon, meter.fullIcon, meter.completeIcon, meter.failedIcon }) icon.AddComponent<Image>();
        meter.objectives.Add(new ObjectiveMeterStat { statName = "stars", operand = operand, theVal = value });
        go.SetActive(true);
        return meter;
    }

    static string Shown(UIObjectiveMeter meter)
    {
        // "complete" is checked before "failed"; a meter showing neither counts as "open".
        return meter.completeIcon.activeSelf ? "complete" : meter.failedIcon.activeSelf ? "failed" : "open";
    }

    [Fact]
    public void ObjectiveConditionsCompareTheRunsStatsByEachOperand()
    {
        // Six meters compare stars with 5 using each operand. At 3 stars, GE, GT and EQ are still
        // open, while NE, LE and LT are met.
        string[] operands = { "GE", "GT", "EQ", "NE", "LE", "LT" };
        UIObjectiveMeter[] meters = new UIObjectiveMeter[operands.Length];
        Engine.SceneBuilders[Level.Scene] = () =>
        {
            Level.Build();
            for (int i = 0; i < operands.Length; i++) meters[i] = Meter(operands[i], 5);
        };
        Level.StartRunning(); // "OnStartRunning" starts the meters
        GameState state = Level.State;
        state.AddStar(3);
        Engine.Run(0.5f);
        Assert.Equal(new[] { "open", "open", "open", "complete", "complete", "complete" }, System.Array.ConvertAll(meters, Shown));
        state.AddStar(4); // 7 stars: past the target
        Engine.Run(0.5f);
        // At 7 stars, EQ fails. LE and LT still show complete, which means a meter keeps the
        // complete state it showed earlier.
        Assert.Equal(new[] { "complete", "complete", "failed", "complete", "complete", "complete" }, System.Array.ConvertAll(meters, Shown));

        // The results window's check: each operand against 7 stars and a float stat (distance).
        Assert.Equal(new[] { true, true, false, true, false, false }, System.Array.ConvertAll(operands, o => state.IsObjectiveNowComplete("stars", o, 5)));
        Assert.True(state.IsObjectiveNowComplete("stars", "EQ", 7));
        Assert.False(state.IsObjectiveNowComplete("stars", ">=", 5)); // an operand the code does not know is never met
        // 499.9 misses GE 500 but meets LT 500, so float stats are compared without rounding.
        state.playStats.distance = 499.9f;
        Assert.False(state.IsObjectiveNowComplete("distance", "GE", 500));
        Assert.True(state.IsObjectiveNowComplete("distance", "LT", 500));
        Assert.Empty(Engine.ExceptionsLogged);
    }

    [Fact]
    public void ModulesFollowTheObstacleRatioAndEndWithTheFinalModule()
    {
        // The builder settings are read from the locals when the scene is built. The closure sees
        // every's current value, so setting it to 3 changes the second build.
        List<string> loaded = new List<string>();
        int every = 0;
        Engine.SceneBuilders[Level.Scene] = () =>
        {
            Level.Build();
            LevelBuilder builder = Object.FindObjectOfType<LevelBuilder>();
            builder.obstacleRatio = 0f;
            builder.totalModules = 6;
            builder.forceObstacleEveryNth = every;
            // "(Clone)" is stripped so the module names can be compared with their prefab names.
            builder.OnModuleLoaded += m => loaded.Add(m.name.Replace("(Clone)", ""));
        };
        // Ratio 0: road only, then the final module; nothing loads after it.
        Level.StartRunning();
        Assert.True(Engine.RunUntil(() => Level.Builder.doneLoading, 30f), "the final module was not loaded");
        Engine.Run(2f);
        Assert.Equal(new[] { "road", "road", "road", "road", "road", "road", "final" }, loaded);
        // Seven modules, six plus the final one, at 10 units each give 70.
        Assert.Equal(7 * 10f, Level.Builder.trackLength);

        // Every third module forced to an obstacle, ratio 0 or not.
        loaded.Clear();
        every = 3;
        Level.StartRunning();
        Assert.True(Engine.RunUntil(() => Level.Builder.doneLoading, 30f), "the final module was not loaded");
        // Counting from 1, modules 3 and 6 are forced to be obstacles; the final module still
        // comes last.
        Assert.Equal(new[] { "road", "road", "obstacle", "road", "road", "obstacle", "final" }, loaded);
        Assert.Empty(Engine.ExceptionsLogged);
    }

    static void Swipe(float x)
    {
        // A horizontal swipe of x pixels with a small vertical part; a negative x moves left. The
        // half second that follows lets the lane change finish.
        Object.FindObjectOfType<GameInputHandler>().swipeGesture.PerformSwipe(new Vector2(x, 10), new Vector2(300, 300));
        Engine.Run(0.5f);
    }

    [Fact]
    public void SwipesPastTheOuterLanesLeaveTheRunnerInThem()
    {
        Level.StartRunning();
        Engine.Run(1f);
        CharacterMotor motor = Level.Motor;
        Swipe(-200);
        float left = motor.transform.position.x;
        Swipe(-200);
        Swipe(-200);
        Assert.Equal(-1, motor.currentLane);
        Assert.Equal(left, motor.transform.position.x, 2);
        Swipe(200);
        Assert.Equal(0, motor.currentLane);
        Swipe(200);
        Swipe(200);
        Swipe(200);
        Assert.Equal(1, motor.currentLane);
        Assert.Equal(-left, motor.transform.position.x, 2);
        Assert.True(left < -0.5f, "the runner did not move to the left lane");
        Assert.Empty(Engine.ExceptionsLogged);
    }

    [Fact]
    public void AStarStreakEndsAfterAMissAndOnlyTenOrMoreCountAsTheHighest()
    {
        // The streak counters are static, so they are reset to start as a fresh game.
        PickupItemManager.streak = 0;
        PickupItemManager.lastPickupTime = 0f; // as in a fresh game: the counters are static
        Level.StartRunning();
        GameState state = Level.State;
        // A star prefab with no item transforms. Each copy is collected by sending it the runner's
        // trigger message.
        PickupItem star = Engine.BuildPrefab(() =>
        {
            GameObject g = new GameObject("star");
            g.AddComponent<PickupItem>().items = new Transform[0];
            return g;
        }).GetComponent<PickupItem>();
        System.Func<int, int> streak = n =>
        {
            for (int i = 0; i < n; i++) Object.Instantiate(star).SendMessage("OnTriggerEnter", Level.Motor.GetComponent<CharacterController>());
            int count = PickupItemManager.streak;
            // 0.7 s with no star pickup must end the streak.
            Engine.Run(0.7f); // the next star missed: the streak ends
            Assert.Equal(0, PickupItemManager.streak);
            return count;
        };
        Assert.Equal(9, streak(9));
        Assert.Equal(0, (int)state.playStats.highestStreak); // below the minimum: no bonus, not recorded
        Assert.Equal(11, streak(11));
        Assert.Equal(11, (int)state.playStats.highestStreak);
        int score = state.playStats.score;
        Assert.Equal(10, streak(10)); // the minimum scores its bonus but does not lower the highest
        Assert.Equal(11, (int)state.playStats.highestStreak);
        Assert.True(state.playStats.score >= score + 20, "no bonus for a streak of 10");
        // 9 plus 11 plus 10 stars collected gives 30.
        Assert.Equal(30, (int)state.playStats.stars);
        Engine.Run(1f);
        // The streak message, shown twice, moved its offset from the same place both times.
        Transform moved = System.Array.Find(Object.FindObjectsOfType<TextMesh>(), t => t.text == "+10").transform.parent;
        Assert.Equal(new Vector3(-0.5f, 1f, 0f), moved.localPosition);
        Assert.Empty(Engine.ExceptionsLogged);
    }
}
