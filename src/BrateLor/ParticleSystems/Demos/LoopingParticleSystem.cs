using UnityEngine;

namespace BrateLor.ParticleSystems.Demos
{
    /// <summary>
    /// A particle prefab of the demo: its ParticleSystems are its own and its children's.
    /// </summary>
    public class LoopingParticleSystem : MonoBehaviour
    {
        public int getParticleCount()
        {
            int count = 0;
            foreach (ParticleSystem system in GetComponentsInChildren<ParticleSystem>())
            {
                count += system.particleCount;
            }

            return count;
        }
    }
}
