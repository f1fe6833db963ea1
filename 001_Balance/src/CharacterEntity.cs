/*
 * Keeps one hero's saved game state: stats, effects, carried items, tasks, addiction and
 * restriction tables, room, position and equipment. The live Character scene object is attached
 * later through SetCharacter. UpdateTime runs every tick in this order: anabiosis, health report,
 * addiction timers, effect instances, the current task, effect applier and temperature, and
 * finally the Character's own update. Most state changes go through HandleAction, which also
 * handles the follow-up actions each action returns. SaveFields copies the live transform,
 * equipment and selection into the fields before saving, and LoadFields replays the saved pose
 * afterwards. Most members dereference character, so SetCharacter must run before them.
 */
using Balance;
using FullInspector;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;
using System.Collections;
using UniLinq;

public class CharacterEntity : IHeatEmitter, IUpdatable, ITaskHolder
{
    /// <summary>
    /// Builds state from the description only; no Character exists yet, so start effects and perks
    /// are only stored here.
    /// </summary>
    public CharacterEntity(CharacterDescription description, Vector3 startPos, Vector3 startRotate, ArcticBaseEntity arcticBase)
    {
        Description = description;
        ArcticBase = arcticBase;
        CanRun = true;

        // Kept until SetCharacter, which runs them once and then nulls them so a second
        // SetCharacter call does not reapply them.
        startActions = description.startEffects;
        startPerks = description.perks;
        stats = Description.CreateStats(this);

        InitStates(description);

        CurrentOuterwear = description.ActiveOuterwear;

        if (description.toolWeapon != null)
        {
            CurrentToolWeapon = new ItemInstance(description.toolWeapon);
        }

        CurrentAccessory = description.accessory;

        position = startPos;
        rotation = startRotate;

        effectApplier = new Balance.EffectApplier(Description.effectManagerSettings.introducers);
        Tasks = new List<TaskInstance>();

        Items = new ItemsPool(int.MaxValue);
        // Each start entry becomes one ItemInstance carrying its own amount; a null list just
        // leaves the pool empty.
        if(Description.startItems != null) // defensive
        {
            foreach (ItemInstanceDescription startItem in Description.startItems)
            {
                Items.AddItems(new ItemInstance(startItem.item, startItem.amount));
            }
        }
            
        audioEffect = new ComponentEffectApplier();
        cameraEffect = new ComponentEffectApplier();
    }

    /// <summary>
    /// Order matters: effects and the task advance before StopTaskIfNeeded checks the task, and
    /// Instance.UpdateTime runs last so the Character sees this tick's changes.
    /// </summary>
    void IUpdatable.UpdateTime(double time)
    {
        if (AnabiosisEntity != null)
            AnabiosisEntity.Update(time);

        float health;

        // Health is reported only for positive time outside soft god mode; e.g. last tick 90 and
        // now 80 gives HealthChanged(80, -10).
        if (time > 0d && !B.gameSettings.cheats.softGodMode)
        {
            health = (float) stats[Balance.StatType.Health].value;
            Instance.HealthChanged(health, health - healthOnLastTick);
            healthOnLastTick = health;
        }

        // Each addictive item keeps its own timer, which grows even while the withdrawal effect is
        // active. When the timer passes the item's limit, the effect is applied, the message shown
        // and the timer reset. E.g. limit 100 and ticks of 30: after four ticks the total is 120,
        // so the effect fires.
        foreach (KeyValuePair<Balance.Item, ItemAddictionInfo> pair in AddictionItems)
        {
            if (!addictionTimeSinceLastUse.ContainsKey(pair.Key))
                addictionTimeSinceLastUse[pair.Key] = 0d;

            addictionTimeSinceLastUse[pair.Key] += time;

            if (HasEffect(pair.Value.effectToApply))
            {
                continue;
            }

            if (addictionTimeSinceLastUse[pair.Key] > pair.Value.time)
            {
                HandleAction(new AddEffect(pair.Value.effectToApply));

                GlobalTextTooltip.Show(pair.Value.Message);
                addictionTimeSinceLastUse[pair.Key] = 0d;
            }
        }

        // Drops timers of items no longer in AddictionItems, so the timer table only ever tracks
        // current addictions.
        addictionTimeSinceLastUse =
            addictionTimeSinceLastUse.FindAll(item => AddictionItems.ContainsKey(item.Key))
                .ToDictionary(x => x.Key, x => x.Value);

        // Iterates a copy because handled actions may add or remove entries in Effects during the
        // loop.
        var tmp = new List<EffectInstance>(Effects);
        foreach (var effect in tmp)
        {
            foreach (var action in effect.Update(time))
            {
                HandleAction(action);
            }
        }

        // Captured before the update so the restart check at the end still sees this task if the
        // steps below clear or replace ActiveTask.
        var taskTemp = task;

        if (task != null)
            UpdateTaskTime(time);

        // A decision whose UI object has gone inactive is treated as finished.
        if (Instance.MakingDecision != null && !Instance.MakingDecision.isActiveAndEnabled)
        {
            Instance.DecisionCompleted();
        }

        if (time > 0d)
        {
            // God mode wipes every effect on each positive tick. Soft god mode instead skips the
            // effect applier and temperature drift.
            if (B.gameSettings.cheats.isGodMode)
            {
                if (Effects.Count > 0)
                    Effects.Clear();
            }
            else if (!B.gameSettings.cheats.softGodMode)
            {
                effectApplier.Update(this);
                UpdateTemperature(time);
            }
        }

        StopTaskIfNeeded();

        UpdateItemTask();

        Instance.UpdateTime(time);

        // A completed task restarts only when no decision is pending, the same condition
        // UpdateTask uses to advance tasks.
        if (taskTemp != null && taskTemp.IsCompleted)
        {
            if (Instance.MakingDecision == null || !Instance.MakingDecision.isActiveAndEnabled)
                taskTemp.TryRestartTask();
        }
    }

    private void UpdateItemTask()
    {
        // Passes the fraction of task time still remaining, e.g. 3 left of 12 gives 0.25.
        if (ActiveTask != null)
            Items.UpdateItemTask(this, (float) (ActiveTask.lifeTime.remainTime / ActiveTask.lifeTime.time));
    }

    /// <summary>
    /// Turns real time into task progress. With the fast-tasks cheat it advances by the whole task
    /// lifetime. Otherwise it scales time by the hero's speciality for this task, after consuming
    /// any TaskAddTime delay.
    /// </summary>
    private void UpdateTaskTime(double time)
    {
        if (B.gameSettings.cheats.isFastTasks)
        {
            UpdateTask(task.lifeTime.time);
            return;
        }
        var taskTime = stats.GetSpeciality(task.task.Speciality) * time;
        bool needTaskDelay = TaskAddTime > 0d;
        bool needStopAnim = false;

        if (needTaskDelay)
        {
            TaskAddTime -= time;

            // The delay overran this tick, so only the overflow counts, and it is not scaled by
            // speciality. E.g. delay 2 and tick 3 give taskTime 1. Delay 5 and tick 3 leave 2 and
            // give taskTime 0.
            if (TaskAddTime < 0d)
            {
                taskTime = -TaskAddTime;
                TaskAddTime = 0d;
            }
            else
            {
                taskTime = 0d;
            }
        }
        else if (needStopAnim)
        {
            TaskStopAnimTime -= time;

            if (Instance.TaskAnimationType != CharacterInteractionAnimationsType.none)
                Instance.TaskAnimationType = CharacterInteractionAnimationsType.none;

            taskTime = 0d;

            if (TaskStopAnimTime < 0d)
            {
                TaskStopAnimTime = 0d;
                taskTime = -(task.lifeTime.remainTime - time);
            }
        }

        UpdateTask(taskTime);
    }

    /// <summary>
    /// Progress and the actions the task emits are skipped entirely while a decision is active.
    /// </summary>
    private void UpdateTask(double taskTime)
    {
        if (Instance.MakingDecision == null || !Instance.MakingDecision.isActiveAndEnabled)
        {
            foreach (ICharacterModifyAction action in task.Update(taskTime))
            {
                HandleAction(action);
            }
        }
    }

    /// <summary>
    /// Moving always stops the task. A stationary hero whose task fails its conditions gets the
    /// conditions message and is stopped.
    /// </summary>
    private void StopTaskIfNeeded()
    {
        if (ActiveTask == null)
            return;

        if (character.Goes)
        {
            HandleAction(new Balance.StopTaskAction());
        }
        else if (!ActiveTask.CanContinue(this))
        {
            GamePanelLog.Print(task.task.GetConditionsMessage(this, ActiveTask.TaskHolder));
            character.StopMoving();
        }
    }

    /// <summary>
    /// Gives back to the pool an item reserved by this character's item task, so a save taken
    /// mid-task does not lose it.
    /// </summary>
    private void ReturnItemIfNeeded()
    {
        ItemInstance itemInstance;
        if (Items.ItemTasks.TryGetValue(this, out itemInstance))
        {
            Items.ItemTasks.Remove(this);
            Items.AddItems(new ItemInstance(itemInstance.item));
        }
    }

    /// <summary>
    /// Must be called before serialization: it reads the live Character, which is not itself saved.
    /// </summary>
    public void SaveFields()
    {
        ReturnItemIfNeeded();

        position = character.transform.position;
        rotation = character.transform.eulerAngles;

        CurrentOuterwear = character.Ammo.CurrentOuterwear;
        if (character.Ammo.ToolItem == null)
        {
            CurrentToolWeapon = null;
        }
        else
        {
            // An accessory held in the tool slot is not saved as the tool weapon; CurrentAccessory
            // stores it separately on the next line.
            CurrentToolWeapon = character.Ammo.ToolItem.item is Accessory ? null : character.Ammo.ToolItem;
        }
        CurrentAccessory = character.Ammo.CurrentAccessory;

        stateType = character.CurrentState;
        // A dead hero is never saved as selected.
        IsThisSelected = character.IsThisSelected && stateType != CharacterState.StateType.Dead;

        // With no effects applier, the saved lists are emptied rather than left holding heroes
        // from an earlier save.
        if (Instance.EffectsApplier == null) // defensive because of null reference exceptions
        {
            HeroesUnderEffects.Clear();
            HeroesUnderAttackEffects.Clear();
        }
        else
        {
            heroesUnderEffects = Instance.EffectsApplier.HeroesUnderEffects;
            heroesUnderAttackEffects = Instance.EffectsApplier.HeroesUnderAttackEffects;
        }
    }

    /// <summary>
    /// Runs after load with a Character already bound. It forcibly cancels any task and, in the
    /// tutorial, ignores the saved state.
    /// </summary>
    public void LoadFields()
    {
        CancelTask(true);
        if (MainMenuScene.TutorialSelected)
            stateType = CharacterState.StateType.Idle;

        // Plays the saved pose at normalized time 1 so it appears finished. Null means no saved
        // state, so the hero starts alive. Other states do nothing here.
        switch (stateType)
        {
            case CharacterState.StateType.Anabiosis:
            case CharacterState.StateType.Carried:
                Instance.Animator.Play("Anabiosis", -1, 1f);
                break;
            case CharacterState.StateType.Disappear:
                Instance.Animator.Play("AnomalyKills", -1, 1f);
                if (!character.Animator.GetBool("anomalyKills"))
                    character.Animator.SetTrigger("anomalyDied");
                break;
            case CharacterState.StateType.Dead:
                Instance.Disappear(0);
                break;
            case null:
                Instance.AliveOnStart();
                break;
        }

        // Reset so that a later LoadFields without a new SaveFields matches no case.
        stateType = CharacterState.StateType.Idle;
        Instance.IsSelectable = currentRoom == null || currentRoom.IsAvailable;
    }

    /// <summary>
    /// Disabled effects count as present, so they still block or satisfy effect checks.
    /// </summary>
    public bool HasEffect(Effect ef)
    {
        return Effects.Any(x => x.effect == ef) ||
               DisabledEffects().Any(x => x.effect == ef);
    }

    public bool HasEffects(IEnumerable<Effect> efts)
    {
        // Checks against active and disabled effects together.
        return Effects.Concat(DisabledEffects()).Select(x => x.effect).ContainsRange(efts);
    }

    /// <summary>
    /// Each action returns follow-up actions, and these are handled depth-first before the next
    /// sibling. Squad progress is notified once per handled action, nested ones included.
    /// </summary>
    public void HandleAction(ICharacterModifyAction action)
    {
        if (action == null)
            return;

        foreach (var act in action.Handle(this))
        {
            HandleAction(act);
        }
        R.game.progress.OnSquadChaned();
    }

    /// <summary>
    /// A null sequence is ignored.
    /// </summary>
    public void HandleActions(IEnumerable<ICharacterModifyAction> actions)
    {
        if (actions != null)
            foreach (var action in actions)
            {
                HandleAction(action);
            }
    }

    public void AddEffect(Effect effect)
    {
        AddEffect(new EffectInstance(effect));
    }

    /// <summary>
    /// Adds the instance when CanAddEffect allows it, counts the application and runs the effect's
    /// preAction and onApplyAction, and HeroSelectedAction when this hero is selected, the
    /// counterpart of RemoveEffectInstance.
    /// </summary>
    public void AddEffect(EffectInstance effectInstance)
    {
        // Refused effects are dropped silently. Accepted ones increment EffectAppliedTimes, which
        // is never decremented here.
        var effect = effectInstance.effect;
        if (!CanAddEffect(effect))
            return;

        Effects.Add(effectInstance);
        EffectAppliedTimes[effect] = EffectAppliedTimes.GetOrDefault(effect) + 1;
        LogModule<LogModuleConfigs.Global>.i("{0}: {1} {2} added.", Description.name, effect is Madness ? "madness" : "effect", effect.name);
        HandleAction(effect.preAction);
        HandleAction(effect.onApplyAction);
        if (Instance.IsThisSelected)
            HandleAction(effect.HeroSelectedAction);
    }

    /// <summary>
    /// Blocking rules: dead heroes only take effects marked canApplyOnDead. A non-stackable,
    /// non-substituting effect already present is refused. An existing effect that restricts the
    /// new one blocks it, unless the new one restricts that existing effect back. The active task
    /// may also restrict it.
    /// </summary>
    public bool CanAddEffect(Effect effect)
    {
        if (Instance.CurrentState == CharacterState.StateType.Dead && !effect.canApplyOnDead)
            return false;

        if (effect.dontSubstituteTheSame && HasEffect(effect) && !effect.canStack)
            return false;

        foreach (var current in Effects)
        {
            if (current.IsRestrict(effect, this) && !effect.IsRestrict(current.effect, this))
            {
                return false;
            }
        }

        if (ActiveTask != null)
        {
            if (ActiveTask.task.IsRestrict(effect, this))
            {
                return false;
            }
        }

        return true;
    }

    public bool CanUseItem(Balance.Item item)
    {
        // An item is usable unless it has an entry in RestrictedItems.
        return !RestrictedItems.ContainsKey(item);
    }

    public IItemLock AddLockContext(ItemInstance item)
    {
        // The returned lock stays listed until it is released; GetLockContexts prunes released
        // locks lazily.
        ItemLock context = new ItemLock(item);
        lockedItems.Add(context);
        return context;
    }

    public IEnumerable<ItemLock> GetLockContexts(ItemInstance item)
    {
        // Released locks are purged first. Matching is by item type, not by instance.
        lockedItems.RemoveAll(x => x.Released);
        return lockedItems.FindAll(x => x.item == item.item).AsEnumerable();
    }

    public Dictionary<CharacterState.StateType, CharStateConfig> StateDesc { get; private set; }

    /// <summary>
    /// Copies entries into a new dictionary, so adding or removing entries does not change the
    /// description's table.
    /// </summary>
    public void InitStates(CharacterDescription description)
    {
        StateDesc = new Dictionary<CharacterState.StateType, CharStateConfig>();
        description.StateDesc.ForEach(pair => StateDesc.Add(pair.Key, pair.Value));
    }

    /// <summary>
    /// Selecting a hero runs each effect's HeroSelectedAction, and deselecting runs
    /// HeroDeselectedAction. On load, shouldProcessAlready skips effects flagged
    /// DontRunHeroSelectedActionOnLoad.
    /// </summary>
    public void SetEffectsEnabled(bool state, bool shouldProcessAlready)
    {
        audioEffect.Enable = state;
        cameraEffect.Enable = state;

        if (state)
        {
            if (shouldProcessAlready)
                Effects
                    .Where(e => !e.effect.DontRunHeroSelectedActionOnLoad)
                    .ForEach(e => HandleAction(e.effect.HeroSelectedAction));
            else
                Effects.ForEach(e => HandleAction(e.effect.HeroSelectedAction));
        }
        else
            Effects.ForEach(e => HandleAction(e.effect.HeroDeselectedAction));
    }
    
    /// <summary>
    /// Binds the live Character and places it at the saved position and rotation. The agent is
    /// switched off while the transform is set and on again afterwards. Start perks and actions run
    /// once, the entity is scheduled and joins the squad, and the effect appliers target the main
    /// camera. A main camera with a child AudioListener must exist.
    /// </summary>
    public void SetCharacter(Character character)
    {
        this.character = character;
        this.Appearing = false;

        Instance.Agent.enabled = false;
        character.transform.localPosition = position;
        character.transform.localEulerAngles = rotation;
        Instance.Agent.enabled = true;

        character.TaskAnimationType = CharacterInteractionAnimationsType.none;

        stats.Srtength = Description.Srtength;
        stats.Accuracy = Description.Accuracy;
        stats.Intelligence = Description.Intelligence;

        if (startPerks != null)
        {
            HandleActions(startPerks.Select(perk => perk.action));
            startPerks = null;
        }

        if (startActions != null)
        {
            HandleActions(startActions);
            startActions = null;
        }

        R.game.scheduler.Schedule(this);
        R.game.world.squad.AddCharacter(this);

        audioEffect.targetGameObject = Camera.main.GetComponentInChildren<AudioListener>().gameObject;
        cameraEffect.targetGameObject = Camera.main.gameObject;
    }

    /// <summary>
    /// Using an addictive item resets its timer and removes its withdrawal effect.
    /// </summary>
    public void OnUseItem(ItemInstance item)
    {
        Balance.ItemAddictionInfo addictionDescription;
        if (AddictionItems.TryGetValue(item.item, out addictionDescription))
        {
            addictionTimeSinceLastUse[item.item] = 0;

            HandleAction(new RemoveEffect(addictionDescription.effectToApply));
        }
    }

    /// <summary>
    /// Converts world x and z into grid cells; e.g. world (12, 0, 8) with cell size 4 gives (3, 2).
    /// </summary>
    public Vector2 TilePosition
    {
        get
        {
            Vector3 worldPosition = character.transform.position;
            return (Vector2) (new Vector3(worldPosition.x, worldPosition.z) /
                              B.worldGeneration.ArcticBaseConfig.GridCellSize);
        }
    }

    /// <summary>
    /// Moves Warmth toward the room or outdoor temperature. Cooling is divided by the outerwear
    /// multiplier, while warming uses WarmthRate times that multiplier. A multiplier of zero or
    /// less counts as 1. E.g. dt 2, location multiplier 0.5, CoolingRate 3, modifier 1 and
    /// outerwear 2 give a step of 1.5.
    /// </summary>
    private void UpdateTemperature(double dt)
    {
        float environment = EnvironmentTemperature;
        double current = stats[Balance.StatType.Warmth].value;

        double dTemperature = dt * CoolingRateMutiplier;

        float rate = Ammo.CurrentOuterwear != null ? Ammo.CurrentOuterwear.CoolingRateMultiplier : 1f;
        rate = rate > 0 ? rate : 1f;

        if (current > environment)
        {
            dTemperature *= Description.CoolingRate * coolingRateModifier / rate;
        }
        else
        {
            dTemperature *= stats[Balance.StatType.WarmthRate].value * rate;
        }

        stats[Balance.StatType.Warmth].value = current.MoveTowards(environment, dTemperature);
    }

    public Matrix4x4 Transform
    {
        // Built from the saved fields, not the live transform, so it is current only after
        // SaveFields or before SetCharacter.
        get { return Matrix4x4.TRS(position, Quaternion.Euler(rotation), Vector3.one); }
    }

    public Character Instance
    {
        get { return character; }
    }

    public CharacterDescription Description { get; private set; }

    public Ammunition Ammo
    {
        get { return character.Ammo; }
    }

    public ArcticBaseEntity ArcticBase { get; set; }

    /// <summary>
    /// Refuses only when the active task forbids cancelling and anyway is false. Otherwise it stops
    /// movement and returns true even with no task; StopMoving does the actual stopping.
    /// </summary>
    public bool CancelTask(bool anyway = false)
    {
        if (ActiveTask != null && ActiveTask.task != null && !anyway && !ActiveTask.task.CanCancel)
        {
            GamePanelLog.PrintLocalized("this_task_cant_be_cancelled");
            return false;
        }

        character.StopMoving();
        return true;
    }

    [Serializable]
    private class DisabledEffectDescription
    {
        public EffectInstance effect;
        public bool affectUI;

        public DisabledEffectDescription(EffectInstance effect, bool affectUI)
        {
            this.effect = effect;
            this.affectUI = affectUI;
        }
    }

    /// <summary>
    /// Null means the entity was never saved; LoadFields treats that as a fresh, living hero.
    /// </summary>
    [SerializeField] private CharacterState.StateType? stateType;
    [SerializeField] private Vector3 position;
    [SerializeField] private Vector3 rotation;
    [SerializeField] private TaskInstance task;
    [SerializeField] private RoomEntity currentRoom;

    [SerializeField] private Balance.EffectApplier effectApplier;
    /// <summary>
    /// Health at the previous reporting tick, used to compute the per-tick health delta.
    /// </summary>
    [SerializeField] private float healthOnLastTick;
    [SerializeField] private List<CharacterEntity> heroesUnderEffects = new List<CharacterEntity>();
    [SerializeField] private List<CharacterEntity> heroesUnderAttackEffects = new List<CharacterEntity>();
    [SerializeField] private List<EffectInstance> effects = new List<EffectInstance>();
    [SerializeField] private Dictionary<Effect, int> effectAppliedTimes = new Dictionary<Effect, int>();
    [SerializeField] private Dictionary<Balance.Item, ItemRestrictionInfo> restrictedItems = new Dictionary<Balance.Item, ItemRestrictionInfo>();
    [SerializeField] private Dictionary<Balance.Item, ItemAddictionInfo> addictionItems = new Dictionary<Balance.Item, ItemAddictionInfo>();

    /// <summary>
    /// Seconds since each addictive item was last used; pruned every tick to the keys in
    /// AddictionItems.
    /// </summary>
    [SerializeField]
    private Dictionary<Balance.Item, double> addictionTimeSinceLastUse = new Dictionary<Balance.Item, double>();
    public List<ItemLock> lockedItems = new List<ItemLock>();

    /// <summary>
    /// Each restricted task maps to its text keys. The task stays restricted while its entry
    /// exists, and the last key gives the message shown.
    /// </summary>
    [SerializeField]
    private Dictionary<Balance.Task, List<string>> restrictedTasks = new Dictionary<Balance.Task, List<string>>();

    public ReadOnlyCollection<Balance.Task> RestrictedTasks
    {
        get
        {
            return restrictedTasks.Select(x => x.Key).ToList().AsReadOnly();
        }
    }

    public void AddRestrictedTask(Balance.Task task, string textKey)
    {
        if (restrictedTasks.ContainsKey(task))
            restrictedTasks[task].Add(textKey);
        else
            restrictedTasks.Add(task, new List<string> { textKey });
    }

    /// <summary>
    /// With several keys, only the given key is removed, and an absent key changes nothing. With
    /// one key left, the whole entry is dropped, whatever key is passed. E.g. [a, b] minus a leaves
    /// [b]; then removing b drops the task.
    /// </summary>
    public void RemoveRestrictedTask(Balance.Task task, string textKey)
    {
        if (restrictedTasks.ContainsKey(task) && restrictedTasks[task].Count > 1)
            restrictedTasks[task].Remove(textKey);
        else
            restrictedTasks.Remove(task);
    }

    public string GetRestrictedTaskKey(Balance.Task task)
    {
        // Throws KeyNotFoundException when the task is not restricted; check RestrictedTasks
        // first.
        return restrictedTasks[task].LastOrDefault();
    }

    /// <summary>
    /// Whitelist: once any entry exists, only listed tasks are allowed. Holders optionally narrow
    /// where each task may be done.
    /// </summary>
    [SerializeField]
    private Dictionary<Balance.Task, List<string>> allowedTasks = new Dictionary<Balance.Task, List<string>>();
    [SerializeField]
    private Dictionary<Balance.Task, List<ITaskHolder>> allowedTaskHolders = new Dictionary<Balance.Task, List<ITaskHolder>>();

    public ReadOnlyCollection<Balance.Task> AllowedTasks
    {
        get
        {
            return allowedTasks.Select(x => x.Key).ToList().AsReadOnly();
        }
    }

    /// <summary>
    /// Holders are appended without duplicate checks. A null list leaves the holder restriction
    /// unchanged.
    /// </summary>
    public void AddAllowedTask(Balance.Task task, string textKey, List<ITaskHolder> th)
    {
        if (allowedTasks.ContainsKey(task))
            allowedTasks[task].Add(textKey);
        else
            allowedTasks.Add(task, new List<string> { textKey });

        if(th != null)
        {
            if(!allowedTaskHolders.ContainsKey(task))
            {
                allowedTaskHolders[task] = new List<ITaskHolder>();
            }

            allowedTaskHolders[task].AddRange(th);
        }
    }

    /// <summary>
    /// Text keys follow the same rule as RemoveRestrictedTask, but the task's holder list is
    /// removed completely even if other keys remain.
    /// </summary>
    public void RemoveAllowedTask(Balance.Task task, string textKey)
    {
        if (allowedTasks.ContainsKey(task) && allowedTasks[task].Count > 1)
            allowedTasks[task].Remove(textKey);
        else
            allowedTasks.Remove(task);

        if(allowedTaskHolders.ContainsKey(task))
        {
            allowedTaskHolders.Remove(task);
        }
    }

    public string GetAllowedTaskKey(Balance.Task task)
    {
        return allowedTasks[task].LastOrDefault();
    }

    public Dictionary<Balance.Effect, int> EffectAppliedTimes
    {
        get { return effectAppliedTimes; }
    }

    public List<EffectInstance> Effects
    {
        get { return effects; }
    }

    public List<CharacterEntity> HeroesUnderEffects
    {
        get
        {
            // Repairs a null list, so callers always receive a usable list.
            heroesUnderEffects = heroesUnderEffects ?? new List<CharacterEntity>();
            return heroesUnderEffects;
        }
    }

    public List<CharacterEntity> HeroesUnderAttackEffects
    {
        get
        {
            heroesUnderAttackEffects = heroesUnderAttackEffects ?? new List<CharacterEntity>();
            return heroesUnderAttackEffects;
        }
    }

    public Balance.Stats stats { get; private set; }

    public bool IsInSquad { get; set; }

    public bool FreezeCriticalHealth { get; set; }

    public bool IsRunning
    {
        // Running means the current speed approximately equals the description's run speed.
        get { return Mathf.Approximately(Instance.CurrentSpeed, Description.RunSpeed); }
    }

    public bool IsFhashlightOn { get; set; }

    public Dictionary<Balance.Item, ItemRestrictionInfo> RestrictedItems
    {
        get { return restrictedItems; }
    }

    public Dictionary<Balance.Item, ItemAddictionInfo> AddictionItems
    {
        get { return addictionItems; }
    }

    public bool IsSleep { get { return Effects.Any(x => x.effect == B.gameSettings.SleepEffect); } }

    public float speedModifier = 1f;
    public float criticalHealthModifier = 1f;
    public bool IsThisSelected { get; private set; }

    public bool CanRun
    {
        // The stored flag is also vetoed while the hero is being carried or a zone transition is
        // pending.
        get { return canRun && Instance.Carried == null && !SceneObj<GamePanel>.SceneInstance.NextZoneTransition; }
        set { canRun = value; }
    }

    [SerializeField]
    private bool canRun;

    public float Temperature
    {
        get { return Description.Temperature; }
    }

    public float CameraZoom { get; set; }
    public Rect CameraRect { get; set; }
    public bool ChangeCameraRect { get; set; }
    public float TaskLighterRadius { get; set; }
    [FullInspector.NotSerialized]
    public bool Appearing { get; set; }

    public float EnvironmentTemperature
    {
        // Inside a room the room's temperature applies; otherwise the base's outdoor temperature
        // does.
        get { return CurrentRoom != null ? CurrentRoom.Temperature : ArcticBase.Temperature; }
    }

    public float coolingRateModifier = 1f;

    /// <summary>
    /// Chooses the inside or outside multiplier that UpdateTemperature applies to every step.
    /// </summary>
    public float CoolingRateMutiplier
    {
        get
        {
            return CurrentRoom != null ?
                B.worldGeneration.ArcticBaseConfig.Temperature.InsideCoolingRateMutiplier :
                B.worldGeneration.ArcticBaseConfig.Temperature.OutsideCoolingRateMutiplier;
        }
    }

    public Outerwear CurrentOuterwear;

    [FullInspector.NotSerialized]
    public TaskSoundEntity TaskSound { get; set; }

    /// <summary>
    /// A delay in seconds that UpdateTaskTime consumes before any task progress counts.
    /// </summary>
    public double TaskAddTime { get; set; }

    public double TaskStopAnimTime { get; set; }

    public Vector3 StartPos
    {
        get { return position; }
    }

    public System.Random random
    {
        get { return R.game.random; }
    }

    public ItemsPool Items{ get; set; }

    public Character.AnabiosisEntity AnabiosisEntity { get; set; }

    public ItemInstance CurrentToolWeapon;

    public Accessory CurrentAccessory;

    public CharacterEntity HeroToPursuit { get; set; }

    private Balance.Perk[] startPerks;

    private Balance.ICharacterModifyAction[] startActions;

    private Character character;

    public ComponentEffectApplier audioEffect;

    public ComponentEffectApplier cameraEffect;

    [SerializeField]
    private List<DisabledEffectDescription> disabledEffects = new List<DisabledEffectDescription>();

    /// <summary>
    /// With forUI, returns only entries flagged to affect the UI; otherwise returns all of them.
    /// </summary>
    public IEnumerable<EffectInstance> DisabledEffects(bool forUI = false)
    {
        if (forUI)
            return disabledEffects.Where(x => x.affectUI).Select(x => x.effect);
        return disabledEffects.Select(x => x.effect);
    }

    public void AddDisabledEffect(EffectInstance effect, bool isAffectUI)
    {
        disabledEffects.Add(new DisabledEffectDescription(effect, isAffectUI));
    }

    public void RemoveDisabledEffect(EffectInstance effect)
    {
        // Removes the first matching entry. If none matches, FindIndex returns -1 and RemoveAt
        // throws.
        disabledEffects.RemoveAt(disabledEffects.FindIndex(x => x.effect == effect));
    }

    public bool disableCameraDrag;
    [System.NonSerialized] public UnityEngine.GameObject focusCameraOnBone;

    #region ITaskHolder

    public TaskInstance PotentialTask
    {
        get
        {
            return potentialTask;
        }
        // Always resets the old task first, which sends its stop action even when the same task is
        // assigned again.
        set
        {
            ResetPotentialTask();
            SetPotentialTask(value);
        }
    }

    [FullInspector.NotSerialized]
    public InteractionPointEntity InteractionEntity { get; set; }

    public TaskInstance ActiveTask
    {
        get
        {
            return task;
        }
        // Clearing the task resets the interaction animation. The navigation agent is on only with
        // no task and no pending decision.
        set
        {
            if (task != null && value == null)
            {
                character.TaskAnimationType = CharacterInteractionAnimationsType.none;
            }

            task = value;

            Instance.Agent.enabled = value == null && Instance.MakingDecision == null;
        }
    }

    /// <summary>
    /// The stop action runs before the reference is cleared; spendItemsAnyway is passed on to that
    /// action.
    /// </summary>
    public void ResetPotentialTask(bool spendItemsAnyway = false)
    {
        if (potentialTask != null)
        {
            HandleAction(new OnScheduledStopTaskAction(potentialTask, spendItemsAnyway));
            potentialTask.PotenialInProgress = false;
        }
        potentialTask = null;
    }

    /// <summary>
    /// A null value just clears the field; a task gets the scheduled action, the in-progress flag
    /// and a bound lifetime.
    /// </summary>
    public void SetPotentialTask(TaskInstance value)
    {
        potentialTask = value;
        if (potentialTask != null)
        {
            HandleAction(new OnScheduledTaskAction(potentialTask));
            potentialTask.PotenialInProgress = true;
            potentialTask.BindLifeTime();
        }
    }

    /// <summary>
    /// An empty whitelist allows everything. Otherwise the task must be listed, and, when holders
    /// are recorded and th is given, th must be among them. The &amp;&amp; binds tighter than the
    /// ||.
    /// </summary>
    public bool IsTaskAllowed(Balance.Task task, ITaskHolder th)
    {
        return AllowedTasks.Count == 0 ||
               AllowedTasks.Contains(task) &&
               (th == null ||
                !allowedTaskHolders.ContainsKey(task) ||
                allowedTaskHolders[task].Contains(th));
    }

    #endregion

    public void SetActiveAgent(bool isActive)
    {
        Instance.Agent.enabled = isActive;
    }

    /// <summary>
    /// Checks run in order. The same task, or a pending decision, shows a tooltip. CancelTask may
    /// stop the hero before the whitelist and restriction checks, so a refused item can still
    /// interrupt movement. A restriction shows its last text key.
    /// </summary>
    public bool CanStartItemTask(ItemInstance newItem)
    {
        if (ActiveTask != null)
        {
            if (ActiveTask.task == newItem.item.UseTask || Instance.MakingDecision != null)
            {
                GlobalTextTooltip.Show(LC.T("task_in_progress_message"));
                return false;
            }
        }

        if (!CancelTask())
        {
            return false;
        }

        if (!IsTaskAllowed(newItem.item.UseTask, null))
        {
            return false;
        }

        if (RestrictedTasks.Contains(newItem.item.UseTask))
        {
            GlobalTextTooltip.Show(LC.T(restrictedTasks[newItem.item.UseTask].Last()));
            return false;
        }

        return true;
    }

    /// <summary>
    /// Builds the item's use task with the item icon in every icon slot, adds it to Tasks and
    /// starts it through the locator. The Character must be a Hero for the cast.
    /// </summary>
    public bool StartItemTask(ItemInstance newItem)
    {
        if (!CanStartItemTask(newItem))
            return false;

        TaskInstance item = new TaskInstance(newItem.item.UseTask, this);
        item.Icon = newItem.item.Icon;
        item.InvertedIcon = newItem.item.Icon;
        item.DisabledIcon = newItem.item.Icon;
        item.EpicIcon = null;
        Tasks.Add(item);
        Instance.Locator.RebuildTasks(Tasks);
        Instance.Locator.StartTask(item, (Hero) Instance);
        return true;
    }

    /// <summary>
    /// The locator is rebuilt only if the task was actually in Tasks.
    /// </summary>
    public void OnTaskCompleted(TaskInstance instance)
    {
        if (Tasks.Remove(instance))
            Instance.Locator.RebuildTasks(Tasks);
    }

    public TaskLocator Locator
    {
        get { return Instance.Locator; }
    }

    public bool IsTarget { get; set; }

    public bool IsInSameRoom(RoomEntity room)
    {
        return this.room == room;
    }

    public List<TaskInstance> Tasks { get; set; }

    public IEnumerable<TaskTag> taskTags
    {
        get
        {
            // The character exposes no task tags.
            yield break;
        }
    }

    public Vector3 InstancePos
    {
        get { return Instance.transform.position; }
    }

    public Vector3 ColliderPos
    {
        get { return Instance.transform.position; }
    }

    public RoomEntity room
    {
        get { return CurrentRoom; }
    }

    public RoomEntity CurrentRoom
    {
        get
        {
            return currentRoom;
        }
        // Assigning the same room does nothing. Otherwise the old room gets the exit callback and
        // loses this heat emitter, the new room gets the enter callback, the flashlight follows
        // the room's light, or turns off outdoors, and selectability is refreshed.
        set
        {
            if (currentRoom == value)
                return;

            if (currentRoom != null)
            {
                currentRoom.Effects.OnCharacterExit(this);
                currentRoom.HeatEmitters.Remove(this);
            }

            currentRoom = value;

            if (currentRoom != null)
            {
                currentRoom.Effects.OnCharacterEnter(this);
                currentRoom.HeatEmitters.Add(this);
                Instance.NotifyToSwitchOnOffFlashlight(currentRoom, currentRoom.IsLightOn);
            }
            else
            {
                Instance.NotifyToSwitchOnOffFlashlight(currentRoom, false);
            }

            Instance.IsSelectable = currentRoom == null || currentRoom.IsAvailable;
        }
    }

    public GameObject InstanceGameObject
    {
        get { return character == null ? null : character.gameObject; }
    }

    public string name
    {
        get { return Description.name; }
    }

    public string labelName
    {
        get { return name; }
    }

    public string caption
    {
        // E.g. a hero named Ann in state Idle gives "Ann_Idle".
        get { return name + "_" + Instance.CurrentState.ToString(); }
    }

    public InteractionPoint[] points
    {
        get
        {
            // Only points whose game objects are active in the hierarchy are offered.
            return Instance.Points.FindAll(point => point.gameObject.activeInHierarchy);
        }
    }

    public bool IsBlocked
    {
        get
        {
            return isBlocked;
        }
        set
        {
            isBlocked = value;
        }
    }
    [FullInspector.NotSerialized]
    private bool isBlocked;

    [FullInspector.NotSerialized]
    public Balance.Task PotentialItemToUse;
    /// <summary>
    /// Not serialized, so a loaded entity starts with no potential task.
    /// </summary>
    [System.NonSerialized]
    private TaskInstance potentialTask;
}
