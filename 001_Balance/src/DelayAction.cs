/*
 * Fires the serialized Event once, delay seconds after Awake (2 by default).
 */
using UnityEngine;
using UnityEngine.Events;

public class DelayAction : MonoBehaviour
{
	[SerializeField]
	private UnityEvent Event;
	[SerializeField]
	private float delay = 2f;

	private void Awake()
	{
		Invoke("DoAction", delay);
	}

	private void DoAction()
	{
		Event.Invoke();
	}
}
