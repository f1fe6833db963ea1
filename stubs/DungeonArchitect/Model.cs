// Stand-in for Dungeon Architect's model and configuration types as the game's fork has them:
// IDungeonModel, IDungeonConfig, DungeonConfigBase, the grid model (GridDungeonModel, Cell),
// IntVector (a grid cell) and LandscapeTextureType.
using System.Collections.Generic;
using UnityEngine;

namespace DungeonArchitect
{
    /// <summary>What a dungeon is built into.</summary>
    public interface IDungeonModel
    {
    }

    public interface IDungeonConfig
    {
        uint Seed { get; }
    }

    public class DungeonConfigBase : MonoBehaviour, IDungeonConfig
    {
        public uint Seed { get; set; }
    }

    public class GridDungeonModel
    {
        public List<Cell> Cells = new List<Cell>();

        /// <summary>The cell with that id, or null.</summary>
        public Cell GetCell(int id)
        {
            return Cells.Find(cell => cell.Id == id);
        }
    }

    public class Cell
    {
        public int Id;
        /// <summary>Ids of the cells this room is joined to.</summary>
        public HashSet<int> FixedRoomConnections = new HashSet<int>();
    }

    [System.Serializable]
    public struct IntVector
    {
        public int x;
        public int y;
        public int z;

        public IntVector(int x, int y, int z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public void Set(int x, int y, int z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public override bool Equals(object obj)
        {
            return obj is IntVector o && x == o.x && y == o.y && z == o.z;
        }

        public override int GetHashCode()
        {
            return (x * 397 ^ y) * 397 ^ z;
        }
    }

    public enum LandscapeTextureType
    {
    }
}
