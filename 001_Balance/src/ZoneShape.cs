/*
 * Turns the shape's texture into walking lanes that link the zone's door cells. PrepareLanes
 * classifies the pixels into free, door and wall cells and orders the doors into a chain. For each
 * consecutive pair of doors it calls PrepareLane, which runs a breadth-first search and traces the
 * path back, painting its cells blue. The finished lanes are then shifted by the texture offset.
 * The zone also groups its buildings, rooms, windows, doors and outside window walls.
 */
using UnityEngine;
using System.Collections.Generic;
using UniLinq;

[System.Serializable]
public class ZoneShape
{
	public ZoneEntity entity;
	public Balance.ArcticZoneConfig config;
	public BuildingShape shape;
	[System.NonSerialized]
	private GameObject inspection;
	[System.NonSerialized]
	public GameObject hiddenZoneInspection;
	public List<List<Vector2Int>> Lanes { get; private set; }

	public GameObject Inspection
	{
		get
		{
			// The inspection object is created on first access and is not serialized.
			inspection = inspection ?? new GameObject();
			return inspection;
		}
	}

	public List<BuildingShape> buildings = new List<BuildingShape>();
	public IEnumerable<RoomShape> Rooms
	{
		get
		{
			foreach (var building in buildings)
			{
				foreach (var room in building.rooms)
				{
					yield return room;
				}
			}
		}
	}
	public IEnumerable<WallObjectShape> Windows
	{
		get
		{
			foreach (var building in buildings)
			{
				foreach (var room in building.rooms)
				{
					foreach (var window in room.Windows)
					{
						yield return window;
					}
				}
			}
		}
	}

	public Doors doors = new Doors();
	public List<OutsideWall> outsideWindows = new List<OutsideWall>();

	/// <summary>
	/// Returns the default OutsideWall when no entry has that cell id.
	/// </summary>
	public OutsideWall FindOutsideWindowWall(int cellId)
	{
		return outsideWindows.Find(x => x.cellId == cellId);
	}

	public void ApplyOffsetLanes(Vector2Int offset)
	{
		foreach (var lane in Lanes)
		{
			for (int i = 0; i < lane.Count; i++)
			{
				lane[i] += offset;
			}
		}
	}

	public void PrepareLanes()
	{
		// Builds a grid one cell larger than the texture in each direction. White cells are free
		// (0), blue cells are doors and also stay 0, and every other colour is a wall
		// (int.MinValue).
		Lanes = new List<List<Vector2Int>>();
		var texture = shape.texture;
		var width = texture.width + 1;
		var height = texture.height + 1;

		var matrix = new int[width, height];

		var doorCells = new List<Vector2Int>();

		for (int x = 0; x < width; x++)
		{
			for (int y = 0; y < height; y++)
			{
				var pixel = texture.GetPixel(x, y);
				if (pixel != Color.white)
				{
					if (pixel == Color.blue)
					{
						doorCells.Add(new Vector2Int(x, y));
					}
					else
					{
						matrix[x, y] = int.MinValue;
					}
				}
			}
		}

		// Clears the search depths (positive values) between lanes but keeps the walls.
		System.Action cleanup = () =>
		{
			for (int x = 0; x < width; x++)
			{
				for (int y = 0; y < height; y++)
				{
					if (matrix[x, y] > 0)
					{
						matrix[x, y] = 0;
					}
				}
			}
		};

		var doorCells2 = new List<Vector2Int>();
		// Orders the doors by nearest neighbour, starting from the first one found. Doors at
		// (0,0), (5,0) and (1,0) become the chain (0,0), (1,0), (5,0).
		if (doorCells.Count > 0)
		{
			var door2check = doorCells[0];
			while (true)
			{
				doorCells2.Add(door2check);
				doorCells.Remove(door2check);
				if (doorCells.Count == 0)
					break;

				door2check = doorCells.FindMin(d => (d - door2check).sqrMagnitude);
			}
		}

		for (int i = 0; i < doorCells2.Count; i++)
		{
			var start = doorCells2[i];
			// Links each door to the next one and the last door back to the first, closing the
			// loop; a single door is skipped because its start equals its target.
			var target = doorCells2[(i + 1) % doorCells2.Count];
			if (start == target)
			{
				continue;
			}

			cleanup();

			try
			{
				Lanes.Add(PrepareLane(start, target, matrix));
			}
			catch (System.InvalidOperationException ex)
			{
				// A door pair with no path is logged and left without a lane, and the other lanes
				// are still built.
				LogModule<LogModuleConfigs.Global>.e("{0} {1}", ex.Message, config.name);
			}
		}

		// Uploads the pixels painted by PrepareLane to the texture, then shifts the lanes;
		// TextureOffset must be set by this point.
		shape.texture.Apply();
		ApplyOffsetLanes(shape.TextureOffset.Value);
	}

	/// <summary>
	/// Uses the shared matrix, which must hold 0 for free cells and positive values only from this
	/// search. Returns the lane's cells from target back to start.
	/// </summary>
	private List<Vector2Int> PrepareLane(Vector2Int start, Vector2Int target, int[,] matrix)
	{
		var width = matrix.GetLength(0);
		var height = matrix.GetLength(1);

		var neighbours = new List<Vector2Int>();
		var temp = new List<Vector2Int>();

		System.Func<List<Vector2Int>, System.Func<Vector2Int, bool>, bool> getNeighbours = (list, process) =>
		{
			for (int i = 0; i < list.Count; i++)
			{
				var cell = list[i];
				for (int dx = -1; dx <= 1; dx++)
				{
					for (int dy = -1; dy <= 1; dy++)
					{
						// Only the four orthogonal neighbours are visited; diagonals and the cell
						// itself are skipped.
						if (((dx != 0) && (dy != 0)) || ((dx == 0) && (dy == 0)))
						{
							continue;
						}

						var newCoord = cell + new Vector2Int(dx, dy);
						if (newCoord.x < 0 || newCoord.y < 0 || newCoord.x >= width || newCoord.y >= height)
						{
							continue;
						}

						if (process(newCoord))
							return true;
					}
				}
			}

			return false;
		};

		neighbours.Add(start);

		var depth = 1;
		var result = false;

		do
		{
			result = getNeighbours(neighbours, (cell) =>
			{
				// The start is never labelled, so it keeps depth 0. Each breadth-first layer
				// labels its free cells with the current depth until the target is reached.
				if (matrix[cell.x, cell.y] == 0 && cell != start)
				{
					matrix[cell.x, cell.y] = depth;
					temp.Add(cell);

					if (cell == target)
					{
						return true;
					}
				}

				return false;
			});

			neighbours.Clear();
			if (!result)
			{
				temp.ForEach(t => neighbours.Add(t));
				depth++;
			}

			// A layer that labels no new cells means the target cannot be reached, so the search
			// throws.
			if (temp.Count == 0)
			{
				throw new System.InvalidOperationException("Impossible to prepare lane!");
			}

			temp.Clear();
		} while (!result);

		var newLane = new List<Vector2Int>();
		newLane.Add(target);
		neighbours.Add(target);

		do
		{
			result = getNeighbours(neighbours, (cell) =>
			{
				if (matrix[cell.x, cell.y] > 0 || cell == start)
				{
					// Steps back to a neighbour exactly one depth lower. With the start at 0, the
					// middle cell at 1 and the target at 2, the lane is target, middle, start, and
					// the start ends the trace.
					var currentDepth = matrix[neighbours[0].x, neighbours[0].y] - matrix[cell.x, cell.y];
					if (currentDepth == 1)//if it's one cell closer to start
					{
						newLane.Add(cell);
						shape.texture.SetPixel(cell.x, cell.y, Color.blue);
						if (cell == start)
						{
							neighbours.Clear();
							return true;
						}

						neighbours[0] = cell;
					}
				}
				
				return false;
			});
		} while (!result);

		return newLane;
	}
}
