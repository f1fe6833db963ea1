/*
 * Picks a world position just outside a building, either beside a random outside door or on its
 * outer border grown by a fixed offset. The base class turns the grid point into world space and
 * returns null on failure. The two subclasses choose which building to try, one by room selector
 * and one by index, and both log and fall back to a random building.
 */
using System;
using System.Collections.Generic;
using UniLinq;
using FullInspector;
using UnityEngine;
using Random = System.Random;

public abstract class PositionNearBuilding : IPositionSelector
{
	[SerializeField]
	protected bool nearDoor;
	/// <summary>
	/// Fixed at -1 and used twice: as the Extrude amount for the border, and as the distance along
	/// the wall normal beside doors.
	/// </summary>
	private int offset = -1;

	protected Vector3? GetPositionNearBuilding(BuildingShape shape, Random rand)
	{
		var pos = !nearDoor ? GetPositionNearWall(shape, rand)
						: GetPositionNearDoor(shape, rand);
		var worldPos = new Vector3(pos.x, 0, pos.y) * B.worldGeneration.ArcticBaseConfig.GridCellSize;
		// A point of exactly Vector2.zero counts as "no position", so callers move on to another
		// building.
		return pos == Vector2.zero? null : (Vector3?)(worldPos + positionOffset);
	}

	private Vector2 GetPositionNearDoor(BuildingShape building, Random rand)
	{
		var door = building.entity.OutsideDoors.ToList().RandomChoice(rand);
		var line = building.border.FindLineByPoint(door.Position);
		if (line == null)
			return Vector2.zero;

		var lin = line.Value;
		var dir = (lin.end.ToVector2() - lin.start.ToVector2()).normalized;
		// (dir.y, -dir.x) is the wall direction turned a quarter turn, so a random point on the
		// door's wall is shifted sideways off it.
		return (lin.GetRandomPointOnLine(rand) + new Vector2(dir.y, -dir.x) * offset);
	}

	private Vector2 GetPositionNearWall(BuildingShape building, Random rand)
	{
		var gs = new GridShape(building.border);
		gs.Extrude(offset);
		return gs.GetRandomPointOn(rand);
	}
}

public class PositionNearBuildingByRoomSelector : PositionNearBuilding
{
	[SerializeField]
	private IRoomSelector selector;

	public override Vector3 GetPosition(Random rand, IEnumerable<RoomEntity> inRooms = null)
	{
		var buildings = !currentZone ? R.game.world.Buildings : R.game.world.CurrentZone.Buildings;
		int rnd = rand.Next(buildings.Count);
		// Starting at a random index and wrapping modulo Count visits each building once. For
		// example, with 4 buildings and rnd 2 the order is 2, 3, 0, 1.
		for (int i = 0; i < buildings.Count; i++) {
			var b = buildings[(rnd + i) % buildings.Count];
			if (selector.GetRooms(b.Rooms).Any()) {
				var pos = GetPositionNearBuilding(b.Shape, rand);
				if (pos != null) {
					return pos.Value;
				}
			}
		}
		LogModule<LogModuleConfigs.Global>.e("No suitable buildings found for {0} with selector {1}! Random building returned.", this.ToString(), selector.ToString());
		return GetPositionNearBuilding(buildings.RandomChoice(rand).Shape, rand).Value;
	}
}

public class PositionNearBuildingSelector : PositionNearBuilding
{
	[SerializeField]
	private int index;
	public override Vector3 GetPosition(Random rand, IEnumerable<RoomEntity> inRooms = null)
	{
		var buildings = (!currentZone ? R.game.world.shape.zones.First() : R.game.world.CurrentZone.Shape).buildings;
		// An index past the end gives null here, which leads to the logged fallback below.
		var build = buildings.ElementAtOrDefault(index);
		if (build != null) {
			var pos = GetPositionNearBuilding(build, rand);
			if (pos != null) {
				return pos.Value;
			}
		}
		LogModule<LogModuleConfigs.Global>.e("No suitable buildings found for {0} with index {1}! Random building returned.", this.ToString(), index.ToString());
		return GetPositionNearBuilding(buildings.RandomChoice(rand), rand).Value;
	}
}
