using System.Collections.Generic;
using UnityEngine;

namespace BrateLor.ParticleSystems.Demos
{
    /// <summary>
    /// Steps through a list of particle prefabs; subclasses show the current one.
    /// </summary>
    public class ParticleManager : MonoBehaviour
    {
        public List<LoopingParticleSystem> particlePrefabs;

        protected int currentParticlePrefabIndex;

        protected virtual void Awake()
        {
        }

        protected virtual void Start()
        {
        }

        protected virtual void Update()
        {
        }

        public virtual void Next()
        {
            // Past the last prefab the index wraps to the first.
            currentParticlePrefabIndex++;
            if (currentParticlePrefabIndex >= particlePrefabs.Count)
            {
                currentParticlePrefabIndex = 0;
            }
        }

        public virtual void Previous()
        {
            // Before the first prefab the index wraps to the last.
            currentParticlePrefabIndex--;
            if (currentParticlePrefabIndex < 0)
            {
                currentParticlePrefabIndex = particlePrefabs.Count - 1;
            }
        }

        public virtual int GetParticleCount()
        {
            return 0;
        }
    }
}
