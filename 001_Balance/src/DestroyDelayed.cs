/*
 * Destroys its game object time seconds after it wakes.
 */
using UnityEngine;

public class DestroyDelayed : MonoBehaviour 
{
	public float time;

	private void Awake()
	{
		Destroy(gameObject, time);
	}
}
