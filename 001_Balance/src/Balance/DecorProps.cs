using System;
using FullInspector;
#if UNITY_EDITOR
#endif

namespace Balance
{
	public class DecorProps : CommonProps
	{
		private class IndexProbability : ObjectProbability<int>
		{
			public IndexProbability(float probability, int index)
			{
				this.probability = probability;
				this.obj = index;
			}

			private float probability;
			
			public override int GetProbability ()
			{
				return (int)(probability*100);
			}
		}
		public float furnitureDistance;

		public override PropsEntity CreateEntity (System.Random random = null)
		{
			var entity = new PropsEntity ();
			entity.Props = this;
			return entity;
		}
	}
}
