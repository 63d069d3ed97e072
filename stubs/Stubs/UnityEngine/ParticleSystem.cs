// Stand-in for the engine's particle system.
namespace UnityEngine
{
    public sealed class ParticleSystem : Component
    {
        public bool enableEmission = true;
        public int particleCount;

        public MainModule main => new MainModule(this);

        public void Play(bool withChildren = true)
        {
        }

        public bool IsAlive(bool withChildren = true)
        {
            return false;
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

        public MinMaxGradient startColor;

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
