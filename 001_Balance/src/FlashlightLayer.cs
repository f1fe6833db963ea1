/*
 * Sets the weight of the Flashlight animator layer to 1 or 0 from on, but only for characters that
 * carry a flashlight.
 */
using UnityEngine;

public class FlashlightLayer : AnimationStateEvent
{
	[SerializeField] bool on;

	protected override void Action(Animator animator)
	{
		if(character.HasFlashlight)
			character.Animator.SetLayerWeight(character.Animator.GetLayerIndex("Flashlight"), on ? 1.0f : 0.0f);
	}
}
