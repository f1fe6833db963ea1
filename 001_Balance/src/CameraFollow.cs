/*
 * Moves the main camera smoothly after this object, keeping the offset it had at Start.
 */
using UnityEngine;

public class CameraFollow : MonoBehaviour {

    Vector3 offset;
    /// <summary>
    /// SmoothDamp's running velocity must persist between frames.
    /// </summary>
    Vector3 velocity;
    [SerializeField]
    float smoothTime = 0.1f;


    void Start() {
        offset = Camera.main.transform.position - transform.position;
    }

    void Update() {
        Camera.main.transform.position = Vector3.SmoothDamp(
            Camera.main.transform.position, 
            transform.position + offset, 
            ref velocity, 
            smoothTime
        );
    }
}
