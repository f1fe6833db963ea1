/*
 * SoundConfig describes a randomized sound: a clip picked from a list, plus pitch, volume and
 * delay drawn from ranges. SoundManager applies a config to a given AudioSource, or to a temporary
 * source it creates and destroys after the returned lifetime. Delayed and repeating playback runs
 * as coroutines on the manager, so stopping or destroying the manager ends them. The obsolete
 * region plays raw clips with the persisted Mute and Volume from the manager's own channel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using FullInspector;
using UnityEngine;
using UnityEngine.Audio;
using Random = UnityEngine.Random;

[Serializable]
public class AudioClipStruct
{
	public AudioClip        clip;
	/// <summary>
	/// Multiplied by the config's random volume, so 0.5 here with a drawn 0.8 plays at 0.4.
	/// </summary>
	public float volume     = 1f;
}

[Serializable]
public class FloatRange
{
	public float    min = 1f;
	public float    max = 1f;
}

[Serializable]
public class SoundConfig
{
	public AudioMixerGroup          outputGroup = null;

	public bool                     enableDistanceSettings;

	[InspectorShowIf("enableDistanceSettings")]
	public float                    MaxListenerDistance;

	/// <summary>
	/// The defaults give pitch 1, no delay and volume 1, so playback is not randomized until these
	/// are edited.
	/// </summary>
	public Range<float>             PitchRange = new Range<float>() {min = 1, max = 1};
	public Range<float>             DelayRange = new Range<float>() {min = 0, max = 0};
	public Range<float>             VolumeRange = new Range<float>() {min = 1, max = 1};

	public List<AudioClipStruct>    clips = new List<AudioClipStruct>();

	/// <summary>
	/// The list must be non-empty; the PlaySound overloads check Count first. The int Random.Range
	/// excludes max, so every index can be picked.
	/// </summary>
	public AudioClipStruct          GetClip()
	{
		return (clips.Count == 1)
			? clips[0]
			: clips[Random.Range(0, clips.Count)];
	}

	public float                    GetPitch()
	{
		return Random.Range(PitchRange.min, PitchRange.max);
	}

	public float                    GetVolume()
	{
		return Random.Range(VolumeRange.min, VolumeRange.max);
	}

	public float                    GetDelay()
	{
		return Random.Range(DelayRange.min, DelayRange.max);
	}
}

public class SoundManager : SingletonComponent<SoundManager>
{
	[SerializeField]
	protected AudioSource   channel;

	const string MUTE = "MUTE_SOUND";
	const string VOLUME = "VOLUME_SOUND";

	protected override void AwakeSingleton()
	{
		Mute = PlayerPrefs.GetInt(MUTE, 0) == 0 ? false : true;
		Volume = PlayerPrefs.GetFloat(VOLUME, 1);
	}

	[Obsolete]
	public bool Mute
	{
		get { return channel.mute; }
		set
		{
			channel.mute = value;
			PlayerPrefs.SetInt(MUTE, value ? 1 : 0);
			PlayerPrefs.Save();
		}
	}

	[Obsolete]
	public float Volume
	{
		get { return channel.volume; }
		set
		{
			channel.volume = value;
			PlayerPrefs.SetFloat(VOLUME, value);
			PlayerPrefs.Save();
		}
	}

	/// <summary>
	/// The return value is the clip length plus the delay of a one-shot. For looped play the delay
	/// stays 0, and the looped routine draws its own delays.
	/// </summary>
	public float PlaySound(AudioSource source, SoundConfig sound, bool loop = false)
	{
		if (source == null || sound.clips.Count == 0) return 0;

		if (sound.enableDistanceSettings)
		{
			source.maxDistance = sound.MaxListenerDistance;
		}

		var delay       = 0f;
		source.loop     = loop;
		var sndClip     = sound.GetClip();
		if (sndClip == null || sndClip.clip == null) return 0f;

		var sVolume     = sound.GetVolume() * sndClip.volume;

		source.pitch    = sound.GetPitch();
		source.clip     = sndClip.clip;

		if (sound.outputGroup != null)
		{
			source.outputAudioMixerGroup = sound.outputGroup;
		}

		source.volume   = sVolume;

		// The source's clip, pitch and volume are already set when an inactive object returns 0
		// here.
		if (!source.gameObject.activeInHierarchy) return 0;

		if (loop)
		{
			if (sound.GetDelay() > 0f)
			{
				StartCoroutine(PlayWithDelayLooped(source, sound));
			}
			else
			{
				source.Play();
			}
		}
		else
		{
			delay = sound.GetDelay();
			if (delay > 0f)
			{
				// The arguments match the AudioClip overload, so the clip already picked is played
				// later at scale 1 rather than picked again.
				StartCoroutine(PlayWithDelay(source, sndClip.clip, delay, 1f));
			}
			else
			{
				source.PlayOneShot(sndClip.clip);
			}
		}

		return sndClip.clip.length + delay;
	}

	public float PlaySound(SoundConfig sound)
	{
		if (sound == null || sound.clips.Count == 0) return 0f;

		var sourceStructure         = AudioSourceCreator.Create3DAudioSource();
		// A spatialBlend of 0 makes the sound 2D, so the temporary source's position does not
		// matter.
		sourceStructure.spatialBlend = 0f;

		var lifetime    = PlaySound(sourceStructure, sound);

		// If PlaySound returned 0 (inactive object or missing clip), the source is destroyed right
		// away.
		Destroy(sourceStructure.gameObject, lifetime);

		return lifetime;
	}

	public AudioSource PlaySoundWithFade(SoundConfig sound, float fadeTime, bool loop)
	{
		if (sound == null || sound.clips.Count == 0) return null;

		var src = AudioSourceCreator.Create3DAudioSource();
		PlaySound(src, sound, loop);

		// Set to 0 right after Play in the same frame, then tweened to a fresh random volume. The
		// caller owns the source, and StopWithFade destroys it.
		src.volume = 0f;
		src.DOFade(sound.GetVolume(), fadeTime);

		return src;
	}

	public void StopWithFade(AudioSource source, float fadeTime)
	{
		if (source == null) return;

		source.DOFade(0, fadeTime);
		Destroy(source.gameObject, fadeTime);
	}

	private IEnumerator PlayWithDelay(AudioSource source, SoundConfig sound, float delay, bool loop = false)
	{
		var launched = false;
		yield return new WaitForSeconds(delay);
		if (!source || !source.gameObject)
		{
			yield break;
		}
		// For non-looped play one random clip is played once. For looped play a positive delay
		// hands over to the repeating routine; otherwise PlaySound starts the loop.
		if (!loop)
		{
			PlayOneShot(source, sound);
		}
		else if (sound.GetDelay() > 0f)
		{
			StartCoroutine(PlayWithDelayLooped(source, sound));
		}
		else if (!launched)
		{
			PlaySound(source, sound, loop);
			launched = true;
		}
	}

	private IEnumerator PlayWithDelayLooped(AudioSource source, SoundConfig sound)
	{
		// Repeats until the source is destroyed: wait a random delay, play a one-shot unless
		// R.game.scheduler.IsStopped() is true, then wait for it to finish.
		while (source && source.gameObject)
		{
			yield return new WaitForSeconds(sound.GetDelay());
			if (!source || !source.gameObject)
			{
				yield break;
			}
			if (!R.game.scheduler.IsStopped())
			{
				PlayOneShot(source, sound);
			}
			// Comparing against null also ends the wait once the Unity object is destroyed.
			yield return new WaitUntil(() => source == null || (!source.isPlaying && !R.game.scheduler.IsStopped()));
		}
	}

	private float PlayOneShot(AudioSource source, SoundConfig sound)
	{
		var sndClip = sound.GetClip();
		if (sndClip == null || sndClip.clip == null) return 0f;
		var volume = sound.GetVolume() * sndClip.volume;

		if (sound.enableDistanceSettings)
		{
			source.maxDistance = sound.MaxListenerDistance;
		}

		source.pitch = sound.GetPitch();
		source.clip = sndClip.clip;
		source.volume = volume;
		source.PlayOneShot(sndClip.clip);

		return sndClip.clip.length;
	}

	/// <summary>
	/// The delay argument is only the first wait; the config's delay range still applies to the
	/// playback that follows it.
	/// </summary>
	public void PlaySound(AudioSource source, SoundConfig sound, float delay, bool loop = false)
	{
		StartCoroutine(PlayWithDelay(source, sound, delay, loop));
	}


	public static void StaticPlaySound(AudioClip sound)
	{
		if (sound == null) return;

		var sourceStructure         = AudioSourceCreator.Create3DAudioSource();
		sourceStructure.PlayOneShot(sound);

		// The object lives exactly as long as the clip's length, counted from this call.
		Destroy(sourceStructure.gameObject, sound.length);
	}


	#region OBSOLETE

	[Obsolete]
	public void PlaySound(AudioClip audioClip, float delay = 0,  float volumeScale = 1)
	{
		PlaySound(channel, audioClip, delay, volumeScale);
	}

	[Obsolete]
	public void PlaySound(AudioSource source, AudioClip audioClip, float delay = 0, float volumeScale = 1, bool isLooped = false)
	{
		if (!source || !audioClip)
			return;

		// The manager channel's mute and volume are copied onto the source before playing.
		source.mute = Mute;
		source.volume = Volume;

		if (delay == 0)
		{
			if (isLooped)
			{
				// Looped play replaces the volume with volumeScale, while one-shot play scales the
				// source volume by it.
				source.volume = volumeScale;
				source.clip = audioClip;
				source.Play();
			}
			else
			{
				source.PlayOneShot(audioClip, volumeScale);
			}
		}
		else
		if (isLooped)
		{
			StartCoroutine(PlayWithDelayLooped(source, audioClip, delay, volumeScale));
		}
		else
			StartCoroutine(PlayWithDelay(source, audioClip, delay, volumeScale));
	}

	[Obsolete]
	private IEnumerator PlayWithDelay(AudioSource source, AudioClip audioClip, float delay, float volumeScale)
	{
		yield return new WaitForSeconds(delay);
		if (!source || !source.gameObject)
			yield break;
		source.PlayOneShot(audioClip, volumeScale);
	}

	[Obsolete]
	private IEnumerator PlayWithDelayLooped(AudioSource source, AudioClip audioClip, float delay, float volumeScale)
	{
		// Unlike the config-based loop, this one does not wait for the previous shot to finish, so
		// the shots can overlap.
		while (true)
		{
			yield return new WaitForSeconds(delay);
			if (!source || !source.gameObject)
				yield break;
			source.PlayOneShot(audioClip, volumeScale);
		}
	}
	#endregion
}
