/*
 * Manages AdMob banner, per-placement interstitial and rewarded video ads as one object that
 * persists across scenes. After each scene load it observes GameStateInited, whose handler caches
 * interstitials, creates a hidden banner and loads a rewarded video once the player has completed
 * a level. Showing an interstitial pauses the preloader. AdMob's close callback only raises a
 * flag, which Update picks up so that AdMobClosed resets the time scale, unpauses, drops the used
 * interstitial and loads a fresh one. Rewarded video outcomes are relayed as notifications, and
 * most gates also check the "showAds" preference and GameParameters switches.
 */
using System;
using System.Collections.Generic;
using GoogleMobileAds.Api;
using PreviewLabs;
using UnityEngine;
using UnityEngine.SceneManagement;

public class AdsManager : Singlet<AdsManager> {

    /// <summary>
    /// Placement of the interstitial shown most recently; AdMobClosed removes and reloads this
    /// placement's ad.
    /// </summary>
    private AdPlacement lastShownAdPlacement;
    private BannerView adMobBanner;
    /// <summary>
    /// One InterstitialAd per placement, holding at most Home and Replay entries as filled by
    /// InitAdMobInterstitial; an entry is replaced when it is not loaded and removed after being
    /// shown.
    /// </summary>
    private Dictionary<AdPlacement, InterstitialAd> adMobInterstitial = new Dictionary<AdPlacement, InterstitialAd> ();

    public bool mopubInterstitialReady { get; set; }
    public bool mopubVideoReady { get; set; }
    /// <summary>
    /// Set to 1 in Awake and not changed anywhere here; RecoverFromAd restores Time.timeScale to
    /// it.
    /// </summary>
    public float gameTimeScale { get; private set; }
    /// <summary>
    /// Raised by the AdMob close callback and cleared by AdMobClosed, which Update calls while the
    /// flag is set.
    /// </summary>
    public bool adMobInterstitialClosed { get; private set; }
    public bool showingInterstitial { get; private set; }
    public bool isBannerShowing { get; private set; }
    public System.Action OnInterstitialOpen;
    public System.Action OnInterstitialClose;

    #region events editor properties

    /// <summary>
    /// True when the AdMob rewarded video is loaded or when mopubVideoReady is set;
    /// ShowRewardVideoAd itself only shows the AdMob video.
    /// </summary>
    public bool readyToShowRewardsVideo {
        get {
            return RewardBasedVideoAd.Instance.IsLoaded () || mopubVideoReady;
        }
    }

    #endregion

    #region unity messages

    void Awake () {
        DontDestroyOnLoad (this.gameObject);
        gameTimeScale = 1f;

        // The notification name matches the OnReplay method below, which reloads the rewarded
        // video.
        NotificationCenter.DefaultCenter.AddObserver (this, "OnReplay");
    }

    void OnEnable () {
        // Each subscription here is removed in OnDisable, so a disabled instance gets no scene or
        // video callbacks.
        SceneManager.sceneLoaded += SceneManager_sceneLoaded;
        RewardBasedVideoAd.Instance.OnAdRewarded += HandleRewardBasedVideoRewarded;
        RewardBasedVideoAd.Instance.OnAdFailedToLoad += HandleRewardBasedVideoFailedToLoad;
        RewardBasedVideoAd.Instance.OnAdClosed += HandleRewardBasedVideoClosed;
    }

    // Update is called once per frame
    void Update () {

        // check adMob interstitial closed

        if (this.adMobInterstitialClosed)
            AdMobClosed ();
    }

    void OnDisable () {
        SceneManager.sceneLoaded -= SceneManager_sceneLoaded;
        RewardBasedVideoAd.Instance.OnAdRewarded -= HandleRewardBasedVideoRewarded;
        RewardBasedVideoAd.Instance.OnAdFailedToLoad -= HandleRewardBasedVideoFailedToLoad;
        RewardBasedVideoAd.Instance.OnAdClosed -= HandleRewardBasedVideoClosed;

        // Destroys the banner and every cached interstitial, then clears the dictionary so a later
        // enable starts with no entries.
        if (this.adMobBanner != null) {
            this.adMobBanner.Destroy ();
        }

        if (this.adMobInterstitial != null) {
            foreach (AdPlacement ap in adMobInterstitial.Keys) {
                this.adMobInterstitial [ap].Destroy ();
            }
            this.adMobInterstitial.Clear ();
        }
    }

    #endregion

    #region scene manager related

    void SceneManager_sceneLoaded (Scene arg0, LoadSceneMode arg1) {
        // The check avoids adding the same observer again on every scene load.
        if (!NotificationCenter.DefaultCenter.IsObserving (this, "GameStateInited")) {
            // register game manager inited
            NotificationCenter.DefaultCenter.AddObserver (this, "GameStateInited");
        }
    }

    #endregion

    #region init & caching

    /// <summary>
    /// Both requests mark SIMULATOR as a test device and add the keyword "game" and a black
    /// background extra; family mode also adds the family flag and child-directed tagging.
    /// </summary>
    AdRequest GetAdMobAdRequest () {
        AdRequest adRequest;
        if (GameParameters.Instance.adMobFamilyAdsOnly)
            adRequest = new AdRequest.Builder ().AddExtra ("is_designed_for_families", "true").TagForChildDirectedTreatment (true).AddTestDevice ("SIMULATOR").AddKeyword ("game").AddExtra ("color_bg", "000000").Build ();
        else
            adRequest = new AdRequest.Builder ().AddTestDevice ("SIMULATOR").AddKeyword ("game").AddExtra ("color_bg", "000000").Build ();
        return adRequest;
    }

    /// <summary>
    /// Order of work: interstitials first, then the banner if a level is completed, ads are on and
    /// AdMob is active, then the rewarded video.
    /// </summary>
    void GameStateInited () {
        LoadInterstitialAds ();

        if (Singlet<GameState>.Instance.highestCompletedLevelID > 0 && PreviewLabs.PlayerPrefs.GetBool ("showAds", true) && GameParameters.Instance.adMobActive)
            RequestAdMobBanner ();

        LoadRewardVideoAds ();
    }

    public void LoadRewardVideoAds () {
        // Nothing is cached before the first completed level, and a video that is already loaded
        // is not requested again.
        if (Singlet<GameState>.Instance.highestCompletedLevelID > 0) {
            if (Debug.isDebugBuild)
                Debug.Log ("Cache Video ads");

            
            if (GameParameters.Instance.adMobMediationActive && !RewardBasedVideoAd.Instance.IsLoaded ())
                RewardBasedVideoAd.Instance.LoadAd (this.GetAdMobAdRequest (), GameParameters.Instance.adMobRewardVideoAdUnit);
        }
    }

    /// <summary>
    /// Does nothing when mediation is off or no video is loaded; readyToShowRewardsVideo lets
    /// callers check first.
    /// </summary>
    public void ShowRewardVideoAd () {
        if (GameParameters.Instance.adMobMediationActive && RewardBasedVideoAd.Instance.IsLoaded ())
            RewardBasedVideoAd.Instance.Show ();
    }

    public void LoadInterstitialAds () {
        GameState gameState = Singlet<GameState>.Instance;

        // cache AdMob Interstitial

        if (Debug.isDebugBuild)
            Debug.Log ("highestCompletedLevelID: " + gameState.highestCompletedLevelID + " showAds: " + PreviewLabs.PlayerPrefs.GetBool ("showAds", true));

        // Example: with menuIntertitialStartAfterLevel 3 and replayIntertitialStartAfterLevel 5, a
        // highest completed level of 4 caches only the Home interstitial.
        if (gameState.highestCompletedLevelID > 0 && PreviewLabs.PlayerPrefs.GetBool ("showAds", true) && GameParameters.Instance.adMobActive) {
            if (Debug.isDebugBuild)
                Debug.Log ("Cache AdMob Interstital");

            if (gameState.highestCompletedLevelID >= GameParameters.Instance.menuIntertitialStartAfterLevel)
                InitAdMobInterstitial (AdPlacement.Home);

            if (gameState.highestCompletedLevelID >= GameParameters.Instance.replayIntertitialStartAfterLevel)
                InitAdMobInterstitial (AdPlacement.Replay);
        }
    }

    #endregion

    #region display implementation

    /// <summary>
    /// Only Home or Replay are shown, and only once the player has reached that placement's start
    /// level; the default None returns early.
    /// </summary>
    public void ShowInterstitialAd (AdPlacement adPlacement = AdPlacement.None) {
        if (Debug.isDebugBuild)
            Debug.Log ("SHOWADS: " + PreviewLabs.PlayerPrefs.GetBool ("showAds"));
        
        if (!PreviewLabs.PlayerPrefs.GetBool ("showAds", true))
            return;

        if (!(adPlacement == AdPlacement.Home && Singlet<GameState>.Instance.highestCompletedLevelID >= GameParameters.Instance.menuIntertitialStartAfterLevel
            || adPlacement == AdPlacement.Replay && Singlet<GameState>.Instance.highestCompletedLevelID >= GameParameters.Instance.replayIntertitialStartAfterLevel))
            return;

        // Pauses the preloader and records the placement so AdMobClosed can undo both; without a
        // loaded ad nothing is shown.
        if (GameParameters.Instance.adMobActive && this.adMobInterstitial.ContainsKey (adPlacement) && adMobInterstitial [adPlacement].IsLoaded ()) {

            NotificationCenter.DefaultCenter.PostNotification (this, "PausePreloader");

            if (Debug.isDebugBuild)
                Debug.Log ("Show AdMob Interstitial.");

            adMobInterstitial [adPlacement].Show ();
            this.lastShownAdPlacement = adPlacement;
            this.showingInterstitial = true;
        }            
        // This callback fires whenever the placement checks pass, whether or not an ad was loaded.
        if (OnInterstitialOpen != null) {
            OnInterstitialOpen ();
        }
    }

    public void ShowBannerAd () {
        // The banner must already exist from RequestAdMobBanner; otherwise this call has no
        // effect.
        if (PreviewLabs.PlayerPrefs.GetBool ("showAds", true) && Singlet<GameState>.Instance.highestCompletedLevelID >= GameParameters.Instance.replayBannerStartAfterLevel) {
            if (this.adMobBanner != null && GameParameters.Instance.adMobActive) {
                this.adMobBanner.Show ();
                this.isBannerShowing = true;
            }
        }
    }

    /// <summary>
    /// isBannerShowing is cleared even when there is no banner to hide.
    /// </summary>
    public void HideBannerAd () {
        if (this.adMobBanner != null && GameParameters.Instance.adMobActive)
            this.adMobBanner.Hide ();
        
        this.isBannerShowing = false;
    }

    /// <summary>
    /// Restores the time scale, clears the showing flag, unpauses the preloader and fires the close
    /// callback, but leaves the interstitial cache untouched.
    /// </summary>
    public void RecoverFromAd () {
        Time.timeScale = this.gameTimeScale;
        this.showingInterstitial = false;
        
        NotificationCenter.DefaultCenter.PostNotification (this, "UnpausePreloader");
        if (OnInterstitialClose != null) {
            OnInterstitialClose ();
        }
    }

    #endregion

    #region AdMob

    /// <summary>
    /// Only Home and Replay map to ad units; any other placement, or an empty unit, only logs. A
    /// loaded entry is kept; otherwise a new InterstitialAd takes its place, gets the close handler
    /// and starts loading.
    /// </summary>
    void InitAdMobInterstitial (AdPlacement adPlacement) {
        string adUnitId = null;
        if (adPlacement == AdPlacement.Home)
            adUnitId = GameParameters.Instance.adMobHomeInterstitialAdUnit;
        else if (adPlacement == AdPlacement.Replay)
            adUnitId = GameParameters.Instance.adMobReplayInterstitialAdUnit;

        if (!String.IsNullOrEmpty (adUnitId)) {
            if (adMobInterstitial.ContainsKey (adPlacement)) {
                // check if there is an ad loaded
                if (adMobInterstitial [adPlacement].IsLoaded ())
                    return;
                
                adMobInterstitial [adPlacement] = new InterstitialAd (adUnitId);
            } else {
                adMobInterstitial.Add (adPlacement, new InterstitialAd (adUnitId));
            }

            // The handler is attached to each new object, so a replaced ad does not bring a second
            // subscription.
            adMobInterstitial [adPlacement].OnAdClosed += HandleOnAdClosed;

            if (Debug.isDebugBuild)
                Debug.Log ("Inited AdMob for " + adPlacement.ToString ());

            var request = GetAdMobAdRequest ();
            adMobInterstitial [adPlacement].LoadAd (request);

            if (Debug.isDebugBuild)
                Debug.Log ("AdMob Interstitial for " + adPlacement.ToString () + " LOADING...");
        } else {
            if (Debug.isDebugBuild)
                Debug.Log ("InitAdMobInterstitial()");
        }
    }

    void HandleOnAdClosed (object sender, EventArgs e) {
        this.adMobInterstitialClosed = true;
    }

    // rely on Update. this will not be update thread safe if adding as event handler directly
    public void AdMobClosed () {
        // Either flag starts the reset, so a direct call after ShowInterstitialAd works before the
        // close callback arrives.
        if (this.showingInterstitial || this.adMobInterstitialClosed) {
            if (Debug.isDebugBuild)
                Debug.Log ("AdMob Ad Closed.");

            Singlet<GameState>.Instance.ResetTimeScale (true);

            this.showingInterstitial = false;
            this.adMobInterstitialClosed = false;
            NotificationCenter.DefaultCenter.PostNotification (this, "UnpausePreloader");

            // Removing the entry first makes InitAdMobInterstitial build and load a fresh ad
            // instead of keeping the shown one; for None, every cached placement that is not
            // loaded is requested.
            this.adMobInterstitial.Remove (lastShownAdPlacement);
            if (lastShownAdPlacement == AdPlacement.None)
                RequestAdMobInterstitial ();
            else
                RequestAdMobInterstitial (lastShownAdPlacement);

            if (OnInterstitialClose != null) {
                OnInterstitialClose ();
            }
        }
    }

    void RequestAdMobInterstitial () {
        foreach (KeyValuePair<AdPlacement, InterstitialAd> kvp in adMobInterstitial)
            if (!kvp.Value.IsLoaded ())
                RequestAdMobInterstitial (kvp.Key);
    }

    void RequestAdMobInterstitial (AdPlacement adPlacement) {
        if (Debug.isDebugBuild)
            Debug.Log ("Request AdMob Interstitial for " + adPlacement.ToString ());

        InitAdMobInterstitial (adPlacement);
    }

    void RequestAdMobBanner () {

        // Uses the same showAds and replayBannerStartAfterLevel gates as ShowBannerAd, so no
        // banner is created below that level.
        if (!PreviewLabs.PlayerPrefs.GetBool ("showAds", true) || Singlet<GameState>.Instance.highestCompletedLevelID < GameParameters.Instance.replayBannerStartAfterLevel)
            return;
        
        if (GameParameters.Instance.adMobBannerAdUnit != null) {
            // A new bottom banner replaces the stored reference; it is loaded, then kept hidden
            // until ShowBannerAd.
            this.adMobBanner = new BannerView (GameParameters.Instance.adMobBannerAdUnit, AdSize.Banner, AdPosition.Bottom);
            var request = GetAdMobAdRequest ();
            adMobBanner.LoadAd (request);

            this.adMobBanner.OnAdClosed += AdMobBanner_OnAdClosed;

            this.adMobBanner.Hide ();
            this.isBannerShowing = false;
        }
    }

    void OnReplay () {
        LoadRewardVideoAds ();
    }

    /// <summary>
    /// Keeps isBannerShowing false once the banner reports it closed.
    /// </summary>
    void AdMobBanner_OnAdClosed (object sender, EventArgs e) {
        this.isBannerShowing = false;
    }

    // The rewarded video's result goes to the "CompletedAd", "FailedAd" and "SkippedAd" observers;
    // a video closed before its reward was skipped.
    bool videoRewarded;

    /// <summary>
    /// Marks the video as rewarded so the close handler does not also post SkippedAd.
    /// </summary>
    void HandleRewardBasedVideoRewarded (object sender, Reward e) {
        videoRewarded = true;
        NotificationCenter.DefaultCenter.PostNotification (this, "CompletedAd");
    }

    /// <summary>
    /// A failed load is only reported; no retry starts here.
    /// </summary>
    void HandleRewardBasedVideoFailedToLoad (object sender, AdFailedToLoadEventArgs e) {
        NotificationCenter.DefaultCenter.PostNotification (this, "FailedAd");
    }

    /// <summary>
    /// The flag is cleared after each close, so the next video starts as not rewarded.
    /// </summary>
    void HandleRewardBasedVideoClosed (object sender, EventArgs e) {
        if (!videoRewarded)
            NotificationCenter.DefaultCenter.PostNotification (this, "SkippedAd");
        videoRewarded = false;
    }

    #endregion
}
