/*
 * Moves the object's local position by Velocity units per second, whatever the frame rate.
 */
using UnityEngine;

public class MoveWithVelocity : MonoBehaviour
{
	[SerializeField]
	private Vector3 Velocity;

	private void Update()
	{
		transform.localPosition += Velocity * Time.deltaTime;
	}
}
