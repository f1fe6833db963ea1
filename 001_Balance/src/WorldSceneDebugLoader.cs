/*
 * Component that holds a serialized scene name, "world" by default, and has no methods.
 */
using UnityEngine;

public class WorldSceneDebugLoader : MonoBehaviour
{
	[SerializeField]
	private string WorldSceneName = "world";
} 
