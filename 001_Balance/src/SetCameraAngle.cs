/*
 * Copies the main camera's rotation every frame, so the object faces the way the camera does.
 */
using UnityEngine;

public class SetCameraAngle : MonoBehaviour
{
    private void Update()
    {
        transform.eulerAngles = Camera.main.transform.eulerAngles;
    }
}
