using UnityEngine;
using Balance;


#if UNITY_EDITOR
#endif

namespace Balance
{
    public class FurnaceProps : FuelProps
	{
		public float Temperature { get; private set; }
		public float HeatSpeed { get; private set; }

		protected override FuelEntity GetEntity ()
		{
			return new FurnaceEntity ();
		}

	}
}
