/*
 * Each frame, moves the object along a direction fixed at start, scaled by speed. That direction
 * is a random unit vector masked per axis by axis and offset by baseDir, with Physics.gravity
 * optionally added.
 */
using UnityEngine;

public class CFX_Demo_RandomDirectionTranslate : MonoBehaviour {
    public bool gravity;

    public float speed = 30;
    public Vector3 baseDir = Vector3.zero;
    public Vector3 axis = Vector3.forward;

    private Vector3 dir;

    void Start() {
        dir = new Vector3(Random.Range(0f, 360f), Random.Range(0f, 360f), Random.Range(0f, 360f)).normalized;
        dir.Scale(axis);
        dir += baseDir;
    }

    void Update() {
        transform.Translate(dir * speed * Time.deltaTime);
        if (gravity) {
            transform.Translate(Physics.gravity * Time.deltaTime);
        }
    }
}
