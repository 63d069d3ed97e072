/*
 * On enable, turns off emission for every particle system on the object and its children. One
 * frame later it re-enables emission and restarts each system with its children.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CFX_ShurikenThreadFix : MonoBehaviour { // Workaround for a shuriken ParticleSystem bug: http://forum.unity3d.com/threads/168898-Particles-cause-crash-in-UnityEngine.ParticleSystem.Internal_PlayRecursive
    ParticleSystem[] systems;

    void OnEnable() {
        // The array is cached so the coroutine restarts exactly the systems that were muted here.
        systems = GetComponentsInChildren<ParticleSystem>();
        foreach (ParticleSystem system in systems) {
            system.enableEmission = false;
        }
        StartCoroutine("WaitFrame");
    }

    IEnumerator WaitFrame() { // Wait one frame for threads to terminate
        yield return null;
        foreach (ParticleSystem system in systems) {
            system.enableEmission = true;
            system.Play(true);
        }
    }
}
