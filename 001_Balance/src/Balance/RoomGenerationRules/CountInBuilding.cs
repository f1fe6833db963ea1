/*
 * Lets a room template be placed only while its building has fewer than maxCount rooms with the
 * template's tag.
 */
using System.Linq;
using UnityEngine;

namespace Balance.RoomGenerationRules
{
    public class CountInBuilding : IRoomGenerationRule
    {
        [SerializeField] private int maxCount = 1;

        public bool IsMet(RoomTagTemplate room, ArcticBaseEntity arcticBase, BuildingEntity building, RoomShape shape)
        {
            if (room == null)
            {
                GenLog.Fatal("GenerationRule tempate is null!");
            }

            // With the default maxCount of 1 this passes only while no room with the tag exists;
            // null room entries are skipped.
            return building.Rooms.Count(r => r != null && r.Tag == room.tag) < maxCount;
        }
    }
}
