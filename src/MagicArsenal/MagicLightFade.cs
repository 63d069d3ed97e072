/*
 * Fades the Light on this object linearly to zero over life seconds, reading its starting
 * intensity once in Start, and optionally destroys the object when it is dark.
 */
using UnityEngine;

namespace MagicArsenal
{
    public class MagicLightFade : MonoBehaviour
    {

        private Light li;
        private float initIntensity;
        [Header("Seconds to dim the light")]
        public float life = 0.2f;
        public bool killAfterLife = true;


        void Start()
        {

            if (gameObject.GetComponent<Light>())
            {
                li = gameObject.GetComponent<Light>();
                initIntensity = li.intensity;
            }
            else
                print("No light object found on " + gameObject.name);
        }

        void Update()
        {
            if (gameObject.GetComponent<Light>())
            {
                // Each frame removes the share of the starting intensity matching this frame's
                // fraction of life; for example, intensity 2 with life 0.2 drops by 10 per second
                // and is gone after 0.2 seconds.
                li.intensity -= initIntensity * (Time.deltaTime / life);
                if (killAfterLife && li.intensity <= 0)
                    Destroy(gameObject);
            }
        }
    }
}
