namespace StartWindows
{
	/// <summary>
	/// Where the app is when start windows are offered.
	/// </summary>
	public enum StartWindowLocation
	{
		MainMenu,
		Map,
		Battle,
		Crusade,
		Unknown
	}
}
