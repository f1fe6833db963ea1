/*
 * Models a generated arctic base as zones of buildings and rooms, and drives its per-tick
 * simulation. ArcticBaseEntity keeps the zone list and flattens it into queries over props, rooms,
 * buildings and QTE history. SetCurrentZone switches the active zone and toggles inspection
 * objects. It also shifts every zone's geometry, the dungeon transform and the squad so the chosen
 * zone is centred, and applies that zone's starting fuel once. Each UpdateTime call advances the
 * current zone's anomaly, places squad characters into rooms building by building, then updates
 * buildings, zones and registered extra updatables in that order. BuildingEntity owns its rooms,
 * answers door and window queries from room props, and spreads heat and freeze values between
 * rooms before they update.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using DungeonArchitect;
using FullInspector;

using Balance;

/// <summary>
/// Most collection properties re-walk ZoneEntities on every access, so they reflect later changes
/// but cost a full traversal each time.
/// </summary>
public class ArcticBaseEntity : IDungeonModel, IUpdatable {

	public ArcticBaseEntity.GenerationConfiguration 	GenerationConfig = new GenerationConfiguration();

	public bool isEasyMode;
	
	public bool isCurrentZoneFinal;

	public bool isCurrentZoneAlienShip;

	public ArcticBaseShape 						shape

	   = new ArcticBaseShape();

	/// <summary>
	/// The backing value for Temperature. The getter returns 100 instead whenever
	/// R.game.world.isCurrentZoneAlienShip is set.
	/// </summary>
	[SerializeField]
	float										temperature;

	public RandomController						randomController;

	public float								CameraRotationAngle										{ get; set; }

	public List<ZoneEntity>						ZoneEntities

    	=>  zoneEntities;

	[SerializeField]
	List<ZoneEntity> 							zoneEntities	

		= new List<ZoneEntity>();

	public ZoneEntity							CurrentZone												{ get; private set; }

    /// <summary>
    /// Concatenates each zone's QTE controller history in zone-list order.
    /// </summary>
    public IEnumerable<Balance.QTE>				QTEHistory

		=>	ZoneEntities.Select(zone => zone.QteController)

			.SelectMany(controller => controller.History);

	public IEnumerable<PropsEntity>				AllLanterns

		=>	ZoneEntities.SelectMany(zone => zone.Lanterns);

	public IEnumerable<PropsEntity>				AllBlockers

    	=>  ZoneEntities.SelectMany(zone => zone.Blockers);

	public IEnumerable<PropsEntity>				AllEntrances

		=>  ZoneEntities.SelectMany(zone => zone.Entrances);

	IEnumerable<BuildingEntity>					buildings

		=> ZoneEntities.SelectMany(zone => zone.Buildings);

	/// <summary>
	/// ToList builds a new list on each call, so adding to the result does not add a building to
	/// any zone.
	/// </summary>
	public List<BuildingEntity>					Buildings

		=> buildings.ToList();

	public IEnumerable<PropsEntity>				AllProps 

		=> ZoneEntities.SelectMany(zone => zone.AllProps);

	/// <summary>
	/// The as cast yields null for props that do not implement ITaskHolder, so the sequence can
	/// contain nulls.
	/// </summary>
	public IEnumerable<ITaskHolder>				AllPropsAsHolders

    	=>  AllProps.Select(props => props as ITaskHolder);

	public IEnumerable<RoomEntity>				AllRooms

		=> ZoneEntities.SelectMany(zone => zone.AllRooms);

	public IEnumerable<RoomEntity>				AvailableRooms

    	=> AllRooms.Where(room => room.IsAvailable);

	public IEnumerable<RoomEntity>				InRooms

		=> ZoneEntities.SelectMany(zone => zone.Rooms);

	public IEnumerable<RoomEntity>				OutRooms

		=> ZoneEntities.SelectMany(zone => zone.StreetRooms);

	/// <summary>
	/// When a predicate is given it is tested on the prop's Instance before the membership check.
	/// </summary>
	public IEnumerable<PropsEntity> 			FindPropsEntities (IEnumerable<CommonProps> props, Func<IProps, bool> predicate = null)

		=>	predicate == null ?
				AllProps.Where(p => props.Contains(p.Props))

			:	AllProps.Where(p => predicate(p.Instance) && props.Contains(p.Props));

	public System.Random 						Random													{ get; private set; }

	public Squad 								squad													{ get; private set; }

	public IStory 								Story													=> R.game.story;

	public List<ICustomEntity>					CustomEntities											{ get; private set; }

	public float								Temperature {

		get => (R.game.world.isCurrentZoneAlienShip) ? 100 : temperature;

		set => temperature = value;
	}

	[NotSerialized]
	List<IUpdatable> 							OtherUpdatableItems 

		= new List<IUpdatable>();

	/// <summary>
	/// Requires CurrentZone to be set.
	/// </summary>
	public bool 								IsInTutorial											

		=> B.ABC.Tutorial.Zones.Zones.Contains(CurrentZone.Shape.config);

	public IEnumerable<CharacterEntity>			Npcs													=> npcs;

	[SerializeField]
	List<CharacterEntity> 						npcs													= new List<CharacterEntity>();

	/// <summary>
	/// Uses the first building of the first zone, so at least one zone with one building must
	/// exist.
	/// </summary>
	public Vector2 								CenterPosition											=> (Vector2) ZoneEntities[0].Buildings[0].Shape.border.CenterInt;
	

	[NotSerialized]
    public World								Instance												{ get; private set; }

	/// <summary>
	/// Converts the world point to grid cells with B.ABC.ToGrid and searches indoor rooms first.
	/// Street rooms are tried only when insideOnly is false. SingleOrDefault throws if two rooms of
	/// one group contain the point.
	/// </summary>
	public RoomEntity							GetRoomByPoint (Vector3 inWorld, bool insideOnly = false) {

		Func<RoomEntity, bool> predicate = room
			=>	room.Shape.border.ContainsPoint(B.ABC.ToGrid(inWorld));

		return		InRooms		.SingleOrDefault(predicate) 
				??	(insideOnly ?
						null
					:
						OutRooms.SingleOrDefault(predicate));
	}

	/// <summary>
	/// Coroutine: FakeVisit fills oldState with GameObjects and their active flags. After one
	/// yielded frame, each recorded object is set back to its stored flag.
	/// </summary>
	public IEnumerator							VisitZone (ZoneEntity zone) {

		var oldState = new Dictionary<GameObject, bool>();

		zone.Rooms.ForEach(r => r.FakeVisit(oldState));
		yield return null;
		oldState.ForEach(os => os.Key.SetActive(os.Value));
	}

	/// <summary>
	/// Only Random is set here; squad, CustomEntities and randomController stay null and gridScale
	/// stays zero.
	/// </summary>
	public ArcticBaseEntity () {

		Random = new System.Random();
	}

	public ArcticBaseEntity (ArcticBaseConfig config, Squad squad) {

        int seed = (int)config.Seed;

        // A seed of zero means pick one at random; UnityEngine.Random.value of 0.5 gives roughly
        // 1.07 billion.
        if (seed == 0) {

            seed = (int)
				(UnityEngine.Random.value * int.MaxValue);
		}

        Random = new System.Random(seed);

		var rs = config.RandomSettings;
		// Both generators share the seed, so a fixed non-zero config seed reproduces the same
		// sequences.
		randomController = new RandomController(rs, seed);

		this.squad = squad;

		Temperature = config.Temperature.EnvironmentTemperature;

		// UpdateTime divides world x and z by this to get grid coordinates.
		gridScale = Vector3.one * config.GridCellSize;

		CustomEntities = new List<ICustomEntity>();
	}

	/// <summary>
	/// The anomaly of CurrentZone is updated first, so a current zone must be set before ticking.
	/// </summary>
	void IUpdatable.UpdateTime (double time) {

		(CurrentZone.Anomaly as IUpdatable).UpdateTime(time);

		// A copy, so removing placed characters below leaves the squad's own list untouched.
		var characters = new List<CharacterEntity>(squad.Characters);
		var curChars = new List<CharacterEntity>();

		foreach (var building in buildings) {
			
			curChars.Clear();

			foreach (var c in characters) {

				// Characters without an Instance are never placed and end the tick with
				// CurrentRoom null.
				if (c.Instance == null)
					continue;

				var q = c.Instance.transform.position;
				// For example, position (10, 0, 6) with gridScale (2, 1, 2) gives grid point (5,
				// 3).
				var curPos = new Vector2(q.x / gridScale.x, q.z / gridScale.z);

				// A character inside a building's bounds but in no room gets CurrentRoom null from
				// Find, yet still counts as placed.
				if (building.Shape.border.GetBounds().Contains(curPos)) {

					c.CurrentRoom = building.Rooms.Find(
						room => room.Shape.border.ContainsPoint(curPos)
					);
					curChars.Add(c);
				}
			}

			// Placed characters are removed so later buildings cannot claim them.
			foreach (var c in curChars) {

				characters.Remove(c);
			}

			building.Update(time);
		}

		foreach (var c in characters) {

			c.CurrentRoom = null;
		}

		foreach (var zone in zoneEntities) {
			zone.UpdateTime(time);
		}

		foreach (var ui in OtherUpdatableItems) {
			ui.UpdateTime(time);
		}
	}

	/// <summary>
	/// Sets the building and room back-references. Find matches the zone by reference and returns
	/// null if it is not in ZoneEntities.
	/// </summary>
	public void 								AddBuilding (BuildingEntity building, ZoneEntity zone) {
		building.ArcticBase = this;

		foreach (var room in building.Rooms) {
			room.Building = building;
		}

		ZoneEntities.Find(z => zone == z).Buildings.Add(building);
	}

	public void 								AddUpdatableItem (IUpdatable updatable) {
		OtherUpdatableItems.Add(updatable);
	}

	public void 								SetCurrentZone (ZoneEntity zone) {

		// Rooms of the zone being left become unavailable; re-selecting the same zone leaves them
		// as they are.
		if (CurrentZone != null && CurrentZone != zone) {
			foreach (var room in CurrentZone.Rooms) {
				room.IsAvailable = false;
			}
		}

		CurrentZone = zone;

		// Requires the zone's ChoosenTargetBudget to be non-null for the log line.
		L.i("Zone {0} started with quest {1}", CurrentZone.Shape.config.name, CurrentZone.ChoosenTargetBudget.name);

		foreach (var zone2 in shape.zones) {
			zone2.Inspection		.SetActive(zone2.entity == CurrentZone);
			zone2.hiddenZoneInspection.SetActive(zone2.entity != CurrentZone);
		}

		SetCurrentZoneShape(zone.Shape);

        SetCurrentZoneStartFuel();
	}

    /// <summary>
    /// Sets StartFuel on every FuelEntity whose Props matches a configured item. It returns early
    /// if any config level is null.
    /// </summary>
    void SetCurrentZoneStartFuel() {

        if (CurrentZone == null)
            return;

        if (CurrentZone.Shape.config.FuelConfig == null)
            return;

        if (CurrentZone.Shape.config.FuelConfig.items == null)
            return;

        if (CurrentZone.fuelWasSpecified)
            return;

        // The flag is set before assigning, so each zone receives its starting fuel at most once.
        CurrentZone.fuelWasSpecified = true;

        foreach (var f in CurrentZone.Shape.config.FuelConfig.items) {
            var props = f;
            var points = CurrentZone.AllProps
                .OfType<FuelEntity>()
                .Where(p => p.Props == props.prop);

            points.ForEach(p => p.StartFuel = props.fuel);
        }
    }

	/// <summary>
	/// On the last zone the index is past the end, so check HasNextZone first.
	/// </summary>
	public void 								SetNextZone() {

		int curIndex = shape.zones.IndexOf(CurrentZone.Shape);

		SetCurrentZone(shape.zones[curIndex + 1].entity);
	}

	/// <summary>
	/// With three zones, index 1 gives 2 &lt; 3, true; index 2 gives 3 &lt; 3, false.
	/// </summary>
	public bool									HasNextZone() {

		int curIndex = shape.zones.IndexOf(CurrentZone.Shape);

		return curIndex + 1 < shape.zones.Count;
	}

	public string 								PrintInfo () {

		var result = "[WorldEntity] ";
		result += "Building count : " + buildings.Count();

		foreach (var building in buildings) {

			result += "\n" + building.PrintInfo();
		}

		return result;
	}

	public void 								SyncState () {

		foreach (var c in squad.Heroes) {
			c.ArcticBase = this;
		}

		foreach (var building in buildings) {
			building.SyncState();
		}
	}

	/// <summary>
	/// Only shape and the zone list are reset; CurrentZone, npcs and squad keep their values.
	/// </summary>
	public void 								ResetModel () {

		shape = new ArcticBaseShape();
		ZoneEntities.Clear();
	}

	public DungeonToolData 						ToolData												{ get; set; }

	public virtual DungeonToolData 				CreateToolDataInstance ()

		=> ScriptableObject.CreateInstance<DungeonToolData>();

	[SerializeField]
	Vector3 									gridScale;

	/// <summary>
	/// The offset is the negated zone centre, moving that centre to the grid origin. For centre (8,
	/// -3) the offset is (-8, 3); with a cell size of 4 the world shift is (-32, 0, 12).
	/// </summary>
	void 										SetCurrentZoneShape (ZoneShape zone) {

		var offset = - zone.shape.border.CenterInt;

        // Lane points are rewritten in place by index, in every zone and not just the current one.
        foreach (var entity in zoneEntities) {
            foreach (var lane in entity.Shape.Lanes) {
                for (int i = 0; i < lane.Count; i++)
                    lane[i] += offset;
            }
        }

		shape.shape.ApplyOffset(offset);

		foreach (var z in shape.zones) {

			z.shape.ApplyOffset(offset);
			foreach (var b in z.buildings) {
				b.ApplyOffset(offset);
			}
		}
		// Called after all offsets so the base rectangle is rebuilt from the shifted shapes.
		shape.ResetBaseRect();

        foreach (var p in AllBlockers.Concat(AllEntrances)) {
            p.Position 	+= offset.ToVector2();
        }

		var wOffset = new Vector3(offset.x, 0, offset.y) * B.ABC.GridCellSize;
		R.game.Dungeon.gameObject.transform.position += wOffset;

		// Every squad character needs an Instance here; each is teleported from its InstancePos by
		// the world shift.
		foreach (var ch in squad.Characters) {
			ch.Instance.TeleportTo(ch.InstancePos + wOffset, true);
		}
	}





	/// <summary>
	/// Holds generation switches; DisableSnowGround is its only field.
	/// </summary>
	public class GenerationConfiguration {

		public bool DisableSnowGround;

		public GenerationConfiguration () { }
	}	
}

/// <summary>
/// A building groups rooms that share temperature exchange and door queries; the base sets
/// ArcticBase when AddBuilding is called.
/// </summary>
public class BuildingEntity {

	public string 							Name {

        get; set;
	}

	public BuildingShape 					Shape {
        get; set;
    }

	public ArcticBaseEntity 				ArcticBase {

        get; set;
	}

	public RoomEntity 						StreetRoom {

        get; set;
    }

	public List<RoomEntity> 				Rooms {

        get; private set;
    }

	public BuildingTemplateBudget			CustomBudget {
        get; set;
	}

	/// <summary>
	/// Doors whose roomB is null connect to only one room, so they count as outside doors.
	/// </summary>
	public IEnumerable<DoorEntity>			OutsideDoors {

		get {

			var doors = Rooms.SelectMany(r => 
				r.Props.FindAll(prop =>
					prop.Props is DoorProps &&
					(prop as DoorEntity).Shape.roomB == null
				)
			);

			foreach (var door in doors) {

				yield return door as DoorEntity;
			}
		}
	}

	public IEnumerable<DoorEntity>			AllDoors {

		get {

			var doors = Rooms.SelectMany(r => 
				r.Props.FindAll(prop =>
					prop.Props is DoorProps
				)
			);

			foreach (var door in doors) {

				yield return door as DoorEntity;
			}
		}
	}

	public IEnumerable<PropsEntity>			Windows {
		get {
			return Rooms.SelectMany(r => 
				r.Props.FindAll(prop =>
					prop.Props is WindowProps
				)
			);
		}
	}

	/// <summary>
	/// Yields nothing for rooms of other buildings, and matches doors on either side by room shape.
	/// </summary>
	public IEnumerable<DoorEntity>			GetDoorsForRoom (RoomEntity room) {

		if (Rooms.Contains(room)) {

			foreach (var door in AllDoors) {

				if (door.Shape.roomA == room.Shape || door.Shape.roomB == room.Shape)
					yield return door;
			}
		}
	}

	public							BuildingEntity () {
		
		Rooms = new List<RoomEntity>();
	}

	public void 					SyncState () {

		foreach (var room in Rooms) {
			room.SyncState();
		}
	}

	/// <summary>
	/// Temperatures are spread before rooms update, so each room reads this tick's received values.
	/// </summary>
	public void 					Update (double time) {

		NormalizeTemperature();

		foreach (var room in Rooms) {
			room.Update(time);
		}
	}

	/// <summary>
	/// Received values restart at zero, so received heat is never negative and received freeze
	/// never positive. A room never receives its own values. Example: A has heat 5, B has freeze
	/// -3, C has neither. A receives freeze -3, B receives heat 5, and C receives heat 5 and freeze
	/// -3.
	/// </summary>
	public void NormalizeTemperature() {
		foreach (var room in Rooms) {
			room.HeatRecieveTemperature = 0;
			room.FreezeRecieveTemperature = 0;
		}
		foreach (var room in Rooms) {
			var h = room.HeatTemperature;
			var f = room.FreezeTemperature;

			if (h != 0 || f != 0) {

				foreach (var r in Rooms) {
					if (room == r)
						continue;
					r.HeatRecieveTemperature = Mathf.Max(r.HeatRecieveTemperature, h);
					r.FreezeRecieveTemperature = Mathf.Min(r.FreezeRecieveTemperature, f);
				}
			}
		}
	}

	public string					PrintInfo () {

		var result = "\n[Building] ";

		result += Name;
		result += "\nRooms " + Rooms.Count;

		foreach (var room in Rooms) {
			result += "\n\t" + room.PrintInfo();
		}

		result += "\n";

		return result;
	}

	/// <summary>
	/// Returns the neighbour coefficient when the two rooms share a connection in either direction,
	/// otherwise the in-building coefficient.
	/// </summary>
	float									GetTemperatureTransferMultiplier(RoomEntity r1, RoomEntity r2) {

		 foreach (var c in Shape.roomConections) {
			 if ((c.roomA == r1.Shape && c.roomB == r2.Shape) || (c.roomA == r2.Shape && c.roomB == r1.Shape)) {
				return B.worldGeneration.ArcticBaseConfig.Temperature.PassHeatNeighborCoeff;
			 }
		 }
		 return B.worldGeneration.ArcticBaseConfig.Temperature.PassHeatInBuildingCoeff;
	}
}
