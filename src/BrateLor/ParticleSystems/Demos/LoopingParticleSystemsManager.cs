/*
 * Shows one particle prefab at a time. Start activates the prefab at currentParticlePrefabIndex,
 * and Next and Previous deactivate the current prefab, let the base class move the index, then
 * activate the prefab at the new index. The reported particle count covers only that active
 * prefab.
 */
using UnityEngine;
 
namespace BrateLor.ParticleSystems.Demos
{
    public class LoopingParticleSystemsManager : ParticleManager
    {
        //  Constructors.
 
        public LoopingParticleSystemsManager() { }
 
        //  Functions.
 
        // Awake is called when the script instance is being loaded.
        protected override void Awake()
        {
            base.Awake();
        }
 
        // Use this for initialization
        protected override void Start()
        {
            base.Start();
            // Relies on base.Start leaving currentParticlePrefabIndex inside particlePrefabs;
            // otherwise the array access throws.
            particlePrefabs[currentParticlePrefabIndex].gameObject.SetActive(true);
        }
 
        public override void Next()
        {
            // Deactivation must happen before base.Next changes the index, or the old prefab would
            // stay active.
            particlePrefabs[currentParticlePrefabIndex].gameObject.SetActive(false);
            base.Next();
            particlePrefabs[currentParticlePrefabIndex].gameObject.SetActive(true);
        }
 
        public override void Previous()
        {
            particlePrefabs[currentParticlePrefabIndex].gameObject.SetActive(false);
            base.Previous();
            particlePrefabs[currentParticlePrefabIndex].gameObject.SetActive(true);
        }
 
        // Update is called once per frame
        protected override void Update()
        {
            base.Update();
        }
        public override int GetParticleCount()
        {
            // Counts only the currently shown prefab, not all prefabs in the list.
            return particlePrefabs[currentParticlePrefabIndex].getParticleCount();
        }
 
    }
}
