/*
 * Attaches a task's extra models to character bones during animator states and removes them again.
 * A state works as an equip state, a disarm state or, with neither flag set, a task interaction
 * state. On enter it picks the active task's models for its mode. Each update compares their
 * EquipTime and DisarmTime to the progress. Equip states keep attached models on exit; all others
 * destroy them.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ModelsAttachEvent : StateMachineBehaviour
{
	[SerializeField] private bool equip;
	[SerializeField] private bool disarm;
	private Character character;
	private List<Balance.Task.AnimCustomModels> shots = new List<Balance.Task.AnimCustomModels>();
	bool taskInteractionAnimation;

	public IEnumerable<Balance.Task.AnimCustomModels> CustomModels
	{
		get;
		set;
	}

	public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		character = character ?? animator.GetComponentInParent<Character>();
		TaskInstance task = character.Entity.ActiveTask;

		if(task == null || task.task.EquipCustomModels == false)
		{
			CustomModels = null;
			return;
		}

		taskInteractionAnimation = !equip && !disarm;
		// Interaction states take models whose EquipItemAnimationRequire is false; equip and
		// disarm states take those where it is true.
		CustomModels = task.task.CustomModels.Where(model => taskInteractionAnimation != model.EquipItemAnimationRequire);
	}

	public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		if(CustomModels == null || character.Entity.ActiveTask == null)
			return;

		// Interaction states follow task progress, so timing spans the whole task rather than one
		// loop of the clip.
		double time = taskInteractionAnimation ? character.Entity.ActiveTask.lifeTime.NormalizedTime : stateInfo.normalizedTime;
		foreach(var model in CustomModels)
		{
			Transform instance = GetInstance(model);
			if(taskInteractionAnimation || disarm)
			{
				if(instance != null && model.DisarmTime <= time)
				{
					GameObject.Destroy(instance.gameObject);
					continue;
				}
			}

			if(taskInteractionAnimation || equip)
			{
				if(instance == null && model.EquipTime <= time)
				{
					AttachModel(model);
				}
			}
		}
	}

	public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		shots.Clear();

		if(equip == false || disarm)
		{
			if(CustomModels != null)
			{
				foreach(var model in CustomModels)
				{
					Transform instance = GetInstance(model);
					if(instance != null)
					{
						GameObject.Destroy(instance.gameObject);
					}
				}
			}
		}
	}

	private Transform GetInstance(Balance.Task.AnimCustomModels model)
	{
		Transform bone = character.transform.FindChildRecursively(model.BoneToAttach);
		return bone.FindChild(model.Model.asset.name);
	}

	private void AttachModel(Balance.Task.AnimCustomModels model)
	{
		// shots stops a model from being attached twice in one state visit. With EquipTime 0.2 and
		// DisarmTime 0.8, the model is attached at 0.2 and destroyed at 0.8; without this check it
		// would be attached again the next frame.
		if(shots.Contains(model))
			return;

		shots.Add(model);

		var instance = GameObject.Instantiate(model.Model.asset) as GameObject;
		// Naming the copy after the asset lets GetInstance find it by name, because Unity adds
		// "(Clone)" to instantiated names.
		instance.name = model.Model.asset.name;
		Transform bone = character.transform.FindChildRecursively(model.BoneToAttach);
		instance.SetParent(bone);
		if(model.Offset)
		{
			instance.transform.localPosition = model.PositionOffset;
			instance.transform.localEulerAngles = model.RotationOffset;
		}
		else
		{
			instance.transform.localPosition = Vector3.zero;
			instance.transform.localEulerAngles = Vector3.zero;
		}
	}
}
