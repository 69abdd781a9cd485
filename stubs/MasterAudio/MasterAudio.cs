// Stand-in for DarkTonic.MasterAudio's MasterAudio, Playlist, MusicSetting and results: keeps bus, mixer and playlist state; plays nothing (not the vendor's code).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DarkTonic.MasterAudio
{
    public class MasterAudio : MonoBehaviour
    {
        public enum AudioLocation
        {
            Clip,
            Resource,
            ResourceFile
        }

        [Serializable]
        public class Playlist
        {
            public string playlistName = "";
            public float crossFadeTime = 1f;
            public List<MusicSetting> MusicSettings = new List<MusicSetting>();
        }

        public List<Playlist> musicPlaylists = new List<Playlist>();

        private static MasterAudio instance;
        private static readonly HashSet<string> mutedBuses = new HashSet<string>();

        public static MasterAudio Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = FindObjectOfType<MasterAudio>();
                }
                return instance;
            }
        }

        /// <summary>
        /// Always true here, even with no MasterAudio in the scene; the real property is true only
        /// once MasterAudio has set up its sound groups.
        /// </summary>
        public static bool SoundsReady
        {
            get { return true; }
        }

        /// <summary>
        /// Only stores the flag, so setting it silences nothing, unlike the real setter, which
        /// mutes the mixer.
        /// </summary>
        public static bool MixerMuted { get; set; }

        // host: whether MuteBus left the bus muted.
        public static bool IsBusMuted(string busName)
        {
            return mutedBuses.Contains(busName);
        }

        public static PlaylistController OnlyPlaylistController
        {
            get
            {
                var all = PlaylistController.Instances;
                return all.Count > 0 ? all[0] : null;
            }
        }

        private void Awake()
        {
            instance = this;
        }

        // Sounds

        private static PlaySoundResult Play(string soundGroupName)
        {
            // Every name succeeds, so the result always has SoundPlayed true and a playing
            // variation, even for an unknown group or a muted bus; the real MasterAudio reports no
            // play for a group it does not have.
            return new PlaySoundResult(soundGroupName);
        }

        /// <summary>
        /// Volume, pitch, delay and variation are ignored by every overload here, as are the source
        /// transform and attach or chaining flags of the 3D ones.
        /// </summary>
        public static bool PlaySoundAndForget(string sType, float volumePercentage = 1f, float? pitch = null, float delaySoundTime = 0f, string variationName = null)
        {
            return Play(sType).SoundPlayed;
        }

        public static PlaySoundResult PlaySound(string sType, float volumePercentage = 1f, float? pitch = null, float delaySoundTime = 0f, string variationName = null)
        {
            return Play(sType);
        }

        public static bool PlaySound3DAtTransformAndForget(string sType, Transform sourceTrans, float volumePercentage = 1f, float? pitch = null, float delaySoundTime = 0f, string variationName = null)
        {
            return Play(sType).SoundPlayed;
        }

        public static PlaySoundResult PlaySound3DAtTransform(string sType, Transform sourceTrans, float volumePercentage = 1f, float? pitch = null, float delaySoundTime = 0f, string variationName = null, bool attachToSource = false, bool isChaining = false)
        {
            return Play(sType);
        }

        public static bool PlaySound3DFollowTransformAndForget(string sType, Transform sourceTrans, float volumePercentage = 1f, float? pitch = null, float delaySoundTime = 0f, string variationName = null)
        {
            return Play(sType).SoundPlayed;
        }

        public static PlaySoundResult PlaySound3DFollowTransform(string sType, Transform sourceTrans, float volumePercentage = 1f, float? pitch = null, float delaySoundTime = 0f, string variationName = null)
        {
            return Play(sType);
        }

        // Nothing keeps playing, so stopping sounds has nothing to stop.
        public static void StopSoundGroupOfTransform(Transform sourceTrans, string sType)
        {
        }

        public static void StopAllSoundsOfTransform(Transform sourceTrans)
        {
        }

        public static void StopAllOfSound(string sType)
        {
        }

        // Buses and mixer

        public static void MuteBus(string busName)
        {
            // Only records the name for IsBusMuted; no sound group is muted, as the real call
            // would do for the bus.
            mutedBuses.Add(busName);
        }

        public static void UnmuteBus(string busName, bool stopPlaylistIfMuted = false)
        {
            mutedBuses.Remove(busName);
        }

        /// <summary>
        /// Empty, while the real calls stop or unpause every sound group.
        /// </summary>
        public static void StopMixer()
        {
        }

        public static void UnpauseMixer()
        {
        }

        /// <summary>
        /// Pauses only the playlists; the real call also pauses the mixer.
        /// </summary>
        public static void PauseEverything()
        {
            foreach (var controller in PlaylistController.Instances)
            {
                controller.PausePlaylist();
            }
        }

        public static void StopEverything()
        {
            StopMixer();
            foreach (var controller in PlaylistController.Instances)
            {
                controller.StopPlaylist();
            }
        }

        // Playlists

        public static Playlist GrabPlaylist(string playlistName)
        {
            var ma = Instance;
            if (ma == null)
            {
                return null;
            }
            // An unknown name gives null without logging anything, unlike the real lookup, which
            // logs an error.
            return ma.musicPlaylists.Find(p => p.playlistName == playlistName);
        }

        /// <summary>
        /// errorIfNotFound is false, so an unknown controller name turns every public playlist call
        /// above into a silent no-op; the real lookup logs an error.
        /// </summary>
        private static PlaylistController Controller(string playlistControllerName)
        {
            return PlaylistController.InstanceByName(playlistControllerName, false);
        }

        public static void StartPlaylist(string playlistControllerName, string playlistName)
        {
            var c = Controller(playlistControllerName);
            if (c != null)
            {
                c.StartPlaylist(playlistName);
            }
        }

        public static void StopPlaylist(string playlistControllerName)
        {
            var c = Controller(playlistControllerName);
            if (c != null)
            {
                c.StopPlaylist();
            }
        }

        public static void PausePlaylist(string playlistControllerName)
        {
            var c = Controller(playlistControllerName);
            if (c != null)
            {
                c.PausePlaylist();
            }
        }

        public static void UnpausePlaylist(string playlistControllerName)
        {
            var c = Controller(playlistControllerName);
            if (c != null)
            {
                c.UnpausePlaylist();
            }
        }

        public static bool TriggerPlaylistClip(string clipName)
        {
            var c = OnlyPlaylistController;
            return c != null && c.TriggerPlaylistClip(clipName);
        }

        public static bool TriggerPlaylistClip(string playlistControllerName, string clipName)
        {
            var c = Controller(playlistControllerName);
            return c != null && c.TriggerPlaylistClip(clipName);
        }

        public static void TriggerNextPlaylistClip(string playlistControllerName)
        {
            var c = Controller(playlistControllerName);
            if (c != null)
            {
                c.PlayNextSong();
            }
        }

        public static void QueuePlaylistClip(string clipName)
        {
            var c = OnlyPlaylistController;
            if (c != null)
            {
                c.QueuePlaylistClip(clipName);
            }
        }

        public static void QueuePlaylistClip(string playlistControllerName, string clipName)
        {
            var c = Controller(playlistControllerName);
            if (c != null)
            {
                c.QueuePlaylistClip(clipName);
            }
        }

        public static void FadePlaylistToVolume(float targetVolume, float fadeTime)
        {
            var c = OnlyPlaylistController;
            if (c != null)
            {
                c.FadeToVolume(targetVolume, fadeTime);
            }
        }

        public static void FadePlaylistToVolume(string playlistControllerName, float targetVolume, float fadeTime)
        {
            var c = Controller(playlistControllerName);
            if (c != null)
            {
                c.FadeToVolume(targetVolume, fadeTime);
            }
        }

        public static void FadeAllPlaylistsToVolume(float targetVolume, float fadeTime)
        {
            foreach (var controller in PlaylistController.Instances)
            {
                controller.FadeToVolume(targetVolume, fadeTime);
            }
        }

        public static void ToggleMuteAllPlaylists()
        {
            foreach (var controller in PlaylistController.Instances)
            {
                // Flips only the flag: the AudioSource and the playlist volume are left unchanged.
                controller.Muted = !controller.Muted;
            }
        }
    }

    [Serializable]
    public class MusicSetting
    {
        public string alias = "";
        public MasterAudio.AudioLocation audLocation = MasterAudio.AudioLocation.Clip;
        public AudioClip clip;
        public string songName = "";
        public string resourceFileName = "";
        public float volume = 1f;
        public bool isLoop;
        public float customStartTime;
        public int songIndex;
    }

    public class PlaySoundResult
    {
        public PlaySoundResult(string soundGroupName)
        {
            SoundPlayed = true;
            ActingVariation = new SoundGroupVariation();
        }

        public bool SoundPlayed { get; private set; }
        public SoundGroupVariation ActingVariation { get; private set; }
    }

    // The variation that "plays" a sound: it is playing until stopped.
    public class SoundGroupVariation
    {
        public SoundGroupVariation()
        {
            IsPlaying = true;
        }

        public bool IsPlaying { get; private set; }

        public void Stop()
        {
            IsPlaying = false;
        }
    }

    // Plays sounds on UI events in Unity; here only a component that can be enabled or disabled.
    public class EventSounds : MonoBehaviour
    {
    }
}
