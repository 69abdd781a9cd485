// Stand-in for DarkTonic.MasterAudio.PlaylistController: keeps the playlist, song, state and volume of one music player; plays nothing (not the vendor's code).
using System.Collections.Generic;
using UnityEngine;

namespace DarkTonic.MasterAudio
{
    public class PlaylistController : MonoBehaviour
    {
        public enum PlaylistStates
        {
            NotInScene,
            Stopped,
            Playing,
            Paused,
            Crossfading
        }

        private static readonly List<PlaylistController> instances = new List<PlaylistController>();

        public string startPlaylistName = "";
        public bool startPlaylistOnAwake;

        // host: flipped by MasterAudio.ToggleMuteAllPlaylists.
        public bool Muted;

        private MasterAudio.Playlist currentPlaylist;
        private MusicSetting currentSong;
        private MusicSetting queuedSong;
        private AudioSource audioSource;
        private float playlistVolume = 1f;
        private float fadeTarget;
        private float fadeSpeed;
        private bool fading;

        public static List<PlaylistController> Instances
        {
            get
            {
                instances.RemoveAll(c => c == null);
                return instances;
            }
        }

        public static PlaylistController InstanceByName(string playlistControllerName, bool errorIfNotFound = true)
        {
            var found = Instances.Find(c => c.name == playlistControllerName);
            if (found == null && errorIfNotFound)
            {
                Debug.LogError("Could not find Playlist Controller '" + playlistControllerName + "'.");
            }
            return found;
        }

        public PlaylistStates PlaylistState { get; private set; }

        public MasterAudio.Playlist CurrentPlaylist
        {
            get
            {
                if (currentPlaylist == null && !string.IsNullOrEmpty(startPlaylistName))
                {
                    currentPlaylist = MasterAudio.GrabPlaylist(startPlaylistName);
                }
                return currentPlaylist;
            }
        }

        public AudioClip CurrentPlaylistClip
        {
            get { return ClipOf(currentSong); }
        }

        /// <summary>
        /// One AudioSource is fetched or added on demand, where the real controller switches
        /// between two sources to crossfade.
        /// </summary>
        public AudioSource ActiveAudioSource
        {
            get
            {
                if (audioSource == null)
                {
                    audioSource = gameObject.GetComponent<AudioSource>();
                    if (audioSource == null)
                    {
                        audioSource = gameObject.AddComponent<AudioSource>();
                    }
                }
                return audioSource;
            }
        }

        public AudioSource CurrentPlaylistSource
        {
            get { return ActiveAudioSource; }
        }

        public float PlaylistVolume
        {
            get { return playlistVolume; }
            set
            {
                playlistVolume = value;
                // The volume and its fade in Update change only this number; no AudioSource volume
                // follows it, as it does in the real controller.
                fading = false;
            }
        }

        private void Awake()
        {
            if (!instances.Contains(this))
            {
                instances.Add(this);
            }
            PlaylistState = PlaylistStates.Stopped;
        }

        private void Start()
        {
            if (startPlaylistOnAwake && !string.IsNullOrEmpty(startPlaylistName) && PlaylistState == PlaylistStates.Stopped)
            {
                StartPlaylist(startPlaylistName);
            }
        }

        private void OnDestroy()
        {
            instances.Remove(this);
        }

        private void Update()
        {
            if (!fading)
            {
                return;
            }
            float step = fadeSpeed * Time.deltaTime;
            if (Mathf.Abs(fadeTarget - playlistVolume) <= step)
            {
                playlistVolume = fadeTarget;
                fading = false;
            }
            else
            {
                playlistVolume += playlistVolume < fadeTarget ? step : -step;
            }
        }

        private static AudioClip ClipOf(MusicSetting song)
        {
            if (song == null)
            {
                return null;
            }
            if (song.audLocation == MasterAudio.AudioLocation.Clip || song.clip != null)
            {
                return song.clip;
            }
            return Resources.Load<AudioClip>(song.resourceFileName);
        }

        private MusicSetting FindSong(string clipName)
        {
            var playlist = CurrentPlaylist;
            if (playlist == null)
            {
                return null;
            }
            return playlist.MusicSettings.Find(s => s.alias == clipName || s.songName == clipName
                || (s.clip != null && s.clip.name == clipName) || s.resourceFileName == clipName);
        }

        /// <summary>
        /// Switches at once: the clip is never set on the AudioSource or played, and the song's
        /// volume, loop and start time go unused, so PlaylistState never reaches Crossfading and
        /// crossFadeTime has no effect, unlike the real controller.
        /// </summary>
        private void PlaySong(MusicSetting song)
        {
            currentSong = song;
            queuedSong = null;
            PlaylistState = PlaylistStates.Playing;
            ActiveAudioSource.timeSamples = 0;
        }

        public void StartPlaylist(string playlistName)
        {
            currentPlaylist = MasterAudio.GrabPlaylist(playlistName);
            RestartPlaylist();
        }

        public void RestartPlaylist()
        {
            var playlist = CurrentPlaylist;
            if (playlist == null || playlist.MusicSettings.Count == 0)
            {
                return;
            }
            PlaySong(playlist.MusicSettings[0]);
        }

        public void StopPlaylist()
        {
            PlaylistState = PlaylistStates.Stopped;
            currentSong = null;
            queuedSong = null;
        }

        public void PausePlaylist()
        {
            if (PlaylistState == PlaylistStates.Playing || PlaylistState == PlaylistStates.Crossfading)
            {
                PlaylistState = PlaylistStates.Paused;
            }
        }

        public void UnpausePlaylist()
        {
            if (PlaylistState == PlaylistStates.Paused)
            {
                PlaylistState = PlaylistStates.Playing;
            }
        }

        public bool TriggerPlaylistClip(string clipName)
        {
            var song = FindSong(clipName);
            if (song == null)
            {
                return false;
            }
            PlaySong(song);
            return true;
        }

        // A queued song starts at once when nothing plays, else when the next song is asked for.
        public void QueuePlaylistClip(string clipName)
        {
            var song = FindSong(clipName);
            if (song == null)
            {
                return;
            }
            if (PlaylistState == PlaylistStates.Playing)
            {
                queuedSong = song;
            }
            else
            {
                PlaySong(song);
            }
        }

        public void PlayNextSong()
        {
            if (queuedSong != null)
            {
                PlaySong(queuedSong);
                return;
            }
            var playlist = CurrentPlaylist;
            if (playlist == null || playlist.MusicSettings.Count == 0)
            {
                return;
            }
            int index = playlist.MusicSettings.IndexOf(currentSong);
            PlaySong(playlist.MusicSettings[(index + 1) % playlist.MusicSettings.Count]);
        }

        public void FadeToVolume(float targetVolume, float fadeTime)
        {
            if (fadeTime <= 0f)
            {
                PlaylistVolume = targetVolume;
                return;
            }
            fadeTarget = targetVolume;
            fadeSpeed = Mathf.Abs(targetVolume - playlistVolume) / fadeTime;
            fading = true;
        }
    }
}
