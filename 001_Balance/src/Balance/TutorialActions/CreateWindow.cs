/*
 * Tutorial step that creates a window from a prefab, optionally parents it under the tutorial
 * player, and blocks UI input until the window reports it has started; with waitForClose the step
 * also waits for the window's onClose.
 */
namespace Balance.TutorialActions
{
	using System.Collections;
	using Logs.Internal;
	using FullInspector;

	[InspectorDropdownName("Create Window/Prefab")]
	public class CreateWindow : TutorialAction
	{
		public AssetRef<Control> windowPrefab;
		public bool waitForClose;
		public bool reparentToTutorialPlayer;
	}

	public class CreateWindowPlayer : TutorialActionPlayer<CreateWindow>
	{
		public override IEnumerator PlayAction(CreateWindow action)
		{
			var window = Scene.Instantiate(action.windowPrefab.asset);
			window.gameObject.SetActive(true);

			if (action.reparentToTutorialPlayer)
			{
				window.gameObject.SetParent(gameObject);
			}

			Singleton<UIDisableInput>.Instance.DisableInput();

			// At least one frame passes before IsStarted is polled, so input stays blocked for the
			// window's first frame.
			yield return null;

			while (!window.IsStarted)
			{
				yield return null;
			}

			Singleton<UIDisableInput>.Instance.EnableInput();

			if (!action.waitForClose)
			{
				yield break;
			}

			// The step ends only after onClose fires; if it never fires, the step never finishes.
			var closed = false;
			window.onClose += () => closed = true;

			while (!closed)
			{
				yield return null;
			}
		}
	}
}
