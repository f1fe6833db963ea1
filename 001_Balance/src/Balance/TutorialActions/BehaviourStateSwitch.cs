/*
 * Tutorial steps that enable or disable one Behaviour component of a given type on a located
 * object; each concrete class only fixes the type, and the single player calls Switch.
 */
using UnityEngine;
using UnityEngine.UI;
using FullInspector;

namespace Balance.TutorialActions
{
	/// <summary>
	/// The non-generic base lets one player class handle every component type.
	/// </summary>
	public abstract class BehaviourStateSwitch : TutorialAction
	{
		public abstract void Switch();
	}

	public abstract class BehaviourStateSwitch<T> : BehaviourStateSwitch where T : Behaviour
	{
		public GameObjectLocator gameObjectLocator;
		public bool enabled;

		public override void Switch()
		{
			var gameObject = gameObjectLocator.Locate();

			// If nothing is located the step does nothing; a missing component logs a warning and
			// is skipped.
			if (!gameObject)
			{
				return;
			}

			var component = gameObject.GetComponent<T>();

			if (!component)
			{
				Log.w("Component {0} not found in game object: {1}", typeof(T).FullName, gameObject.name);
				return;
			}

			component.enabled = enabled;
		}
	}

	[InspectorDropdownName("GameObject/Switch ScrollRect State")]
	public class ScrollRectStateSwitch : BehaviourStateSwitch<ScrollRect>
	{
		
	}

	[InspectorDropdownName("GameObject/Switch LayoutGroup State")]
	public class LayoutGroupStateSwitch : BehaviourStateSwitch<LayoutGroup>
	{
		
	}

	[InspectorDropdownName("GameObject/Switch ContentSizeFitter State")]
	public class ContentSizeFitterSwitch : BehaviourStateSwitch<ContentSizeFitter>
	{
		
	}

	public class BehaviourStateSwitchPlayer : TutorialActionSimplePlayer<BehaviourStateSwitch>
	{
		public override void PlayAction(BehaviourStateSwitch action)
		{
			action.Switch();
		}
	}
}
