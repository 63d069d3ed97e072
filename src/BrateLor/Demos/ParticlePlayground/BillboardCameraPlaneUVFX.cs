using UnityEngine;
 
namespace BrateLor.Demos.ParticlePlayground
{
    public class BillboardCameraPlaneUVFX : MonoBehaviour
    {
        Transform cameraTransform;
 
        void Awake() { }
        // Use this for initialization
        void Start()
        {
            // Needs a camera tagged MainCamera when Start runs; otherwise Camera.main is null
            // here.
            cameraTransform = Camera.main.transform;
        }
 
        // Update is called once per frame
        void Update()
        {
 
        }
 
        void LateUpdate()
        {
            // LateUpdate runs after the camera has moved this frame. Facing opposite the camera's
            // forward keeps the plane's front side turned toward the viewer.
            transform.forward = -cameraTransform.forward;
        }
    }
}
