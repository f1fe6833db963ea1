/*
 * Fuel that fuel props of a zone start with: each entry gives a prop kind and its starting fuel.
 * WorldEntities applies it once, when the zone first becomes current.
 */
using System;

namespace Balance
{
    public class StartFuelConfig : BalanceObject<StartFuelConfig>
    {
        [Serializable]
        public class PropFuel
        {
            public CommonProps prop;
            public float fuel;
        }

        public PropFuel[] items;
    }
}
