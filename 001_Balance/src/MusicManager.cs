/*
 * Plays background music on two AudioSources that swap roles. PlayMusic swaps them and crossfades
 * from the old clip to a new one. PlayActionMusic and PlayIdleMusic fade between the two channels
 * as states, using isIdle and stored coroutine handles so opposing fades cancel each other. Mixer
 * volumes are set in decibels through exposed mixer parameters. After the first state call, Update
 * restarts any channel that has stopped.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Audio;
using DG.Tweening;

public class MusicManager : SingletonComponent<MusicManager>
{
	private const float kDefaultFadeTime = 1f;

	const string MUTE = "MUTE_MUSIC";

	[SerializeField]
	protected AudioSource idleChannel;
	[SerializeField]
	protected AudioSource actionChannel;

	[SerializeField]
	private AudioMixer mixer = null;

	[SerializeField]
	private float fadeTime;

	[SerializeField]
	private float musicAmplifier;

	[SerializeField]
	private float soundAmplifier;

	/// <summary>
	/// Clip currently being faded in by SwitchMusicRoutine; PlayMusic ignores repeated requests for
	/// it.
	/// </summary>
	AudioClip _nextMusic = null;

	bool _isPlayingMusicAlready = false;
	Coroutine _switchMusicCoroutine = null;

	[HideInInspector]
	public bool isIdle = false;
	Coroutine _actionMusicCoroutine = null;
	Coroutine _idleMusicCoroutine = null;
	Coroutine _idleFadeCoroutine = null;
	Coroutine _actionFadeCoroutine = null;

	bool _permanentIdle;

	bool _started = false;

	/// <summary>
	/// Setting true also sets isIdle, so PlayActionMusic returns early. Setting false leaves isIdle
	/// unchanged.
	/// </summary>
	public bool PermanentIdle
	{
		get
		{
			return _permanentIdle;
		}
		set
		{
			_permanentIdle = value;
			if (value == true)
			{
				isIdle = value;
			}
		}
	}

	public AudioClip IdleClip
	{
		get { return idleChannel.clip; }
	}


	/// <summary>
	/// PlayActionMusic runs while isIdle is true and _permanentIdle is false, so the action channel
	/// starts at Volume at once. The field is then assigned directly, bypassing the PermanentIdle
	/// setter.
	/// </summary>
	protected override void AwakeSingleton()
	{
		AudioListener.pause = false;
		AudioListener.volume = 1.0f;

		// The Mute setter writes the value back, so restoring the saved flag also re-saves it.
		Mute = PlayerPrefs.GetInt(MUTE, 0) == 0 ? false : true;
		Volume = 1.0f;
		idleChannel.volume = Volume;
		actionChannel.volume = 0.0f;
		isIdle = true;
		PlayActionMusic(true);
		_permanentIdle = false;
		DontDestroyOnLoad(gameObject);
	}

	bool muteSnapshot = false;
	float currentFloat = 0f;
	public bool MuteMusicSnapshot
	{
		get { return muteSnapshot; }
		set {
			if (value == true)
			{
				// Saves the mixer level so switching the snapshot off can restore it; setting true
				// twice overwrites the saved level with the muted level.
				mixer.GetFloat("SoundVolume", out currentFloat);
				mixer.SetFloat("SoundVolume", LinearToDecibel(0f));
				muteSnapshot = value;
			}
			else
			{
				mixer.SetFloat("SoundVolume", currentFloat);
				muteSnapshot = value;
			}
		}
	}

	public bool Mute
	{
		get
		{
			// Only the idle channel is read; the setter keeps both channels equal.
			return idleChannel.mute;
		}
		set
		{
			idleChannel.mute = actionChannel.mute = value;
			PlayerPrefs.SetInt(MUTE, value ? 1 : 0);
			PlayerPrefs.Save();
		}
	}

	float volume;

	/// <summary>
	/// This is only the target level for fades; changing it does not affect channels already
	/// playing.
	/// </summary>
	public float Volume
	{
		get { return volume; }
		set
		{
			volume = value;
		}
	}

	void Update()
	{
		if (!_isPlayingMusicAlready && _started == true)
		{
			if (!idleChannel.isPlaying)
			{
				idleChannel.Play();
			}
			if (!actionChannel.isPlaying)
			{
				actionChannel.Play();
			}
		}
	}

	/// <summary>
	/// Only the idle channel is stopped and cleared; the action channel keeps its clip and state.
	/// </summary>
	public void Stop()
	{
		_nextMusic = null;
		idleChannel.Stop();
		idleChannel.clip = null;
		if(_switchMusicCoroutine != null)
		{
			StopCoroutine(_switchMusicCoroutine);
			_switchMusicCoroutine = null;
		}
	}

	public void SetMusicVolume(float value)
	{
		// The amplifier scales the linear value before conversion: 0.5 with amplifier 2 gives 1,
		// which is 0 dB.
		float dbValue = LinearToDecibel(value * musicAmplifier);
		mixer.SetFloat("MusicVolume", dbValue);
	}

	public void SetSoundVolume(float value)
	{
		float dbValue = LinearToDecibel(value * soundAmplifier);
		mixer.SetFloat("SoundVolume", dbValue);
	}

	/// <summary>
	/// For example, 1 gives 0 dB and 0.5 gives about -6.02 dB. Zero maps to a -144 dB floor because
	/// the log of 0 is undefined.
	/// </summary>
	static float LinearToDecibel(float linear)
	{
		if (linear != 0)
			return 20.0f * Mathf.Log10(linear);
		else
			return -144.0f;
	}

	public void PlayMusic(AudioClip music, float fadeTime = kDefaultFadeTime, float startPosition = 0)
	{
		if (!music)
			return;

		// The first check skips a clip already fading in, and the next skips one already playing
		// on the idle channel.
		if (_nextMusic == music)
			return;

		if (idleChannel.clip == music && idleChannel.isPlaying)
			return;

		if(_switchMusicCoroutine != null )
		{
			StopCoroutine(_switchMusicCoroutine);
			_switchMusicCoroutine = null;
		}
		_switchMusicCoroutine = StartCoroutine(SwitchMusicRoutine(music, fadeTime, startPosition));
	}

	public void FadeCurrentMusicToRelativeVolume(float volume, float duration)
	{
		// Relative to Volume: 0.5 with Volume 1 tweens the idle channel to 0.5.
		idleChannel.DOFade(this.volume * volume, duration);
	}

	/// <summary>
	/// After the swap, the old clip is on actionChannel and the new one on idleChannel. Each
	/// changes by 1/fadeTime per second, so with fadeTime 2 and volume 1 the crossfade takes 2 s;
	/// with volume 0.5 it takes 1 s.
	/// </summary>
	IEnumerator SwitchMusicRoutine(AudioClip clip, float fadeTime, float startPosition)
	{
		// Kills DOTween fades on the channel about to become the outgoing one, so a running tween
		// does not fight the fade-out loop.
		idleChannel.DOKill();

		ObjectExtensions.Swap(ref actionChannel, ref idleChannel);
		idleChannel.clip = clip;
		idleChannel.Play();
		idleChannel.volume = 0f;
		idleChannel.time = startPosition;
		if (fadeTime == 0f)
		{
			idleChannel.volume = volume;
			actionChannel.volume = 0f;
		} else
		{
			_nextMusic = clip;

			while (idleChannel.volume < volume || actionChannel.volume > 0)
			{
				float increaseAmount = idleChannel.volume + (1 / fadeTime) * Time.deltaTime;
				idleChannel.volume = Mathf.Clamp(increaseAmount, 0, volume);

				float decreaseAmount = actionChannel.volume - (1 / fadeTime) * Time.deltaTime;
				actionChannel.volume = Mathf.Clamp(decreaseAmount, 0, volume);

				yield return null;
			}
			
			_nextMusic = null;
		}
		actionChannel.Stop();
	}

	public void SetActionMusic(AudioClip actionMusic)
	{
		actionChannel.clip = actionMusic;
	}

	public void SetIdleMusic(AudioClip idleMusic)
	{
		idleChannel.clip = idleMusic;
	}

	public void PlayActionMusic(bool immediate = false, bool force = false)
	{
		_started = true;
		// force bypasses the isIdle check but not _permanentIdle.
		if ((force == false && isIdle != true) || _permanentIdle == true)
		{
			return;
		}
		LogModule<LogModuleConfigs.Global>.i("Background music changed on Action");

		isIdle = false;

		if (_actionMusicCoroutine == null)
		{
			_actionMusicCoroutine = StartCoroutine(PlayActionMusicCoroutine(immediate));
		}
	}

	IEnumerator PlayActionMusicCoroutine(bool immediate)
	{
		if(_idleMusicCoroutine != null)
		{
			StopCoroutine(_idleMusicCoroutine);
			_idleMusicCoroutine = null;
			// After stopping the opposite routine it waits one frame before taking over the
			// channels.
			yield return null;
		}

		StopChannelFades();
		actionChannel.Play();
		if (immediate)
		{
			idleChannel.volume = 0f;
			actionChannel.volume = Volume;
		}
		else
		{
			_idleFadeCoroutine = StartCoroutine(FadeVolume(idleChannel, fadeTime, 0));

			// The two fades run in parallel; this routine waits only on the action fade before
			// clearing its handle.
			yield return _actionFadeCoroutine = StartCoroutine(FadeVolume(actionChannel, fadeTime, Volume));
		}

		_actionMusicCoroutine = null;
	}

	public void PlayIdleMusic(bool immediate = false)
	{
		_started = true;
		if (isIdle)
		{
			return;
		}
		isIdle = true;
		LogModule<LogModuleConfigs.Global>.i("Background music changed on Idle");

		if(_idleMusicCoroutine == null)
		{
			_idleMusicCoroutine = StartCoroutine(PLayIdleMusicCoroutine(immediate));
		}
	}

	IEnumerator PLayIdleMusicCoroutine(bool immediate)
	{
		if (_actionMusicCoroutine != null)
		{
			StopCoroutine(_actionMusicCoroutine);
			_actionMusicCoroutine = null;
			yield return null;
		}

		StopChannelFades();
		idleChannel.Play();
		if (immediate)
		{
			idleChannel.volume = Volume;
			actionChannel.volume = 0f;
		}
		else
		{
			_idleFadeCoroutine = StartCoroutine(FadeVolume(idleChannel, fadeTime, Volume));

			yield return _actionFadeCoroutine = StartCoroutine(FadeVolume(actionChannel, fadeTime, 0));
		}

		_idleMusicCoroutine = null;
	}

	private void StopChannelFades()
	{
		if (_idleFadeCoroutine != null)
		{
			StopCoroutine(_idleFadeCoroutine);
			_idleFadeCoroutine = null;
		}
		if (_actionFadeCoroutine != null)
		{
			StopCoroutine(_actionFadeCoroutine);
			_actionFadeCoroutine = null;
		}
	}

	IEnumerator FadeVolume(AudioSource channel, float fadeTime, float endValue)
	{
		// Volume is set to currentTime/fadeTime, so a decrease ramps down from 1 and an increase
		// up from 0, whatever the starting volume. It uses unscaled time, so fades still run when
		// timeScale is 0.
		bool isDecrease = channel.volume > endValue;
		float currentTime = isDecrease ? fadeTime : 0;
		while (true)
		{
			yield return null;
			currentTime += isDecrease ? -Time.unscaledDeltaTime : Time.unscaledDeltaTime;
			channel.volume = currentTime/fadeTime;

			if (isDecrease && channel.volume > endValue)
				continue;

			if (!isDecrease && channel.volume < endValue)
				continue;

			break;
		}

		// The loop exits on the frame that passes endValue, so the volume is snapped to the exact
		// target.
		channel.volume = endValue;
	}
}
