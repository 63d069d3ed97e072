using UnityEngine;
 
namespace BrateLor.ParticleSystems.Demos
{
    public class MouseFollow : MonoBehaviour
    {
        //  Variables.
        public bool ignoreTimeScale = false;
        public float speed = 8.0f;
        public float distanceFromCamera = 5.0f;
 
        //  Functions.
        // Awake is called when the script instance is being loaded.
        void Awake()
        {
 
        }
 
        // Use this for initialization
        void Start()
        {
        }
 
        // Update is called once per frame
        void Update()
        {
            Vector3 mouse = Input.mousePosition;
            // For a perspective camera, z is the distance in front of the camera at which the
            // screen point is placed.
            mouse.z = distanceFromCamera;
            Vector3 target = Camera.main.ScreenToWorldPoint(mouse);
 
            float deltaTime = ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
            // 1 - exp(-speed*dt) keeps the smoothing frame-rate independent. With speed 8 at 60
            // fps (dt ≈ 0.0167) it closes about 12.5% of the gap per frame.
            Vector3 position = Vector3.Lerp(transform.position, target, 1.0f - Mathf.Exp(-speed * deltaTime));
            transform.position = position;
        }
 
        void LateUpdate() { }
 
    }
}
