/*
 * Selects a world position: either the fixed offset alone, a random free spot inside a selected
 * room, or a spot near or at a selected prop. PositionInRoom supplies shared helpers for resolving
 * rooms, sampling points, checking for overlap with props and a logged fallback to a room centre.
 * The subclasses retry random samples up to AttemptsCount times before using that fallback. Except
 * for the at-prop interaction-point case, results have positionOffset added.
 */
using System;
using System.Collections.Generic;
using UniLinq;
using FullInspector;
using UnityEngine;
using Random = System.Random;

public class SimplePositionSelector : IPositionSelector
{
	public override Vector3 GetPosition(Random rand, IEnumerable<RoomEntity> inRooms = null)
	{
		// The offset is returned as the absolute position.
		return positionOffset;
	}
}

public abstract class PositionInRoom : IPositionSelector
{
	[SerializeField]
	protected IRoomSelector roomSelector;

	[SerializeField]
	private bool customAttemptsCount;

	[SerializeField]
	[InspectorShowIf("customAttemptsCount")]
	private int attemptCounts;

	[SerializeField]
	protected Vector2 wallOffset = Vector2.one;

	[SerializeField]
	protected float freePlaceRadius = 0.35f;

	protected int AttemptsCount
	{
		get
		{
			// Without the custom flag, the count comes from the shared indoor config.
			return customAttemptsCount ? attemptCounts : B.ABC.IndoorConfig.AttempsCount;
		}
	}

	protected IEnumerable<RoomEntity> GetRooms(Random rand, IEnumerable<RoomEntity> inRooms = null)
	{
		// Explicitly passed rooms take priority over the current-zone flag.
		inRooms = inRooms ?? (currentZone
			? R.game.world.CurrentZone.Rooms
			: R.game.world.AllRooms);
		return roomSelector.GetRooms(inRooms);
	}

	protected Vector3 GetRandomWorldPosInRoom(RoomEntity room, Random rand)
	{
		Vector2 localPos = room.Shape.border.GetRandomPointIn(rand, wallOffset);
		var worldPos = B.ABC.ToWorld(localPos, 0f);
		return worldPos;
	}

	protected bool IsIntersectProps(Vector3 worldPos, IEnumerable<Collider> colliders)
	{
		// A sphere of freePlaceRadius around the point is tested against the given prop colliders;
		// any overlap means the spot is taken.
		var colls = Physics.OverlapSphere(worldPos, freePlaceRadius);
		bool fail = colls.IsIntersect(colliders);
		return fail;
	}

	protected Vector3 GetCenterOfRandomRoom(Random rand, IEnumerable<RoomEntity> inRooms = null)
	{
		LogModule<LogModuleConfigs.Global>.e("Impossible to find position for {0} with {1}! Center of some room returned.", this.ToString(), roomSelector.ToString());
		// Rooms default to the current zone. If choosing from the given rooms yields null, a
		// current-zone room is chosen instead.
		var rooms = inRooms ?? R.game.world.CurrentZone.Rooms;
		var room = rooms.RandomChoice(rand) ?? R.game.world.CurrentZone.Rooms.RandomChoice(rand);
		var worldPos = room.Shape.border.CenterFloat;
		// The centre is not checked against props.
		return B.ABC.ToWorld(worldPos, 0f) + positionOffset;
	}
}

public class PositionInRoomSelector : PositionInRoom
{
	public override Vector3 GetPosition(Random rand, IEnumerable<RoomEntity> inRooms = null)
	{
		foreach(var room in GetRooms(rand, inRooms))
		{
			var pos = GetRandomPosition(room, rand);
			if(pos != null)
				return pos.Value + positionOffset;
		}

		return GetCenterOfRandomRoom(rand, inRooms);
	}

	private Vector3? GetRandomPosition(RoomEntity room, Random rand)
	{
		// Only bounds that are Colliders are kept. The query is lazy and is re-read on each
		// attempt.
		var colliders = room.Props.Select(props => props.Instance.Bounds).OfType<Collider>();

		Vector3? pos;
		int counts = AttemptsCount;
		do
		{
			pos = GetRandomWorldPosInRoom(room, rand);
			if(!IsIntersectProps(pos.Value, colliders))
				break;
		}
		while(--counts > 0);

		// Success breaks before the decrement, leaving counts at 1 or more. For example, with 3
		// attempts: fail, fail, fail runs counts 2, 1, 0 and returns null. With AttemptsCount 0 or
		// less, one sample is taken and returned unchecked.
		return counts == 0 ? null : pos;
	}
}

public class PositionNearPropSelector : PositionInRoom
{
	[SerializeField]
	private ITaskHolderSelector propSelector;

	[SerializeField]
	private bool inInteractionPoint;


	[InspectorHideIf("inInteractionPoint")]
	[SerializeField]
	private Range<float> distance;

	public override Vector3 GetPosition(Random rand, IEnumerable<RoomEntity> inRooms = null)
	{
		inRooms = inRooms ?? (currentZone
			? R.game.world.CurrentZone.Rooms
			: R.game.world.AllRooms);
		var rooms = roomSelector.GetRooms(inRooms);
		// No matching room skips straight to the centre fallback.
		if(!rooms.Any())
			return GetCenterOfRandomRoom(rand, inRooms);

		var props = rooms
					.SelectMany(room => room.Props)
					.Select(prop => (ITaskHolder)prop);

		props = propSelector.GetTaskHolders(props);

		foreach(var holder in props)
		{
			if(inInteractionPoint)
			{
				// Holders that are not props are skipped here. The first prop returns one of its
				// interaction points at random.
				if(holder is PropsEntity)
					return (holder as PropsEntity).Instance.GetAllInteractionPoints().RandomChoice(rand).transform.position + positionOffset;
			}
			else 
			{
				var res = CalculatePositionNearProps(holder, rand);
				if(res != null)
					return res.Value + positionOffset;
			}
		}

		return GetCenterOfRandomRoom(rand, inRooms);
	}

	private Vector3? CalculatePositionNearProps(ITaskHolder holder, Random rand)
	{
		Vector3? pos;
		var count = AttemptsCount;
		do
		{
			// The angle is uniform over a full turn and the radius is linear in [min, max]. For
			// example, min 1, max 3 and a draw of 0.5 give a point 2 units away.
			float ang = rand.NextFloat() * 2 * Mathf.PI;
			var pushVector = new Vector3(Mathf.Cos(ang), 0, Mathf.Sin(ang)); 
			pos = holder.InstancePos 
					+ pushVector * (distance.min + (distance.max - distance.min) * rand.NextFloat());
			var room = holder.room;
			// The holder's own prop is excluded, so its collider does not reject every nearby
			// point.
			var colliders = room.Props.Except(Enumerable.Repeat((PropsEntity)holder, 1))
							.Select(p => p.Instance.Bounds)
							.OfType<Collider>();
			// The point must still lie in the holder's room and clear other props; counting then
			// works as in GetRandomPosition.
			if (R.game.world.GetRoomByPoint(pos.Value) == room && !IsIntersectProps(pos.Value, colliders))
				break;
		}
		while(--count > 0);

		return count == 0 ? null : pos;
	}
}
