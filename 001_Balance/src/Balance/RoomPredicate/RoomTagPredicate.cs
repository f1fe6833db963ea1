/*
 * Matches rooms whose tag equals the configured tag; ToString shows that tag.
 */
using UnityEngine;

namespace Balance.RoomPredicate
{
    public class RoomTagPredicate : IRoomPredicate
    {
        [SerializeField] private RoomTag tag;

        public bool IsMet(RoomEntity r)
        {
            return r.Tag == tag;
        }

        public override string ToString()
        {
            return string.Format("[RoomTagPredicate] {0}", tag);
        }
    }
}
