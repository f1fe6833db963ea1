/*
 * Passes while the share of the building shape's rooms tagged like the template is below the
 * configured percentage.
 */
using System.Linq;
using UnityEngine;

namespace Balance.RoomGenerationRules
{
    public class MaxPercentageInBuilding : IRoomGenerationRule
    {
        [SerializeField] private float percentage = 50f;

        public bool IsMet(RoomTagTemplate room, ArcticBaseEntity arcticBase, BuildingEntity building, RoomShape shape)
        {
			// The count is converted to float before dividing, so 2 tagged rooms out of 8 gives
			// 25, which passes against 50.
			var maxForTemplate = (float)building.Shape.rooms.Count(x => x.tag == room.tag) * 100 / building.Shape.rooms.Count;
			var actual = percentage;
            return maxForTemplate < actual;
        }
    }
}
