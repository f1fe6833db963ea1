/*
 * Finds the two connected rooms that are furthest apart by running a breadth-first search from
 * every cell over its fixed room connections. Each search records hop counts and keeps the last
 * entry dequeued as the furthest cell from the start. The pair with the largest hop count across
 * all starts is returned.
 */
using System.Collections;
using System.Collections.Generic;

namespace DungeonArchitect
{
    public class GridDungeonModelUtils
    {
        private struct LongestPathBFSData
        {
            public Cell cell;
            public int length;
        }
        public static Cell[] FindFurthestRooms(GridDungeonModel model)
        {
            // Starts a BFS at each node and finds the furthest distance of
            // another node from it
            // Get the 2 rooms which have the longest distance (max of all)
            int maxLongestPathLength = 0;
            Cell[] furthestRooms = new Cell[2];
            foreach (Cell cell in model.Cells)
            {
                // Use a BFS to figure out the furthest node from this cell
                Queue<LongestPathBFSData> queue = new Queue<LongestPathBFSData>();
                HashSet<int> visited = new HashSet<int>();
                LongestPathBFSData data;
                data.cell = cell;
                data.length = 0;
                LongestPathBFSData head = data;
                queue.Enqueue(data);
                while (queue.Count > 0)
                {
                    LongestPathBFSData cur = queue.Dequeue();
                    // Cells are marked visited when dequeued, not when enqueued, so a cell
                    // reachable along two paths of equal length can be queued more than once.
                    visited.Add(cur.cell.Id);
                    foreach (int edgeIndex in cur.cell.FixedRoomConnections)
                    {
                        if (visited.Contains(edgeIndex))
                        {
                            continue;
                        }
                        Cell neighbor = model.GetCell(edgeIndex);
                        LongestPathBFSData neighborData;
                        neighborData.cell = neighbor;
                        neighborData.length = cur.length + 1;
                        queue.Enqueue(neighborData);
                    }

                    // The queue only empties after the last entry is processed, and breadth-first
                    // order never decreases length, so head ends as the furthest reachable cell;
                    // for a chain A-B-C started at A, head becomes C with length 2.
                    if (queue.Count == 0)
                    {
                        head = cur;
                    }
                }

                // check if this is the longest found path at the moment
                if (head.length > maxLongestPathLength)
                {
                    maxLongestPathLength = head.length;
                    furthestRooms[0] = data.cell;
                    furthestRooms[1] = head.cell;
                }
            }
            return furthestRooms;
        }

    }
}
