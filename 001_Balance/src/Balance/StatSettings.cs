/*
 * Lists stat type names: five built-in StatType values followed by the configured customTypes.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Balance
{
	public class StatSettings : BalanceObject<StatSettings>
	{
		[SerializeField]
		private string[] customTypes;

		/// <summary>
		/// This is a lazy iterator. The five built-ins come first in fixed order, and customTypes
		/// is read only when enumeration reaches it, so a null array throws at that point.
		/// </summary>
		public IEnumerable<string> GetStatType()
		{
			yield return StatType.Health;
			yield return StatType.Food;
			yield return StatType.Stamina;
			yield return StatType.Warmth;
			yield return StatType.WarmthRate;
			foreach (string s in this.customTypes)
			{
				yield return s;
			}
			yield break;
		}
	}
}
