/*
 * Shows one required item as its icon, plus a count label such as "x3" for amount 3 unless the
 * item is equipment.
 */
using UnityEngine;
using UnityEngine.UI;

public class TaskRequirementUI : MonoBehaviour
{
	[SerializeField]
	private Text text;

	[SerializeField]
	private Image itemImage;

	public void Ctor(Balance.Item requirement, int amount)
	{
		text.text = requirement as Balance.Equipment == null ? "x" + amount : string.Empty;
		itemImage.sprite = requirement.Icon;
	}
}
