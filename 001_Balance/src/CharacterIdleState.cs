/// <summary>
/// On entry, a character that is not being carried takes or drops its flashlight as
/// ShouldTakeFlashlight says.
/// </summary>
public class CharacterIdleState : CharacterState
{
	protected override void OnCharacterStateEnter()
	{
		if(character.Carried == null)
			character.HasFlashlight = character.ShouldTakeFlashlight;
	}
}
