using Balance;
using System.Collections.Generic;
using UnityEngine;
using ConditionOverrideList = System.Collections.Generic.List<Balance.Override<Balance.This<IStoryEventAction, System.Collections.Generic.List<Balance.IStoryEventCondition>>, Balance.This<IStoryEventAction, System.Collections.Generic.List<Balance.IStoryEventCondition>>>>;

public class Achievements : BalanceObject<Achievements>
{
    /// <summary>
    /// A set, so one achievement is held only once.
    /// </summary>
    public HashSet<Achievement> Achs { get; private set; }
}
