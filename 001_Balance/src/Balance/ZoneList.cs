/*
 * Balance object listing arctic zone configs, with a list type and a flag to disable snow ground.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Balance
{
	public class ZoneList : BalanceObject<ZoneList>
	{
		public List<ArcticZoneConfig> Zones;
		public ZoneListType Type { get; private set; }
		public bool DisableSnowGround { get; private set; }
	}
}
