using UnityEngine;

public class CFX_AutoRotate : MonoBehaviour {
    public Vector3 rotation;
    public Space space = Space.Self;

    // Update is called once per frame
    void Update() {
        // Rotation is degrees per second on each axis, scaled by frame time.
        transform.Rotate(rotation * Time.deltaTime, space);
    }
}
