/*
 * Plays one audio clip through SoundManager with the configured delay and volume scale; its
 * condition is always true.
 */
using FullInspector;
using UnityEngine;

public class AudoStoryEventPlayer : StoryEventPlayerBase
{
    [SerializeField]
    private float delay;

    [SerializeField]
    private AudioClip audioClip;

    [SerializeField]
    private float volumeScale = 1;

    protected override void Play()
    {
        SoundManager.Instance.PlaySound(this.audioClip, this.delay, this.volumeScale);
    }

    protected override bool CheckCondition()
    {
        return true;
    }
}
