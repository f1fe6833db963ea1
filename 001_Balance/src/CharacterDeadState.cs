/// <summary>
/// Entry kills the character and logs a localized death message with its caption; exit logs that it
/// was resurrected.
/// </summary>
public class CharacterDeadState : CharacterState
{
	protected override void OnCharacterStateEnter()
	{
		character.Die();
		GamePanelLog.Print(new GameLogMessage(LC.T("log_heroDeath", character.Entity.Description.Caption), null), false);
	}

	protected override void OnCharacterStateExit()
	{
		LogModule<LogModuleConfigs.Global>.e("Character {0} has been resurrected!", character.Entity.Description.Caption);
	}
}
