// Stand-in for UnityEngine.ParticleSystem with its modules and particles: keeps settings, play state and emitted particles; simulates nothing (not Unity's code).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ParticleSystemSimulationSpace
    {
        Local = 0,
        World = 1,
        Custom = 2
    }

    public class ParticleSystem : Component
    {
        /// <summary>
        /// Holds only a constant, unlike Unity's MinMaxCurve, which also has curve and
        /// random-between-two modes.
        /// </summary>
        public struct MinMaxCurve
        {
            private float value;

            public MinMaxCurve(float constant)
            {
                value = constant;
            }

            public float constant
            {
                get { return value; }
                set { this.value = value; }
            }

            public static implicit operator MinMaxCurve(float constant)
            {
                return new MinMaxCurve(constant);
            }
        }

        public struct Particle
        {
            public Vector3 position { get; set; }
            public Vector3 velocity { get; set; }
            public float rotation { get; set; }
            public float startSize { get; set; }
            public float startLifetime { get; set; }
            public float remainingLifetime { get; set; }

            /// <summary>
            /// Always returns startSize and ignores any size-over-lifetime change, unlike Unity.
            /// </summary>
            public float GetCurrentSize(ParticleSystem system)
            {
                return startSize;
            }
        }

        public struct MainModule
        {
            private readonly ParticleSystem system;

            internal MainModule(ParticleSystem system)
            {
                this.system = system;
            }

            public float duration
            {
                get { return system.duration; }
                set { system.duration = value; }
            }

            public MinMaxCurve startDelay
            {
                get { return system.startDelay; }
                set { system.startDelay = value; }
            }

            public MinMaxCurve startLifetime
            {
                get { return system.startLifetime; }
                set { system.startLifetime = value; }
            }

            public MinMaxCurve startSpeed
            {
                get { return system.startSpeed; }
                set { system.startSpeed = value; }
            }

            public MinMaxCurve startSize
            {
                get { return system.startSize; }
                set { system.startSize = value; }
            }

            public MinMaxCurve startRotation
            {
                get { return system.startRotation; }
                set { system.startRotation = value; }
            }

            public ParticleSystemSimulationSpace simulationSpace
            {
                get { return system.simulationSpace; }
                set { system.simulationSpace = value; }
            }
        }

        public struct EmissionModule
        {
            private readonly ParticleSystem system;

            internal EmissionModule(ParticleSystem system)
            {
                this.system = system;
            }

            public bool enabled
            {
                get { return system.emissionEnabled; }
                set { system.emissionEnabled = value; }
            }

            public MinMaxCurve rateOverTime
            {
                get { return system.rateOverTime; }
                set { system.rateOverTime = value; }
            }

            // With a constant rate the multiplier is that constant.
            public float rateOverTimeMultiplier
            {
                get { return system.rateOverTime.constant; }
                set { system.rateOverTime = value; }
            }
        }

        /// <summary>
        /// Particles here never age or die. remainingLifetime stays as it was at emission, and the
        /// list shrinks only through Clear or SetParticles. Unity removes each particle when its
        /// lifetime runs out.
        /// </summary>
        private readonly List<Particle> live = new List<Particle>();
        private bool playing = true;
        private bool paused;
        private float duration = 5f;
        private MinMaxCurve startDelay = 0f;
        private MinMaxCurve startLifetime = 5f;
        private MinMaxCurve startSpeed = 5f;
        private MinMaxCurve startSize = 1f;
        private MinMaxCurve startRotation = 0f;
        private ParticleSystemSimulationSpace simulationSpace;
        private bool emissionEnabled = true;
        private MinMaxCurve rateOverTime = 10f;

        public MainModule main
        {
            get { return new MainModule(this); }
        }

        public EmissionModule emission
        {
            get { return new EmissionModule(this); }
        }

        public bool isPlaying
        {
            get { return playing && !paused; }
        }

        public int particleCount
        {
            get { return live.Count; }
        }

        public void Play(bool withChildren = true)
        {
            playing = true;
            paused = false;
            ForChildren(withChildren, p => p.Play(false));
        }

        public void Pause(bool withChildren = true)
        {
            if (playing)
            {
                paused = true;
            }
            ForChildren(withChildren, p => p.Pause(false));
        }

        public void Stop(bool withChildren = true)
        {
            playing = false;
            paused = false;
            ForChildren(withChildren, p => p.Stop(false));
        }

        public void Clear(bool withChildren = true)
        {
            live.Clear();
            ForChildren(withChildren, p => p.Clear(false));
        }

        private void ForChildren(bool withChildren, Action<ParticleSystem> action)
        {
            if (!withChildren)
            {
                return;
            }
            foreach (ParticleSystem p in GetComponentsInChildren<ParticleSystem>())
            {
                if (p != this)
                {
                    action(p);
                }
            }
        }

        // Emitted particles start at the emitter, moving along its forward direction, and stay as they are.
        public void Emit(int count)
        {
            Vector3 origin = simulationSpace == ParticleSystemSimulationSpace.World ? transform.position : Vector3.zero;
            Vector3 direction = simulationSpace == ParticleSystemSimulationSpace.World ? transform.forward : Vector3.forward;
            for (int i = 0; i < count; i++)
            {
                // Every particle from one call is identical: there is no shape module or random
                // start value as in Unity, so Emit(3) adds three particles with the same position,
                // velocity, size and lifetime.
                Particle p = new Particle();
                p.position = origin;
                p.velocity = direction * startSpeed.constant;
                p.rotation = startRotation.constant;
                p.startSize = startSize.constant;
                p.startLifetime = startLifetime.constant;
                p.remainingLifetime = startLifetime.constant;
                live.Add(p);
            }
        }

        public int GetParticles(Particle[] particles)
        {
            int n = Math.Min(particles.Length, live.Count);
            live.CopyTo(0, particles, 0, n);
            return n;
        }

        public void SetParticles(Particle[] particles, int size)
        {
            live.Clear();
            for (int i = 0; i < size && i < particles.Length; i++)
            {
                live.Add(particles[i]);
            }
        }
    }
}
