/*
 * Rejects placing a prop when any room of the target room's building already holds one of the
 * listed props, and logs the names of the props that match.
 */
using Balance.RoomGenerationRules;
using System.Collections.Generic;
using System.Linq;

namespace Balance.PropsGenerationRules
{
    public class RejectByPropsInBuilding : IPropsRestiction
    {
        public CommonProps[] props;

        public bool IsMet(CommonProps prop, RoomShape room)
        {
            // Intersect yields each shared prop once and runs lazily, so Any and the logging each
            // evaluate it.
            var list = room.building.entity.Rooms
                        .SelectMany(r => r.Props)
                        .Select(p => p.Props)
                        .Intersect(props);

            var ok = !list.Any();
            if (!ok)
            {
                GenLog.List($"class ATTEMPT_FAILED for '{prop.name}': RejectByPropsInBuilding",
                    list.Select(i => i.name));
            }
            return ok;
        }
    }
}
