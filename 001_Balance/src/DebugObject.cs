/*
 * Destroys its game object on Start unless running a development build.
 */
using UnityEngine;

public class DebugObject : MonoBehaviour 
{
	private void Start()
	{
		if(!Debug.isDebugBuild)
		{
			DestroyImmediate(gameObject, true);
		}
	}
}
