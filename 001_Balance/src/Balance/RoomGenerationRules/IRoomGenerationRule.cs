/*
 * A rule a room shape in a building must meet to get the room template's tag.
 */
namespace Balance.RoomGenerationRules
{
    public interface IRoomGenerationRule
    {
        bool IsMet(RoomTagTemplate room, ArcticBaseEntity arcticBase, BuildingEntity building, RoomShape shape);
    }
}
