/*
 * Entering anabiosis creates and starts the character's anabiosis entity, and updates recreate the
 * entity if it was cleared. Exit reanimates the character if the entity is still on, then clears
 * it.
 */
using UnityEngine;

public class CharacterAnabiosisState : CharacterState
{
	protected override void OnCharacterStateEnter()
	{
		character.Entity.AnabiosisEntity = character.CreateAnabiosis();
		character.Anabiosis();
	}

	public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		if(character.Entity.AnabiosisEntity == null)
			character.Entity.AnabiosisEntity = character.CreateAnabiosis();
	}

	protected override void OnCharacterStateExit()
	{
		// While the character is carried, exit keeps the entity and skips reanimation.
		if(character.Carrier != null)
			return;

		if(character.Entity.AnabiosisEntity != null && character.Entity.AnabiosisEntity.IsOn)
			character.Reanimate();

		character.Entity.AnabiosisEntity = null;
	}
}
