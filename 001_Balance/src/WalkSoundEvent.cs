/*
 * Plays footstep sounds timed to the walk animation. For NPC characters it also plays a separate
 * looping walk sound kept on the NPC's WalkSource. Action lazily creates the audio sources.
 * OnUpdate picks room or street step sounds and the fear, walk or run delay table, then alternates
 * left and right steps inside the delay window that matches the animation fraction. OnExit
 * destroys the sources so the next Action recreates them.
 */
using System.Collections;
using Balance;
using UniLinq;
using UnityEngine;

public class WalkSoundEvent : AnimationStateEvent
{
    private AudioSource source;
    private SoundConfig soundsLeft;
    private SoundConfig soundsRight;
    private Coroutine smoothSound;
    private bool isLeft;

    /// <summary>
    /// Backed by the NPC itself, so it lasts between events. For non-NPC characters it reads null
    /// and ignores writes.
    /// </summary>
    private AudioSource sourceAnomaly
    {
        get => (character as NPC)?.WalkSource;
        set
        {
            if (character is NPC npc)
            {
                npc.WalkSource = value;
            }
        }
    }

    protected override void Action(Animator animator)
    {
        if (source == null)
        {
            source = AudioSourceCreator.Create3DAudioSource(animator.gameObject);

            // In the final zone, both sources take their hearing range from the sound settings.
            if (source != null && SingletonComponent<GameSessionControllersAggregator>.Instance && SingletonComponent<GameSessionControllersAggregator>.Instance.IsFinalZone)
            {
                source.maxDistance = B.gameSettings.soundSettings.FinalZoneMaxDistance;
            }
        }

        if (character is NPC && sourceAnomaly == null)
        {
            sourceAnomaly = AudioSourceCreator.Create3DAudioSource(animator.gameObject);

            if (sourceAnomaly != null && SingletonComponent<GameSessionControllersAggregator>.Instance && SingletonComponent<GameSessionControllersAggregator>.Instance.IsFinalZone)
            {
                sourceAnomaly.maxDistance = B.gameSettings.soundSettings.FinalZoneMaxDistance;
            }
        }
    }

    protected override void OnUpdate(Animator animator, AnimatorStateInfo stateInfo)
    {
        var config = character.Entity.Description.walkSoundsConfig;

        if (character is NPC)
        {
            var npc = (NPC)character;
            // The looping NPC sound is kept when CurrentWalk is null, when it already contains the
            // source's clip, or when it is empty and the source has no clip. Otherwise the sound
            // is rebuilt with the new config.
            var soundsCheck = npc.CurrentWalk == null || npc.CurrentWalk.clips.Any(audio => audio.clip == sourceAnomaly.clip) || (!npc.CurrentWalk.clips.Any() && sourceAnomaly.clip == null);

            if (!soundsCheck)
            {
                SwitchSound(npc.CurrentWalk);
            }

            // An NPC without a walk sound config stops here, after its looping sound has been
            // handled.
            if (config == null)
            {
                return;
            }
        }

        if (config.stepSoundsList != null && config.stepSoundsList.Count > 0)
        {
            // Being in a room or in the alien ship zone uses the Room step sounds, and anything
            // else uses Street. Entries with both tags are expected in stepSoundsList.
            if (character.Entity.CurrentRoom != null || R.game.world.isCurrentZoneAlienShip)
            {
                soundsLeft = config.stepSoundsList.Find(x => x.roomTag == "Room").soundsLeft;
                soundsRight = config.stepSoundsList.Find(x => x.roomTag == "Room").soundsRight;
            }
            else
            {
                soundsLeft = config.stepSoundsList.Find(x => x.roomTag == "Street").soundsLeft;
                soundsRight = config.stepSoundsList.Find(x => x.roomTag == "Street").soundsRight;
            }

            Delays[] currentDelayArray = null;

            // Fear delays take priority only when that list is non-empty. Otherwise IsRunning
            // picks the run or walk delays.
            if (config.fearDelays != null && config.fearDelays.Any() &&
                (character.Fear || (character is NPC && ((NPC)character).IsRealFear)))
            {
                currentDelayArray = config.fearDelays;
            }
            else if (!character.Entity.IsRunning)
            {
                currentDelayArray = config.walkDelays;
            }
            else
            {
                currentDelayArray = config.runDelays;
            }

            if (currentDelayArray != null && currentDelayArray.Any())
            {
                // Selects the entry whose leftDelay has been reached but whose successor's
                // leftDelay has not, or the last entry once it is reached. For example, with
                // windows (0.1, 0.4) and (0.6, 0.9), a fraction of 0.45 uses the first window and
                // 0.65 the second.
                for (var i = 0; i < currentDelayArray.Count(); i++)
                {
                    var delay = currentDelayArray[i];
                    Delays nextDelay = null;

                    if (i + 1 < currentDelayArray.Count())
                    {
                        nextDelay = currentDelayArray[i + 1];
                    }

                    var currentTime = stateInfo.normalizedTime - Mathf.Floor(stateInfo.normalizedTime);

                    if (currentTime >= delay.leftDelay)
                    {
                        if (nextDelay == null)
                        {
                            PlayWalk(delay.leftDelay, delay.rightDelay, stateInfo);
                        }
                        else if (currentTime < nextDelay.leftDelay)
                        {
                            PlayWalk(delay.leftDelay, delay.rightDelay, stateInfo);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Destroys the old source's GameObject and plays the new config looped on a fresh source on
    /// the character's animator object.
    /// </summary>
    private void SwitchSound(SoundConfig config)
    {
        Destroy(sourceAnomaly.gameObject);

        sourceAnomaly = AudioSourceCreator.Create3DAudioSource(character.Animator.gameObject);
        SingletonComponent<SoundManager>.Instance.PlaySound(sourceAnomaly, config, true);
    }

    /// <summary>
    /// isLeft makes the steps alternate: the left sound plays once while the fraction is in [left,
    /// right), then the right sound plays once at or after right. Continuing the example above, 0.2
    /// plays left and 0.45 plays right, so each window gives one of each.
    /// </summary>
    private void PlayWalk(float delayLeft, float delayRight, AnimatorStateInfo stateInfo)
    {
        var condition = stateInfo.normalizedTime - Mathf.Floor(stateInfo.normalizedTime);
        
        if (condition >= delayLeft && condition < delayRight && !isLeft)
        {
            SingletonComponent<SoundManager>.Instance.PlaySound(source, soundsLeft, false);
            isLeft = true; 
        }
        else if (condition >= delayRight && isLeft)
        {
            SingletonComponent<SoundManager>.Instance.PlaySound(source, soundsRight, false);
            isLeft = false;
        }
    }
    
    /// <summary>
    /// Restarts the NPC loop when its WalkSource has stopped, and adds DestroyOnDisable to each
    /// source once.
    /// </summary>
    protected override void OnEnter()
    {
        var anomalyNPC = character as NPC;
        if (anomalyNPC != null && anomalyNPC.CurrentWalk != null && !anomalyNPC.WalkSource.isPlaying)
        {
            SingletonComponent<SoundManager>.Instance.PlaySound(sourceAnomaly, anomalyNPC.CurrentWalk,true);     
        }

        if (source != null && source.GetComponent<DestroyOnDisable>() == null)
        {
            source.gameObject.AddComponent<DestroyOnDisable>();
        }

        if (sourceAnomaly != null && sourceAnomaly.GetComponent<DestroyOnDisable>() == null)
        {
            sourceAnomaly.gameObject.AddComponent<DestroyOnDisable>();
        }
    }
    /// <summary>
    /// Once destroyed, the fields compare equal to null, so Action creates new sources when the
    /// state next fires.
    /// </summary>
    protected override void OnExit()
    {
        if (source != null)
            Destroy(source.gameObject);

        if (sourceAnomaly != null)
            Destroy(sourceAnomaly.gameObject);
    }

    /// <summary>
    /// Cross-fades over one second from the current footstep source to a new looping one, e.g. at
    /// 0.5 s the old volume is half its start and the new one half its initial volume. If the new
    /// source is destroyed mid-fade, the old one is destroyed and the fade stops.
    /// </summary>
    private IEnumerator SmoothSoundRoutine(SoundConfig config)
    {
        var oldSound = source;
        var start = oldSound.volume;
        source = AudioSourceCreator.Create3DAudioSource(character.Animator.gameObject);
        SingletonComponent<SoundManager>.Instance.PlaySound(source, config, true);
        var target = source.volume;
        var time = 0f;
        const float duration = 1f;
        do
        {
            time += Time.deltaTime;
            var ratio = time/duration;
            if (source == null)
            {
                Destroy(oldSound.gameObject);
                yield break;
            }

            oldSound.volume = Mathf.Lerp(start,0f,ratio);
            source.volume = Mathf.Lerp(0f,target,ratio);
            yield return null;
        } while (time < duration);
        Destroy(oldSound.gameObject);
    }
}
