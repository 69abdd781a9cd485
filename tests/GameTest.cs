using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts on a fresh engine and a fresh persistent data folder, so the database is copied anew and
/// the prefs start empty.
/// </summary>
public abstract class GameTest : IDisposable
{
    protected readonly string dataPath;

    protected GameTest()
    {
        SqlUtils.CloseDB();
        Engine.Reset();
        dataPath = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
        Environment.SetEnvironmentVariable("GAME_PERSISTENT_DATA_PATH", dataPath);
        Program.AddScenes();
    }

    /// <summary>Starts the game as player/ does and runs it until it has loaded the Intro scene.</summary>
    protected void StartGame()
    {
        SceneManager.LoadScene(0);
        Assert.True(Engine.RunUntil(() => SceneManager.GetActiveScene().name == "Intro", 30f), "the game did not reach the Intro scene");
    }

    public virtual void Dispose()
    {
        SqlUtils.CloseDB();
        Engine.Reset();
        try { Directory.Delete(dataPath, true); } catch (IOException) { }
    }
}
