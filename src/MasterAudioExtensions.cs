/*
 * Wraps MasterAudio playlist calls so that a song can start from a chosen offset. The name
 * overloads search the current playlist of a named controller, or of the only controller, for the
 * first entry whose alias, song name, clip name or resource file name equals the given name. Only
 * after a match do they trigger or queue the song and set the active source's timeSamples to the
 * clip frequency times startTime. The index overloads queue the entry at a position by its clip
 * name, or by its resource file name when it has no clip.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

public static class MasterAudioExtensions {

	/// <summary>
	/// Returns false without calling MasterAudio when no entry matches. The seek needs a loaded
	/// clip for its frequency: 44100 Hz with startTime 2.5 gives timeSamples 110250. An entry with
	/// only a resource file name starts from the beginning.
	/// </summary>
	public static bool TriggerPlaylistClip(string playlistControllerName, string clipName, float startTime = 0) {
		var controller = PlaylistController.InstanceByName(playlistControllerName);
		var settings = controller.CurrentPlaylist.MusicSettings;
		for ( int i = 0; i < settings.Count; i++) {
			if ( settings[i].alias == clipName 
			    || settings[i].songName == clipName 
			    || (settings[i].clip != null && settings[i].clip.name == clipName )
			    || settings[i].resourceFileName == clipName ) {

				bool hasTriggered = MasterAudio.TriggerPlaylistClip( playlistControllerName, clipName );
				if( hasTriggered && settings[i].clip != null ) {
					controller.ActiveAudioSource.timeSamples = (int)(settings[i].clip.frequency * startTime);
				}
				return hasTriggered;
			}
		}
		return false;
	}

	public static bool TriggerPlaylistClip(string clipName, float startTime = 0) {
		var controller = MasterAudio.OnlyPlaylistController;
		var settings = controller.CurrentPlaylist.MusicSettings;
		for ( int i = 0; i < settings.Count; i++) {
			if ( settings[i].alias == clipName 
				|| settings[i].songName == clipName 
				|| (settings[i].clip != null && settings[i].clip.name == clipName )
				|| settings[i].resourceFileName == clipName ) {
				
				bool hasTriggered = MasterAudio.TriggerPlaylistClip( clipName );
				if( hasTriggered && settings[i].clip != null ) {
					controller.ActiveAudioSource.timeSamples = (int)(settings[i].clip.frequency * startTime);
				}
				return hasTriggered;
			}
		}
		return false;
	}

	/// <summary>
	/// The seek is applied only when the active source was not playing before the queue call. When
	/// a song was already playing, its position is left alone, so startTime does not reach the
	/// queued clip.
	/// </summary>
	public static void QueuePlaylistClip(string playlistControllerName, string clipName, float startTime = 0) {
		var controller = PlaylistController.InstanceByName(playlistControllerName);
		var settings = controller.CurrentPlaylist.MusicSettings;
		for ( int i = 0; i < settings.Count; i++) {
			if ( settings[i].alias == clipName 
			    || settings[i].songName == clipName 
			    || (settings[i].clip != null && settings[i].clip.name == clipName )
			    || settings[i].resourceFileName == clipName ) {
				
				bool wasPlaying = controller.ActiveAudioSource != null && controller.ActiveAudioSource.isPlaying;
				MasterAudio.QueuePlaylistClip( playlistControllerName, clipName );
				if( !wasPlaying && settings[i].clip != null ) {
					controller.ActiveAudioSource.timeSamples = (int)(settings[i].clip.frequency * startTime);
				}
				break;
			}
		}
	}

	public static void QueuePlaylistClip(string clipName, float startTime = 0) {
		var controller = MasterAudio.OnlyPlaylistController;
		var settings = controller.CurrentPlaylist.MusicSettings;
		for ( int i = 0; i < settings.Count; i++) {
			if ( settings[i].alias == clipName 
				|| settings[i].songName == clipName 
				|| (settings[i].clip != null && settings[i].clip.name == clipName )
				|| settings[i].resourceFileName == clipName ) {
				
				bool wasPlaying = controller.ActiveAudioSource != null && controller.ActiveAudioSource.isPlaying;
				MasterAudio.QueuePlaylistClip( clipName );
				if( !wasPlaying && settings[i].clip != null ) {
					controller.ActiveAudioSource.timeSamples = (int)(settings[i].clip.frequency * startTime);
				}
				break;
			}
		}
	}

	/// <summary>
	/// Needs a controller that was found and a clipIndex below the entry count. An entry with
	/// neither a clip nor a resource file name queues nothing but is still logged.
	/// </summary>
	public static void QueuePlaylistClip( string playlistControllerName, int clipIndex ) {
		var controller = PlaylistController.InstanceByName(playlistControllerName);
		if ( controller != null && controller.CurrentPlaylist.MusicSettings.Count > clipIndex ) {
			var clip = controller.CurrentPlaylist.MusicSettings[clipIndex];
			if ( clip.clip != null ) {
				MasterAudio.QueuePlaylistClip( playlistControllerName, clip.clip.name );
			} else if ( !string.IsNullOrEmpty( clip.resourceFileName ) ) {
				MasterAudio.QueuePlaylistClip( playlistControllerName, clip.resourceFileName );
			}
			Debug.Log ( "playlistControllerName: "+playlistControllerName + " clipIndex: "+clipIndex + " resourceFileName: "+clip.resourceFileName + " songName: "+clip.songName);
		}
	}

	/// <summary>
	/// Passes the single controller's own object name as the playlist controller name.
	/// </summary>
	public static void QueuePlaylistClip( int clipIndex ) {
		var controller = MasterAudio.OnlyPlaylistController;
		if ( controller.CurrentPlaylist.MusicSettings.Count > clipIndex ) {
			var clip = controller.CurrentPlaylist.MusicSettings[clipIndex];
			if ( clip.clip != null ) {
				MasterAudio.QueuePlaylistClip( controller.name, clip.clip.name );
			} else if ( !string.IsNullOrEmpty( clip.resourceFileName ) ) {
				MasterAudio.QueuePlaylistClip( controller.name, clip.resourceFileName );
			}
		}
	}
}
