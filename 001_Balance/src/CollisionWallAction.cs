using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Fires its event once, on the first trigger contact with a WallTile, then disables itself.
/// </summary>
public class CollisionWallAction : MonoBehaviour
{
	[SerializeField]
	private UnityEvent Event;

	private void OnTriggerEnter(Collider other)
	{
		var wall = other.GetComponent<WallTile>();
		if (wall != null && enabled)
		{
			Event.Invoke();
			// Disabling stops repeat invokes, since the enabled check above skips later trigger
			// messages.
			enabled = false;
		}
	}
}
