/*
 * Door placement record that joins two rooms and holds its position, grid cell, angle, anchor,
 * prop and entity. The copy constructor copies the placement fields but not the blocker sizes or
 * the entity.
 */
using UnityEngine;

public class DoorShape
{
    public DoorShape()
    {
    }
    
    public DoorShape(DoorShape other)
    {
        position     = other.position;
        gridPosition = other.gridPosition;
        roomA        = other.roomA;
        roomB        = other.roomB;
        angle        = other.angle;
        anchor       = other.anchor;
        prop         = other.prop;
    }

    [HideInInspector]
    public Vector2 position;

    public int blockerWidth = 1;

    public int blockerHeight;

    public Vector2Int gridPosition;

    [HideInInspector]
    public RoomShape roomA;

    [HideInInspector]
    public RoomShape roomB;

    public float angle;

    public GridAnchor anchor;

    public Balance.DoorProps prop;

    public DoorEntity entity;
    
    /// <summary>
    /// Compares the room pair by reference in either order, so a door from A to B matches a door
    /// from B to A.
    /// </summary>
    public bool IsSame(DoorShape other)
    {
        return (roomA == other.roomA && roomB == other.roomB) ||
               (roomA == other.roomB && roomB == other.roomA);
    }

    public bool IsSame(RoomShape otherA, RoomShape otherB)
    {
        return (roomA == otherA && roomB == otherB) ||
               (roomA == otherB && roomB == otherA);
    }
}
