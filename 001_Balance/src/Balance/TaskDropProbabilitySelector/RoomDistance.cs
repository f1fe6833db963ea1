/*
 * Accepts a candidate by where the holder's building sits. It measures the distance from the base
 * CenterPosition to the integer centre of the building's border shape, and the building must lie
 * within a configured band.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Balance.TaskDropProbabilitySelector
{
    public class RoomDistance : ITaskDropProbabilitySelector {
        [SerializeField]
        private float minDistanceFromCenter;

        [SerializeField]
        private float maxDistanceFromCenter;

        public bool IsMet(ObjectProbability<Task> p, ITaskHolder context, List<Task> dropped)
        {
            var building = context.room.Building;
            var arcticBaseEntity = context.room.Building.ArcticBase;
            var distanceFromCenter = Vector2.Distance(arcticBaseEntity.CenterPosition, building.Shape.border.CenterInt);
            // Both bounds are inclusive: with min 5 and max 10, distances of 5 and 10 pass and
            // 10.1 fails.
            return distanceFromCenter >= minDistanceFromCenter && distanceFromCenter <= maxDistanceFromCenter;
        }
    }
}
