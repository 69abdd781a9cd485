/*
 * Builds MasterAudio's music playlist at Awake and starts it when a preload or replay notification
 * arrives. SetBundledMusic reuses a built-in Resources track when a name in audioClips matches a
 * default, otherwise loads the clip from an already cached asset bundle, then pads with defaults
 * and replaces the playlist's settings. PlayMusic waits for the level to load outside the main
 * menu and for loadingMusic to clear, so playback starts on the new list.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DarkTonic.MasterAudio;

/// <summary>
/// Per-track inspector settings that SetBundledMusic copies into MusicSetting entries for
/// bundle-loaded clips.
/// </summary>
[System.Serializable]
public class MusicClipInfo
{
	[Tooltip("The name of the audio file")]
	public string clipName;
	
	[Tooltip("Reference to the audio file.  If no reference is provided, it will attempt to download the asset bundle.")]
	public AudioClip audioFile;
	
	[Tooltip("Whether the audio is a looping sound")]
	public bool loop;
	
	[Tooltip("The starting point of the audio. 0 means it starts from the begining.")]
	public float startTime;
	
	[Tooltip("The volume of the audio when played")]
	public float volume = 1f;
}

public class BundledMusicManager : MonoBehaviour {
	public MusicClipInfo[] audioClips;

	private MusicClipInfo[] defaultClips;
	private MasterAudio masterAudio;
	
	/// <summary>
	/// True while SetBundledMusic builds the list; PlayMusic waits on it.
	/// </summary>
	private bool loadingMusic;
	
	void Awake () 
	{
		// The private methods named after these notifications each start PlayMusic.
		NotificationCenter.DefaultCenter.AddObserver(this, "PreloadComplete");
		NotificationCenter.DefaultCenter.AddObserver(this, "OnReplay");

		// Four built-in Resources tracks under Music/, also used to pad the playlist to at least
		// four entries.
		defaultClips = new MusicClipInfo[4];
		defaultClips[0] = new MusicClipInfo();
		defaultClips[1] = new MusicClipInfo();
		defaultClips[2] = new MusicClipInfo();
		defaultClips[3] = new MusicClipInfo();
				
		defaultClips[0].clipName = "SGGP1Intro";
		defaultClips[0].loop = false;
		
		defaultClips[1].clipName = "SGGP1IntroLoop";
		defaultClips[1].loop = true;
		
		defaultClips[2].clipName = "SGGP1v3";
		defaultClips[2].loop = true;
		
		defaultClips[3].clipName = "SGLevelComplete2";
		defaultClips[3].loop = false;
		
		masterAudio = MasterAudio.Instance;
		
		// The coroutine runs up to its first yield inside this call, so loadingMusic is already
		// set before Awake returns.
		StartCoroutine(SetBundledMusic());
	}
	
	IEnumerator SetBundledMusic() 
	{
		int audioCount = audioClips.Length;
		List<MusicSetting> newMusicList = new List<MusicSetting>();
		bool cached = false;
	
		List<MusicSetting> thePlaylist = null;
		
		for (int a = 0; a < masterAudio.musicPlaylists.Count; ++a)
		{
			if (masterAudio.musicPlaylists[a].playlistName == "music")
			{
				thePlaylist = masterAudio.musicPlaylists[a].MusicSettings;
				break;
			}
		}
		
		// Without a playlist named music nothing is built and loadingMusic stays false, so
		// PlayMusic does not wait.
		if (thePlaylist == null)
		{
			yield break;
		}
		
		loadingMusic = true;
		
		if (audioCount > 0)
		{
			for (int i = 0; i < audioCount; ++i)
			{
				cached = false;
			
				//are any the default clips?
				for (int j = 0; j < thePlaylist.Count && j < defaultClips.Length; ++j)
				{
					if (Debug.isDebugBuild) Debug.Log ("new audio Clip: " + audioClips[i].clipName + " checked against: " + thePlaylist[j].clip.name);
					
					// Only the first min(playlist count, 4) defaults are compared; with a
					// two-entry playlist, a name matching defaultClips[3] goes to the bundle path.
					if (audioClips[i].clipName == defaultClips[j].clipName)
					{
						//matching audio clip found, can utilize that one instead of downloading a new one
						if (Debug.isDebugBuild) Debug.Log ("found a matching audio clip");
					
						// The entry takes the default's loop, start and volume, not
						// audioClips[i]'s, while songIndex follows the audioClips position.
						MusicSetting m = new MusicSetting();
						m.alias = defaultClips[j].clipName;
						m.audLocation = MasterAudio.AudioLocation.ResourceFile;
						m.resourceFileName = "Music/" + defaultClips[j].clipName;
						m.isLoop = defaultClips[j].loop;
						m.customStartTime = defaultClips[j].startTime;
						m.volume = defaultClips[j].volume;
						
						m.songName = defaultClips[j].clipName;
						m.songIndex = i;
	
						newMusicList.Add(m);
						cached = true;
						break;
					}
				}
				if (cached) continue;
				
				string clipUrl = UpdateManager.GetAssetBundleUrl(audioClips[i].clipName, GameParameters.Instance.musicVersion);
				int clipVersion = UpdateManager.GetAssetBundleVersion(audioClips[i].clipName);
				
				// A null URL skips the entry without logging the not-cached warning.
				if (clipUrl == null) continue;
						
				// Version 0 skips loading, and an uncached bundle is left out rather than
				// downloaded.
				if (clipVersion != 0)
				{
					cached = Caching.IsVersionCached(clipUrl, clipVersion);
					
					if (Debug.isDebugBuild) Debug.Log ("clip: " + clipUrl + " version: " + clipVersion + " is cached: " + cached);
					
					if (cached)
					{
						AssetBundle bundleContent;
						using (WWW www = WWW.LoadFromCacheOrDownload(clipUrl, clipVersion))
						{
							yield return www;
							
							if (string.IsNullOrEmpty(www.error))
							{
								bundleContent = www.assetBundle;
							}
							else
							{
								if (Debug.isDebugBuild) Debug.LogWarning(www.error);
								// This break leaves the loop over audioClips, so later entries are
								// not processed and padding runs next.
								break;
							}
						}
						
						//is there something in the AssetBundle?
						if (bundleContent != null)
						{
							//create a new audio clip from the AssetBundle
							MusicSetting m = new MusicSetting();
							m.audLocation = MasterAudio.AudioLocation.Clip;
							m.clip = (AudioClip)bundleContent.LoadAllAssets()[0];
							
							if (m.clip != null)
							{
								m.alias = m.clip.name;
								m.isLoop = audioClips[i].loop;
								m.customStartTime =  audioClips[i].startTime;
								m.volume = audioClips[i].volume;
								
								m.songName = m.clip.name;
								m.songIndex = i;
								
								newMusicList.Add(m);
								
								if (Debug.isDebugBuild) Debug.Log ("Assigning new music: " + m.clip.name);
								
								// Unload the AssetBundles compressed contents to conserve memory
								bundleContent.Unload(false);
							}
							else
							{
								// Unload(true) also destroys assets loaded from the bundle, unlike
								// the Unload(false) that keeps an assigned clip.
								if (Debug.isDebugBuild) Debug.LogWarning("No clip found in the AssetBundle: " + bundleContent.name);
								
								// Unload the AssetBundles compressed contents to conserve memory
								bundleContent.Unload(true);
							}						
						}
					}
				}
					
				if (cached == false && Debug.isDebugBuild) Debug.LogWarning (clipUrl + " is NOT cached.");
			}
		}
		
		//make sure we have at least the default tracks
		if (newMusicList.Count < defaultClips.Length)
		{
			// Padding starts at the current count: with two entries built, defaultClips[2] and [3]
			// are appended, giving four.
			for (int i = newMusicList.Count; i < defaultClips.Length; ++i)
			{
				MusicSetting m = new MusicSetting();
				m.alias = defaultClips[i].clipName;
				m.audLocation = MasterAudio.AudioLocation.ResourceFile;
				m.resourceFileName = "Music/" + defaultClips[i].clipName;
				m.isLoop = defaultClips[i].loop;
				m.customStartTime = defaultClips[i].startTime;
				m.volume = defaultClips[i].volume;
				
				m.songName = defaultClips[i].clipName;
				m.songIndex = i;
				
				newMusicList.Add(m);
			}
		}
		
		//assign the new music clips to the MasterAudio controller
		for (int i = 0; i < MasterAudio.Instance.musicPlaylists.Count; ++i)
		{
			if (MasterAudio.Instance.musicPlaylists[i].playlistName == "music")
			{
				if (Debug.isDebugBuild) Debug.Log ("Assigning new music clips to MasterAudio.");
				// Replaces the playlist's settings list wholesale with newMusicList.
				MasterAudio.Instance.musicPlaylists[i].MusicSettings = newMusicList;
				break;
			}
		}
		
		loadingMusic = false;		
	}
	
	private IEnumerator PlayMusic() 
	{
		// If GameState is not ready, playback does not wait for a level load.
		if (Singlet<GameState>.IsReady())
		{
			if (Singlet<GameState>.Instance.mainMenuActive == false)
			{
				while (!Singlet<GameState>.Instance.levelLoaded) yield return null;
			}
		}
		
		if (PlaylistController.InstanceByName("AmbientPlaylistController", false) != null)
		{
			// The ambient clip is queued before, and independently of, the music load finishing.
			MasterAudioExtensions.QueuePlaylistClip("AmbientPlaylistController", 0);
		}
		
		while (loadingMusic) yield return null;
		
		MasterAudio.StartPlaylist("MusicPlaylistController", "music");
		
	}
	
	private void PreloadComplete()
	{
		StartCoroutine(PlayMusic());
	}
	
	private void OnReplay()
	{
		StartCoroutine(PlayMusic());
	}

}
