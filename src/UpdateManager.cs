/*
 * Drives a startup content update for a Unity object that persists across scene loads. StartUpdate
 * checks connectivity against the version file under updateListUrl; when online, CheckAppVersion,
 * GetLatestVersion and GetAssetBundles then run as a chain of coroutines, each starting the next.
 * The update list is parsed into first-pass, pre-intro and post-intro queues of AssetBundleInfo.
 * GetAssetBundles loads these from Unity's cache or downloads them in that order, fires a callback
 * after each phase and reports progress weighted by declared bundle size. The first-pass
 * GameParameters bundle replaces GameParameters.Instance, and the dbUpdates bundle's text script
 * is applied to the local SQLite database by UpdateDB. Offline, the object falls back to cached or
 * default parameters, fires its failure callbacks and retries StartUpdate after five seconds,
 * while coroutines wait on each other through the shared boolean updating flags.
 */
using UnityEngine;
using System;
using System.Collections;
using System.IO;
using Mono.Data.Sqlite;
using PlayerPrefs = PreviewLabs.PlayerPrefs;

public class UpdateManager : Singlet<UpdateManager>
{
    /// <summary>
    /// The signature of the bundle name to account for when updating and caching.
    /// </summary>
	public static readonly string dbUpdateName = "dbUpdates";
	/// <summary>
	/// Bundle name that forces first-pass slot 0 and whose first asset replaces
	/// GameParameters.Instance; SetGameParameters also uses it to look up the stored version and
	/// build the cache URL.
	/// </summary>
	public static readonly string gameParamName = "GameParameters";
	/// <summary>
	/// Appended after the lowercased bundle name in GetAssetBundleUrl; being empty, URLs end in the
	/// bare name.
	/// </summary>
	public static readonly string bundleExtension = string.Empty;
	/// <summary>
	/// Appended to updateListUrl as the address probed by the connectivity check; CheckAppVersion
	/// then reads InternetAvailability.addressContent as the latest app version string.
	/// </summary>
	public static readonly string versionFile = "versionFile.txt";	
	/// <summary>
	/// File under updateListUrl holding VERSION rules and bundle lines, fetched by
	/// GetLatestVersion.
	/// </summary>
	public static readonly string updateListFile = "updateList.txt";
	/// <summary>
	/// Base URL shared by every request, taken from PlayerPrefs or else from GameParameters. File
	/// names are concatenated to it directly, so it has to carry its own trailing separator.
	/// </summary>
	public static string updateListUrl;
    /// <summary>
    /// Set in Awake from BundleVersionInfo.BundleVersion. While it differs from lastAppVersion,
    /// parameters are reset to defaults and the offline path applies the bundled DB script; only
    /// the PlayerPrefs copy is updated afterwards, so the static lastAppVersion keeps the old value
    /// and these checks keep matching for the rest of the session.
    /// </summary>
    public static string appVersion = "0";
    public static string lastAppVersion = "0";
    /// <summary>
    /// Honoured only in debug builds by SetLanguage, where a non-empty value overrides the stored
    /// language.
    /// </summary>
    public string forceLanguage = "";

    /// <summary>
    /// When true, GetAssetBundles destroys this object after firing OnComplete.
    /// </summary>
    public bool destroyObjectWhenComplete = true;
    [HideInInspector]
    public string versionOperator = "=";
    [HideInInspector]
    public string[] updateVersion;
	[HideInInspector]
	public int dbVersion;
	[HideInInspector]
	public int latestDbVersion;
	private SQLite sql;

	/// <summary>
	/// True while GetAssetBundles or GetAssetBundle runs; DestroyObjectWhenDone polls it.
	/// </summary>
	private bool updatingAssets;
	/// <summary>
	/// True only while UpdateDB runs; QuitAppWhenReady and GetAssetBundles wait on it.
	/// </summary>
	private bool updatingDb;
	/// <summary>
	/// True while a GameParameters bundle is being loaded. SetGameParameters returns early while it
	/// is set, and GetAssetBundles waits for it.
	/// </summary>
	private bool updatingParams;
    private bool updatingFirstPassBundles;
    private bool updatingPreIntroBundles;
    private bool updatingPostIntroBundles;
	/// <summary>
	/// Stays true while the new-version dialog awaits an answer, which holds GetAssetBundles at the
	/// end of the first-pass phase.
	/// </summary>
	private bool checkingAppVersion;
	
	private bool connected;
	private bool willUpdateDb;
    /// <summary>
    /// Set when the update list queues a GameParameters bundle; if it stays false, GetAssetBundles
    /// loads the cached or default parameters itself before anything else.
    /// </summary>
    private bool willUpdateParams;

    /// <summary>
    /// Holds the GameParameters bundle in slot 0 and the dbUpdates bundle in slot 1; processed
    /// first.
    /// </summary>
    System.Collections.Generic.List<AssetBundleInfo> firstPassBundles = new System.Collections.Generic.List<AssetBundleInfo>();
    /// <summary>
    /// Bundles flagged as pre-intro in the update list; their sizes count toward progress.
    /// </summary>
    System.Collections.Generic.List<AssetBundleInfo> preIntroBundles = new System.Collections.Generic.List<AssetBundleInfo>();
    /// <summary>
    /// All remaining bundles, downloaded last without progress reports.
    /// </summary>
    System.Collections.Generic.List<AssetBundleInfo> postIntroBundles = new System.Collections.Generic.List<AssetBundleInfo>();

    //Callbacks
	public Action OnAppCheckComplete;
	/// <summary>
	/// Fired whenever parameters are settled: loaded from cache, set to defaults, or taken from a
	/// first-pass bundle. While a newer app version is pending, CheckAppVersion moves the existing
	/// handlers to OnAppCheckComplete and leaves only PopupUpdateDialog here.
	/// </summary>
	public Action OnGameParametersSet;
	public Action OnDbUpdateComplete;
	public Action OnComplete;
    public Action OnInternetFail;
    public Action OnFirstPassBundlesComplete;
    public Action OnPreIntroBundlesComplete;
    public Action OnPostIntroBundlesComplete;
    /// <summary>
    /// Receives a fraction between 0 and 1 from UpdateProgress during the first-pass and pre-intro
    /// phases.
    /// </summary>
    public Action<float> OnProgress;
    private float progress;
    /// <summary>
    /// Progress denominator: summed sizes of every queued bundle not in the post-intro phase, plus
    /// the baseline added at the start of GetAssetBundles.
    /// </summary>
    private float totalPreIntroBytes;
    /// <summary>
    /// When false, SetLanguage recomputes the language even if one is stored; StartUpdate clears it
    /// when called with resetLanguage.
    /// </summary>
    private bool isLanguageSet;

    public bool isUpdatingDb
    {
        get { return updatingDb; }
    }

    public bool isUpdatingAssets
    {
        get { return updatingAssets; }
    }

	public bool isCheckingAppVersion
    {
        get { return checkingAppVersion; }
    }

    public bool isConnectedToInternet
    {
        get { return connected; }
    }

	void Awake()
    {
		// Keeps the object, its coroutines and any pending RestartUpdate invoke alive across scene
		// loads.
		DontDestroyOnLoad(gameObject);

        appVersion = BundleVersionInfo.BundleVersion;
        // Defaults to "0", so a fresh install counts as a version change unless the bundle version
        // is itself "0".
        lastAppVersion = PlayerPrefs.GetString("lastAppVersion", "0");
    }

    void OnDisable()
    {
        // Cancels the RestartUpdate retry that the offline path schedules.
        CancelInvoke();
    }

    /// <summary>
    /// Resolves updateListUrl and starts the connectivity check; the rest of the chain runs from
    /// HandleOnCheckComplete. If no URL can be found, it returns without firing any callback.
    /// </summary>
    public void StartUpdate(bool resetLanguage = false)
    {
        // After an app version change, defaults are set before anything reads
        // GameParameters.Instance, so stored parameters from the old build are not reused.
        if (lastAppVersion != appVersion)
        {
            GameParameters.InitDefault();
        }

        if (Debug.isDebugBuild)
        {
            Debug.Log("UpdateManager started - setting updateListUrl");
        }

        // A URL stored in PlayerPrefs takes priority over the one in GameParameters.
        updateListUrl = PlayerPrefs.GetString("updateListUrl");

        if (string.IsNullOrEmpty(updateListUrl))
        {
            if (!GameParameters.hasInstance)
            {
                GameParameters.InitDefault();
            }
            updateListUrl = GameParameters.Instance.updateListUrl;
           
            if (string.IsNullOrEmpty(updateListUrl))
            {
                return;
            }
        }

        if (Debug.isDebugBuild)
        {
            Debug.Log("UpdateManager started - checking for internet connection");
        }

	    // With resetLanguage true, the next SetLanguage call picks the language again instead of
	    // keeping the stored one.
	    isLanguageSet = !resetLanguage;

        // HandleOnCheckComplete removes this subscription when it runs, so each retry adds a fresh
        // one.
        Singlet<InternetAvailability>.Instance.OnCheckComplete += HandleOnCheckComplete;
        Singlet<InternetAvailability>.Instance.CheckAvailability(true, updateListUrl + versionFile);
	}

	/// <summary>
	/// Online, this continues with CheckAppVersion. Offline, GameParameters is needed first: it is
	/// loaded from cache or defaults, and OnNoInternetParametersSet runs once OnGameParametersSet
	/// fires, or at once if an instance already exists.
	/// </summary>
	void HandleOnCheckComplete(bool isAvailable)
	{
        Singlet<InternetAvailability>.Instance.OnCheckComplete -= HandleOnCheckComplete;

        if (Debug.isDebugBuild)
        {
            Debug.Log("Internet is available: " + isAvailable);
        }

        connected = isAvailable;

	    if (isAvailable)
	    {
            StartCoroutine(CheckAppVersion());
	    }
        else
	    {
            if (Debug.isDebugBuild)
            {
                Debug.Log("GameParameters.hasInstance: " + GameParameters.hasInstance);
            }

            if (!GameParameters.hasInstance)
            {
                OnGameParametersSet += OnNoInternetParametersSet;
                SetGameParameters();
            }
            else
            {
                OnNoInternetParametersSet();
            }
	    }
	}

    /// <summary>
    /// Offline completion. It unsubscribes itself so it runs once per failed check, and applies the
    /// DB script from Resources on the first run after a version change. It then picks the
    /// language, fires OnInternetFail and OnAppCheckComplete, and schedules another StartUpdate in
    /// five seconds; this repeats while the connection stays down.
    /// </summary>
    void OnNoInternetParametersSet()
    {
        OnGameParametersSet -= OnNoInternetParametersSet;

        if (lastAppVersion != appVersion)
        {
            UpdateDbFromLocal();
            PromptUserToRateGame();

            // Only the PlayerPrefs copy changes; the static lastAppVersion keeps its old value for
            // this session.
            PlayerPrefs.SetString("lastAppVersion", appVersion);
        }

        SetLanguage();

        if (OnInternetFail != null)
        {
            OnInternetFail();
        }

        if (OnAppCheckComplete != null)
        {
            OnAppCheckComplete();
        }
        
        if (Debug.isDebugBuild)
        {
            Debug.Log("StartUpdate again in 5 seconds.");
        }

        Invoke("RestartUpdate", 5f);
    }

    /// <summary>
    /// Parameterless wrapper so Invoke can call StartUpdate by name, with resetLanguage left false.
    /// </summary>
    void RestartUpdate()
    {
        StartUpdate();
    }

    /// <summary>
    /// Compares the fetched app version with the running build and arranges the update prompt if
    /// needed, then continues with GetLatestVersion either way. A second run while a check is
    /// pending exits at once without starting GetLatestVersion.
    /// </summary>
    IEnumerator CheckAppVersion()
    {
        if (checkingAppVersion)
        {
            yield break;
        }

		checkingAppVersion = true;

        if (Debug.isDebugBuild)
        {
            Debug.Log("Checking app version");
        }

        // Text read by InternetAvailability during its check of updateListUrl + versionFile.
        string appVersionText = Singlet<InternetAvailability>.Instance.addressContent;
        
        if (!string.IsNullOrEmpty(appVersionText))
        {
            appVersionText = appVersionText.Trim();
            
            try
            {
                // A result of 1 is treated as a newer app version. Any other result, including an
                // exception from an unparsable string, counts as no update and clears the flag.
                if (BundleVersionInfo.CompareTo(appVersionText) == 1)
                {
                    if (Debug.isDebugBuild)
                    {
                        Debug.Log("New version of the app is available.");
                    }

                    // Existing parameter handlers are deferred to OnAppCheckComplete so they run
                    // only after the user declines the update; the dialog itself opens on the next
                    // OnGameParametersSet.
                    if (OnGameParametersSet != null)
                    {
                        OnAppCheckComplete += OnGameParametersSet;
                        OnGameParametersSet = null;
                    }

                    OnGameParametersSet += PopupUpdateDialog;
                }
                else
                {
                    checkingAppVersion = false;
                }
            }
            catch
            {
                checkingAppVersion = false;
            }
        }
        else
        {
            checkingAppVersion = false;
        }

        // When an update is pending, OnAppCheckComplete is not fired here; PopupUpdateDialog fires
        // it if the user declines.
        if (!checkingAppVersion)
        {
            if (OnAppCheckComplete != null)
            {
                if (Debug.isDebugBuild)
                {
                    Debug.Log("No new version of the app is available.");
                }

                OnAppCheckComplete();
            }
        }

        if (lastAppVersion != appVersion)
        {
            PromptUserToRateGame();

            PlayerPrefs.SetString("lastAppVersion", appVersion);
        }

        // Starts the content-update stage regardless of the app version result.
        StartCoroutine(GetLatestVersion());
	}
	
	/// <summary>
	/// One-shot handler of OnGameParametersSet that asks whether to download the new app version.
	/// </summary>
	void PopupUpdateDialog()
	{
        OnGameParametersSet -= PopupUpdateDialog;

        DialogWindow dialog = DialogWindowManager.Open(GameStrings.Get("DOWNLOADUPDATE"), new DialogWindowResult[2] { DialogWindowResult.YES, DialogWindowResult.NO });

        dialog.OnDialogClose += delegate(DialogWindowResult result)
        {
            if (result == DialogWindowResult.YES)
            {
                if (Debug.isDebugBuild)
                {
                    Debug.Log("Will now take player to store to download new version.");
                }

                // Stops every coroutine on this component, including the bundle downloads, before
                // leaving for the store.
                StopAllCoroutines();
                StartCoroutine(QuitAppWhenReady());
            }
            else
            {
                if (Debug.isDebugBuild)
                {
                    Debug.Log("Skip the new version of the app for now.");
                }

				// Releases the wait in GetAssetBundles, which loops while checkingAppVersion is
				// true.
				checkingAppVersion = false;

                if (OnAppCheckComplete != null)
                {
                    OnAppCheckComplete();
                }

                // Cleared after firing so the handlers that CheckAppVersion moved here run only
                // once.
                OnAppCheckComplete = null;
            }
        };
	}

    /// <summary>
    /// Waits while updatingDb is set, then opens the store listing for BundleVersionInfo.BundleId
    /// and quits the app.
    /// </summary>
    IEnumerator QuitAppWhenReady()
    {
        while (updatingDb)
        {
            yield return null;
        }

		// only if the user selected YES to download new app version
		checkingAppVersion = false;

        Application.OpenURL("market://details?id=" + BundleVersionInfo.BundleId);
        Application.Quit();
    }

	/// <summary>
	/// Downloads the update list and queues bundles through UpdateAssetBundle according to its
	/// VERSION rules. It then starts GetAssetBundles, even when the download failed.
	/// </summary>
	public IEnumerator GetLatestVersion()
	{
		// DateTime.Now.Millisecond (0 to 999) is appended as a query string so that repeated
		// requests usually differ in URL and are less likely to be answered from a cache.
		string fullUpdateUrl = string.Format("{0}{1}{2}{3}", updateListUrl, updateListFile, "?", System.DateTime.Now.Millisecond);

        WWW www = null;

		www = new WWW(fullUpdateUrl);

        if (Debug.isDebugBuild)
        {
            Debug.Log("Getting Latest from: " + www.url);
        }

        if (Debug.isDebugBuild)
        {
            Debug.Log("Current appVersion: " + appVersion);
        }

		www.threadPriority = ThreadPriority.Low;
		yield return www;
		
		string results = null;
		if (string.IsNullOrEmpty(www.error))
		{
			results = www.text;
		}
		else if (Debug.isDebugBuild)
		{
			Debug.LogWarning("WWW Error getting " + fullUpdateUrl + ": " + www.error);
		}
		
		www.Dispose();
		
		if (!string.IsNullOrEmpty(results))
		{
			// Splits on CRLF or LF and drops empty lines. A list made only of line breaks ends the
			// coroutine here without starting GetAssetBundles.
			string[] paths = results.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
			
            if (paths.Length == 0)
            {
            	if (Debug.isDebugBuild)
                {
                    Debug.Log("No updates available");
                }

                yield break;
            }

			for (int i = 0; i < paths.Length; i++)
			{
				// Whitespace-only lines survive RemoveEmptyEntries, so they are skipped here.
				if (string.IsNullOrEmpty(paths[i].Trim()))
				{
					continue;
				}
				
				// A VERSION line sets the rule for every bundle line after it, until the next
				// VERSION line. Example: 'VERSION >= 1.2' sets operator '>=' with ['1.2'];
				// 'VERSION 1.2' alone means '=' with ['1.2']; 'VERSION != 1.0 1.1' excludes those
				// two builds. Only spaces separate the parts, and a bare 'VERSION' changes
				// nothing.
				if (paths[i].StartsWith("VERSION", StringComparison.OrdinalIgnoreCase))
				{
					string[] versionParts = paths[i].Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);

					if (versionParts.Length == 2)
					{
						versionOperator = "=";
						updateVersion = new string[] { versionParts[1].Trim() };
					}
					else if (versionParts.Length > 2)
					{
						versionOperator = versionParts[1].Trim();
						updateVersion = new string[versionParts.Length - 2];

						for (int j = 0; j < updateVersion.Length; j++)
						{
							updateVersion[j] = versionParts[2 + j].Trim();
						}
					}
				}
				else if (versionOperator == "><")
				{
					// Range rule, tested before the '>' prefix branch because '><' also starts
					// with '>'. The bundle is queued when CompareTo gives at most 0 against the
					// first version and at least 0 against the second.
					int comp1 = BundleVersionInfo.CompareTo(updateVersion[0]);
					int comp2 = BundleVersionInfo.CompareTo(updateVersion[1]);
					
					if (comp1 <= 0 && comp2 >= 0)
					{
						bool updated = UpdateAssetBundle(paths[i]);
						
						if (!updated)
						{
                            if (Debug.isDebugBuild)
                            {
                                Debug.LogWarning("Could not update: " + paths[i] + " because the new bundle version was not greater than the current version.");
                            }
                        }
						else if (Debug.isDebugBuild)
                        {
                            Debug.Log("UPDATED: " + paths[i]);
                        }
					}
				}
				else if (versionOperator == "!=")
				{
					// Queues the bundle unless the running build compares equal (0) to one of the
					// listed versions.
					bool updateable = true;

					for (int j = 0; j < updateVersion.Length; j++)
					{
						if (BundleVersionInfo.CompareTo(updateVersion[j]) == 0)
						{
							updateable = false;
							break;
						}
					}

					if (updateable)
					{
						bool updated = UpdateAssetBundle(paths[i]);
						
						if (!updated)
						{
                            if (Debug.isDebugBuild)
                            {
                                Debug.LogWarning("Could not update: " + paths[i] + " because the new bundle version was not greater than the current version.");
                            }
						}
						else if (Debug.isDebugBuild)
                        {
                            Debug.Log("UPDATED: " + paths[i]);
                        }
					}
				}
				else if (versionOperator.StartsWith(">", StringComparison.Ordinal))
				{
					// Queues on a CompareTo result of -1; '>=' also queues on 0.
					int compResult = BundleVersionInfo.CompareTo(updateVersion[0]);
					bool updated = true;

					if (compResult == -1)
					{
						updated = UpdateAssetBundle(paths[i]);
					}
					else if (compResult == 0 && versionOperator.EndsWith("="))
					{
						updated = UpdateAssetBundle(paths[i]);
					}

					if (!updated)
					{
                        if (Debug.isDebugBuild)
                        {
                            Debug.LogWarning("Could not update: " + paths[i] + " because the new bundle version was not greater than the current version.");
                        }
					}
					else if (Debug.isDebugBuild)
                    {
                        Debug.Log("UPDATED: " + paths[i]);
                    }
				}
				else if (versionOperator.StartsWith("<", StringComparison.Ordinal))
				{
					// Mirrors the '>' branch: queues on a result of 1, and '<=' also queues on 0.
					int compResult = BundleVersionInfo.CompareTo(updateVersion[0]);
					bool updated = true;

					
					if (compResult == 1)
					{
						updated = UpdateAssetBundle(paths[i]);
					}
					else if (compResult == 0 && versionOperator.EndsWith("="))
					{
						updated = UpdateAssetBundle(paths[i]);
					}

					if (!updated)
					{
                        if (Debug.isDebugBuild)
                        {
                            Debug.LogWarning("Did not update " + paths[i] + " because the new bundle version was not greater than the current version.");
                        }
					}
					else if (Debug.isDebugBuild)
                    {
                        Debug.Log("UPDATED: " + paths[i]);
                    }
				}
				else if (versionOperator.StartsWith("=", StringComparison.Ordinal))
				{
					// Also covers any operator starting with '='. The bundle is queued on the
					// first listed version for which CompareTo gives 0 or less, and break stops
					// the same line from being queued twice.
					for (int j = 0; j < updateVersion.Length; j++)
					{
						if (BundleVersionInfo.CompareTo(updateVersion[j]) <= 0)
						{
							bool updated = UpdateAssetBundle(paths[i]);

							if (!updated)
							{
                                if (Debug.isDebugBuild)
                                {
                                    Debug.LogWarning("Could not update " + paths[i] + " because the asset bundle version is smaller or equal to the current asset bundle version.");
                                }
							}
							else if (Debug.isDebugBuild)
                            {
                                Debug.Log("UPDATED: " + paths[i]);
                            }

							break;
						}
					}
				}
			}
        }
		else if (Debug.isDebugBuild)
		{
			Debug.Log(updateListFile + " content is empty.");
		}

		StartCoroutine(GetAssetBundles());
	}

    /// <summary>
    /// Polls every 0.1 s until DB, parameter and asset work have all stopped, then destroys this
    /// object.
    /// </summary>
    IEnumerator DestroyObjectWhenDone()
    {
        while (updatingDb || updatingParams || updatingAssets)
        {
            yield return Yielders.Get(0.1f);
        }

        if (Debug.isDebugBuild)
        {
            Debug.Log("Done Updating - UpdateManager Object Destroyed");
        }

        Destroy(gameObject);
    }
	
	// Update the local asset bundle information. Returns true if the local asset bundle is older or the same (requires updating).
	// Returns false if the new asset bundle version is smaller than the current asset bundle.
	// String format: bundleUrl version crc_unsigned_int [size [preIntro [languages]]]
	public bool UpdateAssetBundle(string bundleInfo)
	{
		// A null separator splits on any whitespace without dropping empty parts, so two spaces in
		// a row add an empty part and change the count. Example: 'bundles/ui 3 12345 2048 true
		// en,fr' gives url 'bundles/ui', version 3, crc 12345, size 2048, PreIntro and languages
		// ['en','fr']. The int, uint, long and bool parsers throw on malformed values.
		string[] infoParts = bundleInfo.Split((char[])null);
		int partCount = infoParts.Length;
		if (partCount == 6)
		{
			return UpdateAssetBundle(infoParts[0].Trim(), int.Parse(infoParts[1]), uint.Parse(infoParts[2]), long.Parse(infoParts[3]), (bool.Parse(infoParts[4]) ? UpdatePhase.PreIntro : UpdatePhase.PostIntro), infoParts[5].Trim().Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
		}
		if (partCount == 5)
		{
			return UpdateAssetBundle(infoParts[0].Trim(), int.Parse(infoParts[1]), uint.Parse(infoParts[2]), long.Parse(infoParts[3]), (bool.Parse(infoParts[4]) ? UpdatePhase.PreIntro : UpdatePhase.PostIntro), null);
		}
		if (partCount == 4)
		{
			return UpdateAssetBundle(infoParts[0].Trim(), int.Parse(infoParts[1]), uint.Parse(infoParts[2]), long.Parse(infoParts[3]), UpdatePhase.PostIntro, null);
		}
		if (partCount == 3)
		{
			// With only three parts, the size defaults to 1 and the bundle goes to the post-intro
			// queue.
			return UpdateAssetBundle(infoParts[0].Trim(), int.Parse(infoParts[1]), uint.Parse(infoParts[2]), 1L, UpdatePhase.PostIntro, null);
		}
		if (Debug.isDebugBuild)
		{
			Debug.LogError("Asset Bundle information was not properly formatted.");
		}
		return false;
	}

    /// <summary>
    /// Queues one bundle, routed by name or phase, when its stored version is not above the offered
    /// one; it returns false only when the stored version is higher. A bundle never stored reads as
    /// 0, so any non-negative version is queued.
    /// </summary>
    public bool UpdateAssetBundle(string bundleUrl, int version, uint crc, long bundleSize = 0, UpdatePhase updatePhase = UpdatePhase.None, string[] languages = null)
    {
        string bundleName = Path.GetFileNameWithoutExtension(bundleUrl);
        
        int currVersion = GetAssetBundleVersion(bundleName);

        if (Debug.isDebugBuild)
        {
            Debug.Log("Asset Bundle current version: " + currVersion + " update version: " + version);
        }

        bool overWrite = false;
		
        // Equal versions are queued too; LoadFromCacheOrDownload then serves them from the cache
        // when they are already there.
        if (currVersion <= version)
        {
            AssetBundleInfo newBundle = new AssetBundleInfo();
            newBundle.url = bundleUrl;
            newBundle.version = version;
            newBundle.crc = crc;
            newBundle.name = bundleName;
            newBundle.size = bundleSize;
            newBundle.updatePhase = updatePhase;
            newBundle.languages = languages;

            // If slot 0 already holds a GameParameters entry, it is replaced unless the new
            // version is lower. Otherwise the bundle is inserted at 0, which pushes any dbUpdates
            // entry to slot 1.
            if (newBundle.name.Equals(gameParamName, StringComparison.OrdinalIgnoreCase))
            {
                newBundle.updatePhase = UpdatePhase.FirstPass;

                if (firstPassBundles.Count != 0 && (GetBundleIndexInList(firstPassBundles, newBundle, 0)) == 0)
                {
                    if (firstPassBundles[0].version <= newBundle.version)
                    {
                        firstPassBundles[0] = newBundle;
                        overWrite = true;
                    }
                }
                else
                {
                    firstPassBundles.Insert(0, newBundle);
                }

                willUpdateParams = true;
            }
			else if (newBundle.name.Equals(dbUpdateName, StringComparison.OrdinalIgnoreCase))
			{
				// dbUpdates aims for slot 1, behind GameParameters. In an empty list it is
				// appended at 0, and a later GameParameters insert moves it to 1.
				newBundle.updatePhase = UpdatePhase.FirstPass;

				if (GetBundleIndexInList(firstPassBundles, newBundle, 1) == 1)
				{
                    if (firstPassBundles[1].version <= newBundle.version)
                    {
                        firstPassBundles[1] = newBundle;
                        overWrite = true;
                    }
				}
				else if (firstPassBundles.Count > 1)
				{
                    firstPassBundles.Insert(1, newBundle);
				}
                else
                {
                    firstPassBundles.Add(newBundle);
                }

				willUpdateDb = true;
			}
            else if (newBundle.updatePhase == UpdatePhase.PreIntro)
            {
                // Pre- and post-intro bundles are keyed by name, ignoring case. A repeat replaces
                // the queued entry unless its version is lower, in which case the earlier entry
                // stays.
                int index = GetBundleIndexInList(preIntroBundles, newBundle);

                if (index == -1)
                {
                    preIntroBundles.Add(newBundle);
                }
                else
                {
					if (preIntroBundles[index].version <= newBundle.version)
					{
                        preIntroBundles[index] = newBundle;
                        overWrite = true;
					}
                }
            }
            else
            {
                int index = GetBundleIndexInList(postIntroBundles, newBundle);

                if (index == -1)
                {
                    postIntroBundles.Add(newBundle);
                }
                else
                {
                    if (postIntroBundles[index].version <= newBundle.version)
                    {
                        postIntroBundles[index] = newBundle;
                        overWrite = true;
                    }
                }
            }

            // Any phase other than PostIntro adds its size to the progress denominator. This
            // includes the None default of this overload, even though such bundles are routed to
            // the post-intro list.
            if (newBundle.updatePhase != UpdatePhase.PostIntro)
            {
                totalPreIntroBytes += newBundle.size;
            }

            if (Debug.isDebugBuild)
            {
                Debug.Log("Queued to cache: " + bundleUrl + " version: " + version + (overWrite ? " - OVERWRITE" : " - ADD"));
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// Returns the position of a bundle with the same name. With a valid atIndex, only that slot is
    /// checked, and -1 means it holds a different bundle. A negative atIndex or one beyond the end
    /// of the list falls back to scanning the whole list.
    /// </summary>
    public int GetBundleIndexInList(System.Collections.Generic.List<AssetBundleInfo> list, AssetBundleInfo bundle, int atIndex = -1)
    {
		if (atIndex >= 0 && list.Count > atIndex)
		{
			if (IsBundleIdentical(list[atIndex], bundle))
            {
				return atIndex;
            }
		}
		else
		{
			for (int i = 0; i < list.Count; i++)
			{
                if (IsBundleIdentical(list[i], bundle))
                {
                    return i;
                }
			}
		}

        return -1;
    }

    /// <summary>
    /// Two bundles count as the same when their names match ignoring case; version, url and crc are
    /// not compared.
    /// </summary>
    public bool IsBundleIdentical(AssetBundleInfo bundle1, AssetBundleInfo bundle2)
    {
        return bundle1.name.Equals(bundle2.name, StringComparison.OrdinalIgnoreCase);
    }
	
    /// <summary>
    /// Runs the three download phases in order, each waiting for the one before, and reports
    /// progress over the first two.
    /// </summary>
    public System.Collections.IEnumerator GetAssetBundles()
    {
        updatingAssets = true;

        // Seeds progress with half of the connectivity check's elapse fraction, scaled so the seed
        // makes up that share of the enlarged total. Example: an elapseTimePercentage of 0.4 gives
        // 0.2; with 1000 queued bytes the seed is 1000*0.2/0.8 = 250, the total becomes 1250, and
        // the first report is 250/1250 = 0.2.
        float progressAmount = Singlet<InternetAvailability>.Instance.elapseTimePercentage * 0.5f;
        progressAmount = totalPreIntroBytes * progressAmount / (1f - progressAmount);
        totalPreIntroBytes += progressAmount;

        // When the list queued no GameParameters bundle, the cached or default parameters are
        // loaded first. The do-while yields at least one frame before it tests updatingParams.
        if (!willUpdateParams)
        {
            SetGameParameters();
            do
            {
                yield return null;
            }
            while (updatingParams);
        }

        updatingFirstPassBundles = true;

        for (int i = 0; i < firstPassBundles.Count; i++)
        {
            if (Debug.isDebugBuild)
            {
                Debug.Log("Caching firstPassBundle: " + firstPassBundles[i].url + " ver: " + firstPassBundles[i].version + " crc: " + firstPassBundles[i].crc);
            }

            // The using block disposes the request after each bundle; a crc mismatch shows up as a
            // request error.
            using (WWW ab = WWW.LoadFromCacheOrDownload(firstPassBundles[i].url, firstPassBundles[i].version, firstPassBundles[i].crc))
            {
                ab.threadPriority = ThreadPriority.Low;

                while (!ab.isDone)
                {
                    // Progress is the bytes completed before this bundle plus the downloaded
                    // fraction of this bundle's declared size.
                    UpdateProgress(progressAmount + ab.progress * firstPassBundles[i].size);
                    yield return null;
                }
                
                if (Debug.isDebugBuild)
                {
                    Debug.Log("Done Caching " + firstPassBundles[i].url);
                }

                if (string.IsNullOrEmpty(ab.error))
                {
                    if (firstPassBundles[i].name.Equals(dbUpdateName, StringComparison.OrdinalIgnoreCase))
                    {
                        AssetBundle assetBundle = ab.assetBundle;

                        if (Debug.isDebugBuild)
                        {
                            Debug.Log("Updating Database...");
                        }

                        // The first asset of the dbUpdates bundle is read as a TextAsset holding
                        // the script. Unloading with true afterwards is possible because the text
                        // has already been read into a string.
                        UpdateDB(((TextAsset)(assetBundle.LoadAllAssets())[0]).text);

                        assetBundle.Unload(true);
                    }
                    else if (firstPassBundles[i].name.Equals(gameParamName, StringComparison.OrdinalIgnoreCase))
                    {
                        updatingParams = true;
                        AssetBundle assetBundle = ab.assetBundle;

                        if (Debug.isDebugBuild)
                        {
                            Debug.Log("Updating GameParameters...");
                        }

                        if (assetBundle != null)
                        {
                            // Unload(false) releases the bundle but keeps the loaded
                            // GameParameters object alive.
                            GameParameters.Instance = (GameParameters)assetBundle.LoadAllAssets()[0];

                            assetBundle.Unload(false);
						
                            if (!GameParameters.hasInstance && Debug.isDebugBuild)
                            {
                                Debug.LogWarning("GameParameters IS EMPTY!!!!");
                            }
                        }

                        updatingParams = false;

                        if (!GameParameters.hasInstance)
                        {
                            SetGameParameters();
                        }
                        else if (OnGameParametersSet != null)
                        {
                            OnGameParametersSet();
                        }
                    }
                
                    // The version is stored only after a successful load, so a failed bundle is
                    // queued again on the next run.
                    SetAssetBundleVersion(firstPassBundles[i].name, firstPassBundles[i].version);
                }
                else
                {
                    if (Debug.isDebugBuild)
                    {
                        Debug.LogWarning(ab.error);
                    }
                
                    // A failed parameters download falls back to the cached or default parameters.
                    if (firstPassBundles[i].name.Equals(gameParamName, StringComparison.OrdinalIgnoreCase))
                    {
                        SetGameParameters();
                    }
                }
            }

            // Size is counted for failed bundles too, so progress still advances to the end.
            progressAmount += firstPassBundles[i].size;
            UpdateProgress(progressAmount);
            yield return null;
        }

        if (!GameParameters.hasInstance)
        {
            SetGameParameters();
        }

        // Holds here until the DB update, the parameter load and any pending answer to the update
        // dialog are done. If the user accepts the update, StopAllCoroutines ends this coroutine
        // instead.
        do
        {
            yield return null;
        }
        while (updatingDb || updatingParams || checkingAppVersion);

        updatingFirstPassBundles = false;

        // The language is chosen only after parameters and DB updates are done, since SetLanguage
        // reads GameParameters and the Languages table.
        SetLanguage();

        if (Debug.isDebugBuild)
        {
            Debug.Log("Triggering OnFirstPassBundlesComplete");
        }

        if (OnFirstPassBundlesComplete != null)
        {
            OnFirstPassBundlesComplete();
        }

        updatingPreIntroBundles = true;
		
		for(int i = 0; i < preIntroBundles.Count; i++)
		{														
            // Bundles for another language are not downloaded, but their size is still added so
            // progress can reach 1.
            if (BundleHasRightLanguage(preIntroBundles[i]))
            {
                if (Debug.isDebugBuild)
                {
                    Debug.Log("Caching preIntroBundle: " + preIntroBundles[i].url + " ver: " + preIntroBundles[i].version + " crc: " + preIntroBundles[i].crc);
                }

                using (WWW ab = WWW.LoadFromCacheOrDownload(preIntroBundles[i].url, preIntroBundles[i].version, preIntroBundles[i].crc))
                {
                    ab.threadPriority = ThreadPriority.Low;

                    while (!ab.isDone)
                    {
                        UpdateProgress(progressAmount + ab.progress * preIntroBundles[i].size);
                        yield return null;
                    }
                    
                    if (Debug.isDebugBuild)
                    {
                        Debug.Log("Done Caching " + preIntroBundles[i].url);
                    }

                    if (string.IsNullOrEmpty(ab.error))
                    {
                        if (Debug.isDebugBuild)
                        {
                            Debug.Log("SetAssetBundleVersion " + preIntroBundles[i].name + " version: " + preIntroBundles[i].version);
                        }

                        SetAssetBundleVersion(preIntroBundles[i].name, preIntroBundles[i].version);
                    }
                    else if (Debug.isDebugBuild)
                    {
                        Debug.LogWarning(ab.error);
                    }
                }
            }
            
            progressAmount += preIntroBundles[i].size;
            UpdateProgress(progressAmount);
            yield return null;
		}
    
        updatingPreIntroBundles = false;

        if (Debug.isDebugBuild)
        {
            Debug.Log("Triggering OnPreIntroBundlesComplete");
        }

        if (OnPreIntroBundlesComplete != null)
        {
            OnPreIntroBundlesComplete();
        }

        updatingPostIntroBundles = true;

        for (int i = 0; i < postIntroBundles.Count; i++)
        {
            if (!BundleHasRightLanguage(postIntroBundles[i]))
            {
                continue;
            }

            if (Debug.isDebugBuild)
            {
                Debug.Log("Caching postIntroBundle: " + postIntroBundles[i].url + " ver: " + postIntroBundles[i].version + " crc: " + postIntroBundles[i].crc);
            }

            using (WWW ab = WWW.LoadFromCacheOrDownload(postIntroBundles[i].url, postIntroBundles[i].version, postIntroBundles[i].crc))
            {
                ab.threadPriority = ThreadPriority.Low;

                // Post-intro downloads are awaited without progress updates.
                yield return ab;

                if (Debug.isDebugBuild)
                {
                    Debug.Log("Done Caching " + postIntroBundles[i].url);
                }

                if (!string.IsNullOrEmpty(ab.error))
                {
                    if (Debug.isDebugBuild)
                    {
                        Debug.LogWarning(ab.error);
                    }

                    ab.Dispose();

                    continue;
                }
            }

            // Reached only on success, because the error branch continues before this line.
            SetAssetBundleVersion(postIntroBundles[i].name, postIntroBundles[i].version);
            yield return null;
        }

        updatingPostIntroBundles = false;

        if (Debug.isDebugBuild)
        {
            Debug.Log("Triggering OnPostIntroBundlesComplete");
        }

        if (OnPostIntroBundlesComplete != null)
        {
            OnPostIntroBundlesComplete();
        }
        
        updatingAssets = false;

        if (Debug.isDebugBuild)
        {
            Debug.Log("Triggering OnComplete");
        }

        if (OnComplete != null)
        {
            OnComplete();
        }
		
		if (destroyObjectWhenComplete)
		{
		    Destroy(gameObject);
		}
    }

	/// <summary>
	/// Loads a single bundle outside the queues, handling the dbUpdates and GameParameters bundles
	/// as GetAssetBundles does; any other bundle is only cached. Its version is not stored in
	/// PlayerPrefs here.
	/// </summary>
	public IEnumerator GetAssetBundle(string bundleUrl, int version, uint crc)
	{
		updatingAssets = true;

		if (Debug.isDebugBuild)
		{
			Debug.Log("Caching AssetBundle: " + bundleUrl + " ver: " + version + " crc: " + crc);
		}

		string bundleName = Path.GetFileNameWithoutExtension(bundleUrl);
	    using (WWW ab = WWW.LoadFromCacheOrDownload(bundleUrl, version, crc))
	    {
			ab.threadPriority = ThreadPriority.Low;

	        yield return ab;

			if (Debug.isDebugBuild)
			{
				Debug.Log("Done Caching");
			}
			
	        if (string.IsNullOrEmpty(ab.error))
	        {
				if (Debug.isDebugBuild)
				{
					Debug.Log("Checking type of assetbundle");
				}

	            if (bundleName.Equals(dbUpdateName, StringComparison.OrdinalIgnoreCase))
				{
					AssetBundle assetBundle = ab.assetBundle;

					if (Debug.isDebugBuild)
					{
						Debug.Log("Executing UpdateDB");
					}

		            UpdateDB(((TextAsset)(assetBundle.LoadAllAssets())[0]).text);

					assetBundle.Unload(true);
				}
				else if (bundleName.Equals(gameParamName, StringComparison.OrdinalIgnoreCase))
				{
					updatingParams = true;
					AssetBundle assetBundle = ab.assetBundle;

					if (Debug.isDebugBuild)
					{
						Debug.Log("Updating GameParameters...");
					}

					GameParameters.Instance = (GameParameters)assetBundle.LoadAllAssets()[0];

					assetBundle.Unload(false);

					updatingParams = false;

					if (!GameParameters.hasInstance)
					{
						SetGameParameters();
					}
                    else if (OnGameParametersSet != null)
					{
	                    OnGameParametersSet();
					}
				}
	        }
	        else if (Debug.isDebugBuild)
            {
                Debug.LogError(ab.error);
            }
	    }

		// Whether or not the load worked, a GameParameters request ends with an instance, falling
		// back to cached or default parameters.
		if (bundleName.Equals(gameParamName, StringComparison.OrdinalIgnoreCase))
		{
			if (!GameParameters.hasInstance)
			{
				SetGameParameters();
			}
		}
		
        updatingAssets = false;
	}
	
	/// <summary>
	/// Applies a text script to the SQLite database named by GameParameters.Instance.dbName after
	/// copying the file to a .bak backup. Blank lines and '//' lines are skipped, and 'VERSION:n'
	/// starts a block whose statements run only when n is above user_version. An empty script or a
	/// missing database file returns without firing OnDbUpdateComplete.
	/// </summary>
	public void UpdateDB(string dbChanges)
	{
	    if (Debug.isDebugBuild)
		{
			Debug.Log("Starting to update DB");
		}
		
		if (string.IsNullOrEmpty(dbChanges))
		{
			if (Debug.isDebugBuild)
			{
				Debug.Log("String provided is empty");
			}
			
			return;
		}

		// Both return paths below reset this flag.
		updatingDb = true;
		willUpdateDb = false;
		
		StringReader reader = new StringReader(dbChanges);
		
		sql = SqlUtils.OpenDB();
		string dbPath = sql.GetDB(GameParameters.Instance.dbName);

		string bakPath = dbPath + ".bak";

		// The backup is overwritten on each run and is what a failed statement restores from.
		if (File.Exists(dbPath))
		{
			File.Copy(dbPath, bakPath, true);

			if (Debug.isDebugBuild)
			{
				Debug.Log("Created a back up of the database at: " + bakPath);
			}
		}
		else
		{
			if (Debug.isDebugBuild)
			{
				Debug.Log("Was unable to find database: " + dbPath);
			}
			
			SqlUtils.CloseDB(false);
			updatingDb = false;
			return;
		}

		// user_version is an integer SQLite keeps in the file header for the application's own
		// use; here it links the script's VERSION blocks to the database.
		dbVersion = sql.ExecuteScalar("PRAGMA user_version");

		if (Debug.isDebugBuild)
		{
			Debug.Log("Current DB version: " + dbVersion);
		}
		
		int count = 0;
		
		System.Collections.Generic.List<string> txt =  new System.Collections.Generic.List<string>();
		
		bool checkedVersion = false;
		bool inTransaction = false;
		
		string line;
		while (true)
		{
			line = reader.ReadLine();
			
			if (line == null)
			{
				break;
			}
			
			line = line.Trim();

			if (line == string.Empty || line.StartsWith("//", StringComparison.Ordinal))
			{
				continue;
			}
			
			// 'VERSION: 5' gives 5 after dropping the 8-character prefix; int.Parse throws on
			// anything else.
			if (line.StartsWith("VERSION:", StringComparison.OrdinalIgnoreCase))
			{
				string version = line.Substring(8).Trim();
				latestDbVersion = int.Parse(version);
				inTransaction = false;

				if (Debug.isDebugBuild)
				{
					Debug.Log("Latest DB version: " + latestDbVersion);
				}

				continue;
			}
			
			// Example: with user_version 3, statements under 'VERSION: 2' are skipped and those
			// under 'VERSION: 4' run. Each such statement line is executed on its own with
			// ExecuteNonQuery, and BEGIN and COMMIT lines are skipped.
			if (latestDbVersion > dbVersion)
			{
				if (!checkedVersion)
				{
					txt.Clear();
					
					if (line.StartsWith("BEGIN", StringComparison.OrdinalIgnoreCase))
					{
						inTransaction = false;
						continue;
					}
					else if (line.StartsWith("COMMIT", StringComparison.OrdinalIgnoreCase))
					{
						continue;
					}
				}
				else if (line.StartsWith("COMMIT", StringComparison.OrdinalIgnoreCase))
				{
					inTransaction = true;
					checkedVersion = false;
				}
				else
				{
					inTransaction = false;
				}
				
				if (!inTransaction)
				{
					// A '~' marks a format template: "INSERT INTO T VALUES ('{0}', {1})~abc~7"
					// becomes "INSERT INTO T VALUES ('abc', 7)". Empty pieces are dropped, so '~~'
					// acts as one separator.
					if (line.IndexOf('~') == -1)
					{
						txt.Add(line.Trim());
					}
					else
					{
						string[] ln = line.Split(new char[] { '~' }, StringSplitOptions.RemoveEmptyEntries);

						if (ln.Length == 1)
						{
							txt.Add(ln[0]);
						}
						else
						{
						    string[] args = new string[ln.Length - 1];
						    Array.Copy(ln, 1, args, 0, ln.Length - 1);
							
							txt.Add(string.Format(ln[0], args));
						}
					}
				}

				if (!checkedVersion)
				{
					sql = SqlUtils.OpenDB();
						
					if (inTransaction)
					{	
						count = sql.ExecuteTransaction(txt.ToArray());
					}
					else
					{
						count = sql.ExecuteNonQuery(string.Join("\n", txt.ToArray()));
					}

					checkedVersion = false;
					inTransaction = false;

					// A count of -1 is taken as a failed statement; processing stops and the
					// database is restored below.
					if (count == -1)
					{
						if (Debug.isDebugBuild)
						{
							Debug.LogError("Was not able to complete transaction.");
						}
	
						SqlUtils.CloseDB(false);

						break;
					}
					else if (Debug.isDebugBuild)
					{
						Debug.Log(count + " Records effected.");
					}
				}
			}
		}

		if (count == -1)
		{
			if (Debug.isDebugBuild)
			{
				Debug.Log("Restoring Database from backup.");
			}
	
			// Copies the backup over the database and records the restored file's hash through
			// SQLite.SaveDBHash.
			File.Copy(dbPath + ".bak", dbPath, true);
			SQLite.SaveDBHash(dbPath);
		}
		else
		{
			if (Debug.isDebugBuild)
			{
				Debug.Log("Update user_version to: " + Mathf.Max(latestDbVersion, dbVersion));
			}
			
			// Uses the last VERSION value read, and Max keeps user_version from going down.
			// Example: a database at 5 whose script ends with 'VERSION: 4' stays at 5.
			sql.ExecuteNonQuery("PRAGMA user_version = " + Mathf.Max(latestDbVersion, dbVersion));
		}

		SqlUtils.CloseDB(false);
		
		if (Debug.isDebugBuild)
		{
			Debug.Log("Done updating DB");
		}

		updatingDb = false;
		
		if (OnDbUpdateComplete != null)
        {
            OnDbUpdateComplete();
        }
	}
	
	/// <summary>
	/// One-shot handler for OnDbUpdateComplete that removes itself, then reloads the parameters.
	/// </summary>
	private void SetGameParamsOnDbUpdate()
	{
		OnDbUpdateComplete -= SetGameParamsOnDbUpdate;
		SetGameParameters();
	}
	
	/// <summary>
	/// Loads parameters without downloading. It uses defaults after an app version change or when
	/// the stored GameParameters version is not in Unity's cache, and otherwise loads the cached
	/// bundle through GetGameParametersAssetBundle. The default paths fire OnGameParametersSet
	/// immediately.
	/// </summary>
	private void SetGameParameters()
	{
		if (Debug.isDebugBuild)
		{
			Debug.Log("SetGameParameters - updatingParams: " + updatingParams);
		}

		// A load already in progress fires OnGameParametersSet itself, so a second request is
		// dropped.
		if (updatingParams)
		{
			return;
		}

        willUpdateParams = false;

        if (lastAppVersion != appVersion)
        {
            GameParameters.InitDefault();

            if (OnGameParametersSet != null)
			{
                OnGameParametersSet();
			}

			return;
        }

	    int newVersion = GetAssetBundleVersion(gameParamName);

        string url = GetAssetBundleUrl(gameParamName);

        if (Debug.isDebugBuild)
        {
            Debug.Log("url: " + url + " version: " + newVersion);
        }

		// This cache check keeps the path offline. The version comes from PlayerPrefs and is 0
		// when none was ever stored.
		if (!Caching.IsVersionCached(url, newVersion))
        {
            GameParameters.InitDefault();

            if (OnGameParametersSet != null)
			{
                OnGameParametersSet();
			}
			
			return;
        }
		else
		{
			StartCoroutine(GetGameParametersAssetBundle(url, newVersion));
		}
	}

    /// <summary>
    /// Always ends with an instance and fires OnGameParametersSet, whether the bundle loaded,
    /// failed, or held something other than GameParameters. No crc is passed here.
    /// </summary>
    public IEnumerator GetGameParametersAssetBundle(string url, int paramVersion)
    {
        updatingParams = true;

		if (Debug.isDebugBuild)
        {
            Debug.Log("GameParameters - LoadFromCacheOrDownload: " + url + " version: " + paramVersion);
        }

        using (WWW www = WWW.LoadFromCacheOrDownload(url, paramVersion))
        {
            yield return www;

			if (Debug.isDebugBuild)
            {
                Debug.Log("GameParameters - Done downloading or retrieving from cache");
            }

            if (string.IsNullOrEmpty(www.error))
            {
				if (Debug.isDebugBuild)
                {
                    Debug.Log("GameParameters - setting instance to assetbundle");
                }

                AssetBundle assetBundle = www.assetBundle;

				if (Debug.isDebugBuild)
                {
                    Debug.Log("Asset Bundle contains GameParameters: " + assetBundle.Contains("GameParameters"));
                }
				
				// An empty bundle or a failed cast throws; the catch keeps any existing instance
				// and otherwise sets defaults.
				try
				{
	                GameParameters.Instance = (GameParameters)assetBundle.LoadAllAssets()[0];
				}
				catch
				{
		            if (!GameParameters.hasInstance)
                    {
                        GameParameters.InitDefault();
                    }
				}

                assetBundle.Unload(false);
            }
            else if (Debug.isDebugBuild)
            {
                Debug.LogWarning("GameParameters Error: " + www.error);
            }
        }		
		
		if (!GameParameters.hasInstance)
        {
            GameParameters.InitDefault();
        }

        updatingParams = false;

        if (OnGameParametersSet != null)
        {
            OnGameParametersSet();
        }
    }

	/// <summary>
	/// Applies the dbUpdates script shipped in Resources, which the offline path does after an app
	/// version change. Nothing happens if the asset is absent.
	/// </summary>
	public void UpdateDbFromLocal()
    {
        TextAsset dbAsset = Resources.Load<TextAsset>(dbUpdateName);
        
        if (dbAsset != null)
        {
            UpdateDB(dbAsset.text);
        }
    }

    /// <summary>
    /// Divides completed bytes by totalPreIntroBytes and clamps the result to 0..1. Example: 600 of
    /// 1250 gives 0.48.
    /// </summary>
    void UpdateProgress(float progressAmount = 0)
    {
        progress = Mathf.Clamp01(progressAmount / totalPreIntroBytes);
        
        if (Debug.isDebugBuild)
        {
            Debug.Log("<color=cyan>update progress: " + progress + "</color>");
        }

        if (OnProgress != null)
        {
            OnProgress(progress);
        }
    }
	
    /// <summary>
    /// Stores the language code in the 'systemLanguage' PlayerPrefs entry, which
    /// BundleHasRightLanguage reads when filtering bundles.
    /// </summary>
    public void SetLanguage()
    {
        if (Debug.isDebugBuild && !string.IsNullOrEmpty(forceLanguage))
        {
            Debug.Log("Forcing Language to : " + forceLanguage);
            PlayerPrefs.SetString("systemLanguage", forceLanguage);
            isLanguageSet = true;
            return;
        }

        string language = PlayerPrefs.GetString("systemLanguage");
        // An existing choice is kept unless StartUpdate was called with resetLanguage.
        if (isLanguageSet && !string.IsNullOrEmpty(language))
        {
            return;
        }

        // Application.systemLanguage is matched by its enum name, such as French, against the
        // Language column to fetch its Code. No matching row, or localization switched off, ends
        // in 'en'.
        if (GameParameters.Instance.localizationActive && GameParameters.Instance.useSystemLanguage)
        {
            sql = SqlUtils.OpenDB();
            SqliteDataReader result = sql.ExecuteQuery("SELECT Code FROM Languages WHERE Language = '" + Application.systemLanguage + "'");
            if (result.Read())
            {
                language = result.GetString(0);
            }

            result.Close();
            result = null;
        }
        else
        {
            language = "en";
        }

        if (string.IsNullOrEmpty(language))
        {
            language = "en";
        }

        if (Debug.isDebugBuild)
        {
            Debug.Log("Setting Language to : " + language);
        }

        PlayerPrefs.SetString("systemLanguage", language);
        isLanguageSet = true;
    }

    public void PromptUserToRateGame()
    {
    }

    /// <summary>
    /// Null info never matches, and a bundle with no language list matches every language.
    /// Otherwise the stored language (default 'en') must equal one entry exactly, case included.
    /// </summary>
    private bool BundleHasRightLanguage(AssetBundleInfo assetBundleInfo = null)
    {
        if (assetBundleInfo == null)
        {
            return false;
        }

        if (assetBundleInfo.languages == null)
        {
            return true;
        }

        string language = PlayerPrefs.GetString("systemLanguage", "en");

        for (int i = 0; i < assetBundleInfo.languages.Length; i++)
        {
            if (assetBundleInfo.languages[i] == language)
            {
                return true;
            }
        }

        return false;
    }


	/// <summary>
	/// Keys are the lowercased bundle name plus a suffix; for example, 'GameParameters' becomes
	/// 'gameparametersVersion', so lookups ignore the case of bundle names.
	/// </summary>
	public void SetAssetBundleVersion(string bundleName, int val)
	{
		PlayerPrefs.SetInt(string.Format("{0}Version", bundleName.ToLower()), val);
	}
	
	public static int GetAssetBundleVersion(string bundleName)
	{
        return PlayerPrefs.GetInt(string.Format("{0}Version", bundleName.ToLower()), 0);
	}
	
	public static void SetAssetBundleHash(string bundleName, string hash)
	{
		PlayerPrefs.SetString(string.Format("{0}Hash", bundleName.ToLower()), hash);
	}
	
	/// <summary>
	/// Returns null when no hash has been stored for the name.
	/// </summary>
	public static string GetAssetBundleHash(string bundleName)
	{
        return PlayerPrefs.GetString(string.Format("{0}Hash", bundleName.ToLower()), null);
	}

    /// <summary>
    /// Example: with updateListUrl 'base/' and appVersion '1.3', GameParameters maps to
    /// 'base/v1.3/gameparameters', and with language 'fr' to 'base/v1.3/fr/gameparameters'.
    /// bundleExtension would follow the name.
    /// </summary>
    public static string GetAssetBundleUrl(string bundleName, string theAppVersion = null, string language = null)
    {
        if (string.IsNullOrEmpty(theAppVersion))
        {
            theAppVersion = appVersion;
        }
        
        if (string.IsNullOrEmpty(language))
        {
            return string.Format("{0}v{1}/{2}{3}", updateListUrl, theAppVersion, bundleName.ToLower(), bundleExtension);
        }

        return string.Format("{0}v{1}/{4}/{2}{3}", updateListUrl, theAppVersion, bundleName.ToLower(), bundleExtension, language);
    }

    /// <summary>
    /// Looks a name up in the first-pass, pre-intro and post-intro queues in that order, ignoring
    /// case; returns null when it is not queued.
    /// </summary>
    public AssetBundleInfo GetAssetBundleInfo(string bundleName)
    {
        int i;

        for (i = 0; i < firstPassBundles.Count; i++)
        {
            if (firstPassBundles[i].name.Equals(bundleName, StringComparison.OrdinalIgnoreCase))
            {
                return firstPassBundles[i];
            }
        }

        for (i = 0; i < preIntroBundles.Count; i++)
        {
            if (preIntroBundles[i].name.Equals(bundleName, StringComparison.OrdinalIgnoreCase))
            {
                return preIntroBundles[i];
            }
        }

        for (i = 0; i < postIntroBundles.Count; i++)
        {
            if (postIntroBundles[i].name.Equals(bundleName, StringComparison.OrdinalIgnoreCase))
            {
                return postIntroBundles[i];
            }
        }

        return null;
    }

    /// <summary>
    /// Returns the first queued bundle whose name is a prefix of assetName, searching in phase
    /// order and then list order. Example: with 'ui' queued before 'uiextra', the asset
    /// 'uiextra_button' resolves to 'ui'.
    /// </summary>
    public AssetBundleInfo GetGroupedAssetBundleInfo(string assetName)
    {
        int i;

        for (i = 0; i < firstPassBundles.Count; i++)
        {
            if (assetName.StartsWith(firstPassBundles[i].name, StringComparison.OrdinalIgnoreCase))
            {
                return firstPassBundles[i];
            }
        }
        
        for (i = 0; i < preIntroBundles.Count; i++)
        {
            if (assetName.StartsWith(preIntroBundles[i].name, StringComparison.OrdinalIgnoreCase))
            {
                return preIntroBundles[i];
            }
        }

        for (i = 0; i < postIntroBundles.Count; i++)
        {
            if (assetName.StartsWith(postIntroBundles[i].name, StringComparison.OrdinalIgnoreCase))
            {
                return postIntroBundles[i];
            }
        }

        return null;
    }

    /// <summary>
    /// Migrates stored stats to their secure types: the lifetime record uses the player-stats
    /// types, and the other two use the play-stats types.
    /// </summary>
    void UpdateGameStats()
    {
        UpdatePlayerStats("lifePlayStats");
        UpdatePlayStats("lastPlayStats");
        UpdatePlayStats("bestPlayStats");
    }

    /// <summary>
    /// If the key already loads as PlayStatsSecure, nothing is written. Otherwise the old PlayStats
    /// data is converted and saved under the same key, and if that fails too the key is deleted; in
    /// both cases PlayerPrefs is then flushed.
    /// </summary>
    void UpdatePlayStats(string key)
    {
        try
        {
            PlayStatsSecure stats = PlayerPrefsSerializer.Load<PlayStatsSecure>(key);
        }
        catch
        {
            try
            {
                PlayStatsSecure oldStats = DataUtils.Convert<PlayStatsSecure>(PlayerPrefsSerializer.Load<PlayStats>(key));
		
	            if (oldStats != null)
	            {
	                PlayerPrefsSerializer.Save(key, oldStats);
	            }
            }
            catch
            {
				PlayerPrefs.DeleteKey(key);	
            }
            
            PlayerPrefs.Flush();
        }
    }

    /// <summary>
    /// Same migration as UpdatePlayStats, using PlayerStats and PlayerStatsSecure.
    /// </summary>
    void UpdatePlayerStats(string key)
    {
        try
        {
            PlayerStatsSecure stats = PlayerPrefsSerializer.Load<PlayerStatsSecure>(key);
        }
        catch
        {
            try
            {
                PlayerStatsSecure oldStats = DataUtils.Convert<PlayerStatsSecure>(PlayerPrefsSerializer.Load<PlayerStats>(key));
		
		        if (oldStats != null)
		        {
		            PlayerPrefsSerializer.Save(key, oldStats);
		        }
            }
            catch
            {
				PlayerPrefs.DeleteKey(key);	
            }
            
            PlayerPrefs.Flush();
        }
    }
}
