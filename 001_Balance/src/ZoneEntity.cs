/*
 * Runtime side of a zone: it links itself to its ZoneShape and world and owns the zone's QTE
 * controller and anomaly scale. It also keeps lists of buildings and of lanterns, blockers,
 * entrances and other props. Room and prop views are lazy queries built from those lists, and
 * UpdateTime pushes the time into the props that can update.
 */
using System.Collections.Generic;
using UniLinq;
using UnityEngine;

public class ZoneEntity : IUpdatable
{
	public QTEController QteController { get; private set; }
	[SerializeField]
	private List<BuildingEntity> buildings = new List<BuildingEntity>();
	private List<PropsEntity> lanterns = new List<PropsEntity>();
	[SerializeField]
	private List<PropsEntity> blockers = new List<PropsEntity>();
	[SerializeField]
	private List<PropsEntity> entrances = new List<PropsEntity>();
	[SerializeField]
	private List<PropsEntity> other = new List<PropsEntity>();

	public ZoneShape Shape { get; private set; }
	public ArcticBaseEntity World { get; private set; }
	public Balance.ArcticTargetConfig ChoosenTargetBudget { get; set; }

	[SerializeField]
	public bool fuelWasSpecified;

	public ZoneEntity(ZoneShape shape, ArcticBaseEntity world)
	{
		this.Shape = shape;
		this.World = world;
		// Sets the back-link so the shape can reach its entity.
		shape.entity = this;
		QteController = new QTEController();
		// Uses the zone config's anomaly settings, or the ones from B.ABC when the config has
		// none.
		Anomaly = new AnomalyScale(Shape.config.AnomalySettings != null ? Shape.config.AnomalySettings : B.ABC.AnomalySettings);
	}

	public List<BuildingEntity> Buildings
	{
		get { return buildings; }
	}

	public List<PropsEntity> Lanterns
	{
		get
		{
			// Recreated if it is null, so callers always get a list.
			lanterns = lanterns ?? new List<PropsEntity>();
			return lanterns;
		}
	}

	public List<PropsEntity> Blockers
	{
		get { return blockers; }
	}

	public List<PropsEntity> Entrances
	{
		get { return entrances; }
	}

	public List<PropsEntity> OtherProps
	{
		get { return other; }
	}

	public IEnumerable<PropsEntity> AllProps
	{
		get
		{
			// Includes the props of the street rooms as well as the ordinary rooms.
			return AllRooms.SelectMany(room => room.Props).Concat(Lanterns).Concat(Blockers).Concat(OtherProps).Concat(Entrances);
		}
	}

	public IEnumerable<RoomEntity> Rooms
	{
		get
		{
			return buildings.SelectMany(building => building.Rooms);
		}
	}

	public IEnumerable<RoomEntity> StreetRooms
	{
		get
		{
			return buildings.Select(building => building.StreetRoom);
		}
	}

	public IEnumerable<RoomEntity> AllRooms
	{
		get { return Rooms.Concat(StreetRooms); }
	}

	public AnomalyScale Anomaly { get; private set; }

	/// <summary>
	/// Only blockers and entrances that implement RoomEntity.IUpdate and report IsUpdateable
	/// receive the time; all other props are skipped.
	/// </summary>
	public void UpdateTime(double time)
	{
		foreach (var e in Blockers.Concat(Entrances))
		{
			if (!(e is RoomEntity.IUpdate))
				continue;

			var update = e as RoomEntity.IUpdate;
			if (!update.IsUpdateable())
				continue;

			update.Update(time);
		}
	}
}
