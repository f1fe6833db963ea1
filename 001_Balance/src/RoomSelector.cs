/*
 * Room selectors that each take a set of rooms and return the subset meeting one condition: tag,
 * light, temperature range, distance to heroes, props present (optionally in a named state),
 * heroes doing listed tasks, or hero count. ComplexRoomSelector chains several selectors so each
 * one narrows the previous result. Most of them filter lazily, so the world is read when the
 * result is enumerated, not when GetRooms is called.
 */
using System;
using System.Collections.Generic;
using UniLinq;
using FullInspector;
using UnityEngine;

public class AllRooms : IRoomSelector
{
	public IEnumerable<RoomEntity> GetRooms (IEnumerable<RoomEntity> rooms)
	{
		return rooms;
	}
}

public class RoomTagSelector : IRoomSelector
{
	[SerializeField]
	private RoomTag[] tags;

	public IEnumerable<RoomEntity> GetRooms (IEnumerable<RoomEntity> rooms)
	{
		return rooms.FindAll(room => tags.Contains(room.Tag));
	}
}

public class RoomLightSelector : IRoomSelector
{
	[SerializeField]
	private bool isLight;
	public IEnumerable<RoomEntity> GetRooms (IEnumerable<RoomEntity> rooms)
	{
		return rooms.FindAll(room=>room.IsLightOn == isLight);
	}
}
public class RoomTemperatureSelector : IRoomSelector
{
	[SerializeField]
	private float minTemperature;
	[SerializeField]
	private float maxTemperature;
	public IEnumerable<RoomEntity> GetRooms (IEnumerable<RoomEntity> rooms)
	{
		// Both bounds are inclusive.
		return rooms.FindAll(room=>minTemperature <= room.Temperature && room.Temperature <= maxTemperature);
	}
}

public class RoomDistanceFromHeroes : IRoomSelector
{
	[SerializeField]
	private float minDistance;
	[SerializeField]
	private float maxDistance;
	[SerializeField]
	private ICharacterSelector selector;

	public IEnumerable<RoomEntity> GetRooms (IEnumerable<RoomEntity> rooms)
	{
		var heroes = selector.GetCharacters(R.game.world.squad.Heroes);
		return rooms.FindAll(room=>{
			// Every selected hero must be in range. If the selector returns no heroes, All is true
			// and every room passes.
			return heroes.All(hero=>{
				var worldPoint = room.Shape.border.CenterFloat * B.worldGeneration.ArcticBaseConfig.GridCellSize;
				var worldPos = new Vector3(worldPoint.x, 0, worldPoint.y);
				var dist = (hero.InstancePos - worldPos).sqrMagnitude;
				// Squared distances are compared, so no square root is needed. For example, min 2
				// and max 5 accept squared distances from 4 to 25.
				return minDistance * minDistance <= dist && dist <= maxDistance * maxDistance;
			});
		});
	}
}

public class RoomByPropsByStateSelector : IRoomSelector
{
	[SerializeField]
	private Balance.CommonProps[] props;
	[SerializeField]
	private bool byState;

	[SerializeField]
	[InspectorShowIf("byState")]
	private string state;

	public IEnumerable<RoomEntity> GetRooms (IEnumerable<RoomEntity> rooms)
	{
		foreach (var room in rooms)
		{
			var propss = room.Props.FindAll(prop => this.props.Contains(prop.Props));
			if(propss.Any())
			{
				if (byState)
				{
					// With byState, at least one of the matching props must be a StatePropEntity
					// whose current state name equals the configured string.
					if (propss.Any(prop => prop is StatePropEntity && (prop as StatePropEntity).CurrentState.Name == state))
					{
						yield return room;
					}
				}
				else
				{
					yield return room;
				}
			}
		}
	}
}

public class RoomWithHeroWithActiveTaskSelector : IRoomSelector
{
	[SerializeField]
	private Balance.Task[] tasks;

	[SerializeField]
	private ICharacterSelector selector;

	public IEnumerable<RoomEntity> GetRooms (IEnumerable<RoomEntity> rooms)
	{
		var heroes = selector.GetCharacters(R.game.world.squad.Heroes);
		// Rooms are yielded per hero, so the order follows the heroes, and a room holding two
		// qualifying heroes is returned twice.
		foreach (var hero in heroes)
		{
			if(hero.CurrentRoom != null && hero.ActiveTask != null && rooms.Contains(hero.CurrentRoom) && tasks.Contains(hero.ActiveTask.task))
			{
				yield return hero.CurrentRoom;
			}
		}
	}
}

public class RoomWithHeroesSelector : IRoomSelector
{
	[SerializeField]
	private Comparer comparer;

	[SerializeField]
	private int heroesInside;

	public IEnumerable<RoomEntity> GetRooms (IEnumerable<RoomEntity> rooms)
	{
		var heroes = R.game.world.squad.Heroes;
		return rooms.FindAll(room=>{
			// Counts heroes across the whole squad, with no character selector. For example,
			// GreaterOrEqual with 2 keeps rooms holding two or more heroes.
			var rHeroes = heroes.Count(hero=>hero.CurrentRoom == room);
			switch(comparer)
			{
			case Comparer.Equal:
				return rHeroes == heroesInside;
			case Comparer.Greater:
				return rHeroes > heroesInside;
			case Comparer.GreaterOrEqual:
				return rHeroes >= heroesInside;
			case Comparer.Less:
				return rHeroes < heroesInside;
			case Comparer.LessOrEqual:
				return rHeroes <= heroesInside;
			default:
				return false;
			}
		});
	}

	private enum Comparer
	{
		Less,
		Greater,
		Equal,
		LessOrEqual,
		GreaterOrEqual
	}
}

public class ComplexRoomSelector : IRoomSelector
{
	[SerializeField]
	private IRoomSelector[] selectors;

	public IEnumerable<RoomEntity> GetRooms (IEnumerable<RoomEntity> rooms)
	{
		// With no selectors, the input passes through unchanged.
		if(selectors == null || selectors.Length == 0)
			return rooms;
		var rms = selectors[0].GetRooms(rooms);
		for(int i = 1; i < selectors.Count(); i++)
		{
			rms = selectors[i].GetRooms(rms);
		}
		return rms;
	}
}
