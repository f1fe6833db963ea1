namespace StartWindows
{
	/// <summary>
	/// Offers a start window for a location; returns null when it has nothing to show there.
	/// </summary>
	public interface IStartWindowProvider
	{
		IStartWindowHandle ShowStartWindow(StartWindowLocation location);
	}
}
