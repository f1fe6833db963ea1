/*
 * Pairs two rooms; IsSame ignores order, and ConnectsWith tests one room against either end.
 */
using UnityEngine;

public class RoomConnection
{
	public RoomShape roomA;
	public RoomShape roomB;

	public bool IsSame(RoomShape lvalue, RoomShape rvalue)
	{
		return (roomA == lvalue && roomB == rvalue) || (roomA == rvalue && roomB == lvalue);
	}

	public bool ConnectsWith(RoomShape room)
	{
		return room == roomA || room == roomB;
	}
}
