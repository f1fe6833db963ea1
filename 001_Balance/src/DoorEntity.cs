/// <summary>
/// A door joins two rooms through its shape. RoomA and RoomB map each side of the shape to its room
/// entity, or null when the shape or that side is missing. IsInSameRoom treats the door as
/// belonging to both rooms.
/// </summary>
public class DoorEntity : StatePropEntity {
    public DoorShape Shape {
        get; set;
    }

    public RoomEntity RoomA {
        get {
            return ( Shape != null && Shape.roomA != null ) ? Shape.roomA.entity : null;
        }
    }

    public RoomEntity RoomB {
        get {
            return ( Shape != null && Shape.roomB != null ) ? Shape.roomB.entity : null;
        }
    }

    public override bool IsInSameRoom( RoomEntity room ) {
        if ( Shape == null ) {
            return false;
        }
        // If the shape exists but a side is missing, that side is null, so a null room argument
        // matches it and the method returns true.
        var RoomA = ( Shape.roomA != null ) ? Shape.roomA.entity : null;
        var RoomB = ( Shape.roomB != null ) ? Shape.roomB.entity : null;
        return ( RoomA == room || RoomB == room );
    }
}
