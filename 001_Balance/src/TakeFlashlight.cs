/*
 * At the trigger point, puts the flashlight on the current accessory's default bone with zero
 * local offset and rotation, and points it forward unless the character has fallen. Without an
 * accessory in hand, nothing happens.
 */
using UnityEngine;

public class TakeFlashlight : AnimationStateEvent
{
	protected override void Action(Animator animator)
	{
		Accessory currentAccessoryInHands = character.Entity.Ammo.CurrentAccessory;
		if(currentAccessoryInHands == null)
			return;

		Transform bone = character.transform.FindChildRecursively(currentAccessoryInHands.DefaultBone);
		CursorFlashlight flashlight = (CursorFlashlight)(character.Entity.Ammo.AccessoryObj);
		flashlight.Parent = bone;
		flashlight.Position = Vector3.zero;
		flashlight.Rotation = Vector3.zero;

		if(!character.IsFallen)
			flashlight.SwitchRegime(CursorFlashlight.FlashlightRegime.Forward);
	}
}
