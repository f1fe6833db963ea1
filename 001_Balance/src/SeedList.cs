/*
 * Balance object holding a list of unsigned integer seeds.
 */
using System.Collections.Generic;
using Balance;

public class SeedList : BalanceObject<SeedList>
{
	public List<uint> Seeds { get; private set; }
}
