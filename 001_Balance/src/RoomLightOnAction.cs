/*
 * Forwards a room's light switches to OnEvent or OffEvent. It starts listening only when the
 * required room story event player raises OnPlay, so only changes made after that are reported.
 */
using UnityEngine;
using UnityEngine.Events;

[RequireComponent(typeof(AttachToRoomStoryEventPlayer))]
public class RoomLightOnAction : MonoBehaviour
{
	[SerializeField]
	private UnityEvent OnEvent;
	[SerializeField]
	private UnityEvent OffEvent;
	private RoomEntity AttachedRoom;

	protected void Awake()
	{
		GetComponent<AttachToRoomStoryEventPlayer>().OnPlay += OnPlay;
	}

	protected void OnPlay()
	{
		AttachedRoom = GetComponent<AttachToRoomStoryEventPlayer>().AttachedRoom;
		AttachedRoom.OnLightOnOff += OnLightOnOff;
	}

	protected void OnDestroy()
	{
		// The room is null when OnPlay never ran, so there is nothing to unsubscribe from.
		if (AttachedRoom != null)
		{
			AttachedRoom.OnLightOnOff -= OnLightOnOff;
		}
	}

	private void OnLightOnOff(bool value)
	{
		if (value)
		{
			OnEvent.Invoke();
		}
		else
		{
			OffEvent.Invoke();
		}
	}
}
