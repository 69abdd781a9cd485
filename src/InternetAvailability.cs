/*
 * Finds out whether a download from a version address succeeds, on an object kept across scene
 * loads. CheckAvailability fires OnCheckStart and then does one of three things: it replays the
 * last result if that is still fresh, it reports false when the device has no usable network, or
 * it starts CheckByWWW, which downloads the address and reports progress through OnChecking. Each
 * fresh result goes through ReportBackAvailability, which stores the result and its time for the
 * cache and fires OnCheckComplete. The checking flag is shared with the coroutine and blocks a
 * second download while one is running.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Text.RegularExpressions;
using PreviewLabs;
using System.Net;

public class InternetAvailability : Singlet<InternetAvailability> { 
	private const bool allowCarrierDataNetwork = true;
	private const string defaultHost = "versions.example";
	/// <summary>
	/// Init fills this once with the host and a platform folder name. After that the placeholders
	/// are gone, so the inited flag stops a second format.
	/// </summary>
	private string defaultAddressToCheck = "https://{0}/sc/{1}/versionFile.txt";
	
	private string addressToCheck;
	/// <summary>
	/// Seconds a download may run before it counts as failed. The float overload overwrites it for
	/// one call, and it is restored from originalTimeoutTime when resetWaitingTime is true.
	/// </summary>
	private float timeoutTime = 5;
	/// <summary>
	/// Seconds that a finished result stays reusable: a check that completes at Time.time 10 is
	/// replayed to any call made before 13.
	/// </summary>
	private float checkIntervals = 3;
	private float elapsedTime;
	private float originalTimeoutTime;
	private bool checking;
	/// <summary>
	/// Time.time of the last stored result. The value 0 means no check has finished yet, which
	/// keeps the cache off.
	/// </summary>
	private float lastCheckTime;
	private bool available;
	private bool inited = false;

	/// <summary>
	/// Do not update the status while checking is happening.
	/// </summary>
	public System.Action OnCheckStart;
	public System.Action<float> OnChecking;
	public System.Action<bool> OnCheckComplete;
	public string addressContent { get; private set; }
	/// <summary>
	/// Progress of the current or last download against its timeout, so 2.5 seconds elapsed of a 5
	/// second timeout gives 0.5.
	/// </summary>
	public float elapseTimePercentage{get{return elapsedTime/timeoutTime;}}

	void Awake() {
		Init ();
	}

	/// <summary>
	/// Runs from Awake and again at the start of each check, so a check requested before Awake
	/// still gets a formatted default address and a saved default timeout.
	/// </summary>
	void Init() {
		if(!inited) {
			DontDestroyOnLoad( gameObject );
			originalTimeoutTime = timeoutTime;
			defaultAddressToCheck = string.Format( defaultAddressToCheck, GetHost(), "Android" );
			inited = true;
		}
	}

	/// <summary>
	/// Sets a one-off timeout and then checks without resetting it, so this timeout is the one the
	/// download uses.
	/// </summary>
	public void CheckAvailability(float pingWaitingTime, string fileToGet = null) {
		Init ();
		timeoutTime = pingWaitingTime;
		CheckAvailability ( false, fileToGet);
	}

	public void CheckAvailability(bool resetWaitingTime = true, string fileToGet = null) {
		// A call made during a running download returns without firing any callback; listeners
		// only hear from the check already in progress.
		if(checking) return;
		Init ();


		if(OnCheckStart != null) OnCheckStart(); //So that listeners knows that something is happening
		if( !string.IsNullOrEmpty( fileToGet ) ) {
			addressToCheck = fileToGet;
		} else {
			addressToCheck = defaultAddressToCheck;
		}
		if(resetWaitingTime) timeoutTime = originalTimeoutTime;

		//if last check is still within the memory time, use the result instead of going for a fresh new one
		if ( lastCheckTime > 0 && lastCheckTime + checkIntervals > Time.time) {
			if(OnCheckComplete != null) OnCheckComplete( available );
			return;
		}

		bool reachable = false;

		// Only a local network, or a carrier network when allowCarrierDataNetwork is set, goes on
		// to the download. Any other state reports false at once.
		switch(Application.internetReachability) {
		case NetworkReachability.ReachableViaCarrierDataNetwork:
			reachable = allowCarrierDataNetwork;
			break;
		case NetworkReachability.ReachableViaLocalAreaNetwork:
			reachable = true;
			break;
		default:
			reachable = false;
			break;
		}
		if( Debug.isDebugBuild ) Debug.Log( "Internet reachability - "+Application.internetReachability+" "+reachable );

		if(reachable) {
			if( Debug.isDebugBuild ) Debug.Log("Entering CheckByWWW - checking: "+checking );
			StartCoroutine( CheckByWWW() );
		} else {
			ReportBackAvailability(reachable);
		}
	}

	/// <summary>
	/// Adds each frame's deltaTime until the request is done or the timeout is reached, so the
	/// timeout follows game frame time rather than wall-clock time.
	/// </summary>
	private IEnumerator CheckByWWW() {
		if( Debug.isDebugBuild ) Debug.Log("CheckByWWW Started" );
		if(checking) yield break;
		if( Debug.isDebugBuild ) Debug.Log("CheckByWWW - past checking" );
		elapsedTime = 0;

		checking = true;
		string url = string.Format( addressToCheck );
		WWW www = new WWW( url );
		while(!www.isDone && elapsedTime < timeoutTime ) {
			elapsedTime += Time.deltaTime;
			if( OnChecking != null ) OnChecking( elapsedTime / timeoutTime );
			if( Debug.isDebugBuild ) Debug.Log( "elapsedTime: "+elapsedTime );
			yield return null;
		}
		if( Debug.isDebugBuild ) Debug.Log( "Internet Response - url: "+url+" error: "+(string.IsNullOrEmpty(www.error)?"NONE":www.error) +" text: "+(string.IsNullOrEmpty(www.text)?"NONE":www.text) +" regexMatch: "+(string.IsNullOrEmpty(www.text)?"NONE":Regex.IsMatch( www.text, @"^\d+(?:\.\d+)+").ToString()));

		bool success = false;
		addressContent = null;
		// The timeout is tested first, so a response that finishes on the frame the timeout is
		// reached still counts as timed out. Otherwise success needs no error and a body that
		// starts with a dotted number such as 1.4.2; a bare 14 fails.
		if (elapsedTime >= timeoutTime) {
			Debug.LogWarning( "Internet connection timed out." );
		} else if ( string.IsNullOrEmpty( www.error ) && !string.IsNullOrEmpty( www.text ) && Regex.IsMatch( www.text, @"^\d+(?:\.\d+)+") ) {
			if( Debug.isDebugBuild ) Debug.Log( "<b>Internet available - checktime; "+elapsedTime+"</b>");
			success = true;
			addressContent = www.text;
		}
		www.Dispose();
		// checking is cleared before the report, so a listener that calls CheckAvailability from
		// OnCheckComplete passes the guard and gets the cached result.
		checking = false;
		ReportBackAvailability(success );

	}

	private IEnumerator CheckByPing() {
		if(checking) yield break;
		elapsedTime = 0;

		checking = true;
		Ping ping = new Ping( GetHost() );
		if( Debug.isDebugBuild ) Debug.Log("Checking Internet - PINGING");
		while(elapsedTime < timeoutTime) {
			if ( ping.isDone ) {
				if( Debug.isDebugBuild ) Debug.Log ("Done Checking Internet Connectivity - CONNECTED");
				checking = false;
				ReportBackAvailability( true );
				yield break;
			}
			if( OnChecking != null ) OnChecking( elapsedTime / timeoutTime );
			elapsedTime += Mathf.Clamp( Time.deltaTime, 0.01667f, timeoutTime);
			yield return null;

		}
		checking = false;
		if( Debug.isDebugBuild ) Debug.Log ("Done Checking Internet Connectivity - NOT CONNECTED");
		ReportBackAvailability( false );
	}

	private void ReportBackAvailability(bool isAvailable) {
		available = isAvailable;
		lastCheckTime = Time.time;
		if( OnCheckComplete != null ) OnCheckComplete( available );
	}
	void CheckWithDNS () {
		checking = true;
		IPAddress[] ips;
		try {
			
			if( Debug.isDebugBuild ) Debug.Log ("Check DNS at host: "+GetHost() );
			StartCoroutine( KeepTime() );
			ips = Dns.GetHostAddresses( GetHost() );
		} catch {
			checking = false;
			if( Debug.isDebugBuild ) Debug.Log ("Done Checking Internet Connectivity - NOT CONNECTED");
			ReportBackAvailability( false );
			return;  
		} 

		checking = false;
		StopAllCoroutines ();
		if (ips != null && ips.Length > 0) {
			if( Debug.isDebugBuild ) Debug.Log ("Done Checking Internet Connectivity - CONNECTED - "+ips[0] );
			ReportBackAvailability( true );
		} else {
			if( Debug.isDebugBuild ) Debug.Log ("Done Checking Internet Connectivity - NOT CONNECTED");
			ReportBackAvailability( false );
		}
	}

	private IEnumerator KeepTime() {
		yield return Yielders.Get(5f);
		checking = false;
		if( Debug.isDebugBuild ) Debug.Log ("Done Checking Internet Connectivity - NOT CONNECTED");
		ReportBackAvailability( false );
	}


	void CheckWithWebRequest () {
		System.Net.HttpWebRequest request = (HttpWebRequest)WebRequest.Create ("http://"+GetHost());

		bool success = false;
		using ( System.Net.HttpWebResponse response = (System.Net.HttpWebResponse)request.GetResponse()) {
			success = ((int)response.StatusCode < 299 && ( int )response.StatusCode >= 200);
		}

		if( Debug.isDebugBuild ) Debug.Log ("Done Checking Internet Connectivity - CONNECTED: "+success);
		ReportBackAvailability( success );
	}

	/// <summary>
	/// Uses the host saved under internetCheckHost and falls back to defaultHost only when the
	/// stored value is null.
	/// </summary>
	private string GetHost() {
		string host = PreviewLabs.PlayerPrefs.GetString("internetCheckHost");
		if ( host != null )
			return host;
		return defaultHost;
	}
}
