/*
 * Combines child room predicates with AND, stopping at the first one that fails; an empty array
 * passes every room.
 */
using UnityEngine;

namespace Balance.RoomPredicate
{
    public class ComplexPredicate : IRoomPredicate
    {
        [SerializeField] private IRoomPredicate[] predicates;

        public bool IsMet(RoomEntity r)
        {
            foreach (var i in predicates)
                if (!i.IsMet(r))
                    return false;
            return true;
        }

        /// <summary>
        /// Produces a header line followed by each child predicate's text on its own line.
        /// </summary>
        public override string ToString()
        {
            var result = string.Format("[ComplexPredicate]");
            foreach (var i in predicates)
                result += "\n" + i; 
            return result;
        }
    }
}
