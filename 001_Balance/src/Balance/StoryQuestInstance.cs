/*
 * Tracks one story quest through its NotAvailable, Available, Active and Completed states, and
 * defines the task actions that game objects run on task events. A quest instance builds condition
 * instances for its current state, registers them with the environment's progress actions, and
 * moves on when all of them are met. Because SyncActions, SetConditions and ToNextState call one
 * another, a quest whose conditions are already met can pass through several states in a single
 * call. The actions take an ITaskHolder and cast it to the entity type they need. Many of them log
 * and return when the cast fails, and then change that entity, the squad, the scene or the UI.
 */
using System;
using System.Collections.Generic;
using UniLinq;
using FullInspector;
using Balance;
using UnityEngine;

/// <summary>
/// Passes itself as the owner when it registers its condition instances with env.ProgressActions.
/// </summary>
public class StoryQuestInstance : IConditionOwner
{
    public enum State
    {
        NotAvailable,
        Available,
        Active,
        Completed
    }

    /// <summary>
    /// Set once the conditions for the current state have been built and registered. ToNextState
    /// clears it on every state change so that SyncActions rebuilds. It is serialized, so a loaded
    /// instance keeps it set and does not rebuild on load.
    /// </summary>
    [SerializeField]
    private bool syncActions;

    /// <summary>
    /// When false, SetConditions does not auto-advance on conditions that are already met, and
    /// false is passed to AddActions. It is not serialized, so after loading it stays false until
    /// SetActionsAfterLoading runs.
    /// </summary>
    private bool checkMet;

    /// <summary>
    /// Trigger conditions while Available, completion conditions while Active, and null while
    /// NotAvailable or Completed.
    /// </summary>
    [SerializeField]
    private List<ConditionInstance> currentConditions;

    /// <summary>
    /// Not serialized. A loaded instance gets it through SetEnv.
    /// </summary>
    private IGameSessionEnvironment env;

    /// <summary>
    /// Leaves env, quest and the condition list unset and checkMet false, so such an instance needs
    /// SetEnv and SetActionsAfterLoading before it is used.
    /// </summary>
    private StoryQuestInstance()
    {
    }

    /// <summary>
    /// quest, state and env are assigned before SyncActions because SetConditions reads all three.
    /// Example: an Available quest with checkMet true whose trigger conditions are already met
    /// becomes Active inside this constructor.
    /// </summary>
    public StoryQuestInstance(StoryQuest quest, State state, IGameSessionEnvironment env, bool checkMet)
    {
        this.quest = quest;
        this.state = state;
        this.env = env;
        // DontCheckOnStart turns off the auto-advance for this first sync only.
        this.checkMet = checkMet && !quest.DontCheckOnStart;
        SyncActions();
        // Every later transition checks whether the new state's conditions are already met.
        this.checkMet = true;
    }

    public State state { get; private set; }

    public StoryQuest quest { get; private set; }

    /// <summary>
    /// Pushes the new environment into the existing condition instances as well. Conditions that
    /// SetConditions creates later receive env directly.
    /// </summary>
    public void SetEnv(IGameSessionEnvironment env)
    {
        this.env = env;
        if (currentConditions != null)
        {
            foreach (ConditionInstance condition in currentConditions)
            {
                condition.SetEnv(env);
            }
        }
    }

    /// <summary>
    /// Registers the stored conditions again with checking off, and only then turns checking on for
    /// later transitions. It reads env, so SetEnv must have run first.
    /// </summary>
    public void SetActionsAfterLoading()
    {
        if (currentConditions != null)
        {
            env.ProgressActions.AddActions(this, currentConditions, false);
        }
        checkMet = true;
    }

    /// <summary>
    /// A null list counts as not met, so NotAvailable and Completed never auto-advance. An empty
    /// list counts as met, so that state is passed at once when checking is on.
    /// </summary>
    public bool IsAllMet
    {
        get
        {
            if (currentConditions == null)
            {
                return false;
            }

            foreach (ConditionInstance condition in currentConditions)
            {
                if (!condition.IsMet)
                {
                    return false;
                }
            }
            return true;
        }
    }

    /// <summary>
    /// Moves Available to Active and Active to Completed, and returns an infinite Completed quest
    /// to Available. A NotAvailable quest or a finite Completed one keeps its state and its flag,
    /// so SyncActions returns at once.
    /// </summary>
    public void ToNextState()
    {
        if (state == State.Active)
        {
            state = State.Completed;
            // Clearing the flag lets SyncActions clear the conditions for the new state.
            syncActions = false;
        }
        else if (state == State.Available)
        {
            state = State.Active;
            syncActions = false;
            if (!quest.Hidden)
            {
                GamePanelLog.Print(LC.T("log_startQTE", quest.caption), false, null);
            }
        }
        else if (state == State.Completed && quest.Infinite)
        {
            // Infinite quests loop back and rebuild their trigger conditions through SyncActions
            // below.
            state = State.Available;
            syncActions = false;
        }

        // This may lead to SetConditions and then to ToNextState again, so a chain of states whose
        // conditions are already met advances recursively from here.
        SyncActions();
    }

    /// <summary>
    /// Each call creates new condition instances from the quest definitions and replaces the
    /// earlier list.
    /// </summary>
    private void SetConditions()
    {
        if (state == State.NotAvailable || state == State.Completed)
        {
            currentConditions = null;
        }
        else if (state == State.Available)
        {
            currentConditions = quest.triggerCondtion.ToList().ConvertAll(x => x.Create(env));
        }
        else if (state == State.Active)
        {
            currentConditions = quest.condtion.ToList().ConvertAll(x => x.Create(env));
        }

        // Recursion happens here. After ToNextState returns, currentConditions belongs to the
        // later state.
        if (checkMet && IsAllMet)
        {
            ToNextState();
        }
    }

    /// <summary>
    /// Returns the first time-interval condition of the current state, or null if there is none. It
    /// expects currentConditions to be non-null, which holds only while the quest is Available or
    /// Active.
    /// </summary>
    public TimeIntervalCondition.TimeIntervalConditionInstance GetTimeIntervalCondition()
    {
        return currentConditions.OfType<TimeIntervalCondition.TimeIntervalConditionInstance>().FirstOrDefault();
    }

    /// <summary>
    /// The early return makes repeated calls within one state do nothing until ToNextState clears
    /// the flag.
    /// </summary>
    private void SyncActions()
    {
        if (syncActions)
        {
            return;
        }

        SetConditions();
        if (currentConditions != null)
        {
            // Passes the same checkMet value that gated auto-advance in SetConditions.
            env.ProgressActions.AddActions(this, currentConditions, checkMet);
        }
        syncActions = true;
    }
}

namespace Balance
{
    public class TaskExecuter
    {
        public ITaskAction[] OnTaskBegin;
        public ITaskAction[] OnTaskUpdate;
        public ITaskAction[] OnTaskStop;
        public ITaskAction[] OnTaskComplete;
    }

    /// <summary>
    /// The target state is either the fixed name or, with byTable, the table's mapping of the
    /// holder's current state name in the leftToRight direction.
    /// </summary>
    public class SetStateAction : ITaskAction
    {
        [SerializeField]
        private bool byTable;

        [InspectorHideIf("byTable")]
        [SerializeField]
        private string state;

        [SerializeField, InspectorShowIf("byTable")]
        private StatesTable table;
        [SerializeField]
        [InspectorShowIf("ShowLeftToRight")]
        private bool leftToRight;

        [SerializeField]
        private ITaskAction[] beforeActions;

        [SerializeField]
        private bool quantumState;

        /// <summary>
        /// Controls whether leftToRight is shown in the inspector. The field is read only when
        /// mapping by table or when setting a quantum state.
        /// </summary>
        bool ShowLeftToRight { get { return byTable || quantumState; } }

        public void Action(ITaskHolder taskHolder)
        {
            // Only StatePropEntity holders have states. Any other holder is logged and skipped.
            var statePropsEntity = taskHolder as StatePropEntity;
            if (statePropsEntity == null)
            {
                LogModule<LogModuleConfigs.Global>.i("Can't make SetStateAction for " + taskHolder.name);
                return;
            }
            
            string setState;
            if (byTable)
            {
                StatePropEntity.State currentState = statePropsEntity.CurrentState;
                // Mapping by table needs a current state name. Without one, an error is logged and
                // nothing changes.
                if (currentState == null)
                {
                    LogModule<LogModuleConfigs.Global>.e("Props {0} has no state! Impossible to set state by table.", statePropsEntity.name);
                    return;
                }

                setState = table.MapState(currentState.Name, leftToRight);
            }
            else
            {
                setState = state;
            }

            // A quantum state also receives leftToRight. Both paths pass beforeActions.
            if (quantumState)
            {
                statePropsEntity.SetQuantumState(setState, leftToRight, beforeActions);
            }
            else
            {
                statePropsEntity.SetState(setState, true, beforeActions);
            }
        }
    }

    /// <summary>
    /// Advances a StatePropEntity to its next state. Other holders are logged and skipped.
    /// </summary>
    public class SetNextStateAction : ITaskAction
    {
        public void Action(ITaskHolder taskHolder)
        {
            var statePropsEntity = taskHolder as StatePropEntity;
            if (statePropsEntity != null)
            {
                statePropsEntity.NextState();
            }
            else
            {
                LogModule<LogModuleConfigs.Global>.i("Can't make SetNextStateAction for " + taskHolder.name);
            }
        }
    }

    /// <summary>
    /// Turning suppression on first saves once if it was off, so the state up to this point is
    /// stored. Turning it off only clears the flag. Enabling it again while it is already on does
    /// not save.
    /// </summary>
    public class SuppressSaving : ITaskAction
    {
        public bool suppress = true;

        public void Action(ITaskHolder taskHolder)
        {
            if(!GameSessionControllersAggregator.supressSaving && suppress){
                GameSessionControllersAggregator.Save();
            }

            GameSessionControllersAggregator.supressSaving = suppress;
        }
    }

    public class ChangeFuelAction : ITaskAction
    {
        public enum Operation
        {
            Plus,
            Minus,
            Multiple,
            Divide,
            Set
        }

        [SerializeField]
        private Operation operation;

        [SerializeField]
        private float value;

        public void Action(ITaskHolder taskHolder)
        {
            FuelEntity fuelEntity;
            // A CharacterEntity is redirected to its AnabiosisEntity. Any other holder must itself
            // be a FuelEntity.
            if (taskHolder is CharacterEntity)
            {
                fuelEntity = (taskHolder as CharacterEntity).AnabiosisEntity;
            }
            else
            {
                fuelEntity = taskHolder as FuelEntity;
            }

            if (fuelEntity == null)
            {
                LogModule<LogModuleConfigs.Global>.i("Can't make ChangeFuelState for " + taskHolder.name);
                return;
            }

            // Fuel is copied to a local because a property cannot be passed by ref. It is written
            // back once with the result.
            float fuel = fuelEntity.Fuel;
            Change(ref fuel, value, operation);
            fuelEntity.Fuel = fuel;
        }

        /// <summary>
        /// Shared with ChangeFuelConsumptionAction. Example with what 10 and value 4: Plus 14,
        /// Minus 6, Multiple 40, Divide 2.5, Set 4. Divide by 0 follows float rules and gives
        /// infinity, or NaN for 0/0.
        /// </summary>
        public static void Change(ref float what, float value, Operation operation)
        {
            switch (operation)
            {
                case Operation.Divide:
                    what /= value;
                    break;
                case Operation.Minus:
                    what -= value;
                    break;
                case Operation.Multiple:
                    what *= value;
                    break;
                case Operation.Plus:
                    what += value;
                    break;
                case Operation.Set:
                    what = value;
                    break;
            }
        }
    }

    /// <summary>
    /// Unlike ChangeFuelAction, this does not redirect a CharacterEntity, so only FuelEntity
    /// holders work.
    /// </summary>
    public class ChangeFuelConsumptionAction : ITaskAction
    {
        [SerializeField, InspectorHideIf("defaultConsumption")]
        private ChangeFuelAction.Operation operation;

        [SerializeField, InspectorHideIf("defaultConsumption")]
        private float value;

        [SerializeField]
        private bool defaultConsumption;

        public void Action(ITaskHolder taskHolder)
        {
            if (!(taskHolder is FuelEntity))
            {
                LogModule<LogModuleConfigs.Global>.i("Can't make ChangeFuelState for " + taskHolder.name);
                return;
            }

            FuelEntity fuelEntity = (FuelEntity)taskHolder;

            float consumption;
            // Resets consumption to the props' configured value and ignores operation and value.
            // Otherwise the operation is applied to the current consumption.
            if (defaultConsumption)
            {
                consumption = fuelEntity.CurrentProps.FuelComsuption;
            }
            else
            {
                consumption = fuelEntity.Consumption;
                ChangeFuelAction.Change(ref consumption, value, operation);
            }

            fuelEntity.SetConsumption(consumption);
        }
    }

    /// <summary>
    /// Sets the generator's fuel to 0. It then plays lanternAnimation on the first Animator,
    /// inactive ones included, under every lantern in every room of the generator's building.
    /// </summary>
    public class SwitchOffGeneratorAction : ITaskAction
    {
        [SerializeField]
        private string lanternAnimation;

        public void Action(ITaskHolder taskHolder)
        {
            if (!(taskHolder is GeneratorEntity))
            {
                LogModule<LogModuleConfigs.Global>.i("Can't make SwitchGeneratorAction for " + taskHolder.name);
                return;
            }

            GeneratorEntity generatorEntity = (GeneratorEntity)taskHolder;
            generatorEntity.Fuel = 0;

            foreach (RoomEntity room in generatorEntity.room.Building.Rooms){
                room.Lanterns.ForEach((WallLantern lantern) =>
                    lantern.GetComponentInChildren<Animator>(true).Play(lanternAnimation));
            }
        }
    }

    /// <summary>
    /// A props holder is removed from its room's list, or from the current zone's OtherProps when
    /// it has no room, before its object is destroyed.
    /// </summary>
    public class DestroyHolderAction : ITaskAction
    {
        public void Action(ITaskHolder taskHolder)
        {
            if (taskHolder is PropsEntity)
            {
                PropsEntity prop = (PropsEntity)taskHolder;
                if (prop.room != null)
                {
                    prop.room.Props.Remove(prop);
                }
                else
                {
                    R.game.world.CurrentZone.OtherProps.Remove(prop);
                }
                GameObject.Destroy(prop.Instance.gameObject);
            }
            else
            {
                // Any holder that is not a PropsEntity must be a CharacterEntity for this cast.
                CharacterEntity character = (CharacterEntity)taskHolder;
                GameObject.Destroy(character.Instance.gameObject);
            }
        }
    }

    /// <summary>
    /// Teleports the squad to a point just outside a prop, either the holder or the first prop the
    /// selector returns for it. The camera then moves to the same point.
    /// </summary>
    public class TeleportTeamThroughDoor : ITaskAction
    {
        public bool useSelector;

        [InspectorShowIf("useSelector")]
        public PropsByPropsSelector selector;

        public void Action(ITaskHolder taskHolder)
        {
            PropsEntity holder = taskHolder as PropsEntity;
            IEnumerable<PropsEntity> props;
            
            if (useSelector)
            {
                // The selector must return at least one prop, because holder is used without a
                // null check below.
                props = selector.SelectBy(taskHolder as PropsEntity);
                holder = props.FirstOrDefault();
            }

            
            // In grid units, the target is 1.2 units from the prop's position along its anchor
            // direction. Grid x and y become world x and z at height 0, scaled by GridCellSize.
            var dest = holder.Position + GridShape.GridAnchorToDirection(holder.Anchor) * 1.2f;
            var pos = new Vector3(dest.x, 0, dest.y) * B.ABC.GridCellSize;
            R.game.world.squad.TeleportHeroesTo(pos,true);
            InputController.SetCameraOnWorldPos(pos, false);
        }
    }

    public class ShowToolsWindow : ITaskAction
    {
        public void Action(ITaskHolder taskHolder)
        {
            SceneObj<GamePanel>.SceneInstance.ShowToolsWindow(true, taskHolder, null, true, false);
        }
    }

    public class SetNextZone : ITaskAction
    {
        [SerializeField] private bool fairTransition = true;

        public void Action(ITaskHolder taskHolder)
        {
            SceneObj<GamePanel>.SceneInstance.SetNextZone(taskHolder, fairTransition);
        }
    }

    public class SetFinalZone : ITaskAction
    {
        [SerializeField] private bool fairTransition = true;

        public void Action(ITaskHolder taskHolder)
        {
            SceneObj<GamePanel>.SceneInstance.SetFinalZone(taskHolder, fairTransition);
        }
    }

    /// <summary>
    /// Ignores the holder. Characters are always selected from R.game.world.squad.Characters.
    /// </summary>
    public class Bridge_TaskAction_CharacterModifyAction : ITaskAction
    {
        [InspectorComment("This action will be applied for each character selected by selector")]
        public ICharacterSelector character;
        public ICharacterModifyAction action;

        public void Action(ITaskHolder taskHolder)
        {
            IEnumerable<CharacterEntity> characters = character.GetCharacters(R.game.world.squad.Characters);
            characters.ForEach(c =>
                c.HandleAction(this.action));
        }
    }


    /// <summary>
    /// Ignores the holder and applies the story action to the global R.game.env.
    /// </summary>
    public class Bridge_TaskAction_StoryEventAction : ITaskAction
    {
        public IStoryEventAction action;

        public void Action(ITaskHolder taskHolder)
        {
            action.Apply(R.game.env);
        }
    }


    /// <summary>
    /// Runs every action in array order on the same holder.
    /// </summary>
    public class ComplexTaskAction : ITaskAction
    {
        [SerializeField]
        private ITaskAction[] actions;

        public void Action(ITaskHolder taskHolder)
        {
            actions.ForEach((action) => action.Action(taskHolder));
        }
    }

    /// <summary>
    /// Matches sounds by clip against the AudioSources under the holder, inactive ones included.
    /// </summary>
    public class PlaySound : ITaskAction
    {
        [SerializeField]
        private SoundConfig sound;

        [SerializeField]
        private bool destroy;

        [SerializeField, InspectorHideIf("destroy")]
        private bool loop;

        public void Action(ITaskHolder taskHolder)
        {
            var sources = taskHolder.InstanceGameObject.GetComponentsInChildren<AudioSource>(true);

            // Destroys the whole GameObject of each source whose clip belongs to the config.
            if (destroy)
            {
                foreach (var source in sources)
                {
                    if (sound.clips.Any((clip) => source.clip == clip.clip))
                    {
                        GameObject.Destroy(source.gameObject);
                    }
                }
            }

            else
            {
                // Starts the sound only if no existing source already uses any of its clips, so
                // repeating the action while the sound exists starts no second copy.
                if (!sources.Select((source) => source.clip).IsIntersect(sound.clips.Select((clip) => clip.clip)))
                {
                    AudioSourceCreator.PlaySound(SoundManager.Instance, taskHolder.InstanceGameObject, sound, loop);
                }
            }
        }
    }

    /// <summary>
    /// Picks Then or Else by a check on the holder or by a global condition. A null branch does
    /// nothing.
    /// </summary>
    public class IfElseTaskAction : ITaskAction
    {
        [SerializeField]
        private bool checkSelf;

        [InspectorShowIf("checkSelf")]
        public ITaskHolderSelector Check;

        [InspectorHideIf("checkSelf")]
        public IConditionGetter If;

        public ITaskAction Then;
        public ITaskAction Else;

        public void Action(ITaskHolder taskHolder)
        {
            bool condition;

            if (checkSelf)
            {
                // Passes only the holder through the selector and counts a non-empty result as
                // true. A null Check counts as false.
                condition = Check != null && Check.GetTaskHolders(Enumerable.Repeat(taskHolder, 1)).Any();
            }
            else
            {
                // Creates a new condition instance against R.game.env each time and reads IsMet
                // once.
                ConditionInstance condInst = If.Create(R.game.env);
                condition = condInst.IsMet;
            }

            if (condition)
            {
                if (Then != null)
                {
                    Then.Action(taskHolder);
                }
            }
            else
            {
                if (Else != null)
                {
                    Else.Action(taskHolder);
                }
            }
        }
    }

    /// <summary>
    /// Adds, removes, replaces, enables or disables task instances on the holder. When the change
    /// allows it, the holder's tasks are then rebuilt.
    /// </summary>
    public class ChangeTasksAction : ITaskAction
    {
        [SerializeField]
        private Task[] tasks;

        [SerializeField]
        private ChangeType changeType;

        [SerializeField]
        private bool customState;

        [SerializeField, InspectorShowIf("customState")]
        private string stateName;

        private enum ChangeType
        {
            Add,
            Remove,
            Replace,
            Enable,
            Disable
        }

        public void Action(ITaskHolder taskHolder)
        {
            var statesEntity = taskHolder as StatePropEntity;
            List<TaskInstance> instances;
            
            // A StatePropEntity keeps a list per state. customState picks the named state, which
            // must exist, and otherwise the current state is used. Other holders have one list.
            if (statesEntity != null)
            {
                if (customState)
                {
                    instances = statesEntity.States.Find(state => state.Name == stateName).TaskInstances;
                }
                else
                {
                    instances = statesEntity.CurrentState.TaskInstances;
                }
            }
            else
            {
                if (customState)
                {
                    LogModule<LogModuleConfigs.Global>.e("Option customState in ChangeTasksAction available only for StatePropEntity! {0} uses single task list.", taskHolder.name);
                }
                instances = taskHolder.Tasks;
            }

            // Replace clears first, so the loop below re-adds every configured task.
            if (changeType == ChangeType.Replace)
            {
                instances.Clear();
            }

            // A task already in the list is found through its task reference. A duplicate in tasks
            // therefore finds the instance added earlier and is not added twice.
            bool anyAdded = false;
            foreach (Task task in tasks)
            {
                TaskInstance instance = instances.Find(inst => inst.task == task);
                // Set whenever a task was missing, even for Remove or Disable, which add nothing.
                anyAdded |= instance == null;
                if (instance != null)
                {
                    switch (changeType)
                    {
                        case ChangeType.Remove:
                            instances.Remove(instance);
                            break;
                        case ChangeType.Disable:
                            instance.enabled = false;
                            break;
                        case ChangeType.Enable:
                            instance.enabled = true;
                            break;
                    }
                }
                else
                {
                    // Add and Replace add missing tasks, and Enable also adds them. Remove and
                    // Disable ignore them.
                    if (changeType == ChangeType.Add || changeType == ChangeType.Replace || changeType == ChangeType.Enable)
                    {
                        instances.Add(new TaskInstance(task, taskHolder));
                    }
                }
            }

            // Rebuilds only when no task in the list is in progress, and only for Remove, Enable,
            // or an Add or Replace that added something. Disable never rebuilds. Example: Add with
            // tasks A and B on a list holding A adds B, and rebuilds if nothing is running.
            bool rebuild = instances.All(t => !t.IsInProgress);
            rebuild &= changeType == ChangeType.Remove ||
                       (anyAdded && (changeType == ChangeType.Add || changeType == ChangeType.Replace)) ||
                       changeType == ChangeType.Enable;
            if (rebuild)
            {
                // With customState, only a list that belongs to the current state is rebuilt.
                if (statesEntity == null || !customState || statesEntity.CurrentState.Name == stateName)
                {
                    taskHolder.Locator.RebuildTasks(instances);
                }
            }
        }
    }

    /// <summary>
    /// Sets the trigger on the first active Animator under the holder's object, since inactive
    /// children are not searched.
    /// </summary>
    public class AnimationAction : ITaskAction
    {
        [SerializeField] 
        private string trigger;

        public void Action(ITaskHolder taskHolder)
        {
            taskHolder.InstanceGameObject.GetComponentInChildren<Animator>().SetTrigger(trigger);
        }
    }

    /// <summary>
    /// The holder must be a CharacterEntity whose Instance is a Hero.
    /// </summary>
    public class AddHeroToSquadAction : ITaskAction
    {
        public void Action(ITaskHolder taskHodler)
        {
            var entity = (CharacterEntity)taskHodler;
            var hero = (Hero)entity.Instance;

            List<ItemInstance> items = new List<ItemInstance>();

            // Copies the hero's items before joining, but only when the hero has an inventory
            // separate from the squad's.
            if (hero.Entity.Items != null && hero.Entity.Items != R.game.world.squad.Items)
            {
                items = hero.Entity.Items.ReadableItems.ToList();
            }
            
            LogModule<LogModuleConfigs.Global>.i("Call AddHeroToSquad {0}", hero.Entity.name);
            hero.AddHeroToSquad();
            LogModule<LogModuleConfigs.Global>.i("Call AddHeroIconInventory {0}", hero.Entity.name);
            SceneObj<GamePanel>.SceneInstance.inventoryWindow.AddHeroIconInventory(hero);

            // A loot tooltip lists those copied items once the hero has joined and its icon has
            // been added.
            if (hero.Entity.Items != null && items.Count > 0)
            {
                FindLootTooltip.ShowTooltip(hero.Entity, items);
            }
        } 
    }

    /// <summary>
    /// Applies every configured state type's config to the character's instance and passes
    /// forceUpdateState to each call. The holder must be a CharacterEntity.
    /// </summary>
    public class SetCharacterStateConfig : ITaskAction
    {
        [SerializeField]
        private bool forceUpdateState;

        [SerializeField]
        private Dictionary<CharacterState.StateType, CharStateConfig> configs;

        public void Action(ITaskHolder taskHodler)
        {
            var entity = (CharacterEntity)taskHodler;
            foreach (var config in configs)
            {
                entity.Instance.SetCharacterStateConfig(config.Key, config.Value, forceUpdateState);
            }
        }
    }
}
