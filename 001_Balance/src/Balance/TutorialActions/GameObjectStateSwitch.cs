/*
 * Tutorial step that activates or deactivates a located game object; the player applies it at once
 * without waiting.
 */
namespace Balance.TutorialActions
{
	using UnityEngine;
	using FullInspector;

	[InspectorDropdownName("GameObject/Switch GameObject State")]
	public class GameObjectStateSwitch : TutorialAction
	{
		public GameObjectLocator gameObjectLocator;
		public bool enabled;

		public void Switch()
		{
			var gameObject = gameObjectLocator.Locate();

			// If the locator finds nothing, the step is skipped without any message.
			if (!gameObject)
			{
				return;
			}

			gameObject.SetActive(enabled);
		}
	}

	public class GameObjectStateSwitchPlayer : TutorialActionSimplePlayer<GameObjectStateSwitch>
	{
		public override void PlayAction(GameObjectStateSwitch action)
		{
			action.Switch();
		}
	}
}
