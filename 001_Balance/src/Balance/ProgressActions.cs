/*
 * Routes game events to the condition instances waiting on them and reports when a tracked
 * condition becomes met. Instances are stored in one list per event interface, and each On...
 * method re-evaluates only the list for its own interface. The met entries are collected first;
 * then each processed entry is removed together with its nested children, and OnActionConditionMet
 * is raised for it. Children nested in a MultiCondition are registered too, so their own handlers
 * still run, but only the root entry can raise the event.
 */
using Balance;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Balance
{
    public class ProgressActions : IProgressActions
    {
        /// <summary>
        /// Pairs a registered condition with its owner. shouldProcess is true for a root condition
        /// and false for children of a MultiCondition.
        /// </summary>
        public class ActionInfo
        {
            public IConditionOwner owner;
            public ConditionInstance conditionInstance;
            public bool shouldProcess;
        }

        /// <summary>
        /// Keyed by event interface type. The keys are fixed by InitActions, and each condition is
        /// stored under at most one key.
        /// </summary>
        Dictionary<Type, List<ActionInfo>> actions = new Dictionary<Type, List<ActionInfo>>();

        public ProgressActions(IGameSessionEnvironment env)
        {
            this.env = env;
            InitActions();
        }

        public IGameSessionEnvironment env { get; private set; }

        public delegate void OnActionConditionMetDelegate(ActionInfo action);
        /// <summary>
        /// Starts with an empty handler, so raising the event needs no null check.
        /// </summary>
        public event OnActionConditionMetDelegate OnActionConditionMet = (_) => { };

        List<ActionInfo> GetActions<T>()
            where T : IProgressAction
        {
            // Throws KeyNotFoundException for an interface that InitActions did not register.
            return actions[typeof(T)];
        }

        public void ClearActions()
        {
            foreach (var actionType in actions.Values)
                actionType.Clear();
        }

        IEnumerable<ConditionInstance> ConditionsFor(ConditionInstance ci)
        {
            // Yields depth-first in pre-order: first the condition itself, then each child
            // followed by that child's descendants. A null input yields just null, which AddAction
            // then logs as an error.
            yield return ci;
            var mci = ci as MultiCondition.MultiConditionInstance;
            if (mci != null)
            {
                foreach (var c in mci.conditions)
                    foreach (var cci in ConditionsFor(c))
                        yield return cci;
            }
        }

        public void AddActions(IConditionOwner owner, List<ConditionInstance> cis, bool checkIfMet = true)
        {
            foreach (var ci in cis)
            {
                var l = ConditionsFor(ci).ToList();
                // When checkIfMet is set, a root that is already met is skipped together with its
                // whole tree.
                if (checkIfMet && ci != null && ci.IsMet)
                    continue;
                // The root goes first with shouldProcess true and its descendants follow with
                // false. For example, a MultiCondition M with children A and B gives the entries
                // M(true), A(false), B(false).
                AddAction(owner, l[0], checkIfMet, true);

                for (var i = 1; i < l.Count; i++)
                {
                    AddAction(owner, l[i], checkIfMet, false);
                }
            }
        }

        void AddAction(IConditionOwner owner, ConditionInstance ci, bool checkIfMet, bool shouldProcess)
        {
            if (ci == null)
            {
                LogModule<LogModuleConfigs.Global>.e("Cannot add null ConditionInstance Action");
                return;
            }

            // With checkIfMet, a child that is already met is not registered either.
            if (checkIfMet && ci.IsMet)
                return;

            bool added = false;
            Type ct = ci.GetType();
            foreach (var action in actions)
            {
                // The first key in the dictionary's enumeration that the concrete type implements
                // wins, and the loop then breaks. A type implementing several keyed interfaces is
                // therefore updated for only one kind of event.
                if (action.Key.IsAssignableFrom(ct))
                {
                    action.Value.Add(new ActionInfo
                    {
                        owner = owner,
                        conditionInstance = ci,
                        shouldProcess = shouldProcess
                    });
                    added = true;
                    break;
                }
            }

            if (!added)
            {
                LogModule<LogModuleConfigs.Global>.w("Condition of type {0} hasn't interface", ci.GetType());
            }
        }

        /// <summary>
        /// Removes the met condition together with all its nested children from every list.
        /// </summary>
        void RemoveAction<T>(ActionInfo action)
            where T : IProgressAction
        {
            var list = ConditionsFor(action.conditionInstance).ToList();
            foreach (var actionList in actions.Values)
                actionList.RemoveAll(c => { return list.Contains(c.conditionInstance); });
        }

        void ProcessMetConditions<T>(List<ActionInfo> actions)
            where T : IProgressAction
        {
            foreach (var action in actions)
            {
                if (!action.shouldProcess)
                    continue;

                // The entry is removed before the event is raised, so handlers see the condition
                // tree already unregistered.
                RemoveAction<T>(action);
                OnActionConditionMet(action);
            }
        }

        void UpdateState<T>()
            where T : IProgressAction
        {
            List<ActionInfo> metActions = new List<ActionInfo>();
            // Entries are only collected inside this loop, because removing from the list being
            // enumerated would make the foreach throw.
            foreach (var action in GetActions<T>())
            {
                action.conditionInstance.OnUpdateState();
                if (action.conditionInstance.IsMet)
                    metActions.Add(action);
            }

            ProcessMetConditions<T>(metActions);
        }

        void UpdateState<T>(Action<T> action)
            where T : class, IProgressAction
        {
            List<ActionInfo> metActions = new List<ActionInfo>();
            foreach (var item in GetActions<T>())
            {
                // The cast succeeds because only types assignable to T are stored in T's list. The
                // event handler runs before IsMet is read.
                action(item.conditionInstance as T);
                if (item.conditionInstance.IsMet)
                    metActions.Add(item);
            }
            ProcessMetConditions<T>(metActions);
        }

        void InitActions()
        {
            actions.Add(typeof(IGameDataChangedAction), new List<ActionInfo>());
            actions.Add(typeof(IUpdateTimeAction), new List<ActionInfo>());
            actions.Add(typeof(IQuestChanedAction), new List<ActionInfo>());
            actions.Add(typeof(ISquadChanedAction), new List<ActionInfo>());
            actions.Add(typeof(ITaskChangedAction), new List<ActionInfo>());
            actions.Add(typeof(IItemChangedAction), new List<ActionInfo>());
            actions.Add(typeof(IDayChangedAction), new List<ActionInfo>());
            actions.Add(typeof(IAnomalyChangeAction), new List<ActionInfo>());
        }

        public void OnGameDataChanged()
        {
            UpdateState<IGameDataChangedAction>();
        }

        public void OnUpdateTime()
        {
            UpdateState<IUpdateTimeAction>();
        }

        public void OnAnomalyChanged()
        {
            UpdateState<IAnomalyChangeAction>();
        }

        public void OnQuestChanged()
        {
            UpdateState<IQuestChanedAction>();
        }

        public void OnSquadChaned()
        {
            UpdateState<ISquadChanedAction>();
        }

        public void OnTaskChanged(TaskInstance task)
        {
            UpdateState<ITaskChangedAction>(x => { x.OnTaskChanged(task); });
        }

        public void OnItemChanged(ItemInstance item, int amount, ItemChangedType type)
        {
            UpdateState<IItemChangedAction>(x => { x.OnItemChanged(item, amount, type); });
        }

        public void OnDayChanged()
        {
            UpdateState<IDayChangedAction>();
        }
    }
}
