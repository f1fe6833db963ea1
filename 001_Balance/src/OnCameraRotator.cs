/*
 * Each frame, also in edit mode, turns the object to face the main camera, using the camera's up
 * axis.
 */
using UnityEngine;

[ExecuteInEditMode]
public class OnCameraRotator : MonoBehaviour
{
	private void Update()
	{
		transform.LookAt(transform.position + -(Camera.main.transform.rotation * Vector3.forward), Camera.main.transform.rotation * Vector3.up);
	}
}
