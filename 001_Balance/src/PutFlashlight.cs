/*
 * At the trigger point, moves the flashlight onto the character's model, rotated 90 degrees around
 * x, and switches it on or off from OffLight.
 */
using UnityEngine;

public class PutFlashlight : AnimationStateEvent
{
	[SerializeField] Vector3 anomalyOffset = new Vector3(-0.3377421f, 0.08f, 0.3750531f);

	public bool OffLight
	{
		get;
		set;
	}

	protected override void Action(Animator animator)
	{
		CursorFlashlight flashlight = (CursorFlashlight)(character.Entity.Ammo.AccessoryObj);
		flashlight.Parent = character.Model.transform;

		float x, y, z;
		x = flashlight.Position.x;
		y = anomalyOffset.y;
		z = flashlight.Position.z;

		// With a NewModel, x and z also come from anomalyOffset; otherwise only the height is
		// replaced.
		if(character.NewModel != null)
		{
			x = anomalyOffset.x;
			z = anomalyOffset.z;
		}

		flashlight.Position = new Vector3(x, y, z);

		flashlight.Rotation = Vector3.right * 90f;
		flashlight.SwitchRegime(!OffLight);
	}
}
