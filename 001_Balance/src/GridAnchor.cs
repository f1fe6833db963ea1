public enum GridAnchor
{
	/// <summary>
	/// None means no anchor side. Center, last so the sides keep their values, stands for the
	/// middle of a room.
	/// </summary>
	None, Right, Down, Left, Up, Center
}
