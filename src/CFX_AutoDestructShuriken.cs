/*
 * Polls the attached particle system every half second. Once it and all its child systems have no
 * live particles, it either deactivates or destroys the object and stops polling.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(ParticleSystem))]
public class CFX_AutoDestructShuriken : MonoBehaviour {
    public bool OnlyDeactivate;

    void OnEnable() {
        StartCoroutine("CheckIfAlive");
    }

    IEnumerator CheckIfAlive() {
        while (true) {
            yield return new WaitForSeconds(0.5f);
            if (!GetComponent<ParticleSystem>().IsAlive(true)) {
                if (OnlyDeactivate) {
                    gameObject.SetActive(false);
                }
                else {
                    Destroy(gameObject);
                }
                break;
            }
        }
    }
}
