/*
 * Declares serializable records for the grid model: a stair tied to an owner cell and the cell it
 * connects to, a door between two cells, and a two-vector key usable in hashed collections.
 */
using UnityEngine;

namespace DungeonArchitect
{
    [System.Serializable]
    public class StairInfo
    {
        [SerializeField]
        public int OwnerCell;
        [SerializeField]
        public int ConnectedToCell;
        [SerializeField]
        public Vector3 Position;
        [SerializeField]
        public Quaternion Rotation;
        [SerializeField]
        public IntVector IPosition;
    }

    /// <summary>
    /// Both arrays are created with length two, one slot per side of the door; ToString reads
    /// indices 0 and 1, so assigning a shorter AdjacentCells array makes it throw.
    /// </summary>
    [System.Serializable]
    public class CellDoor
    {
        [SerializeField]
        private IntVector[] adjacentTiles = new IntVector[2];
        [SerializeField]
        private int[] adjacentCells = new int[2];
        public IntVector[] AdjacentTiles { get { return adjacentTiles; } }
        public int[] AdjacentCells { get { return adjacentCells; } set { adjacentCells = value; } }

        public override string ToString()
        {
            return string.Format("[CellDoor: {0} <=> {1}]", AdjacentCells[0], AdjacentCells[1]);
        }
    }

    [System.Serializable]
    public struct IntVector2Key
    {
        [SerializeField]
        public IntVector a;
        [SerializeField]
        public IntVector b;

        public IntVector2Key(IntVector a, IntVector b)
        {
            this.a = a;
            this.b = b;
        }

        /// <summary>
        /// Order matters: a key built from (a, b) is not equal to one built from (b, a).
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj != null && obj is IntVector2Key)
            {
                IntVector2Key o = (IntVector2Key)obj;
                return a.Equals(o.a) && b.Equals(o.b);
            }
            return false;
        }

        public override int GetHashCode()
        {
            // Shifts a's hash left 16 bits and adds b's, so swapping a and b usually gives a
            // different hash; any overflow wraps silently in the default unchecked context.
            return (a.GetHashCode() << 16) + b.GetHashCode();
        }
    }
}
