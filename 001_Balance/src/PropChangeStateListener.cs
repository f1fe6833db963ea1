/*
 * Waits for a stateful prop to reach TargetState, then fires Event once. The prop is read when the
 * required story event player raises OnPlay. Update polls the prop's current state name each frame
 * until it matches.
 */
using UnityEngine;
using UnityEngine.Events;

[RequireComponent(typeof(AttachToPropStoryEventPlayer))]
public class PropChangeStateListener : MonoBehaviour
{
	[SerializeField]
	private string TargetState;
	[SerializeField]
	private UnityEvent Event;
	private bool triggered;
	private StatePropEntity AttachedToProp;

	private void Awake()
	{
		GetComponent<AttachToPropStoryEventPlayer>().OnPlay += OnPlay;
	}

	private void OnPlay()
	{
		AttachedToProp = GetComponent<AttachToPropStoryEventPlayer>().AttachedToProp as StatePropEntity;
		if (AttachedToProp == null)
		{
			LogModule<LogModuleConfigs.Global>.e("PropChangeStateListener attached to prop with no state. Effect will be desrtoyed");
			Destroy(gameObject);
		}
	}

	private void Update()
	{
		// AttachedToProp stays null until OnPlay, so nothing is checked before then. The triggered
		// flag keeps later frames in the same state from firing again.
		if (!triggered && AttachedToProp != null && AttachedToProp.CurrentState.Name == TargetState)
		{
			triggered = true;
			Event.Invoke();
		}
	}
}
