/*
 * Gets the GameParameters asset from an asset bundle on the update server and reports it through
 * OnComplete, falling back to the Resources copy or a new instance. Get builds the bundle URL and
 * reads the stored version, then loads straight from the cache or asks InternetAvailability first.
 * HandleOnCheckComplete starts the download coroutine or uses the defaults. The object survives
 * scene loads, and the downloading flag blocks a second fetch while one is running.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using PreviewLabs;

public class GameParametersHelper : Singlet<GameParametersHelper> {
	const string assetName = "GameParameters";
	const string assetFolder = "Resources";
	const string assetExtension = ".asset";
	const string bundleExtension = ".unity3d";
	
	GameParameters gameParameters;
	
	public System.Action<GameParameters> OnComplete;
	
	string url;
	int currentVersion;
	
	bool downloading;
	
	void Awake () {
		DontDestroyOnLoad(gameObject);
	}
	
	public void Get() {
		// Once parameters are loaded and a listener is set, later calls just repeat the result.
		if(gameParameters != null && OnComplete != null) {
			OnComplete(gameParameters);
			return;
		}
		
		if(url == null) {
			url = Path.Combine(UpdateManager.updateListUrl, string.Format("{0}{1}", assetName, bundleExtension));
		}
		
		if(currentVersion == 0) {
			currentVersion = PreviewLabs.PlayerPrefs.GetInt("GameParametersVersion", 0);
		}
		
		if(!downloading) {
			// A cached version needs no network check, so loading starts directly.
			if (!Caching.IsVersionCached(url, currentVersion)) {
				Singlet<InternetAvailability>.Instance.OnCheckComplete += HandleOnCheckComplete;
				Singlet<InternetAvailability>.Instance.CheckAvailability(true);
			}
			else {
				HandleOnCheckComplete(true);
			}
		}
	}
	
	void HandleOnCheckComplete (bool isAvailable)
	{
		if(isAvailable) {
			StartCoroutine(GetGameParametersAssetBundle());
		}
		else {
			GetDefaultParameters();
			if(OnComplete != null)
				OnComplete(gameParameters);
		}
	}

	public IEnumerator GetGameParametersAssetBundle () {
		downloading = true;
		
		if(Debug.isDebugBuild) Debug.Log("GameParameters - LoadFromCacheOrDownload: " + url + " version: " + currentVersion);
		using(var www = WWW.LoadFromCacheOrDownload(url, currentVersion)) {
			yield return www;
			if(Debug.isDebugBuild) Debug.Log("GameParameters - Done downloading");
			if (!string.IsNullOrEmpty(www.error)) {
				if(Debug.isDebugBuild) Debug.Log("GameParameters Error: " + www.error);
			}
			else {
				if(Debug.isDebugBuild) Debug.Log("GameParameters - setting instance to assetbundle");
				var gameBundle = www.assetBundle;
				
				if(Debug.isDebugBuild) Debug.Log("Asset Bundle contains GameParameters: " + gameBundle.Contains(assetName));
				
				// Takes the first asset in the bundle and casts it to GameParameters.
				gameParameters = (GameParameters)gameBundle.LoadAllAssets()[0];
				
				// Unload(false) frees the bundle but keeps the loaded parameters object alive.
				gameBundle.Unload(false);
			}
		}
		
		// When the download fails, the Resources copy or a new instance is used instead.
		if(gameParameters == null) {
			gameParameters = GetDefaultParameters();
		}
		
		if(OnComplete != null)
			OnComplete(gameParameters);
		
		downloading = false;
	}
	
	private GameParameters GetDefaultParameters () {
		if(Debug.isDebugBuild) Debug.Log("GameParameters - failed to retrieve - getting default");
		gameParameters = (GameParameters)Resources.Load(assetName, typeof(GameParameters));
		
		if(gameParameters == null) {
			if(Debug.isDebugBuild) Debug.Log("GameParameters - failed to get default - creating a new one.");
			gameParameters = ScriptableObject.CreateInstance<GameParameters>();
			PreviewLabs.PlayerPrefs.SetInt("GameParametersVersion", 0);
			PreviewLabs.PlayerPrefs.Flush();
		}
		
		return gameParameters;
	}
}
