 using FullInspector;
using UnityEngine;
using Logger;

namespace Balance
{
    /// <summary>
    /// Carries player stats granted as a reward.
    /// </summary>
    public class StatRewardItem : Item
    {
        public Stat[] statRewards;
    }
}
