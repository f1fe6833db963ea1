/*
 * Lays out an arctic base on a tile grid and then turns the result into scene objects. Generate
 * walks the zone list in order: it creates each zone's buildings, pushes them apart, draws the
 * zone outline around them, then chains the zones so that neighbours share a wall and places the
 * doors between zones. The route, window and lantern helpers pick door and wall-object tiles from
 * where building, room and zone borders share segments. BuildInspection runs after generation and
 * parents walls, floors, roofs, interiors and props into one hierarchy, setting their layers,
 * render queues and light masks. The constructor fills static fields that the static helpers read,
 * so one instance must be built before any of them is called.
 */
using DungeonArchitect.Utils;
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using Random = System.Random;
using ArcticBase.MonoBehaviours.Generator;

public class ShapeGenerator
{
    /// <summary>
    /// Shortest shared wall, in tiles, that can hold a door. Both door finders accept a segment
    /// whose Length is at least this value, so with 1 any overlap of one tile or more qualifies.
    /// </summary>
    const int minWallLengthForDoor = 1;

    /// <summary>
    /// Static, so every instance and every static helper sees the config of the most recently
    /// constructed generator; CreateDoorShape, GenerateBuildingRoute and GenerateZoneShape's
    /// callers depend on it being set.
    /// </summary>
    private static Balance.ArcticBaseConfig config;
    /// <summary>
    /// Zone list target of Generate; captured from the entity at construction, so a shape object
    /// assigned to the entity later is not seen through this field.
    /// </summary>
    private static ArcticBaseShape baseShape;
    /// <summary>
    /// Entity that new buildings and zone entities are registered with; BuildInspection reads its
    /// shape afresh instead of using baseShape.
    /// </summary>
    private static ArcticBaseEntity baseEntity;
    /// <summary>
    /// Generate calls this with no null check, so the caller must assign it before starting the
    /// pass.
    /// </summary>
    public GameplayGenerator gameplayGenerator;

    /// <summary>
    /// Writes the three static fields, so building a second generator redirects the static helpers
    /// used by every existing one.
    /// </summary>
    public ShapeGenerator(ArcticBaseEntity baseEntity, Balance.ArcticBaseConfig config)
    {
        ShapeGenerator.config = config;
        ShapeGenerator.baseEntity = baseEntity;
        ShapeGenerator.baseShape = baseEntity.shape;
    }

    #region Преобразование прямоугольников в полигоны по координатам
    /// <summary>
    /// Mesh cached for all preview planes of this instance.
    /// </summary>
    private Mesh m;
    /// <summary>
    /// Builds a quad in the XZ plane once: four corners, full 0..1 UVs and two triangles (0,1,2)
    /// and (0,2,3) sharing the diagonal. Later calls return the cached mesh whatever width and
    /// height they pass, so only the first call's size is used; CreatePlane always passes 1 by 1
    /// and sizes the quad through the transform scale instead.
    /// </summary>
    Mesh CreatePlaneMesh(float width, float height)
    {
        if (m == null)
        {
            m = new Mesh();
            m.name = "ScriptedMesh";
            m.vertices = new Vector3[] {
                new Vector3(0, 0, 0),
                new Vector3(width, 0, 0),
                new Vector3(width, 0, height),
                new Vector3(0, 0, height) };
            m.uv = new Vector2[] {
                new Vector2 (0, 0),
                new Vector2 (1, 0),
                new Vector2 (1, 1),
                new Vector2 (0, 1) };
            m.triangles = new int[] { 0, 1, 2, 0, 2, 3 };
            m.RecalculateNormals();
        }
        return m;
    }

    /// <summary>
    /// Creates an inactive-by-caller preview quad that shows a shape's mask texture over the grid,
    /// three world units per texel. Example: Offset (5,7) with a 10x4 texture gives position (12,
    /// 0.1, 18) and scale (30, 0, 12); the 0.1 lifts it just above the ground plane.
    /// </summary>
    GameObject CreatePlane(BuildingShape bs)
    {
        GameObject go = new GameObject("ShapeImage");
        MeshFilter mf = (MeshFilter)go.AddComponent(typeof(MeshFilter));
        mf.mesh = CreatePlaneMesh(1, 1);
        MeshRenderer mr = go.AddComponent(typeof(MeshRenderer)) as MeshRenderer;
        // Reading MeshRenderer.material makes a per-renderer material copy, so the shader change
        // does not touch other objects.
        mr.material.shader = Shader.Find("Particles/Additive");
        mr.material.mainTexture = bs.texture;
        // Sets filtering on the texture object itself, so every other user of that texture also
        // renders with point filtering, keeping one texel as one sharp tile.
        mr.material.mainTexture.filterMode = FilterMode.Point;
        // The minus one undoes the one-tile shift that GenerateZoneShape adds to zone offsets;
        // building planes add that tile back after this call.
        go.transform.position = new Vector3((bs.Offset.x - 1) * 3, 0.1f, (bs.Offset.y - 1) * 3);
        go.transform.localScale = new Vector3(bs.texture.width * 3, 0, bs.texture.height * 3);
        return go;
    }

    /// <summary>
    /// Grid to world conversion at three units per tile on the ground plane; for example (2.5, 4)
    /// becomes (7.5, 0, 12).
    /// </summary>
    Vector3 ToWorld(Vector2 v)
    {
        return new Vector3(v.x * 3, 0, v.y * 3);
    }
    #endregion

    /// <summary>
    /// Derives the Unity layer name from the room's position in its building's room list. A null
    /// room or one missing from that list gets RoomStreet, indices 0 to 9 get Room0 to Room9, and
    /// index 10 and above all share RoomX.
    /// </summary>
    public static string GetRoomLayer(RoomShape r)
    {
        int index = -1;
        if (r != null)
            index = r.building.rooms.IndexOf(r);
        // The resulting name must exist in the project's layer settings, since SpecifyRoomLayer
        // passes it to LayerMask.NameToLayer.
        string layer = "Room";
        if (index < 0)
            layer += "Street";
        else if (index > 9)
            layer += "X";
        else
            layer += index;
        return layer;
    }

    /// <summary>
    /// Same scheme as GetRoomLayer for the character layers, but with a lower cap: indices 0 to 7
    /// map to CharRoom0 to CharRoom7 and index 8 and above all share CharRoomX.
    /// </summary>
    public static string GetCharRoomLayer(RoomShape r)
    {
        int index = -1;
        if (r != null)
            index = r.building.rooms.IndexOf(r);
        string layer = "CharRoom";
        if (index < 0)
            layer += "Street";
        else if (index > 7)
            layer += "X";
        else
            layer += index;
        return layer;
    }

    /// <summary>
    /// Culling mask for lights belonging to a room. The street reaches its own layers plus walls,
    /// snow, doors and windows and Default; an interior room reaches only its own room and
    /// character layers, optionally with DoorsAndWindows. Rooms that share RoomX or CharRoomX also
    /// share light masks.
    /// </summary>
    public static LayerMask GetRoomLightMask(RoomShape r, bool useDoorsAndWindows = true)
    {
        string roomLayer = GetRoomLayer(r);
        string charLayer = GetCharRoomLayer(r);

        // Comparing the name rather than the room is what routes null and unlisted rooms to the
        // wide street mask.
        if (roomLayer == "RoomStreet")
        {
            return LayerMask.GetMask(roomLayer, charLayer, "Walls", "Snow", "DoorsAndWindows", "Default");
        }
        else if (useDoorsAndWindows)
        {
            return LayerMask.GetMask(roomLayer, charLayer, "DoorsAndWindows");
        }
        else
        {
            return LayerMask.GetMask(roomLayer, charLayer);
        }
    }

    /// <summary>
    /// Applies the layer scheme to one room's hierarchy: every object goes on the room layer, every
    /// light (inactive ones too) gets the room's light mask, and projectors are restricted to the
    /// same layers. Must run after all content is parented under the room object, because it only
    /// reaches children present at that moment.
    /// </summary>
    private void SpecifyRoomLayer(RoomShape r, GameObject room)
    {
        string roomLayer = GetRoomLayer(r);
        // Mask with only the room's character layer, used to keep projectors off characters.
        int charLayerMask = LayerMask.GetMask(GetCharRoomLayer(r));
        room.SetLayerRecursively(LayerMask.NameToLayer(roomLayer));

        LayerMask lightMask = GetRoomLightMask(r);

        Light[] lights = room.GetComponentsInChildren<Light>(true);
        lights.ForEach(l => l.cullingMask = lightMask);

        Projector[] projectors = room.GetComponentsInChildren<Projector>(true);
        // Projectors ignore everything outside the light mask and also the character layer.
        // Example: for room 2 with doors, the mask holds Room2, CharRoom2 and DoorsAndWindows; the
        // ignore set then covers every other layer plus CharRoom2, so projections land on Room2
        // and DoorsAndWindows only.
        projectors.ForEach(p => p.ignoreLayers = ~lightMask | charLayerMask);

        IgnoreLayerChildProjectors[] ignores = room.GetComponentsInChildren<IgnoreLayerChildProjectors>(true);
        // Destroy on a component is deferred to the end of the frame, so these components are
        // still present for the rest of this call.
        ignores.ForEach(i => GameObject.Destroy(i));
    }

    /// <summary>
    /// Sets the render queue on shared materials, so every renderer using the same material asset,
    /// in any room, ends with the last value written. A null object is a no-op, and only active
    /// renderers are found because GetComponentsInChildren is called without includeInactive.
    /// </summary>
    void SetRenderQueue(GameObject go, int queue, bool skipSnow = false)
    {
        if (go == null)
        {
            return;
        }

        var rs = go.GetComponentsInChildren<MeshRenderer>();
        foreach (var r in rs)
        {
            foreach (var m in r.sharedMaterials)
            {
                if (m == null)
                {
                    continue;
                }
                // With skipSnow, any material whose name contains Snow keeps its queue.
                if (skipSnow && m.name.Contains("Snow"))
                {
                    continue;
                }
                // Queues used in BuildInspection: roofs 1989, building walls 1990, room walls
                // 1991, floors 2010; lower queues render earlier.
                m.renderQueue = queue;
            }
        }
    }

    /// <summary>
    /// Builds the inspection hierarchy from the generated shapes: a root named ArcticBaseShape, one
    /// object per zone, per building and per room (street room included), each with a grid gizmo
    /// and an inactive texture preview plane. Building and room geometry, interiors from the
    /// gameplay generator and prop instances are reparented under these objects, then room layers
    /// and light masks are applied. Needs zone.Inspection, building textures and prop instances to
    /// exist already.
    /// </summary>
    public void BuildInspection(GameplayGenerator gpg)
    {
        ArcticBaseShape a = baseEntity.shape;
        UnityEngine.GameObject go = new GameObject();
        go.SetParent(R.game.Dungeon.gameObject);
        go.name = "ArcticBaseShape";
        go.AddComponent<ArcticBaseInspection>();

        // Resolved once and reused for the door and window pass at the end of each zone.
        int doorsAndWindows = LayerMask.NameToLayer("DoorsAndWindows");

        int c = 0;
        for (int i = 0; i < a.zones.Count; ++i)
        {
            ZoneShape zone = a.zones[i];
            // The zone's existing inspection object is reused and renamed; a hidden companion is
            // created only when missing.
            GameObject sc = zone.Inspection;
            //real interior (hidden)
            if (zone.hiddenZoneInspection == null)
            {
                zone.hiddenZoneInspection = new GameObject();
            }
            zone.hiddenZoneInspection.SetParent(go);
            // Zone object sits at the world centre of its border bounds.
            sc.transform.position = ToWorld(zone.shape.border.GetBounds().center);
            for (int j = 0; j < sc.transform.childCount; ++j)
            {
                Transform child = sc.transform.GetChild(j);
                // Moves each direct child to the world origin, not to the zone's local origin,
                // because transform.position is in world space.
                child.transform.position = Vector3.zero;
            }
            sc.name = "zone_" + (c++);
            zone.hiddenZoneInspection.name = "hiden_" + sc.name;
            sc.SetParent(go);
            GridShapeGizmo giz = sc.AddComponent<GridShapeGizmo>();
            // 200 / 1000f evaluates to 0.2 in floating point; integer division would have given 0.
            giz.extrude = 200 / 1000f;
            giz.height = 200 / 1000f;
            giz.gridShape = a.zones[i].shape.border;
            // Zone preview planes start inactive so they show only when enabled by hand.
            GameObject ga = CreatePlane(a.zones[i].shape);
            ga.SetParent(sc);
            ga.SetActive(false);
            foreach (BuildingShape building in zone.buildings)
            {
                GameObject gb = new GameObject();
                gb.transform.position = ToWorld(building.border.GetBounds().center);
                // Name is the building tag, or Untagged, followed by the texture name in brackets,
                // so building.texture must be set.
                gb.name = (building.tag == null ? "Untagged" : building.tag.name) + "(" + building.texture.name + ")";
                gb.SetParent(sc);
                building.inspection = gb;

                // walls
                if (building.walls != null)
                {
                    building.walls.SetParent(gb);
                }
                // Queue is set before combining; since SetRenderQueue edits shared materials the
                // combined walls use the same values.
                SetRenderQueue(building.walls, 1990, true);

                if (building.walls != null)
                {
                    CombineChildren cwall = building.walls.AddComponent<CombineChildren>();
                    cwall.shadowCasting = UnityEngine.Rendering.ShadowCastingMode.TwoSided;
                    cwall.Combine();

                    // Outer walls go on RoomStreet, which the street light mask includes and
                    // interior masks do not, so only street lights reach them.
                    building.walls.SetLayerRecursively(LayerMask.NameToLayer("RoomStreet"));
                }

                GameObject gc = CreatePlane(building);
                // A building's Offset has no +1 zone adjustment, so the tile CreatePlane removes is
                // added back.
                gc.transform.position += new Vector3(3, 0, 3);
                gc.SetParent(gb);
                gc.SetActive(false);

                // Negative extrude draws the building gizmo inward, opposite to the zone and room
                // gizmos.
                GridShapeGizmo buildingGizmo = gb.AddComponent<GridShapeGizmo>();
                buildingGizmo.gridShape = building.border;
                buildingGizmo.extrude = -0.2f;

                // rooms
                int j = 0;
                // Appends the street room once after the listed rooms, so it is handled last and
                // its name suffix equals rooms.Count.
                foreach (RoomShape room in building.rooms.Concat(Enumerable.Repeat(building.streetRoom, 1)))
                {
                    GameObject gd = new GameObject();
                    gd.transform.position = ToWorld(room.border.GetBounds().center);
                    // Rooms without a tag are named Untagged plus their running index.
                    gd.name = (room.tag != null ? room.tag.name : "Untagged") + "_" + (j++);
                    gd.SetParent(gb);

                    // roofs
                    if (room.roof != null)
                    {
                        room.roof.SetParent(gd);
                    }

                    // walls
                    if (room.walls != null)
                    {
                        room.walls.SetParent(gd);
                        // Walls are combined with two-sided shadows and get an observer bound to
                        // the room entity; floors below get the same observer but no shadows.
                        var cr = room.walls.AddComponent<CombineChildren>();
                        cr.shadowCasting = UnityEngine.Rendering.ShadowCastingMode.TwoSided;
                        cr.Combine();

                        var rso = room.walls.AddComponent<RoomSituationObserver>();
                        rso.Room = room.entity;
                    }

                    // floor
                    if (room.floor != null)
                    {
                        room.floor.SetParent(gd);

                        // destroyAfterOptimized is set for floors only; walls keep the default.
                        var cr = room.floor.AddComponent<CombineChildren>();
                        cr.destroyAfterOptimized = true;
                        cr.shadowCasting = UnityEngine.Rendering.ShadowCastingMode.Off;
                        cr.Combine();

                        var rso = room.floor.AddComponent<RoomSituationObserver>();
                        rso.Room = room.entity;
                    }

                    // queue
                    SetRenderQueue(room.walls, 1991);
                    // Runs even when walls, floor or roof are null, since SetRenderQueue returns
                    // early on null.
                    SetRenderQueue(room.floor, 2010);
                    SetRenderQueue(room.roof, 1989);
                    GridShapeGizmo rgz = gd.AddComponent<GridShapeGizmo>();
                    rgz.extrude = 200 / 1000f;
                    rgz.height = 200 / 1000f;
                    rgz.gridShape = room.border;

                    // Only rooms the gameplay generator built an interior for have a root to
                    // attach.
                    if (gpg.roomGenerators.ContainsKey(room))
                    {
                        var interior = gpg.roomGenerators[room];
                        interior.root.SetParent(gd);
                    }

                    // Every prop instance of the room is collected under Instances so that
                    // SpecifyRoomLayer, called right after this loop, puts them on the room layer
                    // as well.
                    var prs = new GameObject("Instances");
                    prs.SetParent(gd);
                    foreach (PropsEntity p in room.entity.Props)
                    {
                        p.Instance.gameObject.SetParent(prs);
                    }

                    //layers
                    SpecifyRoomLayer(room, gd);

                }
            }

            // Runs after every room of the zone has its layer, so door and window instances end on
            // DoorsAndWindows even where a room pass had recursively set them to a room layer.
            foreach (BuildingShape building in zone.buildings)
            {
                building.entity.AllDoors.ForEach(d => d.Instance.gameObject.SetLayerRecursively(doorsAndWindows));
                building.entity.Windows.ForEach(d => d.Instance.gameObject.SetLayerRecursively(doorsAndWindows));
            }
        }
    }

    /// <summary>
    /// Keeps the first shape where it is and walks each later shape, in list order, along its own
    /// random direction until it clears every shape placed before it, with the one-tile extra
    /// margin on. Fewer than two shapes returns at once, without applying offsets.
    /// </summary>
    public static void SeperateFromFirst(List<BuildingShape> shapes, Random rand)
    {
        if (shapes.Count < 2)
        {
            return;
        }

        // Shapes placed so far; a shape only avoids those before it, never those after.
        List<BuildingShape> from = new List<BuildingShape>();
        from.Add(shapes[0]);
        for (int i = 1; i < shapes.Count; ++i)
        {
            // Uniform random angle in radians gives a unit direction vector for the walk.
            float angle = rand.NextFloat() * 2 * Mathf.PI;
            Vector2 dir = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle));
            SeparateBuilding(shapes[i], from, dir, true);
            from.Add(shapes[i]);
        }
        // Hands each final Offset to ApplyOffset once every shape has been placed.
        foreach (BuildingShape shape in shapes)
        {
            ApplyOffsetBuilding(shape, shape.Offset);
        }
    }

    /// <summary>
    /// Places each building so it touches the previous one in the list with at least one tile of
    /// shared wall while avoiding all earlier ones. Unlike SeperateFromFirst, offsets are applied
    /// even when the list holds a single shape.
    /// </summary>
    public static void SeperateConnectingByOrder(List<BuildingShape> shapes, Random rand)
    {
        if (shapes.Count > 1)
        {
            List<BuildingShape> from = new List<BuildingShape>();
            from.Add(shapes[0]);
            for (int i = 1; i < shapes.Count; ++i)
            {
                SeparateBuildingConnecting(shapes[i], shapes[i - 1], from, rand, 1);
                from.Add(shapes[i]);
            }
        }
        foreach (BuildingShape shape in shapes)
        {
            ApplyOffsetBuilding(shape, shape.Offset);
        }
    }

    /// <summary>
    /// Zone variant of the chain placement. The wall length required between zone i and zone i-1
    /// comes from zone i-1's chosen target budget, raised to at least 1. A zone whose predecessor
    /// has no entity or no budget is logged and skipped: it is neither moved nor added to the list
    /// later zones must avoid.
    /// </summary>
    public static void SeperateConnectingByOrder(List<ZoneShape> zones, Random rand)
    {
        if (zones.Count > 1)
        {
            List<BuildingShape> from = new List<BuildingShape>();
            from.Add(zones[0].shape);
            for (int i = 1; i < zones.Count; ++i)
            {
                if (zones[i - 1].entity == null)
                {
                    LogModule<LogModuleConfigs.Global>.e("zones[i - 1].entity is null!");
                    continue;
                }

                if (zones[i - 1].entity.ChoosenTargetBudget == null)
                {
                    LogModule<LogModuleConfigs.Global>.e("No choosen budget!");
                    continue;
                }

                // Example: a budget value of 0 or negative becomes 1, while 3 demands a shared
                // wall of three tiles.
                int minConnectLen = zones[i - 1].entity.ChoosenTargetBudget.minZoneConnectionLength;
                if (minConnectLen < 1)
                {
                    minConnectLen = 1;
                }
                SeparateBuildingConnecting(zones[i].shape, zones[i - 1].shape, from, rand, minConnectLen);
                from.Add(zones[i].shape);
            }
        }
        // Applies every zone's offset, including skipped ones, after all placement is done.
        foreach (ZoneShape zone in zones)
        {
            ApplyOffsetBuilding(zone.shape, zone.shape.Offset);
        }
    }

    /// <summary>
    /// Tries up to 20 random directions. Each try moves the building's centre onto the partner's
    /// centre, walks it outward until it collides with nothing in from, and accepts the spot if its
    /// border and the partner's share a segment of at least minConnectLen. If no try succeeds,
    /// GenLog.Fatal is called and the building keeps its last position.
    /// </summary>
    public static void SeparateBuildingConnecting(BuildingShape building, BuildingShape connectWith,
        List<BuildingShape> from, Random rand, int minConnectLen)
    {
        List<BuildingShape> others = new List<BuildingShape>();
        others.AddRange(from);
        others.Add(building);

        int maxTryCount = 20;

        for (int i = 0; i < maxTryCount; ++i)
        {
            float angle = rand.NextFloat() * 2 * Mathf.PI;
            Vector2 dir = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle));
            // Resetting to the partner's centre on every try makes each attempt independent of the
            // previous one.
            building.OffsetCenter = connectWith.OffsetCenter;
            // Extra margin off, so a shape may end up edge to edge with others, which is what lets
            // the two walls meet.
            SeparateBuilding(building, from, dir, false);

            // Offsets are passed explicitly so IsConnected can test the walls in grid space before
            // ApplyOffset runs.
            bool connected = IsConnected(building, building.Offset, connectWith, connectWith.Offset, minConnectLen);
            if (connected)
            {
                return;
            }
        }

        GenLog.Fatal("SeparateConnecting attemps count limit reached.");
    }

    /// <summary>
    /// Steps a shape along a direction until it no longer collides with any shape in from. The
    /// float position accumulates and is truncated toward zero on each step, and the test happens
    /// before moving, so a shape that already fits stays put. Example from (0,0) with direction
    /// (0.6,0.8): tested offsets are (0,0), (0,0), (1,1), (1,2), (2,3). The loop has no step limit.
    /// </summary>
    public static void SeparateBuilding(BuildingShape building, List<BuildingShape> from, Vector2 inDirection, bool extra)
    {
        Vector2 posF = building.Offset;

        for (; ; )
        {
            // The int cast truncates toward zero, so near zero negative steps round up, for
            // example -0.6 becomes 0.
            building.Offset = new Vector2Int((int)posF.x, (int)posF.y);
            posF += inDirection;

            if (!Collide(building, from, extra))
            {
                break;
            }
        }
    }

    /// <summary>
    /// True as soon as any shape in the list collides with the given one; an empty list gives
    /// false.
    /// </summary>
    public static bool Collide(BuildingShape building, List<BuildingShape> with, bool extra)
    {
        foreach (BuildingShape a in with)
        {
            if (Collide(building, a, extra))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Square-versus-square test on grid cells: each cell is grown by its own extent, and e widens
    /// the gap needed on the high side of each comparison. Edges that touch count as colliding.
    /// Example: a (0,0) and b (3,0), both with extent 1: with e 0, 1 &lt; 2 separates them; with e
    /// 1, 2 &lt; 2 fails and the y tests also fail, so they collide.
    /// </summary>
    public static bool CollidePixel(Vector2Int a, int aExt, Vector2Int b, int bExt, int e)
    {
        if (a.x + aExt + e < b.x - bExt)
        {
            return false;
        }
        if (a.x - aExt > b.x + bExt + e)
        {
            return false;
        }
        if (a.y + aExt + e < b.y - bExt)
        {
            return false;
        }
        if (a.y - aExt > b.y + bExt + e)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Two-stage overlap test. Stage one builds each shape's rectangle from its Offset and texture
    /// size, grown by its distance on all sides and by one more tile on the high sides when extra
    /// is set, and returns false if they do not meet. Stage two then compares texture pixels.
    /// </summary>
    public static bool Collide(BuildingShape a, BuildingShape b, bool extra)
    {
        int aExt = a.distance;
        int bExt = b.distance;
        // The extra margin is one tile, added only to the max corners of both rectangles.
        int extraExt = extra ? 1 : 0;

        Rect ar = new Rect();
        Vector2 artlVec = new Vector2(-aExt, -aExt);
        Vector2 artrVec = new Vector2(aExt + extraExt, aExt + extraExt);
        ar.min = a.Offset.ToVector2() + artlVec;
        ar.max = a.Offset.ToVector2() + artrVec + new Vector2(a.texture.width, a.texture.height);

        Rect br = new Rect();
        Vector2 brtlVec = new Vector2(-bExt, -bExt);
        Vector2 brtrVec = new Vector2(bExt + extraExt, bExt + extraExt);
        br.min = b.Offset.ToVector2() + brtlVec;
        br.max = b.Offset.ToVector2() + brtrVec + new Vector2(b.texture.width, b.texture.height);

        if (!ar.Intersect(br))
        {
            return false;
        }

        // Exact branch: with no margins at all, a collision means some non-clear pixel of a lands
        // on a non-clear pixel of b.
        if (extraExt == 0 && aExt == 0 && bExt == 0)
        {
            for (int i = 0; i < a.texture.width; ++i)
            {
                for (int j = 0; j < a.texture.height; ++j)
                {
                    Color ac = a.texture.GetPixel(i, j);

                    if (ac == Color.clear)
                    {
                        continue;
                    }


                    // br has no margins in this branch, and Rect.Contains excludes the max edge,
                    // so the mapped b coordinates below stay inside b's texture.
                    Vector2 aPos = new Vector2(a.Offset.x + i, a.Offset.y + j);
                    if (!br.Contains(aPos))
                    {
                        continue;
                    }

                    // World cell of a's pixel converted into b's texture coordinates.
                    int bf = a.Offset.x + i - b.Offset.x;
                    int bs = a.Offset.y + j - b.Offset.y;

                    Color bc = b.texture.GetPixel(bf, bs);
                    if (bc == Color.clear)
                        continue;

                    return true;
                }
            }
        }
        else
        {
            // Margin branch: compares every white pixel of a with every white pixel of b through
            // CollidePixel, so its cost grows with the product of both texture areas. Only pure
            // white counts here, unlike the exact branch which accepts any non-clear colour.
            for (int i = 0; i < a.texture.width; ++i)
            {
                for (int j = 0; j < a.texture.height; ++j)
                {
                    Color ac = a.texture.GetPixel(i, j);
                    if (ac != Color.white)
                        continue;

                    Vector2Int ap = new Vector2Int(i, j) + a.Offset;

                    for (int bi = 0; bi < b.texture.width; ++bi)
                    {
                        for (int bj = 0; bj < b.texture.height; ++bj)
                        {
                            Color bc = b.texture.GetPixel(bi, bj);
                            if (bc != Color.white)
                                continue;

                            Vector2Int bp = new Vector2Int(bi, bj) + b.Offset;

                            if (!CollidePixel(ap, aExt, bp, bExt, extraExt))
                                continue;

                            return true;
                        }
                    }
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Builds one door per edge of a spanning tree over the building's rooms, grown from startRoom.
    /// First every ordered pair of rooms gets its first shared wall of at least
    /// minWallLengthForDoor tiles. Then the search repeatedly routes the lowest-indexed unrouted
    /// neighbour of the current room and, when the current room has none, backtracks through routed
    /// rooms from newest to oldest. The loop only ends once all rooms are routed, so every room
    /// must be reachable through shared walls from startRoom.
    /// </summary>
    public static List<DoorShape> GetInsideDoorPositions(BuildingShape building, RoomShape startRoom, Random rand)
    {
        List<DoorShape> result = new List<DoorShape>();

        int roomCount = building.rooms.Count;

        // A matrix, where (i, j) denotes if a wall connects room i and j. 
        GridLine[,] connectionMatrix = new GridLine[roomCount, roomCount];

        // let's start from the route, which is directly connected to building's outer gate

        // The set of rooms that has been routed
        List<RoomShape> routedRooms = new List<RoomShape>();
        // The list of rooms that hasn't been processed yet
        List<RoomShape> remainRooms = new List<RoomShape>(building.rooms);

        // Returns the first qualifying overlap in list order, not the longest one, or
        // default(GridLine) when none qualifies.
        Func<List<GridLine>, List<GridLine>, GridLine> FindAnySharedSegment = delegate (List<GridLine> linesA, List<GridLine> linesB)
        {
            foreach (GridLine a in linesA)
            {
                foreach (GridLine b in linesB)
                {
                    GridLine inter = GridLine.GetGridSharedSegment(a, b);
                    if (inter.Length >= minWallLengthForDoor)
                    {
                        return inter;
                    }
                }
            }
            return default(GridLine);
        };

        // Both (i,j) and (j,i) are computed separately; Search reads the row of the room it
        // expands from.
        for (int i = 0; i < roomCount; ++i)
        {
            RoomShape shapeA = building.rooms[i];
            for (int j = 0; j < roomCount; ++j)
            {
                if (i == j)
                {
                    continue;
                }

                RoomShape shapeB = building.rooms[j];
                GridLine shared = FindAnySharedSegment(shapeA.border.GetGridLines(), shapeB.border.GetGridLines());

                connectionMatrix[i, j] = shared;
            }
        }

        // Routes one neighbour of room index and returns its index, or -1 when no unrouted room
        // shares a wall with it. Example: rooms 0 and 2 touch room 1 only, start 0: Search(0)
        // gives 1 with door 0-1, Search(1) gives 2 with door 1-2.
        Func<int,int> Search = delegate (int index)
        {
            for (int i = 0; i < roomCount; ++i)
            {
                RoomShape shape = building.rooms[i];
                if (connectionMatrix[index, i].IsZero || !remainRooms.Contains(shape))
                {
                    continue;
                }

                routedRooms.Add(shape);
                remainRooms.Remove(shape);
                RoomShape roomA = building.rooms[index];
                RoomShape roomB = building.rooms[i];

                // Skips creating a door when the pair already has one, checked with IsSame.
                if (!result.Any(door => door.IsSame(roomA, roomB)))
                {
                    DoorShape newDoor = CreateDoorShape(connectionMatrix[index, i], rand);
                    newDoor.roomA = roomA;
                    newDoor.roomB = roomB;
                    result.Add(newDoor);
                }

                return i;
            }
            return -1;
        };

        // start route from startRoom
        routedRooms.Add(startRoom);
        // startRoom must be in building.rooms; its index is the first one expanded.
        remainRooms.Remove(startRoom);
        int firstIndex = building.rooms.FindIndex(room => room == startRoom);

        // Backtracking example: room 0 touches 1 and 2, room 1 touches only 0. Search(0) gives 1,
        // Search(1) gives -1, the loop retries from room 1 and then room 0, and Search(0) now
        // gives 2.
        while (remainRooms.Count > 0)
        {
            firstIndex = Search(firstIndex);
            for (int i = routedRooms.Count - 1; i >= 0 && firstIndex == -1; --i)
            {
                firstIndex = Search(building.rooms.FindIndex(room => room == routedRooms[i]));
            }
        }

        return result;
    }

    /// <summary>
    /// Fixes a building's doors: it records room adjacency, takes any preset outside doors or else
    /// finds candidates, keeps the candidate nearest to centerPosition and, in larger buildings,
    /// the farthest one too. It then builds inside doors from the nearest door's room unless some
    /// are preset, and prepares the building's indexes. Needs at least one candidate, because First
    /// throws on an empty list.
    /// </summary>
    public static void GenerateBuildingRoute(BuildingShape building, Vector3 centerPosition, Random rand)
    {
        Profile.Interval("GenerateBuildingRoute");
        SetRoomConnections(building);

        // Preset outside doors are only reordered and trimmed to one or two here, not replaced by
        // new ones.
        List<DoorShape> doors = building.OutsideDoorShapes;
        if (doors == null || doors.Count == 0)
        {
            doors = GetOutsideDoorPositions(building, rand);
        }
        // centerPosition converts implicitly to Vector2, dropping z. Example: a door at (2,0) and
        // a centre of (5,4,z) are 5 apart.
        List<DoorShape> doorsClose = doors.OrderBy(door => Vector2.Distance(door.position, centerPosition)).ToList();
        building.OutsideDoorShapes = new List<DoorShape>();
        building.OutsideDoorShapes.Add(doorsClose.First());
        // Second door is the farthest candidate, added only when there are two or more candidates
        // and the room count reaches AddSecondOutsideDoorIfRooms.
        if (doorsClose.Count > 1 && building.rooms.Count >= config.generationSettings.AddSecondOutsideDoorIfRooms)
        {
            building.OutsideDoorShapes.Add(doorsClose.Last());
        }

        // Routing starts from the room that owns the first, nearest outside door.
        if (building.InsideDoorShapes == null || building.InsideDoorShapes.Count == 0)
        {
            building.InsideDoorShapes = GetInsideDoorPositions(building, building.OutsideDoorShapes[0].roomA, rand);
        }
        building.PrepareIndexes();
        Profile.IntervalEnd();
    }

    /// <summary>
    /// Finds at most one candidate outside door per outer border line. For each room, every room
    /// line overlapping the border line by at least one tile creates a fresh random door, each
    /// overwriting the last. The door is then claimed by the first room with a parallel line
    /// through its grid cell; a door claimed by no room is dropped.
    /// </summary>
    public static List<DoorShape> GetOutsideDoorPositions(BuildingShape building, Random rand)
    {
        List<DoorShape> doors = new List<DoorShape>();
        List<GridLine> buildingLines = building.border.GetGridLines();
        List<RoomShape> rooms = new List<RoomShape>(building.rooms);

        // Random draws happen once per overlapping segment, so the number of draws depends on the
        // wall layout.
        foreach (GridLine buildingLine in buildingLines)
        {
            // Created per border line and carried across the room loop, so a door made from one
            // room's segment may be claimed by a later room whose line passes through the same
            // cell.
            DoorShape door = new DoorShape();
            foreach (RoomShape room in rooms)
            {
                List<GridLine> roomLines = room.border.GetGridLines();
                foreach (GridLine roomLine in roomLines)
                {
                    GridLine doorLine = GridLine.GetGridSharedSegment(roomLine, buildingLine);
                    if (doorLine.Length >= minWallLengthForDoor)
                    {
                        door = CreateDoorShape(doorLine, rand);
                    }
                }
                // Requires matching orientation so a perpendicular room wall ending at the door
                // cell does not claim it.
                if (roomLines.Any(roomLine => roomLine.ContainsPoint(door.gridPosition) && buildingLine.IsGridLineX == roomLine.IsGridLineX))
                {
                    door.roomA = room;
                    break;
                }
            }

            if(door.roomA != null)
            {
                doors.Add(door);
            }
        }

        return doors;
    }

    /// <summary>
    /// Picks a random tile on the wall that keeps tilesFromWallCorner tiles clear of each end,
    /// clamped to at most half the wall length. Example: Length 3 with a setting of 2 clamps to 3 /
    /// 2 = 1. The float position is shifted half a tile along the wall so the door sits in the
    /// middle of its tile.
    /// </summary>
    static DoorShape CreateDoorShape(GridLine wall, Random rand)
    {
        DoorShape door = new DoorShape();
        // Reads the static config, so a generator must have been constructed before any door is
        // made.
        door.gridPosition = wall.GetRandomPointOnLine(rand, Mathf.Clamp(config.generationSettings.tilesFromWallCorner, 0, wall.Length / 2));
        // Example: for a wall running along y, grid position (4,7) gives position (4, 7.5).
        Vector2 progress = (wall.IsGridLineX ? Vector2.up : Vector2.right) / 2;
        door.position = (Vector2)door.gridPosition;
        door.position += progress;
        door.angle = GridShape.GridAnchorToAngle(wall.anchor);
        door.anchor = wall.anchor;
        return door;
    }

    /// <summary>
    /// True when some line of a and some line of b, each moved by its offset, share a segment of at
    /// least minConnectLen tiles. The shapes' own Offset fields are not read here; only the passed
    /// offsets count.
    /// </summary>
    public static bool IsConnected(BuildingShape a, Vector2Int aOffset, BuildingShape b, Vector2Int bOffset, int minConnectLen)
    {
        List<GridLine> aLines = a.border.GetGridLines();
        List<GridLine> bLines = b.border.GetGridLines();

        foreach (GridLine al in aLines)
        {
            foreach (GridLine bl in bLines)
            {
                // Copies each line with the offset added so the border data itself is left
                // unchanged.
                GridLine fixedAl = new GridLine() { start = al.start + aOffset, end = al.end + aOffset, anchor = al.anchor };
                GridLine fixedBl = new GridLine() { start = bl.start + bOffset, end = bl.end + bOffset, anchor = bl.anchor };
                GridLine shared = GridLine.GetGridSharedSegment(fixedAl, fixedBl);
                if (shared.Length < minConnectLen)
                {
                    continue;
                }

                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Paints a square of colour from (x+from, y+from) to (x+extrude, y+extrude), clipped to the
    /// texture. Only clear or white pixels are overwritten, so earlier colours such as red
    /// footprints and blue doors survive. With from left null the square is centred: extrude 2
    /// gives 5x5. With from -1 and extrude 0 it is the 2x2 block covering x-1..x and y-1..y.
    /// </summary>
    public static void SetPixelExtruded(Texture2D texture, int x, int y, Color color, int extrude, int? from = null)
    {
        // A non-null from replaces only the lower bound; the upper bound stays at extrude.
        int fromV = from == null ? -extrude : from.Value;

        for (int i = fromV; i <= extrude; ++i)
        {
            for (int j = fromV; j <= extrude; ++j)
            {
                int fx = x + i;
                int fy = y + j;
                if (fx < 0)
                {
                    continue;
                }
                if (fy < 0)
                {
                    continue;
                }
                if (fx >= texture.width)
                {
                    continue;
                }
                if (fy >= texture.height)
                {
                    continue;
                }

                Color pixelColor = texture.GetPixel(fx, fy);
                // Colours other than clear and white act as a write mask.
                if (pixelColor != Color.clear && pixelColor != Color.white)
                {
                    continue;
                }

                texture.SetPixel(fx, fy, color);
            }
        }
    }

    /// <summary>
    /// Copies a source mask into dest at (x,y). The first pass paints a white square of half-size
    /// extrude around every white source pixel, growing the shape outward. If selfColor is given, a
    /// second pass paints that colour in 2x2 blocks reaching one tile toward lower x and y from
    /// each white source pixel. Example: a white source pixel at (0,0) with x=y=10 and extrude 2
    /// gives white over 8..12 and selfColor over 9..10 on both axes.
    /// </summary>
    public static void BlitExtruded(Texture2D dest, Texture2D source, int x, int y, int extrude, Color? selfColor = null)
    {
        for (int i = 0; i < source.width; ++i)
        {
            for (int j = 0; j < source.height; ++j)
            {
                Color p = source.GetPixel(i, j);
                if (p != Color.white)
                {
                    continue;
                }

                SetPixelExtruded(dest, x + i, y + j, p, extrude);
            }
        }

        // The second pass runs only after all white has been painted, so footprint colour
        // overwrites the white halo but not colours from earlier calls.
        if (selfColor != null)
        {
            for (int i = 0; i < source.width; ++i)
            {
                for (int j = 0; j < source.height; ++j)
                {
                    Color p = source.GetPixel(i, j);
                    if (p != Color.white)
                    {
                        continue;
                    }

                    SetPixelExtruded(dest, x + i, y + j, selfColor.Value, 0, -1);
                }
            }
        }
    }

    /// <summary>
    /// Draws a zone mask around its buildings and derives the zone border from it. The texture
    /// covers the buildings' combined bounds plus a margin; each building is painted as a red
    /// footprint inside a white halo of its own extrusion, and each outside door is marked with one
    /// blue pixel on the white halo just outside the building. The border comes from zoneBorder
    /// when given, otherwise FloorGenerator traces it from the texture.
    /// </summary>
    public static BuildingShape GenerateZoneShape(List<BuildingShape> buildings, int extrude, List<Vector2Int> zoneBorder = null)
    {
        int maxDistance;
        Rect br;

        // An empty list falls back to a fixed 6x3 rectangle at (5,8) with distance 5, so the zone
        // still gets a texture and a border.
        if (buildings.Count == 0)
        {
            br = new Rect(5, 8, 6, 3);
            maxDistance = 5;
        }
        else
        {
            br = buildings[0].border.GetBounds();
            for (int i = 1; i < buildings.Count; ++i)
            {
                Rect l = buildings[i].border.GetBounds();
                br.xMin = Mathf.Min(br.xMin, l.xMin);
                br.yMin = Mathf.Min(br.yMin, l.yMin);
                br.xMax = Mathf.Max(br.xMax, l.xMax);
                br.yMax = Mathf.Max(br.yMax, l.yMax);
            }
            // Largest building distance, so the margin below covers the widest halo.
            maxDistance = UniLinq.Enumerable.FindMax(buildings, b => b.distance).distance;
        }


        // Two tiles beyond the largest halo keep extruded pixels inside the texture. Example:
        // extrude 3 and largest distance 1 give 5.
        int outerExtrude = Math.Max(extrude, maxDistance) + 2;

        BuildingShape shape = new BuildingShape();
        // Example: combined bounds 20 wide with an outer extrude of 5 give a width of 30.
        int width = (int)Mathf.Ceil(br.width) + 2 * outerExtrude;
        int height = (int)Mathf.Ceil(br.height) + 2 * outerExtrude;
        shape.texture = new Texture2D(width, height);
        for (int i = 0; i < shape.texture.width; ++i)
        {
            for (int j = 0; j < shape.texture.height; ++j)
            {
                shape.texture.SetPixel(i, j, Color.clear);
            }
        }

        // Grid coordinate of texture pixel (0,0); subtracting it maps grid cells into texture
        // space.
        int ox = (int)br.xMin - outerExtrude;
        int oy = (int)br.yMin - outerExtrude;

        shape.TextureOffset = new Vector2Int(ox, oy);

        // Each building is painted with the larger of the zone extrusion and its own distance.
        foreach (BuildingShape b in buildings)
        {
            int fx = b.Offset.x - ox;
            int fy = b.Offset.y - oy;
            BlitExtruded(shape.texture, b.texture, fx, fy, Math.Max(extrude, b.distance), Color.red);
        }
        // Apply uploads the CPU-side pixel changes so the traced and displayed texture match.
        shape.texture.Apply();

        shape.border = new GridShape();
        if (zoneBorder != null)
        {
            shape.border.points = zoneBorder;
        }
        else
        {
            // Tracing reads the texture after the first Apply, before doors are marked.
            shape.border.points = FloorGenerator.GetZoneShape(shape.texture);
        }

        // One tile in from the texture origin; CreatePlane subtracts this tile again for previews.
        // Example: ox 5 gives Offset.x 6.
        shape.Offset = new Vector2Int(ox + 1, oy + 1);

        // Moves the border one step in the direction ExtrudeFromDir takes for -1, after the offset
        // is set.
        shape.border.ExtrudeFromDir(-1);

        // Door marking needs the finished texture, so it runs after the border is built.
        foreach (BuildingShape b in buildings)
        {
            int fx = b.Offset.x - ox;
            int fy = b.Offset.y - oy;
            if (b.OutsideDoorShapes != null)
                foreach (DoorShape d in b.OutsideDoorShapes)
                {
                    Vector2Int gp = d.gridPosition;
                    foreach (GridLine l in b.border.GetGridLines())
                    {
                        if (l.ContainsPoint(gp))
                        {
                            // Rotates the line direction to its right-hand normal. A line from
                            // (0,0) to (0,4) gives (4,0), normalized to right, so the door cell
                            // moves one tile to -x; the reversed line gives left and is left
                            // alone.
                            Vector2Int offs = l.end - l.start;
                            Vector2 newValue = new Vector2(offs.y, -offs.x);
                            offs = (Vector2Int)newValue.normalized;
                            if (offs == Vector2.right || offs == Vector2.up)
                            {
                                gp -= offs;
                                break;
                            }
                        }
                    }

                    // From grid to texture coordinates.
                    gp.x -= ox;
                    gp.y -= oy;

                    // If the cell is not halo white, the four edge neighbours are tried first,
                    // then the diagonals; if none is white the original cell is kept.
                    if (shape.texture.GetPixel(gp.x, gp.y) != Color.white)
                    {
                        gp = FindPosDoorInWhitePix(shape, gp, false);
                        if (shape.texture.GetPixel(gp.x, gp.y) != Color.white)
                        {
                            gp = FindPosDoorInWhitePix(shape, gp, true);
                        }
                    }
                    // Blue marks the door cell in the mask and is protected from later white or
                    // red writes by SetPixelExtruded.
                    shape.texture.SetPixel(gp.x, gp.y, Color.blue);
                }
        }

        shape.texture.Apply();
        
        return shape;
    }

    /// <summary>
    /// Searches the 3x3 neighbourhood of doorPos for the first white pixel. With useDiagonal false
    /// it tests the four edge neighbours in the order (-1,0), (0,-1), (0,1), (1,0); with true it
    /// tests the four diagonals and the centre cell. Returns doorPos unchanged when nothing
    /// matches.
    /// </summary>
    public static Vector2Int FindPosDoorInWhitePix(BuildingShape buildings, Vector2Int doorPos, bool useDiagonal)
    {
        for (int x = -1; x <= 1; x++)
        {
            for (int y = -1; y <= 1; y++)
            {
                // Skips a cell when its being the centre or a diagonal differs from useDiagonal.
                if (useDiagonal != (((x == 0 && y == 0) || (x != 0 && y != 0)))) continue;
                Vector2Int pos = doorPos + new Vector2Int(x, y);
                if (buildings.texture.GetPixel(pos.x, pos.y) == Color.white)
                    return pos;
            }
        }
        return doorPos;
    }

    /// <summary>
    /// Attaches a building shape to a zone and creates its entity, linked both ways and to the
    /// base. The door route is computed from the border centre, and the building's doors are then
    /// appended to the zone's door lists. Those lists get copies of the elements, so later changes
    /// to the building's lists are not reflected.
    /// </summary>
    public BuildingEntity AddBuilding(ZoneShape zone, BuildingShape buildingShape, Random rnd)
    {
        buildingShape.zone = zone;
        zone.buildings.Add(buildingShape);
        BuildingEntity building = new BuildingEntity();
        building.Shape = buildingShape;
        buildingShape.entity = building;
        building.ArcticBase = baseEntity;

        // Must run before the AddRange calls, since it fills OutsideDoorShapes and
        // InsideDoorShapes.
        GenerateBuildingRoute(buildingShape, buildingShape.border.CenterFloat, rnd);

        zone.doors.outsideDoors.AddRange(buildingShape.OutsideDoorShapes);
        zone.doors.insideDoors.AddRange(buildingShape.InsideDoorShapes);

        // Registration comes last, after the shape already has its doors.
        baseEntity.AddBuilding(building, zone.entity);

        return building;
    }

    /// <summary>
    /// Lists each pair of buildings whose borders share any non-zero segment. A pair that IsSame
    /// already matches in the list is skipped, and the search for a pair stops at its first shared
    /// segment. Cost grows with the square of the building count times the line counts.
    /// </summary>
    public static List<BuildingConnection> GetConnections(List<BuildingShape> buildings)
    {
        List<BuildingConnection> connections = new List<BuildingConnection>();
        foreach (BuildingShape building in buildings)
        {
            foreach (BuildingShape otherBuilding in buildings)
            {
                if (building == otherBuilding)
                {
                    continue;
                }

                // Checked before the border lines are fetched, so matched pairs cost only the Any
                // scan.
                if (connections.Any(c => c.IsSame(building, otherBuilding)))
                {
                    continue;
                }

                List<GridLine> linesA = building.border.GetGridLines();
                List<GridLine> linesB = otherBuilding.border.GetGridLines();
                bool hasConnection = false;
                foreach (GridLine a in linesA)
                {
                    foreach (GridLine b in linesB)
                    {
                        GridLine shared = GridLine.GetGridSharedSegment(a, b);
                        if (shared.IsZero)
                        {
                            continue;
                        }

                        connections.Add(new BuildingConnection() { a = building, b = otherBuilding });
                        hasConnection = true;
                        break;
                    }
                    if (hasConnection)
                    {
                        break;
                    }
                }
            }
        }

        return connections;
    }

    /// <summary>
    /// Creates a prop at a zone door, either as a blocker or as an entrance of that zone. A null
    /// prop does nothing.
    /// </summary>
    static void CreateZoneBlocker(ZoneShape zone, DoorShape door, Balance.CommonProps doorProp, Random rand,
        bool asEntrance)
    {
        if (doorProp == null) return;

        PropsEntity blocker = doorProp.CreateEntity(rand);

        // The prop belongs to no room; it sits on the door between zones.
        blocker.room = null;
        blocker.Position = door.position;
        blocker.Anchor = door.anchor;
        blocker.Angle = door.angle;
        // Blockers copy the blocker size from the zone's chosen target budget onto the door, so
        // that budget must be set for blockers.
        if (!asEntrance)
        {
            var budget = zone.entity.ChoosenTargetBudget;
            door.blockerWidth = budget.blockerWidth;
            door.blockerHeight = budget.blockerHeight;
        }

        // Only a door entity is bound back to the door shape; other prop types stay unbound.
        DoorEntity blockerDoor = blocker as DoorEntity;
        if (blockerDoor != null)
        {
            blockerDoor.Shape = door;
        }

        // Blockers and entrances go to separate lists on the zone entity.
        if (!asEntrance)
			zone.entity.Blockers.Add(blocker);
		else
			zone.entity.Entrances.Add(blocker);
    }

    /// <summary>
    /// Makes one door between each pair of consecutive zones, on their longest shared wall segment.
    /// A blocker from the previous zone's budget goes into that zone, and the next zone's entrance
    /// prop, if configured, goes into the next zone. The previous zone's entity and chosen target
    /// budget must both be set. If no segment is shared, the door is still made from a default
    /// GridLine.
    /// </summary>
    public static List<DoorShape> GenerateZonesPass(List<ZoneShape> shapes, Random rand)
    {
        List<DoorShape> result = new List<DoorShape>();
        for (int i = 1; i < shapes.Count; ++i)
        {
            List<GridLine> lines = shapes[i].shape.border.GetGridLines();
            List<GridLine> pairs = shapes[i - 1].shape.border.GetGridLines();
            GridLine bestAnswer = new GridLine();
            GridLine bestOther = new GridLine();
            foreach (GridLine a in lines)
            {
                foreach (GridLine b in pairs)
                {
                    GridLine intersection = GridLine.GetGridSharedSegment(a, b);
                    // Only a strictly longer overlap replaces the best, so among equal lengths the
                    // first found is kept.
                    if (intersection.Length <= bestAnswer.Length)
                    {
                        continue;
                    }
                    bestAnswer = intersection;
                    bestOther = b;
                }
            }

            // Midpoint of the segment; the half-tile shift below applies when Length is even, so
            // the door sits in the middle of a tile. Example: start (2,5), end (6,5), anchor Up,
            // even Length: (4,5) becomes (4.5,5).
            Vector2 doorPosition = (Vector2)bestAnswer.start;
            doorPosition += (Vector2)bestAnswer.end;
            doorPosition *= 0.5f;
            if (bestAnswer.Length % 2 == 0)
            {
                if (bestAnswer.anchor == GridAnchor.Up || bestAnswer.anchor == GridAnchor.Down)
                {
                    doorPosition.x += 0.5f;
                }
                else if (bestAnswer.anchor == GridAnchor.Right || bestAnswer.anchor == GridAnchor.Left)
                {
                    doorPosition.y += 0.5f;
                }
            }

            // Grid position uses integer division of the span, so the example above gives (4,5).
            // Angle and anchor come from the previous zone's line.
            DoorShape outdoorDoor = new DoorShape()
            {
                position = doorPosition,
                gridPosition = bestAnswer.start + (bestAnswer.end - bestAnswer.start) / 2,
                angle = GridShape.GridAnchorToAngle(bestOther.anchor),
                anchor = bestOther.anchor
            };

            result.Add(outdoorDoor);
            // The blocker is placed in the previous zone, on the shared door.
            CreateZoneBlocker(shapes[i - 1], outdoorDoor, shapes[i - 1].entity.ChoosenTargetBudget.Blocker, rand, false);
            if (shapes[i].config.EntranceProp != null)
            {
                CreateZoneBlocker(shapes[i], outdoorDoor, shapes[i].config.EntranceProp, rand, true);
            }
        }

        return result;
    }

    /// <summary>
    /// The generation pass over the zone list, in list order. Each zone gets its entity and a
    /// target budget drawn by probability. The zone's and the target's predefined buildings are
    /// generated with their own budgets (the target's as quest buildings), the premarkup buildings
    /// are marked up (unless the zone takes predefined buildings only), and GenerateZone throws the
    /// zone budget into them, adding common buildings where rooms run out. The buildings are then
    /// pushed apart and the zone outline is drawn around them, with lanes between their doors.
    /// Last, the zones are chained so neighbours share a wall, each zone's buildings and lanes
    /// follow its outline, and the doors between zones get their blockers. The gameplay generator
    /// already draws its own seeds from graph. Inspection objects and characters need the objects
    /// the builder spawns from the markers, so they come after this pass.
    /// </summary>
    public System.Collections.IEnumerator Generate(Balance.ZoneList zoneList, Random rand, PMRandom graph)
    {
        // Zones are processed in config order, and that order is the chain order used after this
        // loop.
        foreach (Balance.ArcticZoneConfig zconfig in zoneList.Zones)
        {
            ZoneShape zone = new ZoneShape { config = zconfig };
            baseShape.zones.Add(zone);
            baseEntity.ZoneEntities.Add(new ZoneEntity(zone, baseEntity));
            // Draws a target budget by probability when the zone has any, otherwise the zone has
            // no target.
            var target = zconfig.Budget.TargetBudgets == null ? null : zconfig.Budget.TargetBudgets.RandomChoiceProbability(rand);
            Balance.ArcticTargetConfig targetConfig = target == null ? null : target.budget;
            zone.entity.ChoosenTargetBudget = targetConfig;
            GenLog.Begin("ZONE {0}: target {1}", zconfig.name, targetConfig == null ? "none" : targetConfig.name);

            // Predefined buildings come before premarkup and the zone pass, so they are already in
            // zone.buildings when GenerateZone runs.
            foreach (Balance.ArcticBuildingConfig building in zconfig.buildings.predefined)
                gameplayGenerator.GenerateBuilding(building.template, building.budget, zone);
            if (targetConfig != null && targetConfig.predefined != null)
                foreach (Balance.ArcticBuildingConfig building in targetConfig.predefined)
                    gameplayGenerator.GenerateBuilding(building.template, building.budget, zone, true);

            // Zone premarkup templates are listed first, followed by the target's.
            var premarkup = zconfig.buildings.premarkup.AsEnumerable();
            if (targetConfig != null && targetConfig.premarkup != null)
                premarkup = premarkup.Concat(targetConfig.premarkup);
            if (!zconfig.predefinedBuildingsOnly)
                foreach (Balance.ArcticZoneConfig.TemplateSetting setting in premarkup)
                    for (int i = 0; i < setting.count; i++)
                        gameplayGenerator.PremarkupBuilding(zone, setting.template);
            // Yielding null lets whoever drives this enumerator pause between the building setup
            // and the zone pass.
            yield return null;

            // Hands GenerateZone's enumerator to the driver of this enumerator.
            yield return gameplayGenerator.GenerateZone(zconfig, zone);

            // Buildings are pushed apart before the outline is drawn, because GenerateZoneShape
            // reads their offsets and borders.
            SeperateFromFirst(zone.buildings, rand);
            // The target budget may replace the global zone extrusion.
            int extrude = targetConfig != null && targetConfig.overrideZoneExtrusion
                ? targetConfig.newZoneExtrusion
                : config.generationSettings.zoneExtrude;
            zone.shape = GenerateZoneShape(zone.buildings, extrude);
            // Lanes are prepared from the fresh outline; the chaining below shifts them with the
            // outline.
            zone.PrepareLanes();
            GenLog.End();
            yield return null;
        }

        // Chaining moves the zone outlines only, so each zone's buildings and lanes are moved by
        // the same shift.
        List<Vector2Int> before = baseShape.zones.ConvertAll(zone => zone.shape.Offset);
        SeperateConnectingByOrder(baseShape.zones, rand);
        for (int i = 0; i < baseShape.zones.Count; ++i)
        {
            // Example: an offset of (6,6) before and (20,6) after shifts that zone's buildings and
            // lanes by (14,0).
            Vector2Int shift = baseShape.zones[i].shape.Offset - before[i];
            baseShape.zones[i].buildings.ForEach(building => building.ApplyOffset(shift));
            baseShape.zones[i].ApplyOffsetLanes(shift);
        }

        // The base's own shape only carries the zone-to-zone doors, stored as its inside doors.
        baseShape.shape = new BuildingShape { InsideDoorShapes = GenerateZonesPass(baseShape.zones, rand) };
    }

    /// <summary>
    /// Thin wrapper that all separation passes use to commit a final offset.
    /// </summary>
    static void ApplyOffsetBuilding(BuildingShape building, Vector2Int offset)
    {
        building.ApplyOffset(offset);
    }

    /// <summary>
    /// Rebuilds the building's room adjacency list from scratch: one entry per pair of rooms whose
    /// borders share a non-zero segment. A pair IsSame already matches is skipped, so the reversed
    /// pair is not tested again when IsSame covers both orders.
    /// </summary>
    public static void SetRoomConnections(BuildingShape building)
    {
        // Replacing the list means repeated calls do not accumulate entries.
        building.roomConections = new List<RoomConnection>();

        foreach (RoomShape roomA in building.rooms)
        {
            foreach (RoomShape roomB in building.rooms)
            {
                if (roomA == roomB)
                {
                    continue;
                }

                if (building.roomConections.Any(connection => connection.IsSame(roomA, roomB)))
                {
                    continue;
                }

                List<GridLine> linesA = roomA.border.GetGridLines();
                List<GridLine> linesB = roomB.border.GetGridLines();
                bool hasConnection = false;
                foreach (GridLine a in linesA)
                {
                    if (hasConnection)
                    {
                        break;
                    }

                    foreach (GridLine b in linesB)
                    {
                        // The first shared segment found is enough to record the pair.
                        GridLine shared = GridLine.GetGridSharedSegment(a, b);
                        if (!shared.IsZero)
                        {
                            building.roomConections.Add(new RoomConnection() { roomA = roomA, roomB = roomB });
                            hasConnection = true;
                        }
                        if (hasConnection)
                        {
                            break;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Windows must be placed before lanterns, because lanterns keep their distance from existing
    /// windows. Both steps read OutsideDoorShapes, so GenerateBuildingRoute must have run first.
    /// </summary>
    public void PrepareOutsideWalls(BuildingShape building, Random rand)
    {
        SetWindowsPositions(building, rand);
        building.LanternsOutdoor = GetLanternsOutdoor(building, rand);
    }

    /// <summary>
    /// Places windows on each room wall that lies on the building's outer border. Each candidate
    /// tile first passes a random roll, then must lie at least the window spacing from every
    /// outside door and every window already placed in any room of the building. Windows face along
    /// the room line's anchor.
    /// </summary>
    void SetWindowsPositions(BuildingShape building, Random rand)
    {

        List<GridLine> lines = building.border.GetGridLines();

        int positionFromWallCornerCount = config.generationSettings.tilesFromWallCorner;
        float distanceBetweenWindows = config.generationSettings.distanceBetweenWindows;
        float windowProbability = config.generationSettings.windowProbability;
        // A building's custom budget overrides spacing and probability; the corner margin always
        // comes from the global settings.
        if (building.entity.CustomBudget != null)
        {
            distanceBetweenWindows = building.entity.CustomBudget.DistanceBetweenWindows;
            windowProbability = building.entity.CustomBudget.WindowsProbability;
        }

        // Windows placed earlier in this loop already count in the spacing checks.
        foreach (GridLine line in lines)
        {
            foreach (RoomShape room in building.rooms)
            {
                List<GridLine> otherLines = room.border.GetGridLines();
                foreach (GridLine otherLine in otherLines)
                {
                    GridLine shared = GridLine.GetGridSharedSegment(line, otherLine);
                    if (shared.Length < 1)
                    {
                        continue;
                    }

                    int len = shared.Length;
                    Vector2Int dir = shared.IsGridLineX ? new Vector2Int(0, 1) : new Vector2Int(1, 0);
                    // Leaves the corner margin at both ends. Example: length 8 with margin 2 tests
                    // offsets 2 to 5, four tiles.
                    for (int i = positionFromWallCornerCount; i < len - positionFromWallCornerCount; ++i)
                    {
                        Vector2Int gridPosition = shared.Min + dir * i;
                        // The roll happens before the spacing checks, so every candidate tile
                        // consumes one random number.
                        if (rand.NextFloat() >= windowProbability)
                        {
                            continue;
                        }

                        // Door spacing is measured from the door's half-tile-shifted position, not
                        // its grid cell.
                        if (building.OutsideDoorShapes.Any(door => Vector2.Distance(door.position, (Vector2)gridPosition) < distanceBetweenWindows))
                        {
                            continue;
                        }

                        if (building.rooms.SelectMany(r => r.Windows).Any(w => Vector2.Distance((Vector2)w.position, (Vector2)gridPosition) < distanceBetweenWindows))
                        {
                            continue;
                        }

                        // Stored on the room, so later rooms and later lines see it in the spacing
                        // check.
                        room.Windows.Add(new WallObjectShape() { position = gridPosition, anchor = otherLine.anchor });
                    }
                }
            }
        }
    }

    /// <summary>
    /// Outdoor lantern positions: one lantern at every outside door, then any border tile that
    /// passes the roll and is far enough from every lantern and window so far. Lanterns face the
    /// reverse of the wall's anchor.
    /// </summary>
    List<WallObjectShape> GetLanternsOutdoor(BuildingShape building, Random rand)
    {
        List<WallObjectShape> lanterns = new List<WallObjectShape>();

        float distanceBetweenLanterns = config.generationSettings.distanceBetweenLanterns;
        float lanternProbability = config.generationSettings.lanternProbability;
        if (building.entity.CustomBudget != null)
        {
            distanceBetweenLanterns = building.entity.CustomBudget.DistanceBetweenLanterns;
            lanternProbability = building.entity.CustomBudget.LanternProbability;
        }

        // Door lanterns come first and skip the roll and spacing checks, and they count in the
        // spacing checks for wall lanterns.
        foreach (DoorShape door in building.OutsideDoorShapes)
        {
            lanterns.Add(new WallObjectShape() { position = door.gridPosition, anchor = GridShape.ReversedAnchor(door.anchor) });
        }

        // Unlike windows, lanterns may sit on any tile of a border line, corners included.
        foreach (GridLine line in building.border.GetGridLines())
        {
            int len = line.Length;
            Vector2Int dir = line.IsGridLineX ? new Vector2Int(0, 1) : new Vector2Int(1, 0);
            // Every tile consumes one random number before the spacing checks.
            for (int i = 0; i < len; ++i)
            {
                Vector2Int gridPosition = line.Min + dir * i;
                if (rand.NextFloat() >= lanternProbability)
                {
                    continue;
                }

                // Spacing counts lanterns placed earlier in this same loop.
                if (lanterns.Any(lantern => Vector2.Distance((Vector2)lantern.position, (Vector2)gridPosition) < distanceBetweenLanterns))
                {
                    continue;
                }

                if (building.rooms.SelectMany(r => r.Windows).Any(w => Vector2.Distance((Vector2)w.position, (Vector2)gridPosition) < distanceBetweenLanterns))
                {
                    continue;
                }

                lanterns.Add(new WallObjectShape() { position = gridPosition, anchor = GridShape.ReversedAnchor(line.anchor) });
            }
        }

        return lanterns;
    }
}
