// Stand-in for the engine's particle system: nothing is drawn; the particles are worked out from
// Time.time: while playing and emitting it emits emissionRate particles a second, each living
// startLifetime seconds, for duration seconds after Play (for ever if loop); playOnAwake plays it
// when it goes live, and leaving the live scene stops and clears it.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class ParticleSystem : Component
    {
        public float duration = 5;
        public float emissionRate = 10;
        public float startLifetime = 1;
        public bool loop = true;
        public bool playOnAwake = true;
        public MinMaxGradient startColor;

        readonly List<float> births = new List<float>();
        bool emission = true;
        bool playing;
        float start;
        int emitted;

        public MainModule main => new MainModule(this);

        public bool enableEmission
        {
            get { return emission; }
            set
            {
                Advance();
                emission = value;
            }
        }

        public int particleCount
        {
            get
            {
                Advance();
                return births.Count;
            }
        }

        /// <summary>Starts each system that is not alive (with its children's); a live one plays on.</summary>
        public void Play(bool withChildren = true)
        {
            foreach (ParticleSystem system in Systems(withChildren))
            {
                if (!system.IsAlive(false))
                {
                    system.playing = true;
                    system.start = Time.time;
                    system.emitted = 0;
                }
            }
        }

        /// <summary>True while a system (or a child's) still emits or has live particles.</summary>
        public bool IsAlive(bool withChildren = true)
        {
            foreach (ParticleSystem system in Systems(withChildren))
            {
                system.Advance();
                if (system.playing && (system.loop || Time.time < system.start + system.duration) || system.births.Count > 0)
                {
                    return true;
                }
            }
            return false;
        }

        ParticleSystem[] Systems(bool withChildren)
        {
            return withChildren ? GetComponentsInChildren<ParticleSystem>() : new[] { this };
        }

        /// <summary>Emits the particles due up to now (kept only while emission is on) and drops the dead.</summary>
        void Advance()
        {
            float now = Time.time;
            float end = loop ? now : System.Math.Min(now, start + duration);
            for (; playing && emissionRate > 0 && start + emitted / emissionRate <= end; emitted++)
            {
                if (emission)
                {
                    births.Add(start + emitted / emissionRate);
                }
            }
            births.RemoveAll(birth => birth + startLifetime <= now);
        }

        internal override void EngineEnable()
        {
            if (playOnAwake)
            {
                Play(false);
            }
        }

        internal override void EngineDisable()
        {
            playing = false;
            births.Clear();
        }

        public struct MainModule
        {
            readonly ParticleSystem system;

            internal MainModule(ParticleSystem system)
            {
                this.system = system;
            }

            public MinMaxGradient startColor
            {
                get { return system.startColor; }
                set { system.startColor = value; }
            }
        }

        public struct MinMaxGradient
        {
            public Color color;

            public static implicit operator MinMaxGradient(Color color)
            {
                return new MinMaxGradient { color = color };
            }
        }
    }
}
