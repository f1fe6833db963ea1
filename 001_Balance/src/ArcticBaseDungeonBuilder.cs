/*
 * Turns the generated arctic base model into named Dungeon Architect markers with world
 * transforms, which the theme later replaces with objects. These markers cover building and room
 * walls, floors and roofs, zone fences, lanes, lanterns, props, characters and open snow.
 * BuildDungeon picks or restores the seed and zone index, wires the shape and gameplay generators,
 * and starts generation as a coroutine. A second coroutine watches it and reloads the "world"
 * scene when generation reports failure. EmitMarkers then walks the model in a fixed order, and
 * the floors dictionary records which cells earlier passes claimed so that later passes skip them
 * or regroup them.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DungeonArchitect;
using Balance;

/// <summary>
/// Grid cells map to world space by multiplying by GridToMeshScale; tile markers are centred by
/// adding half a cell first, so cell (3,4) with cell size 2 lands at (7, 0, 9).
/// </summary>
public class ArcticBaseDungeonBuilder : DungeonBuilder
{
	/// <summary>
	/// Marker names the theme matches; the PREDEFINED ones are used as prefixes, and several wall
	/// and ground names may get a tag appended by GetMarkerForTag.
	/// </summary>
	public const string GROUND                 = "Ground";
	public const string GROUND_AROUND_BUILDING = "GroundAroundBuilding";
	public const string GROUND_STREET          = "GroundStreet";
	public const string ROOF                   = "Roof";
	public const string ROOF_SNOW              = "RoofSnow";
	public const string SNOW_GROUND            = "Snow ground";
	public const string SNOW_CORNER            = "SnowCorner";
	public const string ZONE_BORDER            = "ZoneBorder";
	public const string CHARACTER_POSITION     = "CharacterPosition";
	public const string NO_MARKER              = "No markers";
	public const string OUTSIDE_WALL_CORNER    = "OutsideWallCorner";
	public const string OUTSIDE_WALL           = "OutsideWall";
	public const string OUTSIDE_WALL_DECOR     = "OutsideWallDeco";
	public const string OUTSIDE_DOOR           = "OutsideDoor";
	public const string OUTSIDE_WINDOW         = "CustomOutWin";
	public const string INSIDE_WALL            = "Wall";
	public const string INSIDE_WALL_DECOR      = "WallDeco";
	public const string INSIDE_DOOR            = "Door";
	public const string INSIDE_WINDOW          = "CustomInWin";
	public const string PREDEFINED_OBJECT      = "PredefinedObject";
	public const string PREDEFINED_SCENE       = "PredefinedScene";

	/// <summary>
	/// Cells already claimed and their kind; a cell keeps the type of the first pass that claims
	/// it, and BuildSnowGround reads it to decide whether and where snow goes.
	/// </summary>
	private Dictionary<Vector2Int, FloorType> floors      = new Dictionary<Vector2Int, FloorType>();
	/// <summary>
	/// Unit border segments, keyed by cell and by whether the segment lies on an X grid line, that
	/// must get no fence: door gaps and segments already fenced.
	/// </summary>
	private HashSet<KeyValuePair<Vector2Int, bool>> zonesBorders = new HashSet<KeyValuePair<Vector2Int, bool>>();

	/// <summary>
	/// One collider holder per zone, added by BuildZoneBorders.
	/// </summary>
	private List<GameObject> zoneBorderColliders = new List<GameObject>();

   	private ArcticBaseConfig config;
	private ArcticBaseEntity world;
	private ShapeGenerator shapeGen;

	/// <summary>
	/// Static, so the count survives the scene reload that ReloadWhenFail triggers and keeps
	/// growing across restarts.
	/// </summary>
	private static int restartCount = 0;

	/// <summary>
	/// Falls back to 1 without a config, so grid units then equal world units.
	/// </summary>
	private float GridToMeshScale
	{
		get { return config != null? config.GridCellSize:1f; }
	}

	/// <summary>
	/// Row-major id: with GridCount 100, cell (3,7) gives 307. The inputs are not range-checked.
	/// </summary>
	private int GetGridId(int i, int j)
	{
		return i * config.GridCount + j;
	}

	/// <summary>
	/// Runs the base build, keeps typed references, restarts GenerationGraph, then creates the
	/// shape generator and gives it a gameplay generator sharing the same world, config and graph.
	/// Build depends on world, config and shapeGen set here.
	/// </summary>
	public void SetEntityConfig(IDungeonConfig config, IDungeonModel model)
	{
		base.BuildDungeon(config, model);
		world = model as ArcticBaseEntity;
		this.config = config as ArcticBaseConfig;
		GenerationGraph.Start();

		shapeGen = new ShapeGenerator(world, this.config);
		shapeGen.gameplayGenerator = new GameplayGenerator(world, this.config, GenerationGraph.Instance, shapeGen);
	}

	/// <summary>
	/// After the theme has spawned the markers' objects, of a new world or a loaded one: the
	/// inspection hierarchy over them, then the characters.
	/// </summary>
	public void BuildInspectionAndCharacters()
	{
		shapeGen.BuildInspection(shapeGen.gameplayGenerator);
		shapeGen.gameplayGenerator.CreateCharacters();
	}

	public override void BuildDungeon(IDungeonConfig config, IDungeonModel model)
    {
    	GenLog.Init();

		// A loaded dungeon keeps the seed already in R.Seed and its zone index; only a new one
		// takes the seed from config.
		uint seed = R.Seed;
		this.config = config as ArcticBaseConfig;
		if (!R.game.Dungeon.wasLoaded)
		{
			seed = config.Seed;
			var commonZoneCount = (uint)this.config.GetCommonZoneCount();
			// Seed 0 means a random one below about 2^31. For a Common zone it is rounded down to
			// a multiple of the zone count and the chosen index added, so seed % count returns
			// that index: with 5 zones, 1234 becomes 1230, plus index 3 gives 1233, and 1233 % 5
			// is 3.
			if (seed == 0)
			{
				seed = (uint)(2147483648u * UnityEngine.Random.value);
				if (this.config.SelectedZone.type == ZoneListType.Common) // only for Common
				{
					seed -= seed % commonZoneCount;
					seed += (uint)this.config.ChooseCommonZoneIndex(new System.Random((int)seed));
				}
			}
			// The zone index is derived from the seed, so the same seed reproduces the same zone.
			this.config.SelectedZone.index = (int)(seed % commonZoneCount);
			R.Seed = seed;
		}

		
		LogModule<LogModuleConfigs.Global>.i("Current seed {0}; base {1}", seed, this.config.SelectedZone.index);
		// Wiring happens after R.Seed is final, since Build logs it and the lantern passes seed
		// their Random from it.
		SetEntityConfig(config, model);

		Build();
	}

	public void Build()
	{
		LoadingScreen.UpdateProgress(0);
        // The Random comes from GenerationGraph, restarted in SetEntityConfig, rather than
        // directly from R.Seed.
        var rand = new System.Random(GenerationGraph.Instance.GetNextUniformInt());
        GenLog.Event("Generation started SEED: {0}", R.Seed);
        var zoneList = config.GetZoneList();
        world.GenerationConfig.DisableSnowGround = zoneList.DisableSnowGround;

        // generateCoroutine stays non-null while generation runs; ReloadWhenFail polls it and
        // stops once GenerateRoutine clears it.
        generateCoroutine = StartCoroutine(GenerateRoutine(zoneList, rand));
        StartCoroutine(ReloadWhenFail());
	}

	private IEnumerator GenerateRoutine(ZoneList zoneList, System.Random rand)
	{
        yield return shapeGen.Generate(zoneList, rand, GenerationGraph.Instance);
		// Cleared only after shapeGen.Generate finishes, which ends the watcher loop.
		generateCoroutine = null;
 	}

 	private IEnumerator ReloadWhenFail()
 	{
		// Checked once per frame; a failure reported through GenLog reloads the "world" scene,
		// dropping this run's state except static fields such as restartCount.
		while (generateCoroutine != null)
		{
			if (GenLog.IsFailed())
			{
				restartCount++;
				GenLog.Event("GENERATION RESTARTED in " + restartCount + " time!");
				LogModule<LogModuleConfigs.Global>.e("GENERATION RESTARTED in " + restartCount + " time!");
				LoadingScreen.Instance.SetProgress(0f);
				UnityEngine.SceneManagement.SceneManager.LoadScene("world");
			}
			yield return null;
		}
 	}

	public override void EmitMarkers()
	{
		base.EmitMarkers();
		EmitMarkersEntity();
	}

	private void EmitMarkersBase()
	{
        foreach (var prop in world.AllBlockers.Concat(world.AllEntrances))
        {
			EmitMarkersProps(prop);
		}
	}

	/// <summary>
	/// Order matters because of floors: building floors and the ground around buildings claim cells
	/// first, then each zone's door surroundings and lanes take only free cells, and
	/// BuildSnowGround runs last so it sees every claim. Blockers, entrances and characters do not
	/// touch floors.
	/// </summary>
	private void EmitMarkersEntity()
	{
		foreach (BuildingEntity building in world.Buildings)
		{
			EmitMarkersBuilding(building);
		}

		foreach (PropsEntity prop in world.ZoneEntities.SelectMany(zone => zone.OtherProps))
		{
			EmitMarkersProps(prop);
		}

		foreach (ZoneShape zone in world.shape.zones)
		{
			BuildZoneBorders(zone);
			BuildLanes(zone);
        	EmitMarkersPredefinedObjects(zone);
		}

		if (!world.GenerationConfig.DisableSnowGround)
		{
			BuildSnowGround();
		}

		EmitMarkersBase();
		EmitMarkersCharacters();
	}
	
	private void BuildLanes(ZoneShape zone)
    {
		// Fixed buffer: each OverlapBoxNonAlloc query reports at most 100 colliders.
		Collider[] results = new Collider[100];
		List<GameObject> lanterns = new List<GameObject>();

	    LanternSettings lanternSettings = zone.config.OutdoorConfig.LaneLantern;
	    
	    float size = lanternSettings.colliderSize / 2f;
        float height = lanternSettings.colliderHeight / 2f;

		// Seeded from R.Seed on each call, so every zone's lanes draw the same random sequence and
		// placement repeats for a seed.
		System.Random rand = new System.Random((int)R.Seed);

		GameObject laneLantern = new GameObject("LaneLanterns");
		laneLantern.SetParent(zone.Inspection);

		// Each free lane cell gets a ground marker under the snow parent and is claimed as Lane;
		// claimed cells are skipped entirely, including the lantern attempt.
		foreach (List<Vector2Int> lane in zone.Lanes)
        {
            foreach (Vector2Int gridPosition in lane)
            {
                if (floors.ContainsKey(gridPosition))
                    continue;
                floors.Add(gridPosition, FloorType.Lane);

                Vector3 position = new Vector3(gridPosition.x, 0, gridPosition.y);
                position += new Vector3(0.5f, 0, 0.5f);
                position *= GridToMeshScale;
                Quaternion rotation = Quaternion.identity;
                var transform = Matrix4x4.TRS(position, rotation, Vector3.one);

                EmitMarker(GROUND_AROUND_BUILDING, transform, gridPosition.ToIntVector(),
                           GetGridId(gridPosition.x, gridPosition.y), parent:GetSnowParent());

	            var distance = lanternSettings.DistanceBetween;
                // A lantern is tried with the given probability and only if no lantern in
                // world.AllLanterns lies within DistanceBetween, compared squared.
                if (rand.NextFloat() > lanternSettings.Probability)
                    continue;
                if (world.AllLanterns.Any(lantern => (lantern.Position - (Vector2)gridPosition).sqrMagnitude < distance * distance))
                {
					continue;
                }
                
                var offsetPos = Vector2.zero;
                var placed = false;
                // Tries the cell and its +x, +y and +x+y neighbours starting from a random one:
                // dir 0 gives offset (0,0), 1 gives (1,0), 2 gives (0,1), 3 gives (1,1).
                var start = rand.Next()%4;
				for (int index = 0; index < 4; index++)
				{
                    var dir = (start + index) % 4;
                    offsetPos = gridPosition + new Vector2Int(dir % 2, dir / 2);
            
                    // The box has half-extents (size, height, size) and is centred height above
                    // ground, so it spans from the ground to the full collider height; trigger
                    // colliders do not block.
                    var n = Physics.OverlapBoxNonAlloc(B.ABC.ToWorld(offsetPos) + Vector3.up * height, 
                            new Vector3(size, height, size), results);
                    
                    var colCount = 0;
                    for (int i = 0; i < n; i++)
            		{
                        var col = results[i];
                        if(col.isTrigger)
                            continue;
                        colCount++;
            		}
            
                    if (colCount > 0)
                        continue;
					
                    // A helper box collider marks the spot so later queries in this call see the
                    // lantern.
                    var gu = new GameObject("lanternGO");
                    gu.transform.position = B.ABC.ToWorld(offsetPos) + Vector3.up * height;
                    var collider = gu.AddComponent<BoxCollider>();
                    collider.size = new Vector3(size, height, size) * 2;
                    lanterns.Add(gu);
                    
                    placed = true;
                    break;
				}

                // If all four spots are blocked the cell gets no lantern.
                if(!placed)
                    continue;
            
                var prop = lanternSettings.Lantern.CreateEntity(rand);
                if (prop.Props.RotateFurniture)
                {
                    var step = prop.Props.RotationStep;
                    var realStep = step > 0 ? step : 90f;
                    var maxAngle = prop.Props.MaxAngle;
                    // The angle is a whole number of steps within about ±MaxAngle, using 90 when
                    // RotationStep is zero or less. Random.Next excludes its upper bound, so with
                    // MaxAngle 90 and step 45 the result is -90, -45, 0 or 45.
                    prop.Angle = rand.Next((int)System.Math.Round(-maxAngle / realStep), (int)System.Math.Round(maxAngle / realStep)) * realStep;
                }
                // The lantern sits at the chosen offset, not the lane cell.
                prop.Position = offsetPos;
                zone.entity.Lanterns.Add(prop);
                EmitMarkersProps(prop, laneLantern);
            }        	
        }
        // Removes the helper colliders; only the lantern markers remain.
        lanterns.ForEach(go => Destroy(go));
    }

	private void EmitMarkersBuilding(BuildingEntity building)
	{
		if (building.Shape.walls == null) building.Shape.walls = new GameObject("Walls");
		GameObject walls = building.Shape.walls;

		// The outer border with inside false gives outside walls, doors and windows; rooms then
		// add inside walls.
		BuildWalls(building.Shape.border, false, building);
        BuildCorners(building.Shape.border, walls);

        foreach (RoomEntity room in building.Rooms)
		{
			EmitMarkersRoom(room, building);
		}

		if(building.StreetRoom != null)
			building.StreetRoom.Props.ForEach(prop =>  { EmitMarkersProps(prop); });

		// Runs after the rooms, so cells their floors claimed are skipped by EmitSnow; free cells
		// of the border copy extruded by -1 become AroundBuilding.
		BuildFloorAroundBuilding(building, -1, GROUND_AROUND_BUILDING);
	}

	private void EmitMarkersRoom(RoomEntity room, BuildingEntity building)
	{
		// BuildFloor uses Dictionary.Add and throws on a cell already claimed, so it must precede
		// the other passes that claim cells.
		BuildFloor(room);
		BuildRoof(room);
		BuildWalls(room.Shape.border, true, building, room);

		foreach (PropsEntity prop in room.Props) EmitMarkersProps(prop);
		foreach (PropsEntity d in room.DecorProps) EmitMarkersProps(d);
	}

	/// <summary>
	/// Props use their exact position without the half-cell tile offset; the id uses the truncated
	/// position, and the prop rides along as marker data.
	/// </summary>
	private void EmitMarkersProps(PropsEntity props, GameObject parent = null)
	{
		UnityEngine.Vector2 pos = props.Position;
		Quaternion rot = Quaternion.AngleAxis(props.Angle, Vector3.up);
		Vector3 position = new Vector3(pos.x, 0, pos.y);
		position *= GridToMeshScale;
		Matrix4x4 transform = Matrix4x4.TRS(position, rot, Vector3.one);
		int id = GetGridId((int)pos.x, (int)pos.y);
		EmitMarker(NO_MARKER, transform, pos.ToIntVector(), id, props, parent);
	}

	private void EmitMarkersCharacters()
	{
		// Uses each hero's own transform; grid position and id are zero.
		foreach (CharacterEntity character in world.squad.Heroes)
		{
			EmitMarker(CHARACTER_POSITION, character.Transform, new IntVector(), 0, character);
		}
	}

    /// <summary>
    /// Each entry becomes a marker named prefix plus parameter, with identity transform, under the
    /// dungeon object.
    /// </summary>
    private void EmitMarkersPredefinedObjects(ZoneShape zone)
    {
        if (zone.config.PredefinedObjects != null)
		{
			foreach (string sceneParam in zone.config.PredefinedObjects.AdditionalScenes)
			{
				EmitMarker(PREDEFINED_SCENE + sceneParam, Matrix4x4.TRS(Vector3.zero, Quaternion.identity, Vector3.one),
						   new IntVector(), 0, parent: R.game.Dungeon.gameObject);
			}
			foreach (string objectParam in zone.config.PredefinedObjects.AdditionalObjects)
			{
				EmitMarker(PREDEFINED_OBJECT + objectParam, Matrix4x4.TRS(Vector3.zero, Quaternion.identity, Vector3.one),
						   new IntVector(), 0, parent: R.game.Dungeon.gameObject);
			}
		}
    }

    /// <summary>
    /// Corners are emitted at polygon vertices, not cell centres, and only where the border turns
    /// one way.
    /// </summary>
    private void BuildCorners(GridShape shape, GameObject parent)
	{
		List<Vector2Int> points = shape.points;
		int count = points.Count;
		for (int i = 0; i < count; i++)
		{
			Vector2Int v0 = points[(i - 1 + count) % count];
			Vector2Int v1 = points[i];
			Vector2Int v2 = points[(i + 1) % count];

			// Vector2Int converts to Vector3 with z 0, so this is a.x*b.y - a.y*b.x for a = v2-v1,
			// b = v0-v1. For v0 (0,0), v1 (1,0), v2 (1,1) it is 0*0 - 1*(-1) = 1, so no corner;
			// the opposite turn gives a negative value.
			float vp = Vector3.Cross(v2 - v1, v0 - v1).z;

			if (vp < 0) // Outside border
			{
				Vector3 position = new Vector3(v1.x, 0, v1.y); //last 0 is y-value
				position *= GridToMeshScale;

				Vector2Int direction = v2 - v1;
				// Faces along the next edge: direction (0,1) gives 0 degrees, (1,0) gives 90.
				Vector3 angles = Vector3.up * Mathf.Atan2(direction.x, direction.y) * Mathf.Rad2Deg;
				Quaternion rotation = Quaternion.Euler(angles);

				Matrix4x4 transform = Matrix4x4.TRS(position, rotation, Vector3.one);
				EmitMarker(SNOW_CORNER, transform, v1.ToIntVector(), GetGridId(v1.x, v1.y), parent: parent);
			}
		}
	}

	/// <summary>
	/// Each border line is cut into unit segments with one marker at each segment's middle; door,
	/// window or wall and the facing depend on whether the side is outside.
	/// </summary>
	private void BuildWalls(GridShape shape, bool inside, BuildingEntity building, RoomEntity room = null)
	{
		GameObject walls = null;
		if (room != null)
		{
			if (room.Shape.walls == null) room.Shape.walls = new GameObject("Walls");
			walls = room.Shape.walls;
		}
		else
		{
			if (building.Shape.walls == null) building.Shape.walls = new GameObject("Walls");
			walls = building.Shape.walls;
		}

		foreach (GridLine wall in shape.GetGridLines())
		{
			WallTransform wt = new WallTransform();
			wt.Building = building;
			int gridLength = wall.Length;
			// A line on an X grid line runs along y, so steps are (0,1); otherwise (1,0).
			Vector2Int delta = wall.IsGridLineX ? new Vector2Int(0, 1) : new Vector2Int(1, 0);
			for (int i = 0; i < gridLength; ++i)
			{
				Vector2Int gridPosition = wall.Min + delta * i;
				Vector3 position = new Vector3(gridPosition.x, 0, gridPosition.y);
				position += new Vector3(delta.x * 0.5f, 0, delta.y * 0.5f);
				position *= GridToMeshScale;
				// Door and window lookups use the building's zone even for room walls, matching
				// both cell and anchor.
				var isDoor = building.Shape.zone.doors.HasDoorWithSameAnchor(gridPosition, wall.anchor);
                var isWindow = building.Shape.zone.Windows.Any(window => window.position == gridPosition &&
                    GridShape.IsSameAnchor(window.anchor, wall.anchor));
				bool isOutside = !inside;
				float angle;

				// Outside walls use the reversed anchor so they face away from the building; both
				// then turn by 90 degrees.
				if (isOutside)
					angle = GridShape.GridAnchorToAngle(GridShape.ReversedAnchor(wall.anchor));
				else
					angle = GridShape.GridAnchorToAngle(wall.anchor);
				
				Quaternion rotation = Quaternion.AngleAxis(angle + 90, Vector3.up);
				string markerType;
                
				// Door beats window beats plain wall.
				if (isOutside)
				{
					if (isDoor) markerType = OUTSIDE_DOOR;
					else if (isWindow) markerType = OUTSIDE_WINDOW;
					else markerType = OUTSIDE_WALL;
                	markerType = GetMarkerForTag(building.Shape.tag, markerType);
                }
				else
				{
					if (isDoor) markerType = INSIDE_DOOR;
					else if (isWindow) markerType = INSIDE_WINDOW;
					else markerType = INSIDE_WALL;
					// Without a room, inside walls keep the untagged name.
					if(room!= null)
                    	markerType = GetMarkerForTag(room.Shape.tag, markerType);
                }

				Matrix4x4 transform = Matrix4x4.TRS(position, rotation, Vector3.one);
				int gridId = GetGridId(gridPosition.x, gridPosition.y);
				wt.Anchor = wall.anchor;
				if(room != null)
					wt.Room = room;
				EmitMarker(markerType, transform, gridPosition.ToIntVector(), gridId, wt, parent: walls);

				// Outside segments whose anchor equals roofShowAnchor get a second roof-snow
				// marker with the same transform.
				if (isOutside && wall.anchor == B.worldGeneration.Wall.roofShowAnchor)
				{
					EmitMarker(ROOF_SNOW, transform, gridPosition.ToIntVector(), gridId, wt, parent: walls);
				}
			}
		}
	}

	/// <summary>
	/// Returns the first room whose border shares a non-empty segment with the wall that contains
	/// the point; otherwise logs an error with the building texture name and returns null.
	/// </summary>
	private RoomEntity GetCurrentRoom(BuildingEntity building, GridLine wall, Vector2Int gridPosition)
	{
		foreach (RoomEntity r in building.Rooms)
		{
			foreach (GridLine l in r.Shape.border.GetGridLines())
			{
				GridLine segment = GridLine.GetGridSharedSegment(l, wall);
				if (!segment.IsZero && segment.ContainsPoint(gridPosition))
				{
					return r;
				}
			}
		}
		LogModule<LogModuleConfigs.Global>.e("Can't find current room for {0}", building.Shape.texture.name);
		return null;
	}

	private void BuildFloor(RoomEntity cell)
	{
		if (cell.Shape.floor == null) cell.Shape.floor = new GameObject("Floor");
		List<Rect> r = cell.Shape.border.GetRectangles();
		foreach (Rect rect in r)
		{
			IntVector o = rect.position.ToIntVector();
			IntVector t = new IntVector();
			for (int i = 0; i < rect.width; ++i)
			{
				for (int j = 0; j < rect.height; ++j)
				{
					int x = o.x + i, y = o.y, z = o.z + j;
					t.Set(x, y, z);

					// Add throws on a cell already present, so rooms must not overlap each other
					// or cells claimed earlier.
					floors.Add(new Vector2Int(x, z), FloorType.UnderBuilding);

					Vector3 position = new Vector3(x, y, z);
					position += new Vector3(0.5f, 0, 0.5f);
					position *= GridToMeshScale;

					Quaternion rotation = Quaternion.identity;
					Matrix4x4 transform = Matrix4x4.TRS(position, rotation, Vector3.one);
					EmitMarker(GetMarkerForTag(cell.Shape.tag, GROUND), transform, t, GetGridId(x, z), cell, parent: cell.Shape.floor);
				}
			}
		}
	}

    /// <summary>
    /// Cell kinds in floors. BuildSnowGround covers UnderBuilding, Lane and AroundBuilding cells
    /// and free cells, and skips UnderBlocker, AroundBlocker and Snow.
    /// </summary>
    private enum FloorType
	{
		UnderBuilding,
		UnderBlocker,

		AroundBuilding,
		AroundBlocker,

		Snow,
		Lane,
	}
    
    /// <summary>
    /// Claims a free cell and emits the marker under the snow parent; claimed cells are left alone,
    /// so the first caller wins. GROUND_AROUND_BUILDING records AroundBlocker or AroundBuilding by
    /// the blocker flag; any other marker records Snow.
    /// </summary>
    private void EmitSnow(Vector2Int pos, string marker, bool blocker)
    {
		if(!floors.ContainsKey(pos))
		{
			FloorType type = FloorType.AroundBuilding;
			if(marker == GROUND_AROUND_BUILDING)
			{
				type = blocker ? FloorType.AroundBlocker : FloorType.AroundBuilding;
			}
			else
			{
				type = FloorType.Snow;
			}
	
			floors.Add(pos, type);
	
			Vector3 position = new Vector3(pos.x, 0, pos.y);
			position += new Vector3(0.5f, 0, 0.5f);
			position *= GridToMeshScale;
			Quaternion rotation = Quaternion.identity;
			Matrix4x4 transform = Matrix4x4.TRS(position, rotation, Vector3.one);
	
			EmitMarker(marker, transform, new IntVector(pos.x, 0, pos.y), GetGridId(pos.x, pos.y), parent:GetSnowParent());
		}
    }
    
	private void BuildFloorAroundBuilding(BuildingEntity building, int extrude, string marker)
	{
		if (building.Shape.walls == null) building.Shape.walls = new GameObject("Walls");

		// Works on a copy, so the building border itself is not extruded.
		GridShape shape = new GridShape(building.Shape.border);
		shape.Extrude(extrude);

		List<Rect> r = shape.GetRectangles();
		foreach (Rect rect in r)
		{
			IntVector o = rect.position.ToIntVector();
			for (int i = 0; i < rect.width; ++i)
			{
				for (int j = 0; j < rect.height; ++j)
				{
					int x = o.x + i, z = o.z + j;
					Vector2Int pos = new Vector2Int(x, z);

					EmitSnow(pos, marker, false);
				}
			}
		}
	}

	/// <summary>
	/// No tag or "Common" keeps the name. Without game settings the tag is always appended; with
	/// them only if it is among the tags returned for it, so "Wall" with an accepted tag "Lab"
	/// becomes "WallLab".
	/// </summary>
	private string GetMarkerForTag(Tag tag, string marker)
	{
		if (tag == null || tag == "Common") return marker;
		if (B.gameSettings == null) return marker + (string)tag;
		string[] s = B.gameSettings.tagSettings.GetTags(tag);
		return s.Contains((string)tag) ? marker + (string)tag : marker;
	}

	private void BuildRoof(RoomEntity cell)
	{
		// Same cell walk as BuildFloor, but lifted half a cell and without claiming cells.
		if (cell.Shape.roof == null) cell.Shape.roof = new GameObject(ROOF);
		List<Rect> r = cell.Shape.border.GetRectangles();
		foreach (Rect rect in r)
		{
			IntVector o = rect.position.ToIntVector();
			IntVector t = new IntVector();
			for (int i = 0; i < rect.width; ++i)
			{
				for (int j = 0; j < rect.height; ++j)
				{
					int x = o.x + i, y = o.y, z = o.z + j;
					t.Set(x, y, z);

					Vector3 position = new Vector3(x, y, z);
					position += new Vector3(0.5f, 0.5f, 0.5f);
					position *= GridToMeshScale;

					Quaternion rotation = Quaternion.identity;
					Matrix4x4 transform = Matrix4x4.TRS(position, rotation, Vector3.one);
					EmitMarker(ROOF, transform, t, GetGridId(x, z), cell, parent: cell.Shape.roof);
				}
			}
		}
	}

	/// <summary>
	/// Builds the zone's border holder with colliders and fence, reserves the cells around inside
	/// doors, then fences each free border segment and may add a lantern on it.
	/// </summary>
	private void BuildZoneBorders(ZoneShape zone)
	{
		// Create zone border
		List<GridLine> l = zone.shape.border.GetGridLines();

		List<BoxCollider> coll = null;

		GameObject borderObject = new GameObject(ZONE_BORDER);
		borderObject.SetParent(R.game.Dungeon.gameObject);
		var colliders = new GameObject("Colliders");
		zoneBorderColliders.Add(colliders);
		colliders.SetParent(borderObject);
		
		// Line colliders of thickness .29 go into the Colliders child; coll receives them by ref.
		InterriorGenerator.CreateLineColliders(zone.shape.border.GetLines(),.29f, colliders, ref coll);
        
		GameObject fence = new GameObject("Fence");
		fence.SetParent(borderObject);

		// The whole world's doors are walked for every zone; the set, EmitSnow and the ContainsKey
		// check make repeated passes add nothing.
		var insideDoorShapes = world.shape.shape.InsideDoorShapes;
		var rand = new System.Random((int) R.Seed);
		GameObject laneLantern = new GameObject("FenceLanterns");
		laneLantern.SetParent(zone.Inspection);

		foreach (DoorShape door in insideDoorShapes)
		{
			var doorDir = GridShape.GridAnchorToDirection(door.anchor);
			var isXDoor = ((int) door.angle)%180 == 0;

			// k runs one cell past each side of the door and i centres it: with blockerWidth 2, k
			// -1..2 gives i -2..1, and the inner k 0 and 1 (i -1 and 0) are the gap kept free of
			// fence.
			for (int k = -1; k <= door.blockerWidth; k++)
			{
				var i = k - door.blockerWidth/2;
				Vector2Int gridPos = new Vector2Int(door.gridPosition.x + (isXDoor?0:i), door.gridPosition.y + (isXDoor?i:0));
				
				if (k != -1 && k != door.blockerWidth)
				{
    				var pair = new KeyValuePair<Vector2Int, bool>(gridPos, isXDoor);
					zonesBorders.Add(pair);
				}
				
				if(doorDir.x > 0)
					gridPos.x -= 1;
				if(doorDir.y > 0)
					gridPos.y -= 1;
				
				// Walks blockerHeight cells against the door direction plus one at each end; the
				// outer ring gets around-blocker ground, and inner cells are claimed as
				// UnderBlocker with no marker, so BuildSnowGround leaves them bare.
				for (int j = -1; j <= door.blockerHeight; j++)
				{
					var curPos = gridPos - new Vector2Int((int)doorDir.x*j, (int)doorDir.y*j);
					
					if ((k == -1 || k == door.blockerWidth) || (j == -1 || j == door.blockerHeight))
					{
						
						EmitSnow(curPos, GROUND_AROUND_BUILDING, true);
					}
					else
					{
                    	if(!floors.ContainsKey(curPos))
                    		floors.Add(curPos, FloorType.UnderBlocker);
					}
				}
			}
		}
		
		foreach (GridLine wall in l)
		{
			int gridLength = wall.Length;
			Vector2Int delta = wall.IsGridLineX ? new Vector2Int(0, 1) : new Vector2Int(1, 0);
			for (int i = 0; i < gridLength; ++i)
			{
                Vector2Int gridPosition = wall.Min + delta * i;
                Vector3 position = new Vector3(gridPosition.x, 0, gridPosition.y);
				position += new Vector3(delta.x * 0.5f, 0, delta.y * 0.5f);
				position *= GridToMeshScale;

				Quaternion rotation = Quaternion.AngleAxis(wall.IsGridLineX ? 90 : 180, Vector3.up);
				Matrix4x4 transform = Matrix4x4.TRS(position, rotation, Vector3.one);

				Vector2Int posCopy =  new Vector2Int(gridPosition.x, gridPosition.y);
				var pair = new KeyValuePair<Vector2Int, bool>(posCopy, wall.IsGridLineX);
				// Door gaps and segments fenced in an earlier call, same cell and orientation, get
				// no fence and no lantern.
				if(!zonesBorders.Contains(pair))
				{
					EmitMarker(ZONE_BORDER, transform, gridPosition.ToIntVector(), GetGridId(posCopy.x, posCopy.y), parent: fence);
					zonesBorders.Add(pair);
					
					//lanterns
					LanternSettings lanternSettings = zone.config.OutdoorConfig.BorderLantern;
				    var distance = lanternSettings.DistanceBetween;
                    // Same probability and spacing test as lane lanterns but without a physics
                    // check; the lantern sits at the segment's cell.
                    if (rand.NextFloat() > lanternSettings.Probability)
                        continue;
					if (world.AllLanterns.Any(lantern => (lantern.Position - (Vector2)gridPosition).sqrMagnitude < distance * distance))
					{
						continue;
					}
                    var prop = lanternSettings.Lantern.CreateEntity(rand);
                    prop.Position = gridPosition;
                    zone.entity.Lanterns.Add(prop);
                    EmitMarkersProps(prop, laneLantern);
				}
			}
		}
	}
    
    /// <summary>
    /// Created on first use under the dungeon object on the "Snow" layer and shared by all ground
    /// markers.
    /// </summary>
    private GameObject snowParent;

    private GameObject GetSnowParent()
    {
        if (snowParent == null)
        {
			snowParent = new GameObject("SnowGround");
        	snowParent.SetParent(R.game.Dungeon.gameObject);
        	snowParent.layer = LayerMask.NameToLayer("Snow");
        }
        return snowParent;
    }
    
	private void BuildSnowGround()
	{
		// Snow extends 7 cells past the base rectangle on every side.
		const int extrude = 7;

		Rect r = world.shape.BaseRect;
		Vector2 center = r.center;
		Vector2 size = r.size;
		int xMin = (int)r.xMin;
		int yMin = (int)r.yMin;
		int xMax = (int)r.xMax;
		int yMax = (int)r.yMax;

		// The navigation plane sits just below ground at the base centre, scaled to the base size
		// in cells.
		SceneObj<GamePanel>.SceneInstance.navigationObject.transform.position = new Vector3(center.x, -0.01f, center.y) * GridToMeshScale;
		SceneObj<GamePanel>.SceneInstance.navigationObject.transform.localScale = new Vector3(size.x, 0, size.y);

		xMin -= extrude;
		yMin -= extrude;
		xMax += extrude;
		yMax += extrude;

		const int divide = 4;

		// Snow tiles are grouped into 4x4 chunks: a base spanning 0..20 becomes -7..27, width 34,
		// so 34/4+1 = 9 chunks per row, enough for the highest index 33/4 = 8.
		int xCnt = (xMax - xMin)/divide + 1;
		int yCnt = (yMax - yMin)/divide + 1;

		var parent = GetSnowParent();

		GameObject[] streetFloors = new GameObject[xCnt*yCnt];
		for (var index = 0; index < streetFloors.Length; index++)
		{
			streetFloors[index] = new GameObject("street_floor_" + index%xCnt + "_" + index/xCnt);
			streetFloors[index].SetParent(parent);
			streetFloors[index].layer = parent.layer;
		}

		// Every zone gets a holder so snow over its cells can be grouped under it.
		foreach (var shape in world.shape.zones)
		{
			if(shape.hiddenZoneInspection == null)
			{
				shape.hiddenZoneInspection = new GameObject();
			}
		}

		// Caches bounds and rectangles per zone so each lookup tests the bounds before the
		// rectangles.
		var shapes = new Dictionary<ZoneShape, KeyValuePair<Rect, List<Rect>>>();
		foreach (var shape in world.shape.zones)
		{
			shapes[shape] = new KeyValuePair<Rect, List<Rect>>(shape.shape.border.GetBounds(), shape.shape.border.GetRectangles());
		}

		System.Func<Vector2, ZoneShape> getParent = delegate(Vector2 point)
		{
			foreach (var pair in shapes)
			{
				var mainRect = pair.Value.Key;
				if (!mainRect.Contains(point))
					continue;
				var listOfRects = pair.Value.Value;
				
				for (int i = 0; i < listOfRects.Count; i++)
				{
					if(listOfRects[i].Contains(point))
						return pair.Key;
				}
			}
			return null;
		};
		
		IntVector o;
		o = new IntVector();
		
		for (int i = xMin; i < xMax; i++)
		{
			for (int j = yMin; j < yMax; j++)
			{
				o.Set(i, 0, j);

				GameObject curParent;
                int xIdx = (i - xMin)/divide;
                int yIdx = (j - yMin)/divide;

				Vector2Int pos = new Vector2Int(i, j);
				// Claimed UnderBuilding, Lane and AroundBuilding cells get snow under the hidden
				// inspection object of the zone containing the cell centre, or under their chunk
				// with a log when no zone contains it; other claimed kinds get none.
				if(floors.ContainsKey(pos))
				{
					if (floors[pos] != FloorType.UnderBuilding && floors[pos] != FloorType.Lane && floors[pos] != FloorType.AroundBuilding)
    					continue;
					
					var par = getParent(new Vector2(i + 0.5f, j + 0.5f));
					if (par == null)
					{
        				LogModule<LogModuleConfigs.Global>.i("Can't find zone for floor {0},{1}", i, j);
						curParent = streetFloors[xCnt*yIdx + xIdx];
					}
					else
					{
						curParent = par.hiddenZoneInspection;
					}
				}
				else
				{
					// Free cells go to their chunk at xCnt*yIdx + xIdx.
					curParent = streetFloors[xCnt*yIdx + xIdx];
				}

				Vector3 position = new Vector3(i, 0, j); 		// 0 - y value
				position += new Vector3(0.5f, 0, 0.5f);
				position *= GridToMeshScale;
				Quaternion rotation = Quaternion.identity;
				Matrix4x4 transform = Matrix4x4.TRS(position, rotation, Vector3.one);
				EmitMarker(SNOW_GROUND, transform, o, GetGridId(i, j), parent:curParent);
			}
		}

	}
}
