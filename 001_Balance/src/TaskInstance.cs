/*
 * Tracks one running copy of a Task for a character: its own lifetime, a private copy of the
 * task's QTE schedule, a repeat count and a periodic-action timer. A caller checks CanStart, then
 * calls Start, which binds the character and may finish at once if the lifetime is already
 * complete. Each enumeration of Update advances the lifetime, fires due QTEs, yields character
 * actions and ends with a StopTaskAction on completion. Stop cancels an unfinished run, and
 * TryRestartTask either resets for another repeat or reports completion to the holder.
 */
using Balance;
using FullInspector;
using System;
using System.Collections.Generic;
using UniLinq;
using UnityEngine;
using Object = UnityEngine.Object;

public class TaskInstance
{
    public enum State
    {
        Idle,
        InProgress,
        Completed,
    }

    public Task task { get; private set; }

    public ILifeTime lifeTime { get; private set; }

    [HideInInspector]
    [SerializeField]
    private List<Task.QTETime> qtes = null;

    [SerializeField]
    [HideInInspector]
    private ITaskHolder taskHolder;

    [NotSerialized]
    private bool inProgress = false;

    [NotSerialized]
    private bool potenialInProgress = false;

    [SerializeField]
    [HideInInspector]
    private int repeatCount = 0;

    [SerializeField]
    [HideInInspector]
    private double periodicActionElapsedTime = 0;

    [NotSerialized]
    private CharacterEntity character;

    public bool isQuest;

    public bool enabled = true;

    /// <summary>
    /// Completion outranks progress, and PotenialInProgress never shows here, only in IsInProgress.
    /// </summary>
    public State state
    {
        get
        {
            if (IsCompleted)
                return State.Completed;
            else if (inProgress)
                return State.InProgress;
            else
                return State.Idle;
        }
    }

    public TaskInstance(Task task, ITaskHolder taskHolder)
    {
        this.task = task;
        this.taskHolder = taskHolder;

        lifeTime = task.GetLifeTime();
        if (task.UseQTE && task.Qtes != null)
        {
            // Copied because SuitableQTEs removes entries, and the task's own list must stay whole
            // for other instances and for Reset.
            qtes = new List<Task.QTETime>(task.Qtes);
        }
    }

    private AnimatedTexture animatedIcon;

    public AnimatedTexture AnimatedIcon
    {
        // Each icon property returns the per-instance override and falls back to the task's value
        // while the override is null.
        get { return animatedIcon ?? task.AnimatedIcon; }
        set { animatedIcon = value; }
    }

    private Sprite icon;

    public Sprite Icon
    {
        get { return icon ?? task.Icon; }
        set { icon = value; }
    }

    private Sprite invertedIcon;

    public Sprite InvertedIcon
    {
        get { return invertedIcon ?? task.InvertedIcon; }
        set { invertedIcon = value; }
    }

    private Sprite disabledIcon;

    public Sprite DisabledIcon
    {
        get { return disabledIcon ?? task.DisabledIcon; }
        set { disabledIcon = value; }
    }

    private AnimatedTexture epicIcon;

    public AnimatedTexture EpicIcon
    {
        get { return epicIcon ?? task.EpicIcon; }
        set { epicIcon = value; }
    }

    public bool IsJustInProgress
    {
        get
        {
            return inProgress;
        }
    }

    public bool IsInProgress
    {
        get
        {
            return inProgress || PotenialInProgress;
        }
    }

    public bool PotenialInProgress
    {
        get
        {
            return potenialInProgress;
        }
        set
        {
            potenialInProgress = value;
        }
    }

    public bool IsCompleted
    {
        get
        {
            // ForceCompleted ends the task regardless of how far the lifetime has run.
            return lifeTime.isCompleted || ForceCompleted;
        }
    }

    public bool ForceCompleted { get; set; }

    public int RepeatedCount
    {
        get
        {
            return repeatCount;
        }
    }

    public Action OnCompleteAction { get; set; }

    public ITriggerCondition CustomStartTriggerCondition { get; set; }

    public ComplexAction CustomPostAction { get; set; }

    public ITaskHolder TaskHolder
    {
        get
        {
            return taskHolder;
        }
        set
        {
            taskHolder = value;
        }
    }

    public bool IsTaskHolderBlocked
    {
        get { return taskHolder.IsBlocked; }
        set { taskHolder.IsBlocked = value; }
    }

    public bool CanStart(CharacterEntity context)
    {
        // The custom condition can only veto; when it passes, the task's own rules decide.
        if (CustomStartTriggerCondition != null && !CustomStartTriggerCondition.CanTrigger(context))
            return false;
        return task.CanStart(context, taskHolder, lifeTime);
    }

    public bool CanContinue(CharacterEntity context)
    {
        if (CustomStartTriggerCondition != null && !CustomStartTriggerCondition.CanTrigger(context))
            return false;
        return task.CanContinue(context);
    }

    public string GetConditionsMessage(CharacterEntity context)
    {
        // Returns an empty message for a null context rather than asking the task.
        if (context == null)
            return string.Empty;

        var result = task.GetConditionsMessage(context, taskHolder);
        if (CustomStartTriggerCondition != null && !CustomStartTriggerCondition.CanTrigger(context))
            result += CustomStartTriggerCondition.ConditionDescription;

        return result;
    }

    public void BindLifeTime()
    {
        if (!task.BoundLifeTime)
        {
            return;
        }

        // Only sibling tasks in the same holder that are listed in BoundTasks and not yet
        // completed count.
        var notCompletedBoundTasks = TaskHolder.Tasks.Where(t => !t.IsCompleted && task.BoundTasks.Contains(t.task));
        if (notCompletedBoundTasks.Any())
        {
            var notCompletedBoundTasksMaxNorm = notCompletedBoundTasks.Max(t => t.lifeTime.NormalizedTime);
            // Moves this lifetime forward only, never back: at 0.3 with bound tasks at 0.5 and 0.7
            // it becomes 0.7.
            lifeTime.NormalizedTime = Math.Max(lifeTime.NormalizedTime, notCompletedBoundTasksMaxNorm);
        }
    }

    public void Start(CharacterEntity character)
    {
        this.character = character;
        inProgress = true;
        Execute(task.taskExecuter.OnTaskBegin);

        // A lifetime already complete at start, with no decision pending, is finished here at once
        // instead of waiting for Update.
        if (character.Instance.MakingDecision == null && IsCompleted)
        {
            ProcessQTEs(character);
            Execute(task.taskExecuter.OnTaskComplete);
            ++repeatCount;
            PotenialInProgress = false;

            TryRestartTask();
            // Hands the stop to the character directly, since no Update enumeration carries it in
            // this path.
            character.HandleAction(new StopTaskAction(this));
        }
    }

    public void Stop()
    {
        if (!IsCompleted)
        {
            if (character != null && character.Instance.MakingDecision != null)
            {
                // Ends any pending QTE decision before the stop actions run.
                character.Instance.MakingDecision.Dtor(true);
            }
            Execute(task.taskExecuter.OnTaskStop);

            if (task.ResetWhenCancel)
            {
                Reset();
            }
        }

        // Cleared whether or not the task was completed, so Update must not run again until the
        // next Start binds a character.
        character = null;
        inProgress = false;
    }

    private void Reset()
    {
        lifeTime.Reset();
        if (task.UseQTE && task.Qtes != null)
        {
            qtes = new List<Task.QTETime>(task.Qtes);
        }
    }

    private bool AllTimesCompleted()
    {
        // An unlimited task never counts as done; otherwise with RepeatCount 3 the third
        // completion returns true.
        return !task.NotLimitedCount && repeatCount >= task.RepeatCount;
    }

    public bool TryRestartTask()
    {
        if (!AllTimesCompleted())
        {
            Reset();
            return true;
        }
        else
        {
            TaskHolder.OnTaskCompleted(this);
            return false;
        }
    }

    /// <summary>
    /// An iterator: nothing here, not even the lifetime update, runs until the caller enumerates
    /// the result.
    /// </summary>
    public IEnumerable<ICharacterModifyAction> Update(double dt)
    {
        var remainingCompleteBefore = lifeTime.remainTime;
        lifeTime.Update(dt);
        // True on the tick where the remaining time equalled the full time before and differs
        // after, which unlocks the items locked for this task once progress begins.
        if (remainingCompleteBefore == lifeTime.time && lifeTime.remainTime != lifeTime.time && !task.ResetWhenCancel)
        {
            foreach (var itemInstance in task.RequiredItems)
            {
                foreach (var lockContext in character.GetLockContexts(itemInstance))
                {
                    var item = character.Items[lockContext];
                    item.Unlock(lockContext, itemInstance.item is ConsumableItem);
                }
            }
        }

        ProcessQTEs(character);
        // While a QTE decision is shown, the tick stops after advancing time and QTEs, skipping
        // update actions, wear, periodic actions and completion.
        if (character.Instance.MakingDecision != null && character.Instance.MakingDecision.isActiveAndEnabled)
        {
            yield break;
        }

        Execute(task.taskExecuter.OnTaskUpdate);

        if (task.EquipmentRequired && !task.PreventDurabilityConsumption)
        {
            // Wear is charged only for time that was left: dt 0.5 with 0.2 remaining charges 0.2
            // times the consumption rate.
            var dt1 = Math.Min(dt, remainingCompleteBefore);
            var deltaPercent = dt1 * task.RequiredEquipmentItem.durabilityConsumption;
            yield return new ChangeCurrentEquipmentDurability(-deltaPercent, false);
        }

        periodicActionElapsedTime += dt;
        // With period 1, elapsed 0.4 plus dt 2.0 gives 2.4, yielding the action twice and keeping
        // 0.4; the strict comparison means an exact match waits.
        while (periodicActionElapsedTime > task.periodicActionRepeatTime)
        {
            // A non-positive period fires at most once per tick and clears the timer so the loop
            // cannot spin.
            if (task.periodicActionRepeatTime <= 0)
            {
                periodicActionElapsedTime = 0;
            }
            else
            {
                periodicActionElapsedTime -= task.periodicActionRepeatTime;
            }
            yield return task.periodicAction;
            if (task.periodicActionRepeatTime <= 0)
                break;
        }

        if (IsCompleted)
        {
            Execute(task.taskExecuter.OnTaskComplete);
            ++repeatCount;
            PotenialInProgress = false;
            yield return new StopTaskAction(this);
        }
    }

    public void Execute(ITaskAction[] actions)
    {
        if (actions == null || taskHolder == null)
            return;
        for (int i = 0; i < actions.Length; ++i)
        {
            // Each action receives the holder, not this instance; with no holder nothing runs.
            actions[i].Action(taskHolder);
        }
    }

    public void ProcessQTEs(CharacterEntity character)
    {
        if (qtes == null)
            return;

        // Before Start the instance counts as time zero, so only QTEs scheduled at or before zero
        // can fire.
        double t = inProgress ? lifeTime.NormalizedTime : 0.0;

        IEnumerable<ICharacterModifyAction> actions;

        // The actions handed to the decision depend on phase: pre-action at the start, post-action
        // plus any custom one at the end, periodic action in between.
        if (t <= 0)
        {
            actions = Enumerable.Repeat(task.preAction, 1);
        }
        else if (t >= 1f)
        {
            if (CustomPostAction != null)
            {
                actions = new ICharacterModifyAction[] {
                    task.postAction,
                    CustomPostAction,
                };
            }
            else
            {
                actions = Enumerable.Repeat(task.postAction, 1);
            }
        }
        else
        {
            actions = Enumerable.Repeat(task.periodicAction, 1);
        }

        IEnumerable<QTE> qTEs = SuitableQTEs(t);
        // SuitableQTEs is lazy and removes each due entry as it yields: the Any() checks stop
        // before any removal, and the controller's full pass spends every due QTE, so QTEs due
        // together are alternatives of which at most one is shown.
        if (qTEs != null && qTEs.Any())
        {
            var qte = R.game.world.CurrentZone.QteController.GetSuitableQTE(qTEs);
            if (qte != null)
            {
                LogModule<LogModuleConfigs.Global>.i("Hero {0} makes decision {1} at {2} of task {3} time.", character.Description.name, qte.name, t, task.name);
                character.Instance.MakeDecision(qte, actions);
            }
        }
    }

    private IEnumerable<QTE> SuitableQTEs(double normalizedTime)
    {
        // Walks backwards so RemoveAt after each yield does not shift the entries still to be
        // checked.
        for (int i = qtes.Count - 1; i >= 0; --i)
        {
            if (qtes[i].NormalizedTime <= normalizedTime)
            {
                yield return qtes[i].QTE;
                qtes.RemoveAt(i);
            }
        }
    }
}
