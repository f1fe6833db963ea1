/*
 * Applies the base anomaly change, then restarts the game through R.game.
 */
using UnityEngine;

public class StoryEventRestartGameAction : IStoryEventAction
{
    public override void Apply(IGameSessionEnvironment env)
    {
        base.Apply(env);
        R.game.Restart();
    }
}
