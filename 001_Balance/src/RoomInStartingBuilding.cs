using System;
using System.Collections.Generic;
using System.Linq;
using FullInspector;
using UnityEngine;
public class RoomInStartingBuilding : IRoomSelector
{
    [SerializeField]
    private Balance.Item[] includeItems;
    [SerializeField]
    private Balance.Item[] excludeItems;
    [SerializeField]
    private Balance.CommonProps[] propsInRoom;
    [SerializeField]
    private string outsideDoorState;
    public IEnumerable<RoomEntity> GetRooms(IEnumerable<RoomEntity> rooms)
    {
        var allLoot = rooms.SelectMany(br => br.Props.SelectMany(p => p.LootItems())).ToList();
        Func<Balance.Item, bool> isIncludeLooting = i => (includeItems != null && includeItems.Contains(i));
        Func<Balance.Item, bool> isExcludeLooting = i => (excludeItems != null && excludeItems.Contains(i));
        bool withInclude = allLoot.Any(isIncludeLooting);
        bool withExclude = allLoot.Any(isExcludeLooting);

        foreach (RoomEntity room in rooms)
        {
            var roomLoot = room.Props.SelectMany(br => br.LootItems());
            var roomInclLoot = roomLoot.Where(isIncludeLooting);
            var roomExclLoot = roomLoot.Where(isExcludeLooting);

            bool include = !withInclude || roomInclLoot.Count() > 0;
            bool exclude = !withExclude || roomExclLoot.Count() <= 0;

            if (room.Props.Where(prop => propsInRoom.Contains(prop.Props)).Any()
                && include && exclude)
            {
                foreach (var door in room.Building.GetDoorsForRoom(room).Select(d => (Door)d.Instance))
                {
#if UNITY_EDITOR
                    if (!string.IsNullOrEmpty(outsideDoorState) && outsideDoorState != "any")
#endif
                        DungeonArchitect.Utils.ResourceUtils.UnlockAndSetToState(door.Entity, this.outsideDoorState != "any" ? this.outsideDoorState : string.Empty);
                    DungeonArchitect.Utils.ResourceUtils.LockAndResetState(door.Entity);
                }
                yield return room;
            }
        }
    }
}
