/*
 * Balance asset holding the lantern props used on walls.
 */
using System.Collections.Generic;

namespace Balance
{
	public class WallLanternsList : BalanceObject<WallLanternsList>
	{
		public List<LanternProps> Props { get; private set; }
	}
}
