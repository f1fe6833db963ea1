/*
 * ITutorialActionsContainer: a tutorial step that holds nested steps (groups, pauses, highlight
 * custom actions), so they can be walked. IHighlightActionObjectLocator: a target a highlight step
 * can point at; the highlight player handles UIButtonLocator targets.
 */
using System.Collections.Generic;

namespace Balance.TutorialActions
{
	public interface ITutorialActionsContainer
	{
		IEnumerable<TutorialActionBase> subActions { get; }
	}

	public interface IHighlightActionObjectLocator
	{
	}
}
