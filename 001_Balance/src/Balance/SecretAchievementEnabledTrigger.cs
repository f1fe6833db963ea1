/*
 * Passes for any character exactly when the game settings enable secret achievements.
 */
namespace Balance
{
	using UnityEngine;

	public class SecretAchievementEnabledTrigger : ITriggerCondition
	{

		/// <inheritdoc />
		public override bool CanTrigger(CharacterEntity character)
		{
			return B.gameSettings.SecretAchievement;
		}
	}
}
