/*
 * Holds a zone's inside and outside doors and answers lookups over both lists, by grid cell and
 * anchor or by room.
 */
using System.Collections.Generic;
using UniLinq;

public class Doors
{
	public List<DoorShape> insideDoors = new List<DoorShape>();
	public List<DoorShape> outsideDoors = new List<DoorShape>();

	public bool HasDoorWithSameAnchor(Vector2Int position, GridAnchor a)
	{
		return insideDoors.Any(d => d.gridPosition == position && GridShape.IsSameAnchor(d.anchor, a))
			|| outsideDoors.Any(d => d.gridPosition == position && GridShape.IsSameAnchor(d.anchor, a));
	}

	/// <summary>
	/// Inside doors come first in the result, then outside doors; a door is included if either of
	/// its rooms matches.
	/// </summary>
	public List<DoorShape> GetDoorsForRoom(RoomShape room)
	{
		var result = new List<DoorShape>();
		result.AddRange(insideDoors.FindAll(x => x.roomA == room || x.roomB == room));
		result.AddRange(outsideDoors.FindAll(x => x.roomA == room || x.roomB == room));
		return result;
	}
}
