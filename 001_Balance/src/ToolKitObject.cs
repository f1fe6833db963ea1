/*
 * Toolkit tool whose model gets its own animator controller at Init. The model is placed at the
 * bone plus a serialized offset and rotation. Showing or hiding the model also sets the animator's
 * isOpen flag. Calls marked as coming from an interaction animation are ignored when the tool
 * requires an equip animation.
 */
using UnityEngine;

public class ToolKitObject : WeaponToolObject
{
	[SerializeField]
	private RuntimeAnimatorController animatorController;

	private Animator animator;

	[SerializeField]
	private Vector3 offset = new Vector3(0f, 0f, 0f);

	[SerializeField]
	private Vector3 angle = new Vector3(0f, 90f, 0f);

	public override void Init(Character character, Balance.Equipment equipment)
	{
		base.Init(character, equipment);
		animator = base.modelInstance.GetComponent<Animator>();
		animator.runtimeAnimatorController = animatorController;
		// The offset is applied from the bone origin, so (0,0.1,0) lifts the model 0.1 along the
		// bone's local y.
		base.modelInstance.transform.localPosition = Vector3.zero;
		Transform transform = base.modelInstance.transform;
		transform.localPosition += offset;
		base.modelInstance.transform.localEulerAngles = angle;
	}

	public override void ModelInstanceSetActive(bool active, bool onInteractionAnimation = false)
	{
		if (tool.EquipItemAnimationRequire && onInteractionAnimation)
		{
			return;
		}
		// The animator flag is set while the model is active: after showing it, before hiding it.
		if (active)
		{
			base.modelInstance.SetActive(true);
			animator.SetBool("isOpen", true);
		}
		else
		{
			animator.SetBool("isOpen", false);
			base.modelInstance.SetActive(false);
		}
	}
}
