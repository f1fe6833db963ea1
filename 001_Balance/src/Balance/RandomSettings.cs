/*
 * Maps each RandomTag to a RandomSetting record and returns records by tag. Each record can
 * override a probability and sets row limits for positive and negative results.
 */
using System.Collections.Generic;
using FullInspector;
using UnityEngine;

namespace Balance
{
	public class RandomSettings : BalanceObject<RandomSettings>
	{
		[SerializeField]
		private Dictionary<RandomTag, RandomSetting> settings;

		public RandomSetting GetSetting(RandomTag tag)
		{
			// The dictionary indexer throws KeyNotFoundException for a tag with no entry, so every
			// tag queried must be configured.
			return this.settings[tag];
		}

		public class RandomSetting
		{
			public bool overrideProbability;

			[InspectorShowIf("overrideProbability", new object[0])]
			public float probability = 0.5f;

			public int maxPositiveInRow;

			public int maxNegativeInRow;
		}
	}
}
