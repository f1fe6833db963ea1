/*
 * Keeps the tool model's rotation equal to the character's rotation each late update.
 */
using UnityEngine;

public class ChestFlashLight : WeaponToolObject
{
	protected override void LateUpdate()
	{
		base.LateUpdate();
		Transform transform = base.modelInstance.transform;
		Character character = base.character;
		transform.rotation = character.transform.rotation;
	}
}
