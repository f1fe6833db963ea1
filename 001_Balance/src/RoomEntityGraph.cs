/*
 * Tracks every added room together with the rectangles that make up its border. It also tracks the
 * subset of rooms made available from the rooms holding characters, and answers point queries
 * against both. Points are converted with the inverse isometric projection before any rectangle
 * test.
 */
using System;
using System.Collections.Generic;
using UniLinq;
using UnityEngine;

public class RoomEntityGraph
{
    [SerializeField]
    private List<RoomEntity> rooms = new List<RoomEntity>();
    [SerializeField]
    private List<RoomRect> occupedRects = new List<RoomRect>();

    [SerializeField]
    private HashSet<RoomEntity> availableRooms = new HashSet<RoomEntity>();
    [SerializeField]
    private List<RoomRect> availableOccupedRects = new List<RoomRect>();

    public RoomEntityGraph()
    {
    }

    public int RoomsCount
    {
        get { return rooms.Count; }
    }

    public void RecaculateAvailableRooms(HashSet<RoomEntity> roomsWithCharacters)
    {
        var available = new HashSet<RoomEntity>();

        foreach (var room in roomsWithCharacters)
        {
            // Each room enters the set once; DoCalculateAvailability runs only when Add reports a
            // new entry.
            if (available.Add(room))
                DoCalculateAvailability(room, available);
        }
        // The set and its rectangle list are both replaced wholesale, so rooms no longer reached
        // drop out.
        availableRooms = available;
        availableOccupedRects = new List<RoomRect>();
        foreach (var room in availableRooms)
        {
            foreach (var rect in room.Shape.border.GetRectangles())
            {
                availableOccupedRects.Add(new RoomRect() { room = room, rect = rect });
            }
        }

        LogModule<LogModuleConfigs.Global>.i("[RoomEntityGraph] available rooms {0}", available.Count);
    }

    private void DoCalculateAvailability(RoomEntity entity, HashSet<RoomEntity> rooms)
    {
    }

    public IEnumerable<RoomEntity> AvailableRooms
    {
        get { return availableRooms; }
    }

    public Boolean IsPointValid(Vector2 point)
    {
        var isoPoint = Isometric.inverseIsoProjection(point);
        // A point is valid only inside a rectangle belonging to an available room.
        foreach(var room in availableOccupedRects)
        {
            if (room.rect.Contains(isoPoint))
                return true;
        }
        return false;
    }

    public RoomEntity GetNearestRoom(Vector2 point)
    {
        var isoPoint = Isometric.inverseIsoProjection(point);
        // Searches the rectangles of all added rooms, not just available ones, and returns the
        // room owning the closest rectangle.
        var nearestRoom = occupedRects.FindMin((a) => a.rect.Distance(isoPoint));

        return nearestRoom.room;
    }

    public RoomEntity[] GetContectedRooms(RoomEntity room)
    {
        LogModule<LogModuleConfigs.Global>.e("TODO");
        return new RoomEntity[0];
    }

    public bool AddRoom(RoomEntity room)
    {
        rooms.Add(room);

        // A room contributes one RoomRect per border rectangle, so the lookups above test
        // rectangles rather than whole shapes.
        foreach (var rect in room.Shape.border.GetRectangles())
        {
            occupedRects.Add(new RoomRect(){ room = room, rect = rect });
        }

        LogModule<LogModuleConfigs.Global>.e("TODO add doors");
        return true;
    }

    class RoomRect
    {
        public RoomEntity room;
        public Rect rect;
    }
}
