/*
 * A prop driven by a list of named states, each carrying a temperature, shared state data and task
 * instances. The current state decides its tasks, its heat-emitter temperature and any periodic
 * action run from Update. SetState and NextState append to a history without consecutive repeats
 * and forward the name to the synchronizers. The CurrentState setter then pushes the state to the
 * spawned instance. When an instance is created later, SetInstanceState replays that history onto
 * it, and synchronizers link a master with slaves so blocking and availability follow one another.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Balance;
using UnityEngine;

public class StatePropEntity : PropsEntity, RoomEntity.IUpdate, IHeatEmitter
{
    private double timeToPeriodic;

    [SerializeField]
    private List<StatesSynchronizer> synchronizers = new List<StatesSynchronizer>();

    [SerializeField]
    protected List<State> states = new List<State>();

    [SerializeField]
    private List<String> stateHistory = new List<String>();

    [HideInInspector]
    [SerializeField]
    private State currentState;


    public StatePropEntity() { }

    /// <summary>
    /// The copy shares the Props model and each state's commonState, but builds new state objects
    /// and rebinds every task to this entity; history and synchronizers start empty, so the final
    /// SetState syncs no partners.
    /// </summary>
    public StatePropEntity(StatePropEntity other)
    {
        synchronizers = new List<StatesSynchronizer>();
        states = new List<State>();
        stateHistory = new List<string>();

        Props = other.Props;

        foreach (var curState in other.states)
        {
            var state = new State
            {
                Name = curState.Name,
                temperature = curState.temperature,
                commonState = curState.commonState,
                TaskInstances = new List<TaskInstance>(),
            };

            curState.TaskInstances.ForEach(task => state.TaskInstances.Add(new TaskInstance(task.task, this)));
            states.Add(state);
        }

        SetState(other.CurrentState.Name, true);
    }

    public void SetQuantumState(string name, bool quantom, ITaskAction[] beforeActions = null)
    {
        // While Locator.HasActiveTask is true the request is dropped outright, not queued.
        if (Locator.HasActiveTask)
        {
            return;
        }
        var before = beforeActions;

        SetState(name, true, before);
    }

    public override String labelName
    {
        get {
            // Falls back to the plain name when the model disables state labels or no state is set
            // yet.
            if (!this.Props.useStateInLabelName || this.currentState == null)
            {
                return name;
            }
            return this.name + "_" + currentState.Name;
        }
    }

    public override string caption
    {
        get
        {
            return name + "_" + this.currentState.Name;
        }
    }

    public List<StatesSynchronizer> Synchronizers
    {
        get { return this.synchronizers; }
    }

    public override bool IsBlocked
    {
        get
        {
            return base.IsBlocked;
        }
        set
        {
            base.IsBlocked = value;

            // Only the first synchronizer decides the direction. A master writes each slave's
            // isBlocked field directly, which avoids re-entering this setter. A slave instead sets
            // its master's property, which then pushes the value to all of the master's slaves,
            // siblings included.
            var synchronizer = synchronizers.FirstOrDefault();
            if (synchronizer == null)
                return;

            if (synchronizer.Master == this)
            {
                synchronizer.Master.Synchronizers.ForEach(sync => sync.Slave.isBlocked = value);
            }
            else
            {
                synchronizer.Master.IsBlocked = value;
            }
        }
    }



    public virtual bool IsUpdateable()
    {
        return States.Any(s => s.commonState.periodicAction != null);
    }

    public virtual void Update(double dt)
    {
        if (currentState == null)
            return;
        if (currentState.commonState == null)
            return;
        if (currentState.commonState.periodicAction == null)
            return;

        // timeToPeriodic starts at 0, so the first positive dt fires the action at once. The loop
        // catches up on missed periods: with a repeat time of 2, a remainder of 0.5 and dt 3, the
        // counter goes to -2.5, then -0.5 and 1.5, firing twice.
        timeToPeriodic -= dt;

        while (timeToPeriodic < 0.0)
        {
            timeToPeriodic += currentState.commonState.periodicRepeatTime;
            currentState.commonState.periodicAction.Action(this);
        }
    }

    #region heat emitter

    public virtual float Temperature
    {
        // In the room's temperature model, positive values count as heating and negative ones as
        // cooling; this reads CurrentState, so a state must be set.
        get { return this.CurrentState.temperature; }
    }

    #endregion

    #region CurrentState dependent data

    public List<State> States
    {
        get { return this.states; }
    }

    public State CurrentState
    {
        get { return currentState; }
        private set
        {
            // Enter runs after the assignment, so the entity already reports the new state while
            // its tasks and instance are updated.
            this.currentState = value;
            if (currentState != null)
            {
                this.currentState.Enter(this);
            }
        }
    }

    #endregion

    #region common overridables

    /// <summary>
    /// Вызывается автоматически из IsAvailable.
    /// При включении проверяет необходимость включения объекта согласно синхронизаторам
    /// </summary>
    /// <param name="available"></param>
    public override void OnInstanceAvailable(bool available)
    {
        // Only the switch to available is checked. A master is hidden again while any of its
        // slaves is active, and a slave is hidden again when its synchronizer reports the slave
        // inactive.
        if (!available)
            return;

        StatesSynchronizer synchronizer = synchronizers.FirstOrDefault();
        if (synchronizer == null)
            return;

        var amIMaster = synchronizer.Master == this;

        if (amIMaster ? synchronizers.Any(sync => sync.IsSlaveActive) :
            !synchronizer.IsSlaveActive)
        {
            Instance.IsAvailable = false;
        }
    }

    public override void InitInstance(IProps model)
    {
        base.InitInstance(model);
        SetInstanceState();
    }

    protected override void OnDestroyProps()
    {
        synchronizers.ForEach(sync => sync.Desynchronize());
        synchronizers.Clear();
    }


    #endregion

    #region states & sync

    private void SetInstanceState()
    {
        Profile.Interval("StatePropEntity.CreateInstance.SetState");

        if (currentState != null)
        {
            var beh = Instance;
            if (beh != null)
            {
                // History entries are replayed in order with the flag true; the last entry is
                // skipped when it names the current state, since the call after the loop applies
                // it.
                for (int i = 0; i < stateHistory.Count; ++i)
                {
                    if (i == stateHistory.Count - 1 && stateHistory[i] == currentState.Name)
                        break;
                    beh.SetState(stateHistory[i], true);
                }
                // The flag is true only when the history ends with the current state's name.
                beh.SetState(currentState, stateHistory.LastOrDefault() == currentState.Name);
                
            }
            else
            {
                LogModule<LogModuleConfigs.Global>.e("object {0} doesn't have IProps", name);
            }
        }
        Profile.IntervalEnd();

    }

    public void SetState(String name, bool sync = true, ITaskAction[] beforeActions = null)
    {
        // Before-actions run first, then history and synchronizers are updated, all before the
        // name is looked up, so partners follow even a name this entity has no state for.
        if (beforeActions != null)
            beforeActions.ForEach(action => action.Action(this));

        if(stateHistory.LastOrDefault() != name)
            stateHistory.Add(name);

        if (sync)
            SyncState(name);

        var state = states.Find(x => x.Name == name);

        // An unknown name is still passed to the instance by name, but CurrentState stays as it
        // was.
        if (state == null)
        {
            Instance.SetState(name, false);
            LogModule<LogModuleConfigs.Global>.i("Can't find state {0} for object {1}", name, Instance.name);
            return;
        }

        this.CurrentState = state;
    }

    public void NextState()
    {
        // Cycles through states in list order and wraps at the end; with 3 states and the current
        // one at index 2, ++index gives 3, and 3 % 3 selects index 0. A null current state gives
        // -1, so the first state is chosen.
        var index = states.FindIndex((x) => x == CurrentState);
        var state = states[++index % states.Count];

        if(stateHistory.LastOrDefault() != state.Name)
            stateHistory.Add(state.Name);

        // Unlike SetState, synchronizing here is unconditional and no before-actions run.
        this.SyncState(state.Name);
        this.CurrentState = state;
    }


    private void SyncState(string stateName)
    {
        this.synchronizers.ForEach(sync => sync.SyncState(this, stateName));
    }

    #endregion

    #region other classes

    public class State
    {
        public string Name { get; set; }

        public float temperature;
        public CommonProps.State commonState;

        public List<TaskInstance> TaskInstances { get; set; }

        public State() { }

        public void Enter(StatePropEntity entity)
        {
            // Setting the entity's tasks here is how entering a state swaps the tasks the prop
            // offers.
            entity.Tasks = TaskInstances;

            if(entity.Instance != null)
                entity.Instance.SetState(this, false);
        }
    }

    #endregion


    public override IEnumerable<ItemInstance> LootItemInstances(bool allStates = false)
    {
        // Runs lazily as an iterator. It yields the items of every AddSpecificItemsAction among
        // each task's end actions, taken from all states or only from the current one.
        if (allStates)
        {
            //Собираем всё из всех состояний
            foreach (var stateEntity in states)
            {
                foreach (var taskInstance in stateEntity.TaskInstances)
                {
                    foreach (var characterModifyAction in taskInstance.task.end)
                    {
                        if (characterModifyAction is AddSpecificItemsAction)
                        {
                            var addSpecificItemsAction = characterModifyAction as AddSpecificItemsAction;
                            foreach (var addSpecificItemsActionItem in addSpecificItemsAction.GetItems())
                            {
                                yield return addSpecificItemsActionItem;
                            }
                        }
                    }
                }
            }
        }
        else
        {
            //Собираем только из текущего состояния
            foreach (var taskInstances in currentState.TaskInstances)
            {
                foreach (var characterModifyAction in taskInstances.task.end)
                {
                    if (characterModifyAction is AddSpecificItemsAction)
                    {
                        var addSpecificItemsAction = characterModifyAction as AddSpecificItemsAction;
                        foreach (var addSpecificItemsActionItem in addSpecificItemsAction.GetItems())
                        {
                            yield return addSpecificItemsActionItem;
                        }
                    }
                }
            }
        }
    }
}
