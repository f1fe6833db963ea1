 /*
  * Item definition whose data is an array of stat reward entries.
  */
 using FullInspector;
using UnityEngine;

namespace Balance
{
    public class StatRewardItem : Item
    {
        public Stat[] statRewards;
    }
}
