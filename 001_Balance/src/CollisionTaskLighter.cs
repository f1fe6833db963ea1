using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Fires its event once, on the first trigger contact with a TaskLighter, then disables itself.
/// </summary>
public class CollisionTaskLighter : MonoBehaviour
{
	[SerializeField]
	private UnityEvent Event;

	private void OnTriggerEnter(Collider other)
	{
		var lighter = other.GetComponent<TaskLighter>();
		if (lighter != null && enabled)
		{
			Event.Invoke();
			// Disabling stops repeat invokes, since the check above skips contacts while
			// disabled.
			enabled = false;
		}
	}
}
