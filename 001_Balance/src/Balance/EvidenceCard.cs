/*
 * Balance object type for evidence cards with no data of its own.
 */
using UnityEngine;
using FullInspector;
using Balance;

namespace Balance
{
	public class EvidenceCard: BalanceObject<EvidenceCard>
	{
	}
}
