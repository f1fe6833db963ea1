/*
 * Condition settings from the balance: Create makes the live ConditionInstance for a game session.
 * IConditionOwner marks whoever owns registered conditions, so progress events can be traced back
 * to it.
 */
namespace Balance
{
    public interface IConditionGetter
    {
        ConditionInstance Create(IGameSessionEnvironment env);
    }

    public interface IConditionOwner
    {
    }
}
