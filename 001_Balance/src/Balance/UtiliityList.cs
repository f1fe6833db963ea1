/*
 * Balance list of utility props, each with a range for its maximum amount that defaults to exactly
 * one.
 */
using System.Collections.Generic;

namespace Balance
{
	public class UtilityList : BalanceObject<UtilityList>
	{
		public List<PropsProbability> UtilitiesPerZone { get; private set; }
	}

	public class PropsProbability
	{
		public CommonProps prop;
		public Range<int> maxAmountRange = new Range<int> { min = 1, max = 1 };
	}
}
