#if UNITY_EDITOR
#endif

namespace Balance
{
	public class GeneratorProps : FuelProps
	{
		protected override FuelEntity GetEntity ()
		{
			return new GeneratorEntity ();
		}
	}
}
