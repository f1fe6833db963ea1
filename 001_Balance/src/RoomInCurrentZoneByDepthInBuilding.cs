/*
 * Selects rooms that belong to the current zone's building at buildingIndex and whose depth inside
 * that building equals depthInBuilding.
 */
using System.Collections.Generic;
using System.Linq;
public class RoomInCurrentZoneByDepthInBuilding : IRoomSelector
{
    public int buildingIndex;
    public int depthInBuilding;
    public IEnumerable<RoomEntity> GetRooms(IEnumerable<RoomEntity> rooms)
    {
        return rooms.Where(r => r.Building == R.game.world.CurrentZone.Buildings[buildingIndex] && r.Shape.depthInBuilding == depthInBuilding);
    }
}
