/*
 * Groups the loot, scenery, decor, lantern, utility, door and window lists into one balance
 * object; only Utility and DoorsAndWindows have public setters.
 */
using Balance;
using DungeonArchitect;
using FullInspector;

namespace Balance
{
    public class PropsConfig : BalanceObject<PropsConfig>
    {
        public PropsList Loot { get; private set; }
        public PropsList Scenery { get; private set; }
        public PropsList Decors { get; private set; }
        public WallLanternsList Lanterns { get; private set; }
        public UtilityList Utility { get; set; }
        public DoorsAndWindowsList DoorsAndWindows { get; set; }
    }
}
