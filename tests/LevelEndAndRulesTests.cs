using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Area D3: the end of a level (job 27: objectives met, next level, stats saved) and the run's rules.</summary>
public class LevelEndAndRulesTests : GameTest
{
    public LevelEndAndRulesTests()
    {
        GameParameters.InitDefault();
        Level.AddScene();
    }

    /// <summary>The results screen's objectives window under GameUIManager's endMenu: its item template and score.</summary>
    static ObjectivesWindow BuildResults()
    {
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
        window.objectiveItem = item.GetComponent<RectTransform>();
        GameObject score = Level.UI("score", window.gameObject);
        score.AddComponent<Text>();
        score.AddComponent<ScoreDisplay>();
        window.score = score.AddComponent<PlayStatDisplay>();
        window.score.stat = "score";
        return window;
    }

    static void Enter(Component trigger)
    {
        trigger.SendMessage("OnTriggerEnter", Level.Motor.GetComponent<CharacterController>());
    }

    [Fact]
    public void TheEndWindowMarksTheObjectivesMetUnlocksTheNextLevelAndSavesTheStats()
    {
        ObjectivesWindow results = null;
        ElevatePlayerTrigger elevate = null;
        CompleteLevelTrigger complete = null;
        Engine.SceneBuilders[Level.Scene] = () =>
        {
            Level.Build();
            results = BuildResults();
            complete = new GameObject("complete").AddComponent<CompleteLevelTrigger>();
            elevate = new GameObject("elevate").AddComponent<ElevatePlayerTrigger>();
            foreach (string fx in new[] { "elevateFX", "starSpreadFX", "booster" }) typeof(ElevatePlayerTrigger).GetField(fx).SetValue(elevate, Level.UI(fx, elevate.gameObject));
            elevate.elevateLightFX = Level.UI("light", elevate.gameObject).AddComponent<ParticleSystem>();
            elevate.starDustFX = Level.UI("dust", elevate.gameObject).AddComponent<ParticleSystem>();
            elevate.finalDestination = Level.UI("top", elevate.gameObject).transform;
            Level.Child(GameObject.FindGameObjectWithTag("MainCamera"), "sky").AddComponent<MeshRenderer>();
        };
        Level.StartRunning();
        GameState state = Level.State;
        Engine.Run(1f);
        for (int i = 0; i < 120; i++) state.AddStar(); // as each star touched adds one: 'stars >= 100' is met, 'distance >= 500' not
        int score = state.playStats.score;

        Enter(complete);
        Enter(elevate);
        Assert.True(Engine.RunUntil(() => results.gameObject.activeInHierarchy, 10f), "no results");
        Engine.Run(2f);

        SQLite db = SqlUtils.OpenDB();
        Assert.Equal(1, db.ExecuteScalar("SELECT ObjectiveComplete FROM LevelObjectives WHERE ObjectiveID = 1"));
        Assert.Equal(0, db.ExecuteScalar("SELECT ObjectiveComplete FROM LevelObjectives WHERE ObjectiveID = 2"));
        Assert.Equal(1, (int)state.playStats.objectivesCompleted);
        Assert.Equal(2000, (int)state.playStats.bonusScore);
        Assert.Equal(score + 2000, (int)state.playStats.score);
        UIObjectiveItem[] items = results.GetComponentsInChildren<UIObjectiveItem>();
        Assert.Equal(new[] { "Collect 100 stars", "Run 500 m" }, System.Array.ConvertAll(items, t => t.label.text));
        Assert.Equal(new Color(1.0f, 0.8f, 0.4f, 1.0f), items[0].label.color); // lit as just completed
        Assert.Equal(Color.white, items[1].label.color);

        // Saved: the database reopens as written (its hash kept), and the map's next playable level is level 2.
        SqlUtils.CloseDB();
        db = SqlUtils.OpenDB();
        Assert.Equal(1, db.ExecuteScalar("SELECT ObjectiveComplete FROM LevelObjectives WHERE ObjectiveID = 1"));
        Assert.Equal(2, db.ExecuteScalar("SELECT LevelID FROM Levels WHERE LevelActive = 1 AND LevelCompleted = 0 ORDER BY LevelID LIMIT 1"));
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
        foreach (var e in Engine.ExceptionsLogged) System.Console.WriteLine(e);
        Assert.Empty(Engine.ExceptionsLogged);
    }
}
