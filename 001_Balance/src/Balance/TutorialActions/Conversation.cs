/*
 * Tutorial step that plays a list of speeches in a cut-scene control created under the tutorial
 * player, waiting for its onComplete before destroying it.
 */
namespace Balance.TutorialActions
{
	using System.Collections;
	using UnityEngine;
	using FullInspector;

	[InspectorDropdownName("Dialogs/Conversation")]
	public class Conversation : TutorialAction
	{
		public Speech[] conversation;
	}

	public class ConversationPlayer : TutorialActionPlayer<Conversation>
	{
		public override IEnumerator PlayAction(Conversation action)
		{
			var cutSceneControl = Scene.Instantiate(B.res.tutorials.cutSceneControlPrefab.asset);
			cutSceneControl.SetParent(gameObject);

			var completed = false;
			// The completion handler is attached before Init, so a conversation that finishes
			// right away still ends the step.
			cutSceneControl.onComplete += () => completed = true;
			cutSceneControl.Init(action.conversation);

			while (!completed)
			{
				yield return null;
			}

			Object.DestroyObject(cutSceneControl);
		}
	}
}
