using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using GoogleMobileAds.Api;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using PlayerPrefs = PreviewLabs.PlayerPrefs;

/// <summary>Game services, saves, ads, Facebook, push, content updates, capture, Twitter.</summary>
public class ServicesTests : GameTest
{
    // The menu scene's GameState (mainMenuActive is set in the scene before it wakes).
    static GameState MenuGameState(bool online = false)
    {
        // Offline, the menu's internet check calls no address; online, it reuses a check just made.
        if (!online) Application.internetReachability = NetworkReachability.NotReachable;
        // The object starts inactive so that AddComponent defers Awake until SetActive(true),
        // after the flag is set; built active, Awake would run with mainMenuActive still false.
        GameObject go = new GameObject("GameState");
        go.SetActive(false);
        GameState state = go.AddComponent<GameState>();
        state.mainMenuActive = true;
        go.SetActive(true);
        // One frame lets Start run, so the returned state has finished its own setup.
        Engine.Step();
        return state;
    }

    /// <summary>
    /// Tests invoke onClick directly, which calls the listener at once without any input
    /// simulation.
    /// </summary>
    static Button NewButton(string name, UnityEngine.Events.UnityAction action)
    {
        Button b = new GameObject(name).AddComponent<Button>();
        b.onClick.AddListener(action);
        return b;
    }

    // The "UI/DialogWindow" prefab as the scene holds it: a canvas, a text, an image in a frame and a template button.
    internal static void DialogPrefab()
    {
        // Emptying both static lists keeps dialogs left by an earlier test from being what
        // windows[0] finds here.
        DialogWindowManager.windows.Clear();
        DialogWindowManager.queuedWindows.Clear();
        GameObject root = new GameObject("DialogWindow");
        root.AddComponent<Canvas>();
        DialogWindow win = root.AddComponent<DialogWindow>();
        win.text = new GameObject("Text").AddComponent<Text>();
        win.text.transform.SetParent(root.transform);
        // The image sits inside a frame object rather than directly under the root, matching the
        // prefab's hierarchy.
        GameObject frame = new GameObject("Frame");
        frame.transform.SetParent(root.transform);
        win.image = new GameObject("Image").AddComponent<Image>();
        win.image.transform.SetParent(frame.transform);
        win.button = new GameObject("Button");
        win.button.AddComponent<Image>();
        win.button.AddComponent<Button>();
        // Click matches buttons by this child Text, so every copy of the template button needs its
        // label.
        new GameObject("Label").AddComponent<Text>().transform.SetParent(win.button.transform);
        win.button.transform.SetParent(root.transform);
        // The private static field is set by its name as a string; if the field is renamed,
        // GetField returns null and this line throws NullReferenceException.
        typeof(DialogWindowManager).GetField("windowTemplate", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, root);
    }

    /// <summary>
    /// Matches the label against the localized string for the enum name, e.g. DialogWindowResult.OK
    /// is compared with GameStrings.Get("OK"), so GameStrings must already be loaded. Only the
    /// first matching button is clicked.
    /// </summary>
    internal static void Click(DialogWindow win, DialogWindowResult result)
    {
        foreach (Button b in win.GetComponentsInChildren<Button>())
            if (b.GetComponentInChildren<Text>().text == GameStrings.Get(result.ToString())) { b.onClick.Invoke(); return; }
        throw new InvalidOperationException("no " + result + " button");
    }

    // A loopback static file server over a temp folder; its address is the update root (…/sc/).
    sealed class StaticServer : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        /// <summary>
        /// The "N" format gives 32 hex digits without hyphens, so each server gets its own temp
        /// folder.
        /// </summary>
        readonly string folder = Path.Combine(Path.GetTempPath(), "sc-" + Guid.NewGuid().ToString("N"));
        public readonly string Root;

        public StaticServer(Dictionary<string, string> files)
        {
            // Binding to port 0 makes the OS pick a free port; the probe is stopped so
            // HttpListener can take that port below.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Root = "http://127.0.0.1:" + port + "/sc/";
            foreach (var f in files)
            {
                string path = Path.Combine(folder, f.Key);
                // Creates nested folders such as Android/v1.0 before their files are written.
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, f.Value.Replace("{root}", Root));
            }
            // The prefix covers the whole host rather than /sc/, so every request reaches Serve.
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            // A background thread does not keep the test process alive after the run.
            new Thread(Serve) { IsBackground = true }.Start();
        }

        void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                // GetContext throws once Dispose stops the listener; returning on that ends the
                // thread.
                try { ctx = listener.GetContext(); } catch (Exception) { return; }
                // Strips the "/sc/" prefix: "/sc/Android/versionFile.txt" maps to
                // "Android/versionFile.txt" under the temp folder.
                string path = Path.Combine(folder, ctx.Request.Url.AbsolutePath.Substring("/sc/".Length));
                // A missing file is answered with an empty body and status 404.
                byte[] body = File.Exists(path) ? File.ReadAllBytes(path) : new byte[0];
                ctx.Response.StatusCode = File.Exists(path) ? 200 : 404;
                ctx.Response.OutputStream.Write(body, 0, body.Length);
                ctx.Response.Close();
            }
        }

        public void Dispose()
        {
            // Stopping and closing the listener makes the blocked GetContext throw, which ends
            // Serve before the folder is deleted.
            listener.Stop();
            listener.Close();
            Directory.Delete(folder, true);
        }
    }

    // ---- 35. game services ----

    [Fact]
    public void SignInIsRefusedSoThePreloaderResumesTheSecondAskSaysSoAndRestoreTakesThePrefsBackup()
    {
        GameParameters.InitDefault();
        GameStrings.Refresh();
        DialogPrefab();
        // Marks level 1 completed, the state the menu expects from a returning player.
        Exec("UPDATE Levels SET LevelCompleted = @p0 WHERE LevelOrder = @p1", 1, 1);
        PlayerPrefs.SetInt("lastLevelUpPlayed", 99);   // no character level-up pending
        PreloaderObserver preloader = new GameObject("Preloader").AddComponent<PreloaderObserver>();
        using (StaticServer server = new StaticServer(new Dictionary<string, string> { { "Android/versionFile.txt", "1.0" } }))
        {
            // The update check has just found the content server, so the menu's internet check reuses that answer.
            Engine.Step();
            Singlet<InternetAvailability>.Instance.CheckAvailability(true, server.Root + "Android/versionFile.txt");
            MenuGameState(true);
            Engine.Run(4f);   // GameState signs in (silently) 3 s after the internet check
        }
        // The preloader is paused for the silent sign-in attempt and resumed after it is refused.
        Assert.Equal(new[] { "PausePreloader", "UnpausePreloader" }, preloader.heard);

        HelpUI help = HelpWindow();
        Button login = NewButton("Login", help.ToggleSignIntoGameServices);
        login.onClick.Invoke();   // refused: no dialog
        Assert.Empty(DialogWindowManager.windows);
        // The second attempt reports its failure in a dialog.
        login.onClick.Invoke();
        Assert.Equal("Could not sign in.", DialogWindowManager.windows[0].text.text);
        Click(DialogWindowManager.windows[0], DialogWindowResult.OK);

        Button restore = NewButton("Recover", help.RestoreGame);
        restore.onClick.Invoke();   // no backup: the player is asked to sign in
        Assert.Equal(string.Format(GameStrings.Get("MUSTBELOGGEDIN"), GameStrings.Get("GOOGLEPLAY")), DialogWindowManager.windows[0].text.text);
        Click(DialogWindowManager.windows[0], DialogWindowResult.OK);
        // Builds a prefs backup holding 750 stars, then zeroes the live value, so 750 can only
        // come back through the restore.
        PlayerPrefs.SetInt("stars", 750);
        PlayerPrefs.Flush();
        File.Copy(PlayerPrefs.FilePath, PlayerPrefs.BackupFilePath);
        PlayerPrefs.SetInt("stars", 0);
        restore.onClick.Invoke();

        Assert.Equal(750, PlayerPrefs.GetInt("stars"));
        // The restore uses up the backup, so none is left afterwards.
        Assert.False(PlayerPrefs.IsBackupAvailable());
        Assert.Empty(DialogWindowManager.windows);
        Assert.Empty(Engine.ExceptionsLogged);
    }

    public class PreloaderObserver : MonoBehaviour
    {
        public readonly List<string> heard = new List<string>();
        void Awake()
        {
            NotificationCenter.DefaultCenter.AddObserver(this, "PausePreloader");
            NotificationCenter.DefaultCenter.AddObserver(this, "UnpausePreloader");
        }
        void PausePreloader() { heard.Add("PausePreloader"); }
        void UnpausePreloader() { heard.Add("UnpausePreloader"); }
    }

    static HelpUI HelpWindow()
    {
        GameObject go = new GameObject("Help");
        go.SetActive(false);
        HelpUI help = go.AddComponent<HelpUI>();
        help.mainMenuScreen = new GameObject("Main");
        help.helpScreen = new GameObject("HelpScreen");
        help.creditScreen = new GameObject("Credits");
        help.languageScreen = new GameObject("Languages");
        help.loginLabel = new GameObject("LoginLabel").AddComponent<Text>();
        go.SetActive(true);
        Engine.Step();
        return help;
    }

    // ---- 36. cloud save and restore ----

    [Fact]
    public void SignedInAPurchaseIsSavedAWipeIsRestoredAndAHigherPastSaveIsOfferedAndRestored()
    {
        MenuScene scene = new MenuScene();
        Exec("UPDATE Levels SET LevelCompleted = @p0 WHERE LevelOrder <= @p1", 1, 2);   // past level 1 the menu opens the store
        PlayerPrefs.SetInt("lastLevelUpPlayed", 99);
        PlayerPrefs.SetInt("suggestUpgradeSkipsLeft", 9);   // upgrades were suggested lately
        PlayerPrefs.SetInt("score", 300);
        // Makes the next authentication succeed, so the silent sign-in at menu start signs the
        // player in.
        Social.TestSignsInNextAuthenticate = true;
        using (StaticServer server = new StaticServer(new Dictionary<string, string> { { "Android/versionFile.txt", "1.0" } }))
        {
            // Runs twice: once at first launch and once more after the wipe, to test the
            // start-time comparison with the cloud save.
            Action start = () =>
            {
                Singlet<InternetAvailability>.Instance.CheckAvailability(true, server.Root + "Android/versionFile.txt");
                scene.Build(DialogPrefab);
                Engine.Run(3f);   // GameState signs in (silently) 3 s after the internet check
            };
            Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            Engine.Step();   // a check is reused only once the clock is past 0
            start();
            Assert.True(Singlet<GameServices>.Instance.isAuthenticated);

            // Makes the next purchase succeed without payment UI.
            UnityEngine.Purchasing.StandardPurchasingModule.TestPaysNextPurchase = true;
            Singlet<Store>.Instance.BuyItem("stars_1000");   // the purchase saves the game
            // The save made by the purchase carries the score of 300 from prefs.
            Assert.Equal(300, Singlet<SavedGameManager>.Instance.info.score);

            // Wipes progress locally: stars to 0 and every level uncompleted.
            PlayerPrefs.SetInt("stars", 0);
            Exec("UPDATE Levels SET LevelCompleted = @p0", 0);
            NewButton("Recover", HelpWindow().RestoreGame).onClick.Invoke();
            Click(DialogWindowManager.windows[0], DialogWindowResult.YES);
            // The 1000 stars from the stars_1000 purchase come back with the restore.
            Assert.Equal(1000, PlayerPrefs.GetInt("stars"));
            // Levels 1 and 2, completed before the save, are completed again.
            Assert.Equal(2, Scalar("SELECT COUNT(*) FROM Levels WHERE LevelCompleted = @p0", 1));

            // With a local score of 0 the stored save's 300 is higher, which triggers the restore
            // prompt.
            PlayerPrefs.SetInt("score", 0);
            start();   // the next start offers the save with the higher score
            Assert.Equal(GameStrings.Get("CONFIRMFIRSTRESTORE"), DialogWindowManager.windows[0].text.text);
            Click(DialogWindowManager.windows[0], DialogWindowResult.YES);
        }
        // Confirming the start-time prompt restores the score of 300.
        Assert.Equal(300, PlayerPrefs.GetInt("score"));
        Assert.Empty(Engine.ExceptionsLogged);
    }

    // ---- 37. ads ----

    [Fact]
    public void AdsLoadNoFillSoTheRewardedVideoReportsFailedAd()
    {
        GameParameters.InitDefault();
        Exec("UPDATE Levels SET LevelCompleted = @p0 WHERE LevelOrder = @p1", 1, 1);
        AdsManager ads = Singlet<AdsManager>.Instance;
        UnityEngine.SceneManagement.SceneManager.LoadScene("Menu");   // AdsManager observes GameStateInited from a scene load on
        Engine.Step();
        GameState state = MenuGameState();
        // Posted is static, so it is set before the observer exists and catches the FailedAd
        // notification from this test.
        int failed = 0;
        FailedAdCounter.Posted = () => failed++;
        new GameObject("Observer").AddComponent<FailedAdCounter>();

        // Posting GameStateInited starts ad loading; with no fill it ends in exactly one FailedAd.
        NotificationCenter.DefaultCenter.PostNotification(state, "GameStateInited");

        Assert.Equal(1, failed);
        Assert.False(ads.readyToShowRewardsVideo);
        ads.ShowInterstitialAd(AdPlacement.Home);
        // With nothing loaded, asking for an interstitial shows none.
        Assert.False(ads.showingInterstitial);
        ads.ShowBannerAd();
        // The banner flag follows Show and Hide even though no ad was loaded.
        Assert.True(ads.isBannerShowing);
        ads.HideBannerAd();
        Assert.False(ads.isBannerShowing);
        Assert.Empty(Engine.ExceptionsLogged);
    }

    public class FailedAdCounter : MonoBehaviour
    {
        public static Action Posted;
        /// <summary>
        /// NotificationCenter reaches the observer through a method named after the notification,
        /// as FailedAd here and PausePreloader above.
        /// </summary>
        void Awake() { NotificationCenter.DefaultCenter.AddObserver(this, "FailedAd"); }
        void FailedAd() { Posted(); }
    }

    // ---- 38. Facebook ----

    [Fact]
    public void FacebookFriendsWindowLoginFailsSoNoConnectionShowsAndShareAndInviteGrantNothing()
    {
        GameParameters.InitDefault();
        // Offline, the friends window cannot log in and should show its no-connection panel.
        Application.internetReachability = NetworkReachability.NotReachable;
        PlayerPrefs.SetBool("useFacebook", true);
        GameState state = MenuGameState();
        GameObject go = new GameObject("Friends");
        go.SetActive(false);
        FBHighScores friends = go.AddComponent<FBHighScores>();
        // Sets each public field by name to its own fresh object, so each panel's activeSelf can
        // be checked on its own.
        foreach (string f in new[] { "joinScreen", "highScoreScreen", "highScoreContent", "noConnection", "joinButton", "loginButton" })
            typeof(FBHighScores).GetField(f).SetValue(friends, new GameObject(f));
        friends.parent = new GameObject("List").AddComponent<RectTransform>();
        // Activation runs the component's setup with all its fields already set.
        go.SetActive(true);
        Engine.Step();

        Assert.True(friends.noConnection.activeSelf);
        Assert.False(friends.highScoreScreen.activeSelf);
        // Share and Invite must leave this revive count unchanged.
        int revives = state.playerRevives;
        NewButton("Share", () => friends.OnFacebookButtonClicked()).onClick.Invoke();
        NewButton("Invite", friends.InviteFriend).onClick.Invoke();
        NewButton("Tweet", friends.PostOnTwitter).onClick.Invoke();

        Assert.Equal(revives, (int)state.playerRevives);
        // Only the tweet opens a URL; its text is form-encoded, spaces as '+'.
        Assert.StartsWith("http://twitter.com/intent/tweet?text=Playing+an+awesome+game", Assert.Single(Engine.OpenedURLs));
        Assert.Empty(Engine.ExceptionsLogged);
    }

    [Fact]
    public void FacebookRankAndFriendProgressNeverLoggedInFallBackToTheLoginButtonAndFetchNothing()
    {
        GameParameters.InitDefault();
        PlayerPrefs.SetBool("useFacebook", true);
        // Marks the Facebook star grant as already given.
        PlayerPrefs.SetBool("faceBookStarsGranted", true);
        GameObject rankObject = new GameObject("Rank"), progressObject = new GameObject("FriendProgress");
        rankObject.SetActive(false);
        progressObject.SetActive(false);
        FBRank rank = rankObject.AddComponent<FBRank>();
        foreach (string f in new[] { "joinButton", "loginButton", "rankLabel", "rankValue", "trophy" })
            typeof(FBRank).GetField(f).SetValue(rank, new GameObject(f));
        FBFriendProgress progress = progressObject.AddComponent<FBFriendProgress>();
        progress.friendGameObjectTemplate = new GameObject("bubble").transform;
        bool? fetched = null;
        // Records the fetch outcome; null afterwards means the callback never ran.
        progress.OnGetFriendProgressComplete = ok => fetched = ok;
        progressObject.SetActive(true);
        using (StaticServer server = new StaticServer(new Dictionary<string, string> { { "Android/versionFile.txt", "1.0" } }))
        {
            // The menu's internet check reuses a check just made, so the Facebook SDK initializes.
            Engine.Step();
            Singlet<InternetAvailability>.Instance.CheckAvailability(true, server.Root + "Android/versionFile.txt");
            MenuGameState(true);
            rankObject.SetActive(true);
            // While Facebook is initializing, the rank shows its value and hides the login button.
            Assert.True(rank.rankValue.activeSelf && !rank.loginButton.activeSelf);
            Engine.Run(4f);
        }

        Assert.False(PlayerPrefs.GetBool("useFacebook"));   // the login the rank asks for is refused
        // Turning the rank off and on again reruns its enable logic against the now-refused login.
        rankObject.SetActive(false);
        rankObject.SetActive(true);
        Assert.True(rank.loginButton.activeSelf && rank.rankLabel.activeSelf);
        Assert.False(rank.joinButton.activeSelf || rank.rankValue.activeSelf || rank.trophy.activeSelf);
        GameServices.Instance.SavePlayerGameData();   // not signed in: the progress fetch never starts
        Engine.Step();
        Assert.Null(fetched);
        Assert.Empty(progress.friendInfo);
        Assert.Empty(Engine.ExceptionsLogged);
    }

    // ---- 39. push notifications ----

    [Fact]
    public void PushPayloadKeysGrantRevivesAndStartAnUpdate()
    {
        GameParameters.InitDefault();
        Application.internetReachability = NetworkReachability.NotReachable;
        GameState state = MenuGameState();
        new GameObject("Push").AddComponent<PushNotificationManager>();
        Engine.Step();
        int revives = state.playerRevives;

        // A grantRevives key of "1" adds 50 revives: revives becomes revives + 50.
        Assert.True(OneSignal.TestReceiveNotification("Gift", new Dictionary<string, object> { { "grantRevives", "1" } }));
        Assert.Equal(revives + 50, (int)state.playerRevives);
        // A payload of null is accepted without error.
        Assert.True(OneSignal.TestReceiveNotification("Plain", null));
        Assert.True(OneSignal.TestOpenNotification("Gift", new Dictionary<string, object> { { "grantRevives", "1" } }, "open"));
        Assert.Equal(revives + 50, (int)state.playerRevives);   // opening acts on no key

        // The UpdateData key starts an update, whose internet check runs on the next frame.
        Assert.True(OneSignal.TestReceiveNotification("New data", new Dictionary<string, object> { { "UpdateData", "1" } }));
        Engine.Step();
        Assert.False(Singlet<UpdateManager>.Instance.isConnectedToInternet);   // the update ran its check: offline
        // Even offline, the update records the current app version as the last one seen.
        Assert.Equal("1.0", PlayerPrefs.GetString("lastAppVersion"));
        Assert.Empty(Engine.ExceptionsLogged);
    }

    [Fact]
    public void PushRateTheGameKeyOpensTheRatePromptOnTheMenuOrQueuesItOnceRated()
    {
        MenuScene scene = new MenuScene();
        // The version file sits at the root, not under Android/, since this server only answers
        // the check below.
        using (StaticServer server = new StaticServer(new Dictionary<string, string> { { "versionFile.txt", "1.0" } }))
        {
            Exec("UPDATE Levels SET LevelCompleted = @p0 WHERE LevelID = @p1", 1, 1);
            // Set to 9, as in the other tests, where a comment says this means no character
            // level-up is pending.
            PlayerPrefs.SetInt("lastLevelUpPlayed", 9);
            scene.Build(() => { DialogPrefab(); new GameObject("Push").AddComponent<PushNotificationManager>(); });
            // The rate prompt's internet check reuses a check made in the last 3 s, here on a loopback server.
            Engine.Run(3f);
            Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            bool? online = null;
            Singlet<InternetAvailability>.Instance.OnCheckComplete = ok => online = ok;
            Singlet<InternetAvailability>.Instance.CheckAvailability(true, server.Root + "versionFile.txt");
            // Waits up to 2 s of engine time for the check to report, and requires it to report
            // online.
            Assert.True(Engine.RunUntil(() => online.HasValue, 2f) && online.Value);
            Dictionary<string, object> rate = new Dictionary<string, object> { { "rateTheGame", "1" } };

            Assert.True(OneSignal.TestReceiveNotification("Rate us", rate));
            Assert.True(DialogWindowManager.isDialogWindowOpen);
            // Rate now records the game as rated and opens the store page.
            MenuScene.ClickDialog(GameStrings.Get("RATENOW"));
            Assert.True(PlayerPrefs.GetBool("ratedGame", false));
            Assert.Contains(Engine.OpenedURLs, u => u.StartsWith("market://details?id="));

            // Once the game is rated, the same push opens no dialog and stores a ratePopUpLevel of
            // 2 instead.
            Assert.True(OneSignal.TestReceiveNotification("Rate us", rate));
            Assert.False(DialogWindowManager.isDialogWindowOpen);
            Assert.Equal(2, PlayerPrefs.GetInt("ratePopUpLevel", 0));
            Assert.Empty(Engine.ExceptionsLogged);
        }
    }

    // ---- 40. content updates ----

    [Fact]
    public void UpdateFindsANewerAppPromptsAndAppliesTheListedSettingsAndDatabaseBundles()
    {
        // The server advertises 1.1 against this stored 1.0, so the update sees a newer app.
        PlayerPrefs.SetString("lastAppVersion", "1.0");
        using (StaticServer server = new StaticServer(new Dictionary<string, string> {
            { "Android/versionFile.txt", "1.1" },
            { "Android/updateList.txt", "VERSION >= 1.0\n{root}Android/v1.0/gameparameters 2 0\n{root}Android/v1.0/dbupdates 2 0\n{root}Android/v1.0/themes 3 0 10 false\n\nVERSION < 1.0\n{root}Android/v0.9/themes 9 0\n" },
            { "Android/v1.0/gameparameters", "--- GameParameters.json\n{ \"m_updateListUrlRoot\": \"{root}\", \"m_staminaRechargeTime\": 60 }\n" },
            { "Android/v1.0/dbupdates", "--- dbUpdates.txt\nVERSION:2\nUPDATE Levels SET LevelCompleted = 5 WHERE LevelOrder = 1;\n" },
            { "Android/v1.0/themes", "bundle" } }))
        {
            // Points the update at the server's Android folder, where it reads versionFile.txt and
            // updateList.txt.
            PlayerPrefs.SetString("updateListUrl", server.Root + "Android/");
            // Starts from scene 0 so the update runs as it does at launch.
            UnityEngine.SceneManagement.SceneManager.LoadScene(0);
            Engine.Step();
            DialogPrefab();   // built after the first scene loads, which clears what was built before it
            Assert.True(Engine.RunUntil(() => DialogWindowManager.windows.Count == 1, 5f), "no update prompt");
            Assert.Equal(GameStrings.Get("DOWNLOADUPDATE"), DialogWindowManager.windows[0].text.text);
            // Declining the app download must still let the content bundles apply and the game go
            // on to Intro, with no store URL opened.
            Click(DialogWindowManager.windows[0], DialogWindowResult.NO);
            Assert.True(Engine.RunUntil(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "Intro", 10f), "the game did not reach the Intro scene");
            // The themes bundle ends at version 3, from the "VERSION >= 1.0" block; the version-9
            // entry under "VERSION < 1.0" is not applied.
            Assert.True(Engine.RunUntil(() => UpdateManager.GetAssetBundleVersion("themes") == 3, 5f), "the themes bundle was not cached");
        }
        // Set by the gameparameters bundle's GameParameters.json.
        Assert.Equal(60f, GameParameters.Instance.staminaRechargeTime);
        // The dbUpdates block marked VERSION:2 ran and raised the database version to 2.
        Assert.Equal(2, Scalar("PRAGMA user_version"));
        Assert.Equal(5, Scalar("SELECT LevelCompleted FROM Levels WHERE LevelOrder = @p0", 1));
        Assert.Empty(Engine.OpenedURLs);
        Assert.Empty(Engine.ExceptionsLogged);
    }

    [Fact]
    public void DatabaseUpdateRunsOnlyTheVersionsAboveTheDatabasesAndAFailedOneRestoresTheBackup()
    {
        GameParameters.InitDefault();
        UpdateManager updater = Singlet<UpdateManager>.Instance;
        Engine.Step();
        // The database starts at version 1.
        Assert.Equal(1, Scalar("PRAGMA user_version"));

        // VERSION:1 is skipped because the database is already at 1, so no level becomes 9. In
        // VERSION:2 the values after '~' fill the placeholders: 5 and 1 give "LevelCompleted = 5
        // WHERE LevelOrder = 1".
        updater.UpdateDB("// levels\nVERSION:1\nUPDATE Levels SET LevelCompleted = 9;\nVERSION:2\nBEGIN;\nUPDATE Levels SET LevelCompleted = {0} WHERE LevelOrder = {1};~5~1\nCOMMIT;\n");
        Assert.Equal(2, Scalar("PRAGMA user_version"));
        Assert.Equal(5, Scalar("SELECT LevelCompleted FROM Levels WHERE LevelOrder = @p0", 1));
        // A maximum of 5 rather than 9 shows the VERSION:1 block did not run.
        Assert.Equal(5, Scalar("SELECT MAX(LevelCompleted) FROM Levels"));
        updater.UpdateDB("VERSION:2\nUPDATE Levels SET LevelCompleted = 7;\n");   // already applied
        Assert.Equal(5, Scalar("SELECT MAX(LevelCompleted) FROM Levels"));
        updater.UpdateDB("VERSION:3\nUPDATE Levels SET LevelCompleted = 8;\nUPDATE NoSuchTable SET x = 1;\n");   // a failed statement restores the backup
        Assert.Equal(2, Scalar("PRAGMA user_version"));
        // The VERSION:3 statement that set every level to 8 is rolled back along with the failed
        // one.
        Assert.Equal(5, Scalar("SELECT MAX(LevelCompleted) FROM Levels"));
    }

    [Fact]
    public void OfflineAfterAnAppUpdateTheLocalDatabaseUpdatesApply()
    {
        GameParameters.InitDefault();
        // Resets the version to 0 so the local updates have a block to apply.
        Exec("PRAGMA user_version = 0");
        Application.internetReachability = NetworkReachability.NotReachable;
        Singlet<UpdateManager>.Instance.StartUpdate();
        Engine.Step();

        // Without a network the bundled local updates still bring the database to version 1.
        Assert.Equal(1, Scalar("PRAGMA user_version"));
        Assert.Equal("1.0", PlayerPrefs.GetString("lastAppVersion"));
        Assert.Empty(Engine.ExceptionsLogged);
    }

    // ---- 41. screen capture backdrop ----

    [Fact]
    public void ADialogShowsABlurredCaptureBehindItUntilItCloses()
    {
        GameParameters.InitDefault();
        GameStrings.Refresh();
        // Both cameras carry the tags the scene gives them.
        GameObject ui = new GameObject("UICamera") { tag = "UICamera" };
        ui.AddComponent<Camera>();
        Camera main = new GameObject("Main") { tag = "MainCamera" }.AddComponent<Camera>();
        ScreenCapture capture = Singlet<ScreenCapture>.Instance;
        capture.blur = true;
        // The capture puts its blurred frame into this material's texture.
        capture.material = new Material();
        capture.SetCamera(main);
        DialogPrefab();

        DialogWindow win = DialogWindowManager.Open("Hello");

        Assert.True(capture.isShowing);
        Assert.NotNull(capture.material.mainTexture);
        // The main camera is turned off while the capture stands in for it behind the dialog, and
        // turned back on when the dialog closes.
        Assert.False(main.enabled);
        Click(win, DialogWindowResult.OK);
        Assert.False(capture.isShowing);
        Assert.True(main.enabled);

        Assert.Empty(Engine.ExceptionsLogged);
    }

    // ---- 42. Twitter ----

    [Fact]
    public void ATweetKeepsItsTextInOneValueAndAStoredTwitterTokenSignsIn()
    {
        MyTwitter.Share("Run & jump #1");
        // "Run & jump #1" becomes "Run+%26+jump+%231": '&' and '#' are escaped so they cannot end
        // the text value or start a fragment.
        Assert.Equal("http://twitter.com/intent/tweet?text=Run+%26+jump+%231", Assert.Single(Engine.OpenedURLs));

        // A stored screen name, token and secret let Authenticate sign in without any network
        // call.
        PlayerPrefs.SetString("TwitterUserScreenName", "runner");
        PlayerPrefs.SetString("TwitterUserToken", "t");
        PlayerPrefs.SetString("TwitterUserTokenSecret", "s");
        TwitterManager twitter = Singlet<TwitterManager>.Instance;
        twitter.Authenticate();
        Assert.True(twitter.isAuthenticated);
        Assert.Empty(Engine.ExceptionsLogged);
    }
}
