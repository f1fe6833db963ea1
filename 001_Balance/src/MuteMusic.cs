/*
 * Story event action that mutes or unmutes the music manager only while the scheduler runs, but
 * always records the flag on the game panel.
 */
using UnityEngine;

public class MuteMusic : IStoryEventAction
{
    [SerializeField]
    private bool mute;

    public override void Apply(IGameSessionEnvironment env)
    {
        if (!R.game.scheduler.IsStopped())
        {
            SingletonComponent<MusicManager>.Instance.Mute = mute;
        }
        SceneObj<GamePanel>.SceneInstance.oldMuteMusic = mute;
    }
}
