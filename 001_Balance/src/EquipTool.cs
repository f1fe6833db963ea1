/*
 * At the trigger point, shows or hides the current tool weapon's model as equip says. Does nothing
 * when no tool weapon is held.
 */
using UnityEngine;

public class EquipTool : AnimationStateEvent
{
	[SerializeField] bool equip;

	protected override void Action(Animator animator)
	{
		if(character.Ammo.CurrentToolWeapon == null)
			return;

		WeaponToolObject weapon = (WeaponToolObject)character.Ammo.ToolObj;
		weapon.ModelInstanceSetActive(equip, false);
	}
}
