public enum GridAnchor
{
	/// <summary>
	/// None means no anchor side.
	/// </summary>
	None, Right, Down, Left, Up
}
