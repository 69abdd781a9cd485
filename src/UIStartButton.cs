using UnityEngine;
using DarkTonic.MasterAudio;
using System.Collections.Generic;

/// <summary>
/// This class will begin the game and start the music playing if it was used in the menus
/// </summary>
public class UIStartButton : UIMenuButton
{
	PlayMasterAudioClip masterAudioClip;

    void Start()
    {
        masterAudioClip = GetComponent<PlayMasterAudioClip>();
    }

    protected override void OnRelease()
    {
        base.OnRelease();

		//tell thw world this play buttonw as pressed
		NotificationCenter.DefaultCenter.PostNotification( this, "OnGameStart" );

		//start playing the music
		if( Singlet<GameState>.Instance.playMusic && MasterAudio.SoundsReady )
		{
			if( masterAudioClip != null )
			{
				// Only the first configured track is used.
				MusicItem track = masterAudioClip.tracks[0];
				PlaylistController playlist = PlaylistController.InstanceByName( track.playlistName );
				List<MusicSetting> songList = playlist.CurrentPlaylist.MusicSettings;
				// Resource-loaded clips are queued by file name; others fall back to the song
				// name.
				string trackName = songList[track.clipIndex].resourceFileName;

				if( string.IsNullOrEmpty( trackName ) )
				{
					trackName = songList[track.clipIndex].songName;
				}

				bool wasPlaying = playlist.ActiveAudioSource != null && playlist.ActiveAudioSource.isPlaying;
				MasterAudio.QueuePlaylistClip( track.playlistName, trackName );
				// Starts partway in: sample rate times startTime seconds. Example: 44100 Hz and
				// 2.5 s gives sample 110250. A clip queued behind a playing song starts at its beginning.
				if( !wasPlaying )
					playlist.ActiveAudioSource.timeSamples = (int)( songList[track.clipIndex].clip.frequency * track.startTime );
			}
			else  //use default music music
			{

				if( Debug.isDebugBuild ) Debug.Log( "Play Music" );
				// Queues clip 2 of the default playlist.
				MasterAudioExtensions.QueuePlaylistClip( "MusicPlaylistController", 2 );
			}

			MasterAudio.PlaySoundAndForget( "BellTree" );
		}

	}
}
