/*
 * Plays the active task's sound while an animation state runs. Action creates a TaskSoundEntity
 * stored on the character entity, choosing the task's own sound or, failing that, the sound of the
 * task prop's current state. OnUpdate plays it either in step with the animation cycle or by the
 * clip's length. OnExit destroys the audio source and clears the entity, so a later Action can
 * build a new one.
 */
using UnityEngine;

public class SoundEvent : AnimationStateEvent
{
    [SerializeField] private float delay;

    private TaskSoundEntity Entity
    {
        get => character.Entity.TaskSound;
        set => character.Entity.TaskSound = value;
    }

    protected override void Action(Animator animator)
    {
        // The entity lives on the character entity, so this check stops a second one from being
        // created while one is active.
        if (character.Entity.ActiveTask == null || Entity != null) return;
        Entity = new TaskSoundEntity();
            
        if (character.Entity.ActiveTask.task.AnimationSound != null && character.Entity.ActiveTask.task.AnimationSound.clips.Count > 0)
        {
            Entity.loop = character.Entity.ActiveTask.task.IsSoundLooped;
            Entity.soundConfig = character.Entity.ActiveTask.task.AnimationSound;
            Entity.ignoreAnimator = character.Entity.ActiveTask.task.ignoreAnimator;
        }
        else
        {
            // Fallback when the task has no clips. ignoreAnimator stays false here, and if no
            // state sound is found, soundConfig stays null and OnUpdate does nothing.
            var prop = character.Entity.ActiveTask.TaskHolder as PropsEntity;
            if (prop != null)
            {
                var goController = prop.Instance.gameObject.GetComponent<GameObjectStateController>();

                if (goController != null)
                {
                    var currentStateName = goController.CurrentState.Name;

                    var state = prop.Props.states.Find(s => s.Name == currentStateName);

                    if (state != null && state.commonTaskSound != null && state.commonTaskSound.clips.Count> 0)
                    {
                        Entity.loop = state.isLooped;
                        Entity.soundConfig = state.commonTaskSound;
                    }
                }
            }
        }
            
        Entity.cycleNumber = 0;
        Entity.source = AudioSourceCreator.Create3DAudioSource(this.character.gameObject);
        Entity.source.loop = Entity.loop;
        // Overwrites the serialized delay with the task's delay, read in OnUpdate as a fraction of
        // the animation cycle.
        delay = character.Entity.ActiveTask.task.AnimationSoundDelay;
        Entity.done = false;
    }
    
    protected override void OnUpdate(Animator animator, AnimatorStateInfo stateInfo)
    {
        if (Entity == null || Entity.soundConfig == null || R.game.scheduler.IsStopped())
            return;

        if (!Entity.ignoreAnimator)
        {
            // The integer part of normalizedTime counts finished cycles and the fraction is the
            // position in the current one, e.g. 2.3 gives cycle 2 at 0.3. A new cycle clears done
            // only for looped sounds, so a non-looped sound plays once.
            var condition = (int)stateInfo.normalizedTime;
            var currentTime = stateInfo.normalizedTime - condition;
            if (condition > Entity.cycleNumber && Entity.loop)
            {
                Entity.cycleNumber = condition;
                Entity.done = false;
            }

            if (currentTime >= delay && !Entity.done && Entity.soundConfig.clips.Count > 0)
            {
                SingletonComponent<SoundManager>.Instance.PlaySound(Entity.source, Entity.soundConfig, false);
                Entity.done = true;
            }
        }
        else
        {
            // In timer mode, the value returned by PlaySound is kept as the play length, and the
            // sound restarts once that much time has passed.
            if (Entity.done)
            {
                Entity.currentPlayTime += Time.deltaTime;

                if (Entity.currentPlayTime >= Entity.overallPlayTime)
                {
                    Entity.currentPlayTime = 0f;
                    Entity.done = false;
                }
            }
            else if (Entity.soundConfig.clips.Count > 0)
            {
                Entity.overallPlayTime = SingletonComponent<SoundManager>.Instance.PlaySound(Entity.source, Entity.soundConfig, false);
                Entity.done = true;
            }
        }
    }

    protected override void OnExit()
    {
        if (Entity == null)
            return;
        Entity.soundConfig = null;
        if (Entity.source != null)
            Destroy(Entity.source.gameObject);
        Entity = null;
    }
}

/// <summary>
/// Per-character playback state shared by SoundEvent's Action, OnUpdate and OnExit.
/// </summary>
public class TaskSoundEntity
{
    public SoundConfig soundConfig;
    public AudioSource source;
    public bool done;
    public bool loop;
    public int cycleNumber;
    public bool ignoreAnimator;
    public float currentPlayTime;
    public float overallPlayTime;
}
