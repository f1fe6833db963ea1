/*
 * Keeps only the room at roomIndex in the current zone's building at buildingIndex, if that room
 * appears among the input rooms.
 */
using System.Collections.Generic;
using System.Linq;
public class RoomInCurrentZoneByIndexInBuilding : IRoomSelector
{
    public int buildingIndex;
    public int roomIndex;
    public IEnumerable<RoomEntity> GetRooms(IEnumerable<RoomEntity> rooms)
    {
        return rooms.Where(r => r == R.game.world.CurrentZone.Buildings[buildingIndex].Rooms[roomIndex]);
    }
}
