/*
 * Balance asset that holds a single array of Outerwear entries.
 */
namespace Balance
{
	public class OuterwearSettings : BalanceObject<OuterwearSettings>
	{
		public Outerwear[] outerwear;
	}
}
