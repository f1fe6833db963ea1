/*
 * Balance asset for a cut scene speaker: a view asset reference plus a name key that heroName
 * passes through LC.T.
 */
using UnityEngine;

namespace Balance
{
	public class CutSceneHero : BalanceObject<CutSceneHero>
	{
		public string heroName
		{
			get
			{
				return LC.T(this.nameKey);
			}
		}

		[SerializeField]
		protected string nameKey;

		public AssetRef<CutSceneHeroView> hero;
	}
}
