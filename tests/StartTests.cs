/*
 * Tests the game's start-up path and the database and strings it relies on. The start is expected
 * to run offline, load English fonts, reach the Intro scene and create the database file. A first
 * open copies the shipped data.dat and stores its hash. A tampered copy is backed up and replaced,
 * and a missing shipped file leaves neither a file nor a hash. Strings follow the chosen language.
 */
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>The start, from IntroLoader to the Intro scene, and the database and strings it rests on.</summary>
public class StartTests : GameTest
{

    [Fact]
    public void StartGoesOfflineLoadsFontsAndTheIntro()
    {
        StartGame();

        Assert.False(Singlet<UpdateManager>.Instance.isConnectedToInternet);
        LanguageFont font = Singlet<GameFonts>.Instance.Get("screen");
        Assert.NotNull(font);
        Assert.Equal("en", font.language);
        Assert.Contains("Intro", Engine.LoadedScenes);
        Assert.True(File.Exists(DbFile));
        Assert.Empty(Engine.ExceptionsLogged);
    }

    [Fact]
    public void FirstRunCopiesTheDatabaseAndKeepsItsHash()
    {
        GameParameters.InitDefault();
        // Precondition: no database exists yet, so the open below is a first run.
        Assert.False(File.Exists(DbFile));

        SqlUtils.OpenDB();

        Assert.True(File.Exists(DbFile));
        Assert.Equal(File.ReadAllBytes(Path.Combine(Application.streamingAssetsPath, "data.dat")), File.ReadAllBytes(DbFile));
        Assert.NotEqual(string.Empty, PreviewLabs.PlayerPrefs.GetString("dbhash", string.Empty));
        // The stored hash must match the copied file, or later opens would treat it as altered.
        Assert.True(SQLite.IsHashSame(DbFile));
    }

    [Fact]
    public void AnAlteredDatabaseIsReplacedByACleanCopy()
    {
        GameParameters.InitDefault();
        SqlUtils.OpenDB();
        SqlUtils.CloseDB();
        // Appending text changes the file's bytes, so they no longer match the stored hash.
        File.AppendAllText(DbFile, "tampered");

        SqlUtils.OpenDB();

        // The altered file is kept beside the fresh copy with a .bak suffix.
        Assert.True(File.Exists(DbFile + ".bak"));
        Assert.Equal(File.ReadAllBytes(Path.Combine(Application.streamingAssetsPath, "data.dat")), File.ReadAllBytes(DbFile));
        // Querying the replaced file shows it is a readable database that still holds the en
        // language row.
        Assert.Equal(1, Scalar("SELECT COUNT(*) FROM Languages WHERE Code = @p0", "en"));
    }

    [Fact]
    public void AMissingShippedDatabaseLeavesNoFileAndNoHash()
    {
        GameParameters.InitDefault();
        string shipped = Path.Combine(Application.streamingAssetsPath, "data.dat");
        // The shipped file is moved aside and restored in finally so later tests still find it.
        File.Move(shipped, shipped + ".away");
        try
        {
            SqlUtils.OpenDB(); // logs "Database was not found" rather than throwing
            UpdateManager updater = new GameObject("UpdateManager").AddComponent<UpdateManager>();
            updater.UpdateDB("VERSION:2\nUPDATE Levels SET LevelCompleted = 1;\n");
            Assert.False(updater.isUpdatingDb); // nothing to update: no wait for it
        }
        finally
        {
            File.Move(shipped + ".away", shipped);
        }

        Assert.False(File.Exists(DbFile));
        Assert.Equal(string.Empty, PreviewLabs.PlayerPrefs.GetString("dbhash", string.Empty));
    }

    [Fact]
    public void StringsComeFromTheColumnOfTheChosenLanguage()
    {
        GameParameters.InitDefault();
        PreviewLabs.PlayerPrefs.SetString("systemLanguage", "zh-Hans");
        // Refresh is called after each language change so Get reads from the new language's
        // column.
        GameStrings.Refresh();
        Assert.Equal("确定", GameStrings.Get("OK"));

        PreviewLabs.PlayerPrefs.SetString("systemLanguage", "en");
        GameStrings.Refresh();
        Assert.Equal("OK", GameStrings.Get("OK"));
        // An unknown key yields an empty string rather than an exception.
        Assert.Equal(string.Empty, GameStrings.Get("NO-SUCH-KEY"));
    }
}
