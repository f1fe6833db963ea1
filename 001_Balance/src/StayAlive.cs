/*
 * Keeps its game object alive across scene loads, starting when it wakes.
 */
using UnityEngine;

public class StayAlive : MonoBehaviour 
{
	private void Awake()
	{
		DontDestroyOnLoad(gameObject);
	}
}
