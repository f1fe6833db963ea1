/*
 * Applies the base anomaly change, then adds the first world NPC matching the description; First
 * throws if none matches.
 */
using System.Linq;
using UnityEngine;

public class StoryEventAddNpcToSquadAction : IStoryEventAction
{
    [SerializeField]
    private Balance.CharacterDescription npcDescription;

    public override void Apply(IGameSessionEnvironment env)
    {
        base.Apply(env);

        env.world.squad.AddCharacter(env.world.Npcs.First(x => x.Description == npcDescription));
    }
}
