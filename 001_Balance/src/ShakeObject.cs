/*
 * Shakes the attached prop's instance, not this object, with vibrato 10, randomness 90 and no
 * snapping.
 */
using DG.Tweening;
using UnityEngine;

public class ShakeObject : AttachToPropStoryEventPlayer
{
	[SerializeField]
	private float duration = 2f;
	[SerializeField]
	private float strenght = 1f;

	protected override void Play()
	{
		AttachedToProp.Instance.transform.DOShakePosition(duration, strenght, 10, 90f, false);
	}
}
