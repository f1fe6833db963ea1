/*
 * Holds the tunable settings for grid dungeon generation as public fields with defaults, extending
 * DungeonConfigBase: cell count and size range, subdivision and aspect limits, corridor padding,
 * height-variation and stair limits, loop probability and normal-distribution parameters.
 */
using UnityEngine;

namespace DungeonArchitect
{
    public class GridDungeonConfig : DungeonConfigBase
    {
        public Vector3 GridCellSize = new Vector3(1, 1, 1);
        public int NumCells = 150;
        public int MinCellSize = 2;         // Min size of the room in each direction. 1 means 1x1 grid size
        public int MaxCellSize = 5;         // Max size of the room in each direction. 1 means 1x1 grid size
        public int RoomAreaThreshold = 15;  // Area threshold. If a room is smaller than this, it does not get subdivided anymore
        public float RoomAspectDelta = 0.4F;  // Prevents too long rooms
        public int CorridorPadding = 1;     // Add empty space around rooms to protect them from cell expansion
        public bool CorridorPaddingDoubleSided;  // Add empty interval 2 instead of default 1, so wall plane can be placed between corridors
        public float HeightVariationProbability = 0.2f;  // The probability of a platform causing height variations
        public int MaxAllowedStairHeight = 2;           // The maximum vertical gap (in tiles) between two rooms that we allow to connect with a stair
        public float SpanningTreeLoopProbability = 0.15F;     // Probability of adding a 3rd edge to a node, thus forming a loop
        public float StairConnectionTollerance = 3;

        public float NormalStd = 0.3F;
        public float NormalMean = 0;
        /// <summary>
        /// Has no initializer, so it stays at the int default of zero unless set.
        /// </summary>
        public int FloorHeight;
        public float InitialRoomRadius = 15;// radius of initial rooms circle distribution

    }
}
