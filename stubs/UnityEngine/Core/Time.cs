// Stand-in for UnityEngine.Time: the clocks of the simulated frame loop in Engine (not Unity's code).
namespace UnityEngine
{
    public static class Time
    {
        public static float time { get { return (float)Engine.CurrentTime(); } }
        public static float deltaTime { get { return Engine.inFixedStep ? Engine.fixedDeltaTime : Engine.deltaTime; } }
        public static float unscaledTime { get { return (float)Engine.unscaledTime; } }
        public static float unscaledDeltaTime { get { return Engine.unscaledDeltaTime; } }
        /// <summary>
        /// This follows the simulated unscaled clock, not real wall-clock time as in Unity.
        /// </summary>
        public static float realtimeSinceStartup { get { return (float)Engine.unscaledTime; } }
        public static int frameCount { get { return Engine.frameCount; } }

        public static float timeScale
        {
            get { return Engine.timeScale; }
            set { Engine.timeScale = value < 0f ? 0f : value; }
        }

        public static float fixedDeltaTime
        {
            get { return Engine.fixedDeltaTime; }
            set { Engine.fixedDeltaTime = value; }
        }

        public static float maximumDeltaTime
        {
            get { return Engine.maximumDeltaTime; }
            set { Engine.maximumDeltaTime = value; }
        }
    }
}
