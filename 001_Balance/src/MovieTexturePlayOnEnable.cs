/*
 * Each time the object is enabled, plays the renderer's MovieTexture with its audio track through
 * the AudioSource and fires OnMovieEnd when playback finishes. If the main texture is not a
 * MovieTexture, it logs an error and fires OnMovieEnd at once.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

[RequireComponent(typeof(Renderer))]
public class MovieTexturePlayOnEnable : MonoBehaviour
{
    public UnityEvent OnMovieEnd;

    void OnEnable()
    {
        StartCoroutine(PlayMovie());
    }

    IEnumerator PlayMovie()
    {
        var movie = GetComponent<Renderer>().material.mainTexture as MovieTexture;
        if (movie != null)
        {
            // Held far below its place while the movie starts, then moved back to the origin one
            // frame after Play.
            transform.localPosition = new Vector3(0, -5000, 0);
            var audio = GetComponent<AudioSource>();
            audio.clip = movie.audioClip;
            yield return new WaitForSeconds(0.3f);
            audio.Play();
            movie.Play();
            yield return null;
            transform.localPosition = new Vector3(0, 0, 0);
            while (movie.isPlaying)
            {
                yield return null;
            }
            audio.Stop();
            movie.Stop();

        }
        else
        {
            LogModule<LogModuleConfigs.Global>.e("Movie texture not set properly");
        }

        OnMovieEnd.Invoke();
    }
}
