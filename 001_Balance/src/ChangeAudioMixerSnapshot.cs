/*
 * Stores the given mixer snapshot on the game panel as oldSnapshot, and moves to it over
 * transitionTime seconds unless the scheduler is stopped. A null snapshot does nothing.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Audio;
using UnityEngine.UI;

public class ChangeAudioMixerSnapshot : IStoryEventAction
{
    public AudioMixerSnapshot snapshot = null;
    public float transitionTime;

    public override void Apply(IGameSessionEnvironment env)
    {
        if (snapshot != null)
        {
            if (!R.game.scheduler.IsStopped())
            {
                snapshot.TransitionTo(transitionTime);
            }
            SceneObj<GamePanel>.SceneInstance.oldSnapshot = snapshot;
        }
    }
}
