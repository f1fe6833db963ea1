/*
 * Shows the tool weapon's model on state enter and hides it on exit, as the onEnter and onExit
 * flags allow.
 */
using UnityEngine;

public class TaskAnimationState : EnterExitStateEvent
{
	protected override void Action(bool onEnter)
	{
		if(character.Ammo.CurrentToolWeapon == null)
			return;

		WeaponToolObject weapon = (WeaponToolObject)character.Ammo.ToolObj;
		weapon.ModelInstanceSetActive(onEnter, true);
	}
}
