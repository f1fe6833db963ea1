// Stand-in for Unity's audio: AudioSource, AudioClip, AudioListener (UnityEngine) and AudioMixer,
// AudioMixerGroup, AudioMixerSnapshot (UnityEngine.Audio). Nothing is heard: a source keeps its
// settings and knows, from its clip's length and the scaled game time, whether it is playing.
using System.Collections.Generic;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        /// <summary>Seconds; an imported clip's duration (set by whoever makes the clip here).</summary>
        public float length { get; set; }
    }

    public class AudioSource : Behaviour
    {
        private bool playing;
        private bool paused;
        private float position;
        private float sampledAt;
        private float oneShotsUntil = float.NegativeInfinity;

        public AudioClip clip { get; set; }

        public float volume { get; set; } = 1f;

        public float pitch { get; set; } = 1f;

        public bool loop { get; set; }

        public bool mute { get; set; }

        public float spatialBlend { get; set; }

        public float maxDistance { get; set; } = 500f;

        public Audio.AudioMixerGroup outputAudioMixerGroup { get; set; }

        /// <summary>The play position in the clip, in seconds.</summary>
        public float time
        {
            get
            {
                Sample();
                return position;
            }
            set
            {
                Sample();
                position = value;
            }
        }

        public bool isPlaying
        {
            get
            {
                Sample();
                return (playing && !paused) || Time.time < oneShotsUntil;
            }
        }

        public void Play()
        {
            playing = clip != null;
            paused = false;
            position = 0f;
            sampledAt = Time.time;
        }

        public void Stop()
        {
            playing = false;
            paused = false;
            position = 0f;
            oneShotsUntil = float.NegativeInfinity;
        }

        public void Pause()
        {
            Sample();
            paused = true;
        }

        public void UnPause()
        {
            Sample();
            paused = false;
        }

        /// <summary>Plays the clip over whatever plays; it counts toward isPlaying until it ends.</summary>
        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            PlayOneShot(clip);
        }

        public void PlayOneShot(AudioClip clip)
        {
            if (clip != null)
                oneShotsUntil = System.Math.Max(oneShotsUntil, Time.time + clip.length / System.Math.Abs(pitch));
        }

        /// <summary>Moves the play position on by the scaled time passed since the last look.</summary>
        private void Sample()
        {
            if (playing && !paused)
            {
                position += (Time.time - sampledAt) * pitch;
                float length = clip == null ? 0f : clip.length;
                if (position >= length)
                {
                    if (loop && length > 0f)
                        position %= length;
                    else
                    {
                        playing = false;
                        position = 0f;
                    }
                }
            }
            sampledAt = Time.time;
        }
    }

    /// <summary>The ears of the scene; volume and pause are the whole game's.</summary>
    public class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;

        public static bool pause { get; set; }
    }
}

namespace UnityEngine.Audio
{
    /// <summary>A mixer: keeps the values of its exposed parameters once they are set.</summary>
    public class AudioMixer : Object
    {
        private readonly Dictionary<string, float> parameters = new Dictionary<string, float>();

        public bool SetFloat(string name, float value)
        {
            parameters[name] = value;
            return true;
        }

        /// <summary>False for a parameter never set, as for one the mixer does not expose.</summary>
        public bool GetFloat(string name, out float value)
        {
            return parameters.TryGetValue(name, out value);
        }
    }

    public class AudioMixerGroup : Object
    {
    }

    public class AudioMixerSnapshot : Object
    {
        /// <summary>Nothing is mixed here, so moving to a snapshot changes nothing to be heard.</summary>
        public void TransitionTo(float timeToReach)
        {
        }
    }
}
