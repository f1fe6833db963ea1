/*
 * Destroys its game object on Start when running a development build.
 */
using UnityEngine;

public class ReleaseObject : MonoBehaviour 
{
	private void Start()
	{
		if(Debug.isDebugBuild)
		{
			DestroyImmediate(gameObject, true);
		}
	}
}
