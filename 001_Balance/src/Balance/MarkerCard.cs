/*
 * Balance object type for marker cards with no data of its own.
 */
using UnityEngine;
using FullInspector;
using Balance;


namespace Balance
{
	public class MarkerCard: BalanceObject<MarkerCard>
	{
	}
}
