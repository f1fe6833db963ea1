/*
 * Story event player tied to a wall tile, with inspector filters for wall name, room tag, room
 * availability, characters in the room and camera frame; CheckCondition calls SyncMatchedWall and
 * succeeds only once AttachedWall is set.
 */
using UniLinq;
using Balance;
using FullInspector;
using UnityEngine;

public class AttachToWallStoryEventPlayer : StoryEventPlayerBase
{
    
    [SerializeField]
    private bool ByName;

    [SerializeField]
    [InspectorShowIf("ByName")]
    private string WallName;

    [SerializeField]
    private bool UseRoomTag;

    [SerializeField]
    [InspectorShowIf("UseRoomTag")]
    private RoomTag RoomTag;

    [SerializeField]
    private bool inCameraFrame;


    [SerializeField]
    private bool OnlyAvailableRoom;

    [SerializeField]
    private bool HasCharactersInRoom;

    [HideInInspector]
    public WallTile AttachedWall { get; protected set; }

    protected override bool CheckCondition()
    {
        SyncMatchedWall();
        return AttachedWall != null;
    }

    protected override void Play()
    {

    }

    protected void SyncMatchedWall()
    {
    }

    protected bool CameraFrameCondition(WallTile w)
    {
        // Without inCameraFrame any wall passes; otherwise the base check uses the tile's world
        // position.
        if (!inCameraFrame)
        {
            return true;
        }
        return CameraFrameCondition(w.transform.position);
    }
}
