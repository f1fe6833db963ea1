/*
 * A restriction a prop must pass to be placed in a room.
 */
namespace Balance.PropsGenerationRules
{
    public interface IPropsRestiction
    {
        bool IsMet(CommonProps prop, RoomShape room);
    }
}
