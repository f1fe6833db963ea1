/*
 * Repeatedly plays a clip on an assigned AudioSource with random gaps. Play configures the source
 * and starts a loop that waits between minDelayTime and maxDelayTime, plays the clip once, waits
 * out its length and repeats. Stop clears the flag, halts the source and stops the loop. Both
 * return early when no source is assigned.
 */
using UnityEngine;
using System.Collections;

public class SoundInScene : MonoBehaviour
{
    [SerializeField]
    private float minDelayTime;
    [SerializeField]
    private float maxDelayTime;
    [SerializeField]
    private AudioClip clip;
    [SerializeField]
    private bool loop;
    [SerializeField]
    private float volume;
    [SerializeField]
    private AudioSource source;

    private Coroutine coroutine;
    private bool isPlaying;

    public void Play()
    {
        if (source == null)
        {
            return;
        }
        source.clip = clip;
        source.volume = volume;
        source.loop = loop;
        isPlaying = true;
        coroutine = StartCoroutine(PlaySound());
    }

    private IEnumerator PlaySound()
    {
        while (isPlaying)
        {
            yield return new WaitForSecondsUnscaled(Random.Range(minDelayTime, maxDelayTime));
            source.PlayOneShot(clip);
            // Waiting out the clip length keeps plays from overlapping before the next random gap.
            yield return new WaitForSecondsUnscaled(clip.length);
        }
    }

    public void Stop()
    {
        if (source == null)
        {
            return;
        }
        isPlaying = false;
        source.Stop();
        if (coroutine != null)
        {
            StopCoroutine(coroutine);
        }
    }
}
