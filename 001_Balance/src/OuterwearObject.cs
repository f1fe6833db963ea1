/*
 * Init records the equipment and activates the character child named by its target, if found; this
 * object itself is not reparented.
 */
using UnityEngine;

public class OuterwearObject : EquipmentObject
{
	public override void Init(Character character, Balance.Equipment equipment)
	{
		Transform targetChild = character.transform.FindChildRecursively(equipment.GetTargetName());
		CurrentEquipment = equipment;
		if (targetChild != null)
		{
			targetChild.SetActive(true);
		}
	}
}
