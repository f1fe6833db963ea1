/*
 * Play destroys this GameObject once the serialized delay in seconds has passed.
 */
using UnityEngine;

public class DestroyAction : MonoBehaviour
{
	[SerializeField]
	private float delay;

	public void Play()
	{
		Destroy(gameObject, delay);
	}
}
