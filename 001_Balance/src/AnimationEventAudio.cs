/*
 * Plays a clip once through audioSource without cutting off clips already playing, and only logs
 * when the source or clip is missing.
 */
using UnityEngine;

public class AnimationEventAudio : MonoBehaviour {
    public AudioSource audioSource;

    public void PlayAudioClip(AudioClip audioClip) {
        if (audioSource && audioClip) {
            audioSource.PlayOneShot(audioClip);
        } else {
            Debug.Log(  "Audio source or clip missing");
        }
    }
}
