namespace StartWindows
{
	/// <summary>
	/// A start window that was opened; while it is active no other start window opens.
	/// </summary>
	public interface IStartWindowHandle
	{
		bool IsActive();
	}
}
