/*
 * Base for held tools. Init parents this object to the character and finds the bone named by the
 * tool target, falling back to the character root. It creates the model under that bone on the
 * character's model layer, at zero local pose and hidden. Each late update moves this object to
 * the bone's position. Parent, Position and Rotation move the model's local placement, for example
 * onto another bone.
 */
using HighlightingSystem;
using UnityEngine;

public class WeaponToolObject : EquipmentObject
{
	protected Transform defaultBone;

	[SerializeField]
	private GameObject model;

	protected GameObject modelInstance;

	protected Balance.EquipmentTool tool;

	protected Character character;

	public Transform Parent
	{
		get
		{
			return modelInstance.transform.parent;
		}
		set
		{
			modelInstance.SetParent(value);
		}
	}

	public Vector3 Position
	{
		get
		{
			return modelInstance.transform.localPosition;
		}
		set
		{
			modelInstance.transform.localPosition = value;
		}
	}

	public Vector3 Rotation
	{
		get
		{
			return modelInstance.transform.localEulerAngles;
		}
		set
		{
			modelInstance.transform.localEulerAngles = value;
		}
	}

	public override void Init(Character character, Balance.Equipment equipment)
	{
		CurrentEquipment = equipment;
		this.character = character;
		// Init expects an EquipmentTool, since tool is dereferenced two lines below.
		tool = equipment as Balance.EquipmentTool;
		transform.SetParent(character.transform);
		defaultBone = character.transform.FindChildRecursively(tool.GetTargetName()) ?? character.transform;
		modelInstance = Object.Instantiate<GameObject>(model);
		modelInstance.SetParent(defaultBone);
		modelInstance.SetLayerRecursively(character.Model.layer);
		modelInstance.transform.localPosition = Vector3.zero;
		modelInstance.transform.localEulerAngles = Vector3.zero;
		modelInstance.SetActive(false);
	}

	/// <summary>
	/// The model lives under the bone, not under this object, so it has to be destroyed separately.
	/// </summary>
	protected virtual void OnDestroy()
	{
		Object.Destroy(modelInstance);
	}

	protected virtual void LateUpdate()
	{
		transform.position = defaultBone.position;
	}

	public virtual void ModelInstanceSetActive(bool active, bool onInteractionAnimation = false)
	{
		// Skipped only when the tool requires an equip animation and the call comes from an
		// interaction animation.
		if (!tool.EquipItemAnimationRequire || !onInteractionAnimation)
		{
			modelInstance.SetActive(active);
			// The character's highlighter materials are rebuilt after each visibility change.
			character.gameObject.GetComponent<Highlighter>().ReinitMaterials();
		}
	}
}
