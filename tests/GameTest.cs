using System;
using System.IO;
using System.Reflection;
using Mono.Data.Sqlite;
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
        // A fresh start has no settings loaded yet.
        typeof(GameParameters).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        DialogWindowManager.windows.Clear();
        DialogWindowManager.queuedWindows.Clear();
        DialogWindowManager.otherCavasesHidden = false;
    }

    /// <summary>New SQL on the player's database as earlier play would have left it, values as parameters; the
    /// kept hash follows the change, as the game rehashes after its own writes.</summary>
    protected internal static void Exec(string sql, params object[] values)
    {
        Command(sql, values, cmd => { SqlUtils.CloseDB(); return cmd.ExecuteNonQuery(); });
        SQLite.SaveDBHash(DbFile);
    }

    /// <summary>A number read from the player's database, values as parameters.</summary>
    protected internal static int Scalar(string sql, params object[] values)
    {
        return Convert.ToInt32(Command(sql, values, cmd => cmd.ExecuteScalar()));
    }

    static T Command<T>(string sql, object[] values, Func<SqliteCommand, T> run)
    {
        if (!GameParameters.hasInstance) GameParameters.InitDefault();
        SqlUtils.OpenDB();
        using (SqliteConnection c = new SqliteConnection("URI=file:" + DbFile))
        {
            c.Open();
            using (SqliteCommand cmd = c.CreateCommand())
            {
                cmd.CommandText = sql;
                for (int i = 0; i < values.Length; i++) cmd.Parameters.AddWithValue("@p" + i, values[i]);
                return run(cmd);
            }
        }
    }

    protected static string DbFile { get { return Path.Combine(Application.persistentDataPath, GameParameters.Instance.dbName); } }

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
