/*
 * Holds walk-sound settings: step sounds per room, plus left and right step delays for walking,
 * running and fear.
 */
using System.Collections.Generic;
using UnityEngine;


namespace Balance
{
	public class Delays
	{
		public float leftDelay;
		public float rightDelay;
	}

	public class WalkSoundsConfig : BalanceObject<WalkSoundsConfig>
	{
		public List<RoomStepSound> stepSoundsList;
		public Delays[] walkDelays;
		public Delays[] runDelays;
		public Delays[] fearDelays;
	}
}
