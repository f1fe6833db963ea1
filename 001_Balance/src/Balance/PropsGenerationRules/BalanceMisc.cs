/*
 * Two prop placement restrictions. Each IsMet returns false to block a prop and logs the reason
 * through GenLog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Balance;

namespace Balance.PropsGenerationRules
{
    public class MaxCountInBuilding : IPropsRestiction
    {
        public int maxCount = 1;

        public bool IsMet(CommonProps prop, RoomShape room)
        {
            // Counts placements of this exact prop across every room of the room's building; with
            // maxCount 1, a second copy is refused.
            var result = room.building.entity.Rooms.SelectMany(r => r.Props).Where(p => p.Props == prop).Count() < maxCount;
            if (!result)
                GenLog.Event("class ATTEMPT_FAILED for '{0}': restricted by MaxCountInBuilding({1})", prop.name, this.maxCount);
            return result;
        }
    }

    public class RejectByPropsInRoom : IPropsRestiction
    {
        public CommonProps[] props;

        public bool IsMet(CommonProps prop, RoomShape room)
        {
            // Blocks the prop when the room already holds any listed prop, and logs the names of
            // those props.
            var intersected = room.entity.Props.Select(p => p.Props).Intersect(props);
            var result = !intersected.Any();
            if (!result)
                GenLog.List("class ATTEMPT_FAILED for '" + prop.name + "': RejectByPropsInRoom", intersected.Select(i => i.name));
            return result;
        }
    }
}
