/*
 * Registers a roof tile with its room from dungeon provider data and shows the tile only while the
 * room is unavailable.
 */
using UnityEngine;
using DungeonArchitect;

public class RoofTile : MonoBehaviour
{
    void Start()
    {
        var providerData = base.GetComponent<DungeonSceneProviderData>();
        this.Room = providerData.model as RoomEntity;
        this.Room.roofTiles.Add(this);

        this.gameObject.SetActive(!this.Room.IsAvailable);
    }

    public RoomEntity Room { get; private set; }
}
