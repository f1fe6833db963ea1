/*
 * Pistol tool that adds a ToolPistolEventHandler to the character's animator object, so an
 * animation event shows the muzzle particles. When the active task's holder is a door, the same
 * event spawns lock particles on the door. Destroying the pistol removes the handler and the
 * stored lock particles.
 */
using UnityEngine;

public class PistolObject : WeaponToolObject
{
	[SerializeField]
	private GameObject lockParticles;

	private GameObject lockInstance;

	private ToolPistolEventHandler handler;

	private GameObject shotParticles;

	private GameObject ShotParticles
	{
		get
		{
			if (shotParticles == null)
			{
				// Looked up once, on first use, as the first ParticleSystem in the model,
				// including inactive ones.
				shotParticles = base.modelInstance.GetComponentInChildren<ParticleSystem>(true).gameObject;
			}
			return shotParticles;
		}
	}

	public override void Init(Character character, Balance.Equipment equipment)
	{
		base.Init(character, equipment);
		handler = character.Animator.gameObject.AddComponent<ToolPistolEventHandler>();
		handler.Pistol = this;
	}

	public void ShotParticlesEvent()
	{
		ShotParticles.SetActive(true);
		DoorEntity doorEntity = base.character.Entity.ActiveTask.TaskHolder as DoorEntity;
		if (doorEntity != null)
		{
			lockInstance = Object.Instantiate<GameObject>(lockParticles);
			lockInstance.SetParent(doorEntity.Instance);
			lockInstance.transform.localPosition = Vector3.zero;
			lockInstance.transform.localEulerAngles = Vector3.zero;
		}
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		Object.Destroy(handler);
		if (lockInstance != null)
		{
			Object.Destroy(lockInstance);
		}
	}
}
