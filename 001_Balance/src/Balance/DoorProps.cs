using System;
using Balance;
using FullInspector;
#if UNITY_EDITOR
#endif

namespace Balance
{
	public class DoorProps : CommonProps
	{

		[InspectorRange(0, 100)]
		public int priority;
		public SoundConfig OpenSound;
		public SoundConfig CloseSound;
		public float delay;
		public bool hidePlane;

		public override PropsEntity CreateEntity(System.Random random = null)
		{
			var entity = new DoorEntity();
			entity.Props = this;
			PrepareStates(entity, random);
			return entity;
		}
	}
}
