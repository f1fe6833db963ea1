/*
 * Places a story event player in a room picked at random from all rooms that pass optional tag,
 * light, availability and camera-frame filters. SyncMatchedProps runs on every CheckCondition and
 * sets AttachedRoom. The player then sits at the room's centre, or on a random cell of a border
 * line whose anchor equals Anchor and faces according to that anchor. Grid coordinates map to
 * world space as (x, 0, y) times GridCellSize.
 */
using UniLinq;
using Balance;
using FullInspector;
using FullSerializer;
using UnityEngine;

public class AttachToRoomStoryEventPlayer : StoryEventPlayerBase
{

    [SerializeField]
    private bool UseRoomTag;

    [SerializeField]
    [InspectorShowIf("UseRoomTag")]
    private RoomTag RoomTag;

    [SerializeField]
    private bool inCameraFrame;

    [SerializeField]
    private GridAnchor Anchor;

    [SerializeField]
    private bool UseLighCondition;

    [SerializeField]
    [InspectorShowIf("UseLighCondition")]
    private bool lightOn;

    [SerializeField]
    private bool OnlyAvailableRoom;

    [fsIgnore]
    public RoomEntity AttachedRoom { get; protected set; }

    protected override bool CheckCondition()
    {
        SyncMatchedProps();
        return AttachedRoom != null;
    }

    protected override void Play()
    {

    }

    protected void SyncMatchedProps()
    {
        // Each filter is skipped when its switch is off, so with every switch off any room that
        // passes CameraFrameCondition qualifies.
        var Rooms = R.game.world.AllRooms.FindAll(x => (!UseRoomTag || x.Tag == RoomTag)
                        && (!UseLighCondition || x.IsLightOn == lightOn)
                        && (!OnlyAvailableRoom || x.IsAvailable)
                        && CameraFrameCondition(x)).ToList();

        if (Rooms.Count > 0)
        {
            AttachedRoom = Rooms.RandomChoice();

            if (this.Anchor == GridAnchor.Center)
            {
                var pos = AttachedRoom.Shape.border.CenterFloat;
                Vector3 newPos = new Vector3(pos.x, 0, pos.y);
                newPos *= B.worldGeneration.ArcticBaseConfig.GridCellSize;

                transform.position = newPos;
            }
            else
            {
                var line = AttachedRoom.Shape.border.GetGridLines()
                    .FindAll(x => x.anchor == this.Anchor).RandomChoice();

                // Picks one random cell along the chosen line, from Min to Max on each axis; the
                // +1 widens the upper bound so Max itself can be drawn when the bounds are
                // integers.
                Vector2 pos = new Vector2(
                    Random.Range(line.Min.x, line.Max.x + 1),
                    Random.Range(line.Min.y, line.Max.y + 1));

                Vector3 newPos = new Vector3(pos.x, 0, pos.y);
                // The shift moves the point half a cell across the line: cell (3,5) on an X line
                // becomes (3,0,5.5), and with a cell size of 2 it ends at world (6,0,11).
                var shift_vector = line.IsGridLineX ?
                    new Vector2Int(0, 1) :
                    new Vector2Int(1, 0);
                newPos += new Vector3(shift_vector.x * 0.5f, 0, shift_vector.y * 0.5f);

                newPos *= B.worldGeneration.ArcticBaseConfig.GridCellSize;


                // invert stays false, so Up faces 0°, Down 180°, Right 90° and Left -90° about the
                // Y axis.
                bool invert = false;
                var newRot = new Quaternion();
                switch (line.anchor)
                {
                    case GridAnchor.Up:
                        newRot = Quaternion.AngleAxis(invert ? 180 : 0, new Vector3(0, 1, 0));
                        break;
                    case GridAnchor.Down:
                        newRot = Quaternion.AngleAxis(invert ? 0 : 180, new Vector3(0, 1, 0));
                        break;
                    case GridAnchor.Right:
                        newRot = Quaternion.AngleAxis(invert ? -90 : 90, new Vector3(0, 1, 0));
                        break;
                    case GridAnchor.Left:
                        newRot = Quaternion.AngleAxis(invert ? 90 : -90, new Vector3(0, 1, 0));
                        break;
                }

                transform.position = newPos;
                transform.rotation = newRot;
            }
        }
        else
        {
            Log.w("Can't find prop for AttachToRoomStoryEventPlayer " + this.name, this.gameObject);
        }
    }

    protected bool CameraFrameCondition(RoomEntity r)
    {
        if (!inCameraFrame)
        {
            return true;
        }
        // Rooms are judged by their border centre, converted to world space the same way as for
        // the Center anchor.
        var pos = r.Shape.border.CenterFloat;
        Vector3 newPos = new Vector3(pos.x, 0, pos.y);
        newPos *= B.worldGeneration.ArcticBaseConfig.GridCellSize;

        return CameraFrameCondition(newPos);
    }
}
