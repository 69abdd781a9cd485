// Stand-in for UnityEngine.AudioSource, AudioClip and AudioListener: keep playback state; play nothing (not Unity's code).
namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        public AudioClip()
        {
            frequency = 44100;
        }

        public int frequency { get; private set; }

        // The clips are not shipped: a placeholder holds no samples.
        public float length
        {
            get { return 0f; }
        }
    }

    // Nothing is heard, so a clip started here never ends on its own.
    public sealed class AudioSource : Behaviour
    {
        private float sourceVolume = 1f;
        private float sourcePitch = 1f;

        public int timeSamples { get; set; }
        public bool isPlaying { get; private set; }
        public bool mute { get; set; }

        public float volume
        {
            get { return sourceVolume; }
            set { sourceVolume = Mathf.Clamp01(value); }
        }

        public float pitch
        {
            get { return sourcePitch; }
            set { sourcePitch = value; }
        }

        public void PlayDelayed(float delay)
        {
            isPlaying = true;
        }

        // A one-shot is mixed over the source and does not make the source itself play.
        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
        }
    }

    public sealed class AudioListener : Behaviour
    {
    }
}
