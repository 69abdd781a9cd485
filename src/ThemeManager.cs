using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using DarkTonic.MasterAudio;

/// <summary>
/// Picks one theme per run in Awake and pushes its settings into the sky, lightning, rare item,
/// particle, prop and music systems before they start.
/// </summary>
public class ThemeManager : MonoBehaviour {

	public Theme[] themes;
    public CharacterMotor playerMotor;
	public ObstacleManager obstacleManager;
	public PickupItemManager pickupItemManager;
    public PropManager propManager;
    public PowerUpManager powerUpManager;
    public RareItemManager rareItemManager;
    public GameManager gameManager;

    [Header("Music and FX Related")]
    public PlaylistController musicController;
	public PlaylistController ambientController;

    [Header("Lightning System")]
    public LightningAnimator lightningManager;
    public SkyAndFogManager skyAndFogManager;
	public LightRayManager lightRayManager;
	public int themeIndex = -1;
	public ParticleSystem fallingStars;
    public ParticleSystem fallingStingers;

	private ParticleSystem.EmissionModule fallingStarsEmmiter;
	private ParticleSystem.EmissionModule fallingStingersEmmiter;

	private MusicClipInfo[] defaultClips;

	private Theme theme;

    private void Awake()
    {
		if (themeIndex < 0)
		{
		  	// With no fixed index a random theme is chosen; Random.Range with ints excludes the
		  	// upper bound, so any index from 0 to themes.Length - 1 can come up.
		  	theme = themes[Random.Range(0, themes.Length)];
		}
		else
		{
			theme = themes[themeIndex];
		}

		// cache the default music clips that come with the player
		defaultClips = new MusicClipInfo[4];

		// zero
		defaultClips[0] = new MusicClipInfo();
		// one
		defaultClips[1] = new MusicClipInfo();
		// two
		defaultClips[2] = new MusicClipInfo();
		// three
		defaultClips[3] = new MusicClipInfo();

		// set the default clip values

		// clip 0
		defaultClips[0].clipName = "SGGP1Intro";
		defaultClips[0].loop = false;

		// clip 1
		defaultClips[1].clipName = "SGGP1IntroLoop";
		defaultClips[1].loop = true;

		// clip 2
		defaultClips[2].clipName = "SGGP1v3";
		defaultClips[2].loop = true;

		// clip 3
		defaultClips[3].clipName = "SGLevelComplete2";
		defaultClips[3].loop = false;

		// Runs as a coroutine because a cached bundle load yields; the music playlist is only
		// replaced once every theme track has been resolved.
		StartCoroutine(SetMusic());

		// setup the main ambient track window
		if (theme.ambient.audioFile != null) 
        {
			// prepare the playlists
			MasterAudio.Playlist ambientPlaylist = null;

			ambientPlaylist = MasterAudio.GrabPlaylist (ambientController.startPlaylistName);

			// An empty ambient playlist gets one blank entry so slot 0 can be filled with the
			// theme's ambient clip.
			if (ambientPlaylist.MusicSettings.Count == 0)
			{
				ambientPlaylist.MusicSettings.Add (new MusicSetting ());
			}

			ambientPlaylist.MusicSettings [0].clip = theme.ambient.audioFile;
			ambientPlaylist.MusicSettings [0].isLoop = theme.ambient.loop;
			ambientPlaylist.MusicSettings [0].customStartTime = theme.ambient.startTime;
			ambientPlaylist.MusicSettings [0].volume = theme.ambient.volume;
			ambientPlaylist.MusicSettings [0].songName = theme.ambient.audioFile.name;
			ambientPlaylist.MusicSettings [0].songIndex = 0;
			ambientController.startPlaylistOnAwake = true;
		}

		if (skyAndFogManager != null)
		{
			skyAndFogManager.selectedIndex = theme.skyIndex;
			skyAndFogManager.fogDensity = theme.fogDensity;
			if (lightRayManager != null && theme.skyIndex >= 0)
			{
				// The ray tint follows the fog colour, made 0.2 brighter per channel and 0.45 less
				// opaque; a fog alpha of 1 gives a tint alpha of 0.55.
				lightRayManager.tint = skyAndFogManager.skyAndFog[theme.skyIndex].fogColor + new Color(0.2f, 0.2f, 0.2f, -0.45f);
			}
		} 

		if (theme.lightningEnabled && lightningManager != null)
		{
			lightningManager.enabled = true;
			lightningManager.lightningActive = true;
			lightningManager.frequencyMinMax = theme.frequencyMinMax;		
			lightningManager.strikeObjects = theme.strikeObjects;
		}

		// aadd some tunnel door rare items here if the theme allows it
		if (theme.tunnelAllowed && rareItemManager != null)
		{
			RareItem rareItem = new RareItem();
			rareItem.item = Resources.Load<Transform>("Items/tunnelTrigger");
			rareItem.maximumAppearances = 2;
			// Int ranges exclude the maximum, so the odds land between 70 and 89 and the spacing
			// between 800 and 1199.
			rareItem.oddsOfAppearing = Random.Range(70, 90);
			rareItem.minimumDistanceAppart = Random.Range(800, 1200);
			rareItem.preferedLane = Lane.Center;
			rareItem.spawnOnPreferedLaneOnly = false;

			rareItemManager.rareItems.Add(rareItem);
		}

		// aadd some wind rare items here if the theme allows it
		if (theme.windAllowed && rareItemManager != null)
		{
			RareItem rareItem = new RareItem();
			rareItem.item = Resources.Load<Transform>("Obstacles/wind");
			// Minus one is passed as the appearance cap, unlike the tunnel item's limit of 2.
			rareItem.maximumAppearances = -1;
			rareItem.oddsOfAppearing = Random.Range(1, 50);
			rareItem.minimumDistanceAppart = Random.Range(300, 1000);
			rareItem.preferedLane = Lane.Center;
			rareItem.spawnOnPreferedLaneOnly = true;

			rareItemManager.rareItems.Add(rareItem);
		}
		
		// setup the falling star stuff
		if (fallingStars != null)
		{
            fallingStarsEmmiter = fallingStars.emission;

            // A count of zero or less turns the emitter off and adds no star coin trigger.
            if (theme.fallingStarCount > 0)
            {
                fallingStarsEmmiter.rateOverTime = theme.fallingStarCount;

				// Add star coin logic here to the events
				GameEventTrigger triggerStarCoin = new GameEventTrigger();
				triggerStarCoin.trigger = GameTriggerType.ModuleIndex;
				// The numeric triggerValue and the string value carry the same module index and
				// are set together.
				triggerStarCoin.triggerValue = 2;
				triggerStarCoin.value = "2";
				triggerStarCoin.gameEvents = new GameEvent[1];
				triggerStarCoin.gameEvents[0] = new GameEvent();
				triggerStarCoin.gameEvents[0].type = GameEventType.AddPickupItem;
				triggerStarCoin.gameEvents[0].inputValue = "starCoinBounce";
				gameManager.gameEventTriggers.Add(triggerStarCoin);
            }
			else
			{
				fallingStarsEmmiter.enabled = false;
			}
		}

		// setup the falling stinger stuff
		if (fallingStingers != null)
		{
			fallingStingersEmmiter = fallingStingers.emission;

            // Stingers mirror the star setup, but they add a damageStar obstacle at module index 1
            // instead of a pickup.
            if (theme.fallingStingerCount > 0)
            {
                fallingStingersEmmiter.rateOverTime = theme.fallingStingerCount;

                GameEventTrigger triggerDamageStar = new GameEventTrigger();
                triggerDamageStar.trigger = GameTriggerType.ModuleIndex;
                triggerDamageStar.triggerValue = 1;
                triggerDamageStar.value = "1";
                triggerDamageStar.gameEvents = new GameEvent[1];
                triggerDamageStar.gameEvents[0] = new GameEvent();
                triggerDamageStar.gameEvents[0].type = GameEventType.AddObstacle;
                triggerDamageStar.gameEvents[0].inputValue = "damageStar";
                gameManager.gameEventTriggers.Add(triggerDamageStar);
            }
            else
            {
				fallingStingersEmmiter.enabled = false;
            }
		}

        // setup the prop manager with the theme related items
		if (propManager != null && theme.allowedPropItems.Length > 0)
        {
			propManager.itemPrefabs.AddRange(theme.allowedPropItems);

			propManager.everyNthModuleMin = theme.propEveryNthModuleMin;
			propManager.everyNthModuleMax = theme.propEveryNthModuleMax;
		}
    }

    /// <summary>
    /// Sets the music for the theme based on the clip strings in the Sound Manager and the controller used.
    /// </summary>
    /// <returns>The music.</returns>
    private IEnumerator SetMusic()
	{
		// prepare the playlists
		MasterAudio.Playlist musicPlaylist = null;

		// Without a playlist matching the controller's start name the music stays as it is.
		musicPlaylist = MasterAudio.GrabPlaylist (musicController.startPlaylistName);

		if (musicPlaylist == null)
		{
			yield break;
		}

		// setup the main music tracks here
		List<MusicSetting> newMusicList = new List<MusicSetting>();

		// iterate through the number of new clips only
		for (int i = 0 ; i < theme.music.Length ; i ++)
		{
			// first check the playlist to see if the track is in the audio clip add on pack (cached already)
			// then check to see if the clip is in the downloaded asset bundle cache

			bool cached = false;

			// A theme track whose name matches a built-in clip loads from Resources under "Music/"
			// and takes the built-in loop, start time and volume, not the theme's.
			for (int n = 0 ; n < defaultClips.Length ; n ++)
			{
				if (Debug.isDebugBuild) Debug.Log("new audio Clip: " +  theme.music[i].clipName + " checked against: " + defaultClips[n].clipName);

				if (theme.music[i].clipName == defaultClips[n].clipName)
				{  
					if (Debug.isDebugBuild) Debug.Log("found a matching audio clip");
					// the track is in the default clip pack
					var ms = new MusicSetting();
					ms.alias = defaultClips[n].clipName;
					ms.audLocation = MasterAudio.AudioLocation.Resource;
					ms.resourceFileName = "Music/" + defaultClips[n].clipName;
					ms.isLoop = defaultClips[n].loop;
					ms.customStartTime = defaultClips[n].startTime;
					ms.volume = defaultClips[n].volume;
					ms.songName = defaultClips[n].clipName;
					ms.songIndex = i;	
					
					newMusicList.Add(ms);

					cached = true;
					
					break;
				}		
			}

			if (cached) continue;
									
			string assetBundleName = theme.music[i].clipName;
			string clipUrl = UpdateManager.GetAssetBundleUrl(assetBundleName, GameParameters.Instance.musicVersion);
			int clipVersion = UpdateManager.GetAssetBundleVersion(assetBundleName);

            // Tracks without a bundle URL are skipped and leave no entry, so the list can end up
            // shorter than theme.music.
            if (clipUrl == null) continue;

			if (Debug.isDebugBuild) Debug.Log("clipUrl: " + clipUrl + " clipVersion: " + clipVersion + " cached: " + Caching.IsVersionCached (clipUrl, clipVersion));

			// Only bundles already in the cache are loaded, so a run never waits on a fresh
			// download; version 0 or an uncached version skips the track.
			if (clipVersion != 0)
			{
				cached = Caching.IsVersionCached (clipUrl, clipVersion);
				
				if (cached)
				{
					// Start a download of the given URL
					using (WWW www = WWW.LoadFromCacheOrDownload (clipUrl, clipVersion))
					{
						// Wait for download to complete
						yield return www;
						
						// Handle errors
						if (!string.IsNullOrEmpty (www.error))
						{
							if (Debug.isDebugBuild) Debug.Log(www.error);
							// A load error ends the whole track loop, so any later theme tracks
							// are not tried either.
							break;
						}
						else
						{
							// Extract the AssetBundle
							AssetBundle bundleContent = www.assetBundle;
													
							if (bundleContent != null)
							{								
								var ms = new MusicSetting();
								ms.audLocation = MasterAudio.AudioLocation.Clip;
								// Only the first asset in the bundle is used, and it is cast
								// straight to AudioClip.
								ms.clip = (AudioClip)bundleContent.LoadAllAssets()[0];

								// first ensure there is actually a clip to load and not a file that failed to download
								if (ms.clip != null)
								{
									ms.alias = ms.clip.name;
									ms.isLoop = theme.music [i].loop;
									ms.customStartTime = theme.music [i].startTime;
									ms.volume = theme.music [i].volume;
									ms.songName = ms.clip.name;
									ms.songIndex = i;

									newMusicList.Add (ms);

									if (Debug.isDebugBuild) Debug.Log ("Assigning new music: " + ms.clip.name);

									// Unload(false) frees the bundle but keeps the loaded clip
									// alive for the playlist.
									bundleContent.Unload (false);
								}
								else
								{
									if (Debug.isDebugBuild) Debug.LogWarning("No clip found in the AssetBundle: " + bundleContent.name);
									bundleContent.Unload(true);
								}
							}
						}
					}
				}
			}
		}

		// now check if we need to add back default playlist clips

		for (int i = newMusicList.Count; i < defaultClips.Length; i ++)
		{
			MusicSetting ms = new MusicSetting ();
			ms.alias = defaultClips [i].clipName;
			ms.audLocation = MasterAudio.AudioLocation.Resource;
			ms.resourceFileName = "Music/" + defaultClips[i].clipName;
			ms.isLoop = defaultClips [i].loop;
			ms.customStartTime = defaultClips [i].startTime;
			ms.volume = defaultClips [i].volume;
			ms.songName = defaultClips [i].clipName;
			ms.songIndex = i;	
					
			newMusicList.Add(ms);
		}

		// finally we pass the clips to the main jukebox for playing during the game

		if (Debug.isDebugBuild) Debug.Log("Assigning new music clips to MasterAudio.");
		// The playlist's settings are replaced wholesale, so anything it held before is dropped.
		musicPlaylist.MusicSettings = newMusicList;
    }
}
