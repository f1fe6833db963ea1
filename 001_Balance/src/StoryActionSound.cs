/*
 * Plays the configured sounds on a new 3D audio source. The object of a non-looping source is
 * destroyed after the returned play length, while a looping one keeps playing.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class StoryActionSound : IStoryEventAction
{
    [SerializeField]
    private SoundConfig sounds;

    [SerializeField]
    private bool loop;

    public override void Apply(IGameSessionEnvironment env)
    {
        AudioSource source = AudioSourceCreator.Create3DAudioSource();
        float length = SoundManager.Instance.PlaySound(source, sounds, loop);
        if (!loop)
        {
            GameObject.Destroy(source.gameObject, length);
        }
    }
}
