/*
 * Balance asset for a building: its tag, shape table, room rules and street room rule, plus an
 * optional custom budget for doors, lanterns and windows.
 */
using System.Collections.Generic;
using UnityEngine;
using FullInspector;
using Balance;

namespace Balance
{
    public class BuildingTemplate : BalanceObject<BuildingTemplate>
    {
        public BuildingTag tag;
        public BuildingShapeProbabilityTable shape;
        public RoomTagRules[] rooms;
        public RoomTagRules streetRoom;

        /// <summary>
        /// Shown in the inspector only while UseCustomBudget is true.
        /// </summary>
        [InspectorShowIf("UseCustomBudget")]
        public BuildingTemplateBudget CustomBudget { get; private set; }

        public bool UseCustomBudget { get; private set; }

        /// <summary>
        /// The street room wins when its template tag matches; otherwise the rooms array is
        /// searched by template tag.
        /// </summary>
        public RoomTagRules FindRule(RoomTag tag)
        {
            return streetRoom.template.tag == tag ? streetRoom : rooms.Find(r => r.template.tag == tag);
        }
    }

    public class BuildingTemplateBudget
    {
        public List<DoorProps> Doors { get; private set; }

        public List<LanternProps> Lanterns {get; private set;}

        /// <summary>
        /// The lantern and window probabilities are limited to 0..1 in the inspector.
        /// </summary>
        [InspectorRange(0f, 1f)]
        public float LanternProbability { get; private set; }

        public float DistanceBetweenLanterns { get; private set; }

        public List<WindowProps> Windows { get; private set;}

        [InspectorRange(0f, 1f)]
        public float WindowsProbability { get; private set; }

        public float DistanceBetweenWindows { get; private set; }
    }
}
