/*
 * Applies one character modify action to each squad hero the selector picks; with none picked it
 * returns early and skips the base anomaly change too.
 */
using System.Linq;
using Balance;
using UnityEngine;

public class Bridge_StoryEventAction_CharacterModifyAction : IStoryEventAction
{
    [SerializeField]
    private ICharacterSelector selector;
    [SerializeField]
    private ICharacterModifyAction action;

    public override void Apply(IGameSessionEnvironment env)
    {
        var characters = selector.GetCharacters(env.squad.Heroes);
        if (characters.Count() == 0)
            return;
        base.Apply(env);

        foreach (var character in characters)
        {
            character.HandleAction(action);
        }
    }
}
