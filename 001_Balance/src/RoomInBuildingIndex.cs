/*
 * Room selector that lazily yields rooms whose building sits at buildingIndex in the building list
 * of the arctic base's first zone, whichever zone the room is actually in.
 */
using System;
using System.Collections.Generic;
public class RoomInBuildingIndex : IRoomSelector
{
    [FullInspector.InspectorComment("Probably not working as it should")]
    public int buildingIndex;

    public IEnumerable<RoomEntity> GetRooms(IEnumerable<RoomEntity> rooms)
    {
        foreach (RoomEntity room in rooms)
        {
            if (room.Building.ArcticBase.shape.zones[0].buildings.IndexOf(room.Building.Shape) != buildingIndex)
                continue;
            yield return room;
        }
    }
}
