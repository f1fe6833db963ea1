/*
 * Creates AudioSources from the UISettings audioSource3D prefab. One is placed at a GameObject's
 * origin as its child, and the other is left unparented with spatialBlend 0, so it plays without
 * 3D positioning.
 */
using UnityEngine;

public static class AudioSourceCreator
{
    public static AudioSource Create3DAudioSource (GameObject obj)
	{
		var audioSource = UnityEngine.Object.Instantiate (Balance.SingletonBalanceObject<Balance.UISettings>.Instance.audioSource3D.asset);
		audioSource.SetParent (obj.transform);
        audioSource.transform.localPosition = Vector3.zero;
		var source = audioSource.GetComponent<AudioSource> ();
        return source;
    }

    public static AudioSource Create3DAudioSource ()
    {
		var audioSource = UnityEngine.Object.Instantiate (Balance.SingletonBalanceObject<Balance.UISettings>.Instance.audioSource3D.asset);
        var source = audioSource.GetComponent<AudioSource> ();
        source.spatialBlend = 0;
        return source;
    }

    public static float PlaySound (this SoundManager manager, GameObject obj, SoundConfig sound, bool loop = false)
    {
        var source = Create3DAudioSource (obj);
        var lenght = manager.PlaySound (source, sound, loop);
        // Non-looping sources are destroyed after the length SoundManager.PlaySound returns;
        // looping ones stay on obj.
        if (!loop) {
            UnityEngine.Object.Destroy (source.gameObject, lenght);
        }
        return lenght;
    }
}
