// Stand-in for UnityEngine.Animation (legacy), AnimationState and PlayMode: keeps which states play; animates nothing (not Unity's code).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum PlayMode
    {
        StopSameLayer = 0,
        StopAll = 4
    }

    public class AnimationState
    {
        public string name { get; internal set; }
        public float normalizedTime { get; set; }
        internal bool enabled;
    }

    // Without clips nothing ends by itself: a state plays until another Play stops it.
    public class Animation : Behaviour, IEnumerable
    {
        private readonly List<AnimationState> states = new List<AnimationState>();

        private AnimationState Find(string name)
        {
            return states.Find(s => s.name == name);
        }

        // The clips are not shipped: any name asked for is taken as a clip and gets its state.
        public AnimationState this[string name]
        {
            get
            {
                AnimationState s = Find(name);
                if (s == null)
                {
                    s = new AnimationState();
                    s.name = name;
                    states.Add(s);
                }
                return s;
            }
        }

        public bool Play()
        {
            return Play(PlayMode.StopSameLayer);
        }

        // With no default clip, the first state known plays again.
        public bool Play(PlayMode mode)
        {
            return states.Count > 0 && Play(states[0].name, mode);
        }

        public bool Play(string animation)
        {
            return Play(animation, PlayMode.StopSameLayer);
        }

        public bool Play(string animation, PlayMode mode)
        {
            foreach (AnimationState other in states)
            {
                other.enabled = false;
            }
            AnimationState s = this[animation];
            s.enabled = true;
            s.normalizedTime = 0f;
            return true;
        }

        // A queued state starts only when nothing plays, since no clip ever ends.
        public AnimationState PlayQueued(string animation)
        {
            if (!states.Exists(s => s.enabled))
            {
                Play(animation);
            }
            return this[animation];
        }

        public bool IsPlaying(string name)
        {
            AnimationState s = Find(name);
            return s != null && s.enabled;
        }

        public IEnumerator GetEnumerator()
        {
            return states.ToArray().GetEnumerator();
        }
    }
}
