using UnityEngine;
using System.Collections;

namespace MagicArsenal
{
    public class MagicLoopScript : MonoBehaviour
    {
        public GameObject chosenEffect;
        public float loopTimeLimit = 2.0f;

        // Use this for initialization
        void Start()
        {
            PlayEffect();
        }

        //Call this for effect playback
        public void PlayEffect()
        {
            // Because the coroutine is started by name, StopCoroutine("EffectLoop") can halt the
            // loop.
            StartCoroutine("EffectLoop");
        }

        IEnumerator EffectLoop()
        {
            //Effect instance and its timing
            GameObject effectPlayer = Instantiate(chosenEffect, transform.position, transform.rotation);
            yield return new WaitForSeconds(loopTimeLimit);

            //Poof! Effect should be deleted then!
            Destroy(effectPlayer);
            // Each pass starts the next one. A further external call to PlayEffect runs a second,
            // parallel loop.
            PlayEffect();
        }
    }
}
