/*
 * Balance data for one room tag: fill ratio, selection probability, effects, temperature and
 * heating and freezing speeds, limits on the lootable, utility and scenery shares, and an optional
 * custom budget of doors and lanterns.
 */
using System.Collections.Generic;
using FullInspector;
using UnityEngine;

namespace Balance
{
    public class RoomTagTemplate : BalanceObject<RoomTagTemplate>, IProbability
    {
        public RoomTag tag;

        /// <summary>
        /// InspectorRange limits the value entered in the inspector to between 0 and 1.
        /// </summary>
        [InspectorRange(0, 1)] public float FilledSpace = 0.8f;
        public float probability = 1.0f;

		public EffectIntroducerContainer Effects { get; private set; }

		public float Temperature { get; private set; }

		public float BaseHeatingSpeed { get; private set; }

		public float BaseFreezingSpeed { get; private set; }

		[InspectorRange(0, 1)]
		public float MaxLootablePercentage { get; private set; }

		[InspectorRange(0, 1)]
		public float MaxUtilityPercentage { get; private set; }

		[InspectorRange(0, 1)]
		public float MaxSceneryPercentage { get; private set; }

        public float Probability {
            get { return probability; }
        }

        public bool UseCustomBudget {get; private set;}

    	/// <summary>
    	/// Shown in the inspector only while UseCustomBudget is set.
    	/// </summary>
    	[InspectorShowIf("UseCustomBudget")]
		public RoomTemplateBudget CustomBudget { get; private set; }
	}

	/// <summary>
	/// Doors and lanterns for one template, with a lantern probability between 0 and 1 and the
	/// spacing between lanterns.
	/// </summary>
	public class RoomTemplateBudget
	{
		public List<DoorProps> Doors { get; private set; }

		public List<LanternProps> Lanterns { get; private set; }

		[InspectorRange(0f, 1f)]
		public float LanternProbability { get; private set; }

		public float DistanceBetweenLanterns { get; private set; }
	}
}
