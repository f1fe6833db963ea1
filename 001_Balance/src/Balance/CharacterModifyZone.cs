/*
 * Effect zone that hands its configured modify actions to a character as it enters, stays inside
 * and leaves, running each list in array order through the character's HandleAction.
 */
namespace Balance
{
	using UnityEngine;

	public class CharacterModifyZone : EffectZone
	{
	    [SerializeField]
	    private ICharacterModifyAction[] onEnterActions;

	    [SerializeField]
	    private ICharacterModifyAction[] onExitActions;

	    [SerializeField]
	    private ICharacterModifyAction[] onStayActions;

		protected override void OnCharacterEnter(CharacterEntity character)
		{
			this.ProcessActions(this.onEnterActions, character);
		}

	    /// <summary>
	    /// The elapsed time is not used; the whole stay list runs on every call.
	    /// </summary>
	    protected override void OnCharacterUpdate(CharacterEntity character, double time)
	    {
		    this.ProcessActions(this.onStayActions, character);
	    }

	    protected override void OnCharacterExit(CharacterEntity character)
	    {
		    this.ProcessActions(this.onExitActions, character);
	    }

	    private void ProcessActions(ICharacterModifyAction[] actions, CharacterEntity context)
	    {
		    for (int i = 0; i < actions.Length; i++)
		    {
			    context.HandleAction(actions[i]);
		    }
		}
	}
}
