/*
 * Init stores the equipment and parents this object under the character child named by the
 * equipment target, or under the character root.
 */
using UnityEngine;

public class EquipmentObject : MonoBehaviour
{
	public Balance.Equipment CurrentEquipment { get; protected set; }

	public virtual void Init(Character character, Balance.Equipment equipment)
	{
		CurrentEquipment = equipment;
		Transform target = character.transform.FindChildRecursively(equipment.GetTargetName()) ?? character.transform;
		transform.SetParent(target);
	}
}
