/*
 * Balance asset holding a cut scene's conversation as an array of Speech entries.
 */
namespace Balance
{
	public class CutScene : BalanceObject<CutScene>
	{
		public Speech[] conversation;
	}
}
