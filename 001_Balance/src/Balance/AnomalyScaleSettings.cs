/*
 * Balance asset holding two tuning values: growSpeed, defaulting to 0.001, and maxValue,
 * defaulting to 100.
 */
namespace Balance
{
	public class AnomalyScaleSettings : BalanceObject<AnomalyScaleSettings>
	{
		public float growSpeed = 0.001f;

		public float maxValue = 100f;
	}
}
