/*
 * Balance object type for dialog cards that declares no data of its own.
 */
using UnityEngine;
using FullInspector;
using Balance;


namespace Balance
{
	public class DialogCard: BalanceObject<DialogCard>
	{
	}
}
