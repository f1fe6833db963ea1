/*
 * Defines an achievement as a balance object holding a set of conditions and a set of story-event
 * actions. The nested stat condition is met when its comparator accepts the player's current value
 * of one stat, read through the SDK.
 */
using UnityEngine;
using System;
using Balance;


public class Achievement : BalanceObject<Achievement>
{
    public interface IAchCondition
    {
        bool IsCompleted(SDK sdk);
        int GetConditionValue();
        PlayerStatTag GetStat();
    }

    private class StatCondition : IAchCondition
    {
        [SerializeField]
        private Comparator<int> comparator;

        [SerializeField]
        private PlayerStatTag stat;

        public bool IsCompleted(SDK sdk)
        {
            // Reads the configured stat's current value from the SDK and lets the comparator
            // decide. GetConditionValue reports the comparator's stored value as the threshold.
            return comparator.IsMet(sdk.GetStat(stat));
        }
        public int GetConditionValue()
        {
            return comparator.value;
        }
        public PlayerStatTag GetStat()
        {
            return stat;
        }

    }

    public IAchCondition[] Conditions { get; private set; }
    public IStoryEventAction[] Actions { get; private set; }
}
