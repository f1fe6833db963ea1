/*
 * Asks the game panel to show the ending dialog.
 */
using UnityEngine;

public class StoryEventGamesComEndingDialog : IStoryEventAction
{
    public override void Apply(IGameSessionEnvironment env)
    {
        SceneObj<GamePanel>.SceneInstance.ShowEndingDialog();
    }
}
