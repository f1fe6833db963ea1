/*
 * Start window handle that reports active exactly while its public Active field is set.
 */
namespace StartWindows
{
	public class ManualStartWindowHandle : IStartWindowHandle
	{
		public bool Active;
		
		public bool IsActive()
		{
			return Active;
		}
	}
}
