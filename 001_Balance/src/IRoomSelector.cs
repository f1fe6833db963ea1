/*
 * Filters or reorders a sequence of rooms into the rooms it selects.
 */
using System.Collections.Generic;
using UnityEngine;

public interface IRoomSelector
{
	IEnumerable<RoomEntity> GetRooms(IEnumerable<RoomEntity> rooms);
}
