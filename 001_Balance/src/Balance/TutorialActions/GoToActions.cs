/*
 * Tutorial step that guides the player back to the main menu by highlighting the map's back
 * button, then waiting until the main menu scene is active.
 */
namespace Balance.TutorialActions
{
	using System.Collections;
	using UnityEngine;
	using FullInspector;

	[InspectorDropdownName("Go To/Main Menu")]
	public class GoToMainMenuAction : TutorialAction
	{
	}

	public class GoToMainMenuActionPlayer : TutorialActionPlayer<GoToMainMenuAction>
	{
		const string mainMenuSceneName = "mainMenu";

		public override IEnumerator PlayAction(GoToMainMenuAction action)
		{
			// When the main menu is already active, the step ends immediately.
			if (Scene.ActiveSceneName == mainMenuSceneName)
			{
				yield break;
			}

			var highlightButtonBack = new HighlightAction
			{
				target = new SceneUIButtonLocator
				{
					gameObjectLocator = new GameObjectByPathLocator
					{
						path = "GamePanel/left_map/Button_back"
					}
				},

				pointerAngle = 180.0f
			};

			// The highlight ends once the button is pressed; scene loading may take more frames,
			// hence the wait loop below.
			yield return subActionPlayer.Play(highlightButtonBack);

			while (Scene.ActiveSceneName != mainMenuSceneName)
			{
				yield return null;
			}
		}
	}
}
