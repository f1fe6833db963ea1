/*
 * Locates a UI button in the scene: the game object found by gameObjectLocator and the Button on
 * it. Locate returns null, with a warning, when either is missing.
 */
using UnityEngine.UI;

namespace Balance.TutorialActions
{
	public class SceneUIButtonLocator : UIButtonLocator
	{
		public GameObjectLocator gameObjectLocator;

		public override LocatedUIButton Locate()
		{
			var gameObject = gameObjectLocator.Locate();
			if (!gameObject)
			{
				return null;
			}

			var button = gameObject.GetComponent<Button>();
			if (!button)
			{
				Log.w("GameObject {0} has no Button", gameObject.name);
				return null;
			}

			return new LocatedUIButton { gameObject = gameObject, button = button };
		}
	}
}
