/*
 * A test on a room entity.
 */
namespace Balance.RoomPredicate
{
    public interface IRoomPredicate
    {
        bool IsMet(RoomEntity r);
    }
}
