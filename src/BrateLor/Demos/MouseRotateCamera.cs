/*
 * Tilts this object toward the mouse every frame. The cursor's offset from the screen centre,
 * scaled to about -1..1 on each axis, becomes a target yaw and pitch of up to maxRotation degrees,
 * and the current local rotation eases toward that target at a rate set by speed.
 */
using UnityEngine;
 
namespace BrateLor.Demos
{
    public class MouseRotateCamera : MonoBehaviour
    {
        public bool unscaledTime = false;
 
        public float maxRotation = 5.0f;
        public float speed = 2.0f;
 
        void Awake() { }
 
        // Use this for initialization
        void Start()
        {
 
        }
 
        // Update is called once per frame
        void Update()
        {
 
        }
 
        // LateUpdate is called every frame, if the Behaviour is enabled
        void LateUpdate()
        {
            Vector2 mouse = Input.mousePosition;
 
            float halfScreenWidth = Screen.width / 2f;
            float halfScreenHeight = Screen.height / 2f;
 
            // For example, x=1440 on a 1920-wide screen gives (1440-960)/960 = 0.5. A cursor
            // outside the window gives values beyond ±1.
            float deltaX = (mouse.x - halfScreenWidth) / halfScreenWidth;
            float deltaY = (mouse.y - halfScreenHeight) / halfScreenHeight;
 
            Vector3 eulerAngles = transform.localEulerAngles;
 
            // The sign is negated so that moving the mouse right gives a negative yaw, for example
            // 0.5 * -5 = -2.5 degrees.
            eulerAngles.y = deltaX * -maxRotation;
            eulerAngles.x = deltaY * maxRotation;
 
            float deltaTime = unscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;
            float delta = deltaTime * speed;
 
            // LerpAngle takes the short way across 0/360, so a read-back value such as 359 blends
            // toward -2.5 without spinning. Lerp clamps the factor to 1, so long frames snap to
            // the target.
            eulerAngles.x = Mathf.LerpAngle(transform.localEulerAngles.x, eulerAngles.x, delta);
            eulerAngles.y = Mathf.LerpAngle(transform.localEulerAngles.y, eulerAngles.y, delta);
 
            transform.localEulerAngles = eulerAngles;
        }
    }
}
