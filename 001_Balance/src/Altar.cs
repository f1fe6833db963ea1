/*
 * Builds a staged murder scene under a task holder. Ctor clones the altar prefab, copies the
 * victim's and the murderer's models onto it, and puts a knife in the murderer's hand. Callers
 * then call StartAnimation and poll MurderCompleted until both animations have played through.
 * Destroying the altar also destroys both model copies.
 */
using System.Linq;
using UnityEngine;

public class Altar : MonoBehaviour
{
	[SerializeField] RuntimeAnimatorController woman;
	[SerializeField] RuntimeAnimatorController man;
	[SerializeField] GameObject knifePrefab;
	[SerializeField] string knifeBone;
	[SerializeField] Vector3 offset;

	public static Altar Ctor(ITaskHolder where, CharacterEntity murderer, CharacterEntity victim)
	{
		var altar = Object.Instantiate(B.res.prefabs.AltarPrefab.asset);
		altar.SetParent(where.InstanceGameObject);
		// offset is read from the fresh instance, so it is the value serialized on the prefab.
		altar.transform.localPosition = altar.offset;
		altar.transform.ResetRotation();
		altar.victimModel = altar.CopyModel(victim);
		altar.murdererModel = altar.CopyModel(murderer);

		var knife = Object.Instantiate(altar.knifePrefab);
		var bone = altar.murdererModel.transform.FindChildRecursively(altar.knifeBone);
		// worldPositionStays is false, so the knife keeps the prefab's local position and rotation
		// relative to the bone.
		knife.transform.SetParent(bone, false);

		return altar;
	}

	GameObject murdererModel;
	GameObject victimModel;

	public void StartAnimation()
	{
		var murderer = murdererModel.GetComponent<Animator>();
		var victim = victimModel.GetComponent<Animator>();
		murderer.SetTrigger("Murderer");
		victim.SetTrigger("Victim");
	}

	public bool MurderCompleted
	{
		get
		{
			var murderer = murdererModel.GetComponent<Animator>();
			var victim = victimModel.GetComponent<Animator>();
			var stateMurder = murderer.GetCurrentAnimatorStateInfo(0);
			var stateVictim = victim.GetCurrentAnimatorStateInfo(0);
			// normalizedTime counts plays of the current layer-0 state, so 1.0 means one full
			// pass. Both animators must reach it: 1.02 and 0.97 still give false.
			return stateMurder.normalizedTime >= 1.0f && stateVictim.normalizedTime >= 1.0f;
		}
	}

	private GameObject CopyModel(CharacterEntity entity)
	{
		var model = Object.Instantiate(entity.Instance.Model);
		model.SetActive(true);
		model.SetParent(transform);
		model.transform.ResetPosition();
		model.transform.ResetRotation();
		model.GetComponent<Animator>().runtimeAnimatorController = entity.Description.isWomen ? woman : man;

		foreach (var renderer in model.GetComponentsInChildren<Renderer>())
			renderer.material.name = renderer.material.name;

		// SingleOrDefault throws if the model holds more than one TaskLighter. The lamp's whole
		// parent object is removed, not just the lighter component.
		var lamp = model.GetComponentsInChildren<TaskLighter>().SingleOrDefault();
		if(lamp != null)
			Object.Destroy(lamp.transform.parent.gameObject);

		return model;
	}

	private void OnDestroy()
	{
		Object.Destroy(murdererModel);
		Object.Destroy(victimModel);
	}
}
