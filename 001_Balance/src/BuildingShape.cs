/*
 * Holds one building's layout: its border, rooms, street room, doors and lanterns, plus a texture
 * that defines its grid. PrepareIndexes turns the inside doors into a room adjacency graph and
 * uses it to give each room its door-step depth from the outside doors. ApplyOffsetAndScale moves
 * the border, doors, rooms, props and prop rectangles together so they stay aligned in grid space.
 */
using System.Collections.Generic;
using UniLinq;
using UnityEngine;

[System.Serializable]
public class SerializableTexture2D
{
	public Texture2D Texture { get; set; }
}

[System.Serializable]
public class BuildingShape
{
	[SerializeField]
	SerializableTexture2D stexture;

	/// <summary>
	/// The texture lives in a serializable wrapper; the setter creates the wrapper the first time
	/// it is assigned.
	/// </summary>
	public UnityEngine.Texture2D texture
	{
		get { return stexture != null ? stexture.Texture : null; }
		set { stexture = stexture ?? new SerializableTexture2D(); stexture.Texture = value; }
	}

	public ZoneShape zone;
	public BuildingEntity entity;
	public BuildingTag tag;

	public GridShape border;
	public Range<int> distanceFromStart;
	public float rotationAngle;
	public int distance;
	public List<RoomShape> rooms = new List<RoomShape>();
	public Dictionary<RoomTag, int> maxLootPerTag = new Dictionary<RoomTag, int>();
	public List<RoomConnection> roomConections = new List<RoomConnection>();
	public RoomShape streetRoom;
	public bool CustomBuilding { get; set; }
	public List<DoorShape> InsideDoorShapes { get; set; }
	public List<DoorShape> OutsideDoorShapes { get; set; }
	public List<WallObjectShape> LanternsOutdoor { get; set; }

	[System.NonSerialized]
	public GameObject inspection;
	[System.NonSerialized]
	public GameObject walls;
	public bool isFull;

	public Vector2Int? TextureOffset { get; set; }
	public Vector2Int Offset { get; set; }
	/// <summary>
	/// Converts between the texture-centred position and Offset, so the texture must already be
	/// set. For example, a 64x32 texture with Offset (10,0) gives a centre of (42,16); setting
	/// (42,16) gives back (10,0).
	/// </summary>
	public Vector2Int OffsetCenter
	{
		get
		{
			return new Vector2Int(texture.width / 2, texture.height / 2) + Offset;
		}
		set
		{
			Offset = value - new Vector2Int(texture.width / 2, texture.height / 2);
		}
	}

	/// <summary>
	/// Yields the rooms in list order, then the street room last, even when it is null.
	/// </summary>
	public IEnumerable<RoomShape> AllRooms
	{
		get { return rooms.Concat(Enumerable.Repeat(streetRoom, 1));}
	}

	/// <summary>
	/// Builds a symmetric adjacency matrix over rooms, where true means an inside door joins the
	/// two rooms, and skips the diagonal.
	/// </summary>
	public void PrepareIndexes()
	{
		var size = rooms.Count;
		var matrix = new bool[size, size];
		for (int i = 0; i < size; i++)
		{
			for (int j = 0; j < size; j++)
			{
				if (i == j)
				{
					continue;
				}

				matrix[i, j] = InsideDoorShapes.Any(door =>
				{
					return door.IsSame(rooms[i], rooms[j]);
				});
			}
		}

		var routes = new int[size, size];
		// Resets every route to "unreached" before each breadth-first search, so a search never
		// sees steps left by an earlier one.
		System.Action forCleanUp = () =>
		{
			for (int i = 0; i < size; i++)
			{
				for (int j = 0; j < size; j++)
				{
					routes[i, j] = int.MaxValue;
				}
			}
		};
		foreach (var door in OutsideDoorShapes)
		{
			var start = door.roomA ?? door.roomB;
			var startIndex = rooms.FindIndex(r => r == start);

			var neighbours = new List<int>();
			var temp = new List<int>();

			// The room behind the outside door is the entry point, so it is depth 0.
			rooms[startIndex].depthInBuilding = 0;
			for (int target = 0; target < size; target++)
			{
				if (startIndex == target)
				{
					continue;
				}

				var step = 1;
				var targetFound = false;
				neighbours.Add(startIndex);

				forCleanUp();

				// Breadth-first search, one door step per pass, both directions marked. For doors
				// A–B and B–C, searching from A for C marks A–B at step 1, then B–C at step 2, so
				// C gets depth 2. The result is the minimum of that and the room's current depth,
				// so the nearest outside door wins.
				while (!targetFound && neighbours.Count > 0)
				{
					for (int k = 0; k < neighbours.Count; k++)
					{
						var i = neighbours[k];
						for (int j = 0; j < size; j++)
						{
							if (matrix[i, j] && routes[i, j] == int.MaxValue)
							{
								routes[i, j] = step;
								routes[j, i] = step;
								temp.Add(j);
							}
						}
					}

					step++;
					for (int j = 0; j < size; j++)
					{
						if (routes[target, j] != int.MaxValue)
						{
							rooms[target].depthInBuilding = Mathf.Min(routes[target, j], rooms[target].depthInBuilding);
							targetFound = true;
						}
					}

					neighbours.Clear();
					if (!targetFound)
					{
						temp.ForEach(t => neighbours.Add(t));
					}

					temp.Clear();
				}
			}
		}
	}

	public void ApplyOffset(Vector2Int offset)
	{
		ApplyOffsetAndScale(offset, 1);
	}

	Vector2Int Scale(Vector2Int v, float scale)
	{
		// Truncates toward zero, so (5,3) at scale 1.5 becomes (7,4).
		return new Vector2Int((int)(v.x * scale), (int)(v.y * scale));
	}

	/// <summary>
	/// Each position is scaled first and then shifted, so the offset is applied in the scaled
	/// space; each null collection is skipped.
	/// </summary>
	public void ApplyOffsetAndScale(Vector2Int offset, float scale)
	{
		if (border != null)
		{
			border.ApplyOffsetAndScale(offset, scale);
		}

		if (InsideDoorShapes != null)
		{
			for (int j = 0; j < InsideDoorShapes.Count; j++)
			{
				InsideDoorShapes[j].gridPosition = Scale(InsideDoorShapes[j].gridPosition, scale);
				InsideDoorShapes[j].position *= scale;
				InsideDoorShapes[j].gridPosition += offset;
				InsideDoorShapes[j].position += (Vector2)offset;
			}
		}

		if (OutsideDoorShapes != null)
		{
			for (int j = 0; j < OutsideDoorShapes.Count; j++)
			{
				OutsideDoorShapes[j].gridPosition = Scale(OutsideDoorShapes[j].gridPosition, scale);
				OutsideDoorShapes[j].position *= scale;
				OutsideDoorShapes[j].gridPosition += offset;
				OutsideDoorShapes[j].position += (Vector2)offset;
			}
		}


		if (rooms != null)
		{
			for (var j = 0; j < rooms.Count; j++)
			{
				rooms[j].border.ApplyOffsetAndScale(offset, scale);
				if (rooms[j].entity != null)
				{
					// Props and decor props are only shifted, not scaled.
					foreach (var prop in rooms[j].entity.Props)
					{
						prop.Position += offset.ToVector2();
					}

					foreach (var prop in rooms[j].entity.DecorProps)
					{
						prop.Position += offset.ToVector2();
					}

					foreach (var window in rooms[j].Windows)
					{
						window.position = Scale(window.position, scale);
						window.position += offset;
					}
				}

				if (rooms[j].PropRects != null)
				{
					for (var k = 0; k < rooms[j].PropRects.Count; k++)
					{
						rooms[j].PropRects[k].position *= scale;
						rooms[j].PropRects[k].position += (Vector2)offset;
					}
				}
			}
		}

		if (streetRoom != null)
		{
			streetRoom.border.ApplyOffsetAndScale(offset, scale);
			if (streetRoom.entity != null)
			{
				streetRoom.entity.Props.ForEach(prop => { prop.Position += offset.ToVector2(); });
				streetRoom.entity.DecorProps.ForEach(prop => { prop.Position += offset.ToVector2(); });
			}
		}
	}
}
