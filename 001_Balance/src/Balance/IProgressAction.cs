/*
 * Progress conditions and the events that update them. A condition instance implements
 * IProgressAction plus the interface of the one event kind it follows; ProgressActions keeps one
 * list per event interface and, on that event, updates the list and reports the conditions met.
 */
using System.Collections.Generic;

namespace Balance
{
    public interface IProgressAction
    {
        bool IsMet { get; }
        void OnUpdateState();
    }

    public interface IUpdateTimeAction : IProgressAction { }
    public interface IGameDataChangedAction : IProgressAction { }
    public interface IQuestChanedAction : IProgressAction { }
    public interface ISquadChanedAction : IProgressAction { }
    public interface IDayChangedAction : IProgressAction { }
    public interface IAnomalyChangeAction : IProgressAction { }

    public interface ITaskChangedAction : IProgressAction
    {
        void OnTaskChanged(TaskInstance task);
    }

    public interface IItemChangedAction : IProgressAction
    {
        void OnItemChanged(ItemInstance item, int amount, ItemChangedType type);
    }

    public interface IProgressActions
    {
        IGameSessionEnvironment env { get; }

        void AddActions(IConditionOwner owner, List<ConditionInstance> cis, bool checkIfMet = true);
        void ClearActions();

        void OnGameDataChanged();
        void OnUpdateTime();
        void OnAnomalyChanged();
        void OnQuestChanged();
        void OnSquadChaned();
        void OnDayChanged();
        void OnTaskChanged(TaskInstance task);
        void OnItemChanged(ItemInstance item, int amount, ItemChangedType type);
    }
}
