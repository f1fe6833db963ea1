/*
 * Declares the FurnitureList balance object with lists for props, decor, scenery, utility, doors,
 * outside doors and windows. The class and each member are marked obsolete and carry an inspector
 * header pointing to PropsConfig. Warning 0618, which reports use of obsolete members, is
 * suppressed across the file so these declarations compile quietly.
 */
using System;
using System.Collections.Generic;
using Balance;
using DungeonArchitect;
using FullInspector;

#pragma warning disable 0618
namespace Balance
{
    /// <summary>
    /// The class-level Obsolete attribute makes any code that references FurnitureList get a
    /// compiler warning naming PropsConfig as the replacement.
    /// </summary>
    [Obsolete("Use PropsConfig instead!")]
    public class FurnitureList : BalanceObject<FurnitureList>
    {
        [InspectorHeader("Deprecated, use PropsConfig instead!")]
        [Obsolete("Use PropsConfig instead!")]
        public List<PropsProbability> Props { get; private set; }

        [InspectorHeader("Deprecated, use PropsConfig instead!")]
        [Obsolete("Use PropsConfig instead!")]
        public List<PropsProbability> Decors { get; private set; }

        [Obsolete("Use PropsConfig instead!")]
        [InspectorHeader("Deprecated, use PropsConfig instead!")]
        public List<PropsProbability> Scenery { get; private set; }

        [Obsolete("Use PropsConfig instead!")]
        [InspectorHeader("Deprecated, use PropsConfig instead!")]
        public List<PropsProbability> Utility { get; private set; }

        /// <summary>
        /// Doors and OutsideDoors are separate lists here; PropsConfig's DoorsAndWindowsList splits
        /// doors into OutsideDoors and InsideDoors instead.
        /// </summary>
        [Obsolete("Use PropsConfig instead!")]
        [InspectorHeader("Deprecated, use PropsConfig instead!")]
        public List<DoorProps> Doors { get; private set; }

        [Obsolete("Use PropsConfig instead!")]
        [InspectorHeader("Deprecated, use PropsConfig instead!")]
        public List<DoorProps> OutsideDoors { get; private set; }

        [Obsolete("Use PropsConfig instead!")]
        [InspectorHeader("Deprecated, use PropsConfig instead!")]
        public List<WindowProps> Windows { get; private set; }
    }
}
#pragma warning restore 0618
