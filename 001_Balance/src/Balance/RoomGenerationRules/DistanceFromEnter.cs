/*
 * Passes when the shape's depth in its building lies between min and max, both inclusive; the
 * defaults allow depths 0 and 1.
 */
using UnityEngine;

namespace Balance.RoomGenerationRules
{
    public class DistanceFromEnter : IRoomGenerationRule
    {
        [SerializeField] private int min;
        [SerializeField] private int max = 1;

        public bool IsMet(RoomTagTemplate room, ArcticBaseEntity arcticBase, BuildingEntity building, RoomShape shape)
        {
			return shape.depthInBuilding >= min && shape.depthInBuilding <= max;
        }
    }
}
