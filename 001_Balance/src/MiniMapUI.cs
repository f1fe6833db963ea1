/*
 * Draws the minimap for the current zone, or for all zones when showAllZones is set. DrawMap, run
 * from OnEnable, builds zone and building contours and icons for doors, props, characters and
 * building tags as point lists, shifted by positionShift and scaled to fit the panel. A fog-of-war
 * grid of sbyte codes in internalMap is built by InitForOfWar, which must run before the scheduler
 * calls UpdateTime; each update casts Bresenham rays from every hero to reveal cells and paint the
 * mask texture. LateUpdate redraws the camera-view quad each frame, and a click shrinks that quad,
 * moves the camera to the clicked point and grows it back. Per-building prop-icon panels are
 * pushed away from nearby doors, then flipped sideways by a coroutine while their rectangles
 * overlap.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;
using FullInspector;
using UniLinq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

public class MiniMapUI : BaseBehavior, IUpdatable {
    /// <summary>
    /// Each value is added to sbyte.MinValue when stored in internalMap, so unseen Border, Wall,
    /// ClosedDoor and OpenedDoor cells hold -128, -127, -126 and -125.
    /// </summary>
    private enum MapFlags : sbyte {
        Border = 0,
        Wall = 1,
        ClosedDoor = (Wall + 1),
        OpenedDoor = (ClosedDoor + 1),
    }

    private class PropAndState {
        public Balance.CommonProps prop;
        public string[] states;
        /// <summary>
        /// The prop must be equal, and then any state matches when the caller passes an empty state
        /// or when this entry lists no states (null or empty array); otherwise the state name must
        /// appear in states.
        /// </summary>
        public bool IsMatch(Balance.CommonProps oprop, string state) {
          return prop == oprop
            && (
              state.IsEmpty ()
              || states == null
              || states.Length == 0
              || states.Contains (state)
            )
          ;
        }
    }

    /// <summary>
    /// One prop icon kind: a prop matching any entry in props is drawn by renderer; angle is a base
    /// rotation, and rotate adds each prop's own angle on top.
    /// </summary>
    private class IconPreset {
        public PropAndState[] props;
        public UILineRenderer renderer;
        public bool rotate;
        public float angle;
    }

    private class IconCharacterPreset {
        public Balance.CharacterDescription[] characters;
        public CharacterState.StateType[] states;
        public UILineRenderer renderer;

        /// <summary>
        /// Both the character and the state must appear in their lists; each loop stops at its
        /// first hit, and an empty array on either side never matches.
        /// </summary>
        public bool IsMatch(Balance.CharacterDescription character, CharacterState.StateType state) {
            bool isCharacter = false;
            for (int i = 0; i < characters.Length && !isCharacter; ++i)
                isCharacter = characters [i] == character;
            bool isState = false;
            for (int i = 0; i < states.Length && !isState; ++i)
                isState = states [i] == state;
            return isCharacter && isState;
        }
    }

    /// <summary>
    /// Icon drawn at the centre of buildings whose tag equals tag and that have at least one
    /// available room.
    /// </summary>
    private class BuildingTagPreset
    {
        public BuildingTag tag;
        public UILineRenderer renderer;
        public float angle;
    }

    /// <summary>
    /// Matches a door blocker by its object name and lists the state names in which the props
    /// behind that blocker are drawn as open doors.
    /// </summary>
    public class BlockerConfig {
        public string propName;
        public string[] openBlockerStates;
    }

    /// <summary>
    /// Panel of distinct prop icons shown next to a building-tag icon; rect is an approximate
    /// extent used by SetPropsInBuildingsSize to detect overlapping panels.
    /// </summary>
    public class PropsInBuildingIcon
    {
        public class Icons
        {
            public Sprite sprite;
            public float angle;

            public Icons(Sprite sprite, float angle)
            {
                this.sprite = sprite;
                this.angle = angle;
            }
        }
        
        public GameObject contentBuilding;
        public BoxCollider2D boxCollider;
        public Rect rect;
        public Vector2 iconBuildingPos;
        public bool offsetToTheRight = false;
        public float offsetPosition;
        public float radiusIconBuild;
        public int iconsCount;
        /// <summary>
        /// Holds one entry per distinct sprite, and iconsCount is kept equal to its length.
        /// </summary>
        public List<Icons> icons = new List<Icons>();
    }

    public MiniMapLineRenderer zonesRenderer;
    public MiniMapLineRenderer buildingsRenderer;
    public UILineRenderer charactersRenderer;
    public UILineRenderer anabiosysCharactersRenderer;
    public UILineRenderer deadCharactersRenderer;
    public UILineRenderer directionCharactersRenderer;
    public UILineRenderer openDoorsRenderer;
    public UILineRenderer closeDoorsRenderer;
    public UILineRenderer cheatRenderer;
    public MiniMapLineRenderer cameraWindow;
    public GameObject scaler;
    /// <summary>
    /// Viewport x fraction that sets how far the bottom corners of the camera window are pulled in;
    /// with 0.8 they sit at viewport x 0.2 and 0.8 while the top corners stay at 0 and 1.
    /// </summary>
    [SerializeField, InspectorRange(0.5f, 1f)] private float CameraWindowButtomLine;
    [SerializeField]
    private IconPreset[] icons;
    [SerializeField]
    private IconCharacterPreset[] characterIcons;
    [SerializeField]
    private BuildingTagPreset[] buildingPresets;
    [SerializeField]
    private GameObject contentBuildingImage;
    [SerializeField]
    private bool drawCameraWindow;
    [SerializeField]
    private bool cheatMap;
    [SerializeField]
    private bool allVisible;
    [SerializeField]
    private bool hidePropIcons;
    /// <summary>
    /// In cheat mode without allVisible, only cells whose internalMap value equals this code are
    /// marked on the cheat layer.
    /// </summary>
    [SerializeField, Range(sbyte.MinValue, sbyte.MaxValue)]
    private int flag;
    /// <summary>
    /// Ray length in grid cells for each hero's reveal; radarPixelStep is the arc length between
    /// neighbouring rays.
    /// </summary>
    [SerializeField]
    private float radarRadius;
    [SerializeField]
    private float radarPixelStep;
    [SerializeField]
    private RawImage maskImage;
    [SerializeField]
    private GameObject outOfSignal;

    /// <summary>
    /// Divides world coordinates into grid units; set to the grid cell size in Awake.
    /// </summary>
    private float divider;
    private List<Vector2> cheatPoints = new List<Vector2> ();
    /// <summary>
    /// Grid position of the base rect origin; an internalMap index is a grid position minus this
    /// offset.
    /// </summary>
    private Vector2Int offset;
    /// <summary>
    /// Fog codes per cell: 0 unseen floor, 1 seen floor, -128..-125 unseen obstacle, and 124..127
    /// the same obstacle once seen (see LocateObstacles).
    /// </summary>
    private sbyte[,] internalMap;
    /// <summary>
    /// When null, door cells are never stamped into the fog grid and building outside doors and
    /// room prop icons are skipped in DrawMap.
    /// </summary>
    public string[] openStates;
    public BlockerConfig[] blockersConfig;
    public float charactersAngle = 0f;
    public float openDoorsAngle = 0f;
    public float closeDoorsAngle = 0f;
    public bool showAllZones = false;
    /// <summary>
    /// Added to every drawn point so the map content is centred; set by CenterOn.
    /// </summary>
    private Vector2 positionShift;
    private float gridCellSize;
    public float iconDistance = 0.1f;
    /// <summary>
    /// Non-null while a camera-window resize animation is running, and new clicks are ignored until
    /// it clears.
    /// </summary>
    private Coroutine squareCoroutine = null;
    public float propsIconScale = 0.007f;
    [SerializeField]
    private float step = 10f;
    /// <summary>
    /// Scale of the camera window about its centre: 1 is the full view, 0 collapses it to a point.
    /// </summary>
    private float multiplier = 1f;

    private List<Vector2> gizmosLines = new List<Vector2>();
    private PropsInBuildingIcon[] propsInBuildings;

    /// <summary>
    /// Empties every preset renderer so nothing shows before DrawMap fills them; a null
    /// characterIcons becomes an empty array so later loops over it run zero times.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        foreach (var icon in icons)
            icon.renderer.Points = new Vector2[0];
        if (characterIcons == null)
            characterIcons = new IconCharacterPreset[0];
        foreach (var icon in characterIcons)
            icon.renderer.Points = new Vector2[0];
        foreach (var building in buildingPresets)
            building.renderer.Points = new Vector2[0];
        gridCellSize = B.worldGeneration.ArcticBaseConfig.GridCellSize;
        divider = gridCellSize;
        // Unity UI draws later siblings on top, so this keeps the camera window above the map
        // layers.
        cameraWindow.transform.SetAsLastSibling ();
    }

    public void MoveCameraOnClick(BaseEventData data)
    {
        // A click while the window is still shrinking or growing is dropped.
        if (squareCoroutine != null)
            return;
        StartCoroutine(MoveCameraOnClick((PointerEventData) data));
    }

    /// <summary>
    /// Shrinks the window to a point, moves the camera, grows it back, then calls ShowMap; each
    /// stage waits for the previous coroutine to finish.
    /// </summary>
    IEnumerator MoveCameraOnClick(PointerEventData data)
    {
        SingletonComponent<SoundManager>.Instance.PlaySound(B.gameSettings.soundSettings.mapClick);
        var pointerData = data;
        squareCoroutine = StartCoroutine(ResizeSquare(false));
        yield return squareCoroutine;
        // The press position is taken into the map's local space and positionShift removed, giving
        // grid coordinates; map y becomes world z, and the result is scaled by the cell size to
        // get a world position.
        var point = transform.InverseTransformPoint(pointerData.pressPosition);
        point = new Vector3(point.x - positionShift.x, 0, point.y - positionShift.y);
        InputController.SetCameraOnWorldPos(point * gridCellSize, true);
        squareCoroutine = StartCoroutine(ResizeSquare(true));
        yield return squareCoroutine;
        SceneObj<GamePanel>.SceneInstance.ShowMap();
    }

    /// <summary>
    /// Steps multiplier by step times unscaled delta each frame, so it also runs while game time is
    /// paused, then clamps it to exactly 1 or 0 and clears squareCoroutine.
    /// </summary>
    IEnumerator ResizeSquare(bool isIncrease)
    {
        if (isIncrease)
        {
            while(multiplier < 1f)
            {
                multiplier += step * Time.unscaledDeltaTime;
                yield return null;
            }
            multiplier = 1f;
        }
        else
        {
            while(multiplier > 0f)
            {
                multiplier -= step * Time.unscaledDeltaTime;
                yield return null;
            }
            multiplier = 0f;
        }

        squareCoroutine = null;
    }

    /// <summary>
    /// Resets the local position and stores pos as the shift that FillPoints, MakeIcons and
    /// DrawCameraWindow add to every point.
    /// </summary>
    public void CenterOn(Vector2 pos)
    {
        gameObject.transform.localPosition = Vector3.zero;
        positionShift = pos;
    }

    /// <summary>
    /// Width and height add one because the rect edges are inclusive grid cells: a rect from x 0 to
    /// 10 covers 11 cells. The map is shifted by -offset, and the object is scheduled last so
    /// UpdateTime only runs once the grid and mask exist.
    /// </summary>
    public void InitForOfWar () {
        var config = R.game.world.shape;
		var rect = config.BaseRect;
		int width = (int) rect.width + 1; 
		int height = (int) rect.height + 1;
		offset = (Vector2Int) rect.position;
		internalMap = new sbyte[width, height];
		((RectTransform) gameObject.transform).anchoredPosition = (Vector2) (-offset);
		PrepareMask(width, height);
		PrepareInternalMap();
		LogInternalMap();
        R.game.scheduler.Schedule (this);
    }

	private void OnDestroy () {
        // Removes this object from the scheduler so UpdateTime is no longer called on it.
        R.game.scheduler.Unschedule (this);
	}

    private void OnDisable()
    {
        // Resets the resize state because coroutines stop with the object, which would otherwise
        // leave the window shrunk and clicks blocked; the prop panels are destroyed since OnEnable
        // builds new ones.
        multiplier = 1f;
        squareCoroutine = null;
        DrawCameraWindow();
        if (propsInBuildings != null)
            foreach (var icon in propsInBuildings)
            {
                Destroy(icon.contentBuilding);
            }
    }

    public void UpdateTime(double time)
    {
        // Scheduler callback; it relies on InitForOfWar having created internalMap and the mask
        // texture.
        FogOfWarUpdate();
    }

	private void Update() { }

	/// <summary>
	/// One texture pixel per grid cell, all set to zero so everything starts hidden; point
	/// filtering keeps cells hard-edged, and SetNativeSize sizes the image to the texture.
	/// </summary>
	void PrepareMask(int width, int height) {
		Texture2D mask = new Texture2D (width, height);
		mask.filterMode = FilterMode.Point;
		for (int w = 0; w < width; w++) {
			for (int h = 0; h < height; h++) {
				mask.SetPixel (w, h, Vector4.zero);
			}
		}
		mask.Apply ();
		maskImage.texture = mask;
		maskImage.SetNativeSize ();
	}

	/// <summary>
	/// Zone borders are stamped first, then building walls over them, then outside doors over the
	/// wall cells, so later codes win where shapes share cells.
	/// </summary>
	void PrepareInternalMap () {
		foreach (var zone in R.game.world.shape.zones) {
			FillInternalMap (zone.shape.border, offset, (sbyte) (sbyte.MinValue + (int) MapFlags.Border));
			foreach (var building in zone.buildings) {
				FillInternalMap (building.border, offset, (sbyte) (sbyte.MinValue + (int) MapFlags.Wall));
				if (openStates != null) {
					foreach (var door in building.entity.OutsideDoors) {
						// The door's grid position is moved into internalMap indices by
						// subtracting offset.
						var pos = door.Shape.gridPosition - offset;
						internalMap [pos.x, pos.y] = (sbyte) (sbyte.MinValue + (int) (IsDoorOpen (door) ? MapFlags.OpenedDoor : MapFlags.ClosedDoor));
					}
				}
			}
		}
	}

    /// <summary>
    /// Casts a ring of reveal rays from each hero's tile, converted to internalMap indices.
    /// </summary>
    private void Locate () {
        foreach (var hero in R.game.world.squad.Heroes) {
            Locate (hero.TilePosition - (Vector2) offset, radarRadius, radarPixelStep);
        }
    }

	/// <summary>
	/// Angles run in degrees with step pixelStep / radius; radius 20 and pixelStep 2 give 0.1
	/// degree, that is 3600 rays. Adding 0.5 before flooring rounds the start cell and ray end to
	/// the nearest cell.
	/// </summary>
	void Locate (Vector2 pos, float radius, float pixelStep) {
		float angleStep = pixelStep / radius;
		for (float angle = 0f; angle < 360f; angle += angleStep) {
			float rad = angle * Mathf.Deg2Rad;
			Vector2 angleVector = new Vector2 (Mathf.Cos (rad), Mathf.Sin (rad)) * radius;
			var to = new Vector2Int (Mathf.Floor (angleVector.x + 0.5f), Mathf.Floor (angleVector.y + 0.5f));
			var from = new Vector2Int (Mathf.Floor (pos.x + 0.5f), Mathf.Floor (pos.y + 0.5f));
			BresenhamLine (from, from + to);
			
			// In cheat mode the ray segments are kept so OnDrawGizmos can show them.
			if(cheatMap)
			{
				gizmosLines.Add(pos);
				gizmosLines.Add(pos + angleVector);
			}
		}
	}

	/// <summary>
	/// Draws the stored ray segments scaled by 10 as red editor gizmos, then clears them so each
	/// batch is drawn once.
	/// </summary>
	void OnDrawGizmos ()
	{
		if (!cheatMap)
			return;
		Gizmos.color = Color.red;
		for (int i = 0; i < gizmosLines.Count; i += 2) {
			var from = gizmosLines[i] * 10f;
			var to = gizmosLines[i + 1] * 10f;
			Gizmos.DrawLine(from, to);
		}
		gizmosLines.Clear();
	}

	/// Bresenham's Line Algorithm
	private void BresenhamLine (Vector2Int from, Vector2Int to) {
		// For steep lines the axes are swapped so x advances one cell per step; the callback swaps
		// them back when building each cell.
		bool steep = Mathf.Abs (to.y - from.y) > Mathf.Abs (to.x - from.x);

		if (steep) {
			MathfExt.Swap (ref from.x, ref from.y);
			MathfExt.Swap (ref to.x, ref to.y);
		}
		int deltaX = Mathf.Abs (to.x - from.x);
		int deltaY = Mathf.Abs (to.y - from.y);
		// Error starts at half of deltaX and loses deltaY per cell; when it goes negative y moves
		// one row and deltaX is added back.
		int error = deltaX / 2;
		int ystep = from.y >= to.y ? -1 : 1;
		int y = from.y;

		// Visits the cell before advancing y; returning true stops the ray, so a blocking cell is
		// revealed but nothing behind it is.
		Func<Vector2Int, bool> drawAction = vector => {
			bool blocked = LocateObstacles (vector);
			error -= deltaY;
			if (error < 0)
			{
				y += ystep;
				error += deltaX;
			}
			return blocked;
		};
		// Walks x downward or upward depending on direction, so the ray always starts at the
		// hero's cell.
		if (from.x > to.x) {
			for (int x = from.x; x >= to.x; x--) {
				if(drawAction(new Vector2Int (steep ? y : x, steep ? x : y)))
					break;
			}
		} else {
			for (int x = from.x; x <= to.x; x++) {
				if(drawAction(new Vector2Int (steep ? y : x, steep ? x : y)))
					break;
			}
		}
	}

	/// <summary>
	/// Returns true when the ray must stop. Out-of-range cells do not stop it; unseen floor becomes
	/// seen floor; a seen obstacle (&gt;1) stops it; an unseen obstacle is revealed and stops it.
	/// </summary>
	bool LocateObstacles (Vector2Int pos) {
		if (pos.x < 0 || pos.x >= internalMap.GetLength (0))
			return false;
		if (pos.y < 0 || pos.y >= internalMap.GetLength (1))
			return false;
		var state = internalMap [pos.x, pos.y];
		if (state == 0) {
			internalMap [pos.x, pos.y] = 1;
		} else {
			if (state > 1)
				return true;
			if (state < 0) {
				// Maps an unseen code to its seen form: a wall at -127 becomes 127 + (-128 + 127)
				// = 126, a border at -128 becomes 127.
				internalMap [pos.x, pos.y] = (sbyte) (sbyte.MaxValue + (sbyte.MinValue - state));
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Writes the grid to the global log, one line per x column with its y values in order.
	/// </summary>
	void LogInternalMap () {
		var text = new StringBuilder ();
		text.AppendLine ("Minimap");
		for (int w = 0; w < internalMap.GetLength (0); w++) {
			for (int h = 0; h < internalMap.GetLength (1); h++) {
				text.AppendFormat ("{0} ", internalMap [w, h]);
			}
			text.AppendLine ();
		}
        LogModule<LogModuleConfigs.Global>.i (text.ToString ());
	}


	/// <summary>
	/// Stamps value on every cell along the polygon edges, endpoints included; an edge with equal y
	/// is filled along x, any other edge along y at current.x, so edges are taken as axis-aligned.
	/// </summary>
	void FillInternalMap (GridShape shape, Vector2Int offset, sbyte value) {
		for (int i = 0, count = shape.points.Count; i < count; i++) {
			var current = shape.points [i];
			var next = shape.points [(i + 1) % count];
			if (current.y == next.y) {
				int min = current.x <= next.x ? current.x : next.x;
				int max = current.x >= next.x ? current.x : next.x;
				int localY = current.y - offset.y;
				for (int x = min; x <= max; x++) {
					int localX = x - offset.x;
					internalMap [localX, localY] = value;
				}
			} else {
				int min = current.y <= next.y ? current.y : next.y;
				int max = current.y >= next.y ? current.y : next.y;
				int localX = current.x - offset.x;
				for (int y = min; y <= max; y++) {
					int localY = y - offset.y;
					internalMap [localX, localY] = value;
				}
			}
		}
	}

    /// <summary>
    /// Turns n points into 2n segment endpoints, each point paired with the next and the last
    /// paired with the first to close the outline.
    /// </summary>
    private void CreateContour(List<Vector2> shapePoints, List<Vector2> points)
    {
        for (int i = 0; i < shapePoints.Count; ++i)
        {
            points.Add(shapePoints[i]);
            points.Add(shapePoints[(i + 1) % shapePoints.Count]);
        }
    }

    private void CreateContour(GridShape shape, List<Vector2> points)
    {
        for (int i = 0; i < shape.points.Count; ++i)
        {
            points.Add(shape.points[i].ToVector2());
            points.Add(shape.points[(i + 1) % shape.points.Count].ToVector2());
        }
    }

    /// <summary>
    /// Each point becomes a two-point segment: the point and the point plus a 0.01-long unit vector
    /// at the icon's angle, so the segment direction carries the rotation. When angles is given it
    /// must have one entry per point.
    /// </summary>
    private void MakeIcons(UILineRenderer lines, List<Vector2> points, float angle, List<float> angles = null)
    {
        // The map's z rotation and 45 degrees are taken off; with angle 0 and an unrotated scaler
        // the segment points at -45 degrees.
        angle -= (scaler.transform.eulerAngles.z + 45);
        float iconRadius = 1f / 100;
        // The point array is reused when its length already fits, avoiding a new allocation each
        // redraw.
        if (lines.Points == null || lines.Points.Length != points.Count * 2)
        {
            lines.Points = new Vector2[points.Count * 2];
        }
        for (int i = 0, j = 0; i < points.Count; ++i, j += 2)
        {
            lines.Points[j]     = points[i] + positionShift;
            var currentAngle = angles == null ? angle : angles[i] + angle;
            currentAngle *= Mathf.Deg2Rad;
            var icon = new Vector2(Mathf.Cos(currentAngle), Mathf.Sin(currentAngle));
            lines.Points[j + 1] = points[i] + icon * iconRadius + positionShift;
        }
        lines.SetAllDirty();
    }

    /// <summary>
    /// Copies the segment endpoints with positionShift added, reusing the array when the count is
    /// unchanged, and marks the renderer dirty so it rebuilds.
    /// </summary>
    private void FillPoints(MiniMapLineRenderer lines, List<Vector2> points)
    {
        if (lines.Points == null || lines.Points.Length != points.Count)
        {
            lines.Points = new Vector2[points.Count];
        }
        for (int j = 0; j < points.Count; ++j)
        {
            lines.Points[j] = points[j] + positionShift;
        }
        lines.SetAllDirty();
    }

    private bool IsDoorOpen(StatePropEntity door)
    {
        // A door counts as open only when openStates is set and lists its current state name.
        return openStates != null && openStates.Contains(door.CurrentState.Name);
    }

    private bool IsBlockerOutsideDoorOpen(StatePropEntity door)
    {
        // Looks up the config by the door's object name; a door with no config is treated as
        // closed.
        var state = blockersConfig.Find(x => x.propName == door.name);
        if (state == null)
        {
            return false;
        }
        return state.openBlockerStates.Contains(door.CurrentState.Name);
    }

    private void LateUpdate()
    {
        // In the final zone only the out-of-signal overlay is shown and the camera window is not
        // updated.
        if (R.game.world.isCurrentZoneFinal)
        {
            outOfSignal.SetActive(true);
            return;
        }
        outOfSignal.SetActive(false);

        DrawCameraWindow();
    }

    private void OnEnable()
    {
        // The whole map is rebuilt each time the panel is enabled, except in the final zone.
        if(!R.game.world.isCurrentZoneFinal)
            DrawMap();
    }

    private void DrawCameraWindow()
    {
        // When disabled or in the final zone, the window is emptied once and left empty.
        if(!drawCameraWindow || R.game.world.isCurrentZoneFinal)
        {
            if (cameraWindow.Points.Length > 0)
                cameraWindow.Points = new Vector2[0];
            return;
        }
        // Viewport points are taken into world space and divided by the cell size to get grid
        // units; the viewport centre is the pivot for the resize.
        Vector3 cameraObjectWorld = InputController.ViewportToWorld(Vector3.right/2 + Vector3.up/2) / divider;
        // Bottom corners use viewport x 1 - CameraWindowButtomLine and CameraWindowButtomLine at
        // the bottom edge, giving a trapezoid narrower at the bottom.
        Vector3 rightButtomCorner = InputController.ViewportToWorld(Vector3.zero + (Vector3.right * (1 - CameraWindowButtomLine))) / divider;
        Vector3 leftUpCorner =      InputController.ViewportToWorld(Vector3.up) / divider;
        Vector3 rightUpCorner =     InputController.ViewportToWorld(Vector3.one) / divider;
        Vector3 leftButtomCorner =  InputController.ViewportToWorld(Vector3.right + (Vector3.left * (1 - CameraWindowButtomLine))) / divider;

        // Each corner is scaled toward the centre by multiplier; at 0.5 it moves halfway in.
        rightButtomCorner = (rightButtomCorner - cameraObjectWorld) * multiplier + cameraObjectWorld;
        leftUpCorner = (leftUpCorner - cameraObjectWorld) * multiplier + cameraObjectWorld;
        leftButtomCorner = (leftButtomCorner - cameraObjectWorld) * multiplier + cameraObjectWorld;
        rightUpCorner = (rightUpCorner - cameraObjectWorld) * multiplier + cameraObjectWorld;

        // Four segments as endpoint pairs, taking world x and z as map x and y: bottom-left to
        // top-left, across the top, down the right side and back along the bottom.
        cameraWindow.Points = new Vector2[]
        {
            new Vector2(rightButtomCorner.x, rightButtomCorner.z) + positionShift,     new Vector2(leftUpCorner.x, leftUpCorner.z)             + positionShift,
            new Vector2(leftUpCorner.x, leftUpCorner.z)           + positionShift,     new Vector2(rightUpCorner.x, rightUpCorner.z)           + positionShift,
            new Vector2(rightUpCorner.x, rightUpCorner.z)         + positionShift,     new Vector2(leftButtomCorner.x, leftButtomCorner.z)     + positionShift,
            new Vector2(leftButtomCorner.x, leftButtomCorner.z)   + positionShift,     new Vector2(rightButtomCorner.x, rightButtomCorner.z)   + positionShift
        };
    }

    private void FogOfWarUpdate()
    {
        int width = internalMap.GetLength(0);
        int height = internalMap.GetLength(1);
        var maskTexture = (Texture2D)maskImage.texture;

        // The cheat layer is shown only while cheatMap is on.
        cheatRenderer.SetActive(cheatMap);

        if (cheatMap)
        {
            cheatPoints.Clear();
            for (int w = 0; w < width; w++)
            {
                for (int h = 0; h < height; h++)
                {
                    var state = internalMap[w, h];
                    // Every seen cell is turned back into an unseen code with the inverse of the
                    // reveal formula and its mask pixel cleared, so only the current rays show; a
                    // seen wall at 126 goes back to -127.
                    if (state > (sbyte)MapFlags.Border)
                    {
                        internalMap[w, h] = (sbyte) (sbyte.MinValue + (sbyte.MaxValue - state));
                        maskTexture.SetPixel(w, h, Vector4.zero);
                    }
                }
            }
        }

	    // Rays are cast after the cheat reset so they reveal the grid again in this same update.
	    Locate ();

        for (int w = 0; w < width; w++)
        {
            for (int h = 0; h < height; h++)
            {
                // Cheat points are stored in grid coordinates, the inverse of the offset
                // subtraction.
                var point = new Vector2(w, h) + offset.ToVector2();
                if(cheatMap && !cheatPoints.Contains(point))
                {
                    // && binds tighter than ||, so allVisible marks every seen cell and otherwise
                    // only cells equal to flag.
                    if (allVisible && internalMap[w, h] > 0 || !allVisible && internalMap[w, h] == flag)
                    {
                        cheatPoints.Add(point);
                    }
                }
                // Revealed pixels are set opaque and are cleared only by the cheat reset, so the
                // explored area accumulates.
                if (internalMap [w, h] > 0) {
                    maskTexture.SetPixel (w, h, Vector4.one);
                }
            }
        }

        // Apply uploads the changed pixels to the GPU; without it the SetPixel calls would not
        // show.
        maskTexture.Apply();
        maskImage.texture = maskTexture;
        if (cheatMap)
            MakeIcons(cheatRenderer, cheatPoints, 0f);
    }

    /// <summary>
    /// The first preset in icons order with any matching entry wins, so earlier presets take
    /// priority; null means the prop gets no icon.
    /// </summary>
    IconPreset IconFor(Balance.CommonProps prop, string state)
    {
        for (int i = 0; i < icons.Length; ++i)
        {
            var icon = icons[i];
            for (int j = 0; j < icon.props.Length; ++j)
            {
                var propAndState = icon.props[j];
                if (propAndState.IsMatch(prop, state))
                {
                    return icon;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Returns the first preset in characterIcons order that matches both character and state, or
    /// null.
    /// </summary>
    IconCharacterPreset CharacterIconFor(Balance.CharacterDescription character, CharacterState.StateType state)
    {
        for (int i = 0; i < characterIcons.Length; ++i)
        {
            var icon = characterIcons[i];
            if (icon.IsMatch(character, state))
                return icon;
        }
        return null;
    }

    /// <summary>
    /// Rotates about centerPoint by the angle in degrees; with y up a positive angle turns
    /// clockwise, so (1, 0) about the origin by 90 gives (0, -1).
    /// </summary>
    private static Vector2 RotatePoint(Vector2 pointToRotate, Vector2 centerPoint, float angleInDegrees)
    {
        float angleInRadians = angleInDegrees * Mathf.Deg2Rad;
        float cosTheta = Mathf.Cos (angleInRadians);
        float sinTheta = Mathf.Sin (angleInRadians);
        Vector2 xPrime = new Vector2 (cosTheta, -sinTheta);
        Vector2 yPrime = new Vector2 (sinTheta, cosTheta);
        Vector2 rel = pointToRotate - centerPoint;
        Vector2 ret = xPrime * rel.x + yPrime * rel.y;
        return
            ret + centerPoint;
    }

    /// <summary>
    /// Gathers every layer's points into local lists first, then pushes them all to the renderers
    /// at the end; layer outlines use segment pairs and icons use MakeIcons.
    /// </summary>
    void DrawMap()
    {
        List<Vector2> zonesPoints = new List<Vector2> ();
        List<Vector2> buildingsPoints = new List<Vector2> ();
        List<Vector2> charactersDeadPoints = new List<Vector2> ();
        List<Vector2> charactersDirectionsPoints = new List<Vector2> ();
        List<Vector2> charactersAnabiosysPoints = new List<Vector2> ();
        List<Vector2> openDoorPoints = new List<Vector2> ();
        List<float> openAngles = new List<float>();
        List<Vector2> closeDoorPoints = new List<Vector2> ();
        Dictionary<IconPreset, List<Vector2>> iconPropsPoints = new Dictionary<IconPreset, List<Vector2>> ();
        Dictionary<IconPreset, List<float>> iconPropsAngles = new Dictionary<IconPreset, List<float>> ();
        Dictionary<IconCharacterPreset, List<Vector2>> characterPoints = new Dictionary<IconCharacterPreset, List<Vector2>>();
        Dictionary<BuildingTagPreset, List<Vector2>> iconBuildingPoints = new Dictionary<BuildingTagPreset, List<Vector2>>();

        var propsInBuildingsList = new List<PropsInBuildingIcon>();
        // Starts from an empty panel array so the placement code below sees no old panels when no
        // zone is processed.
        propsInBuildings = propsInBuildingsList.ToArray();

        IEnumerable<PropsEntity> entities = R.game.world.AllBlockers;
        // Doors are taken from every zone only when showAllZones is set.
        if (!showAllZones)
            entities = R.game.world.CurrentZone.Blockers;

        foreach (var prop in entities)
        {
            var door = prop as StatePropEntity;

            // Only props with a state can be drawn as doors; others are skipped.
            if(door == null)
                continue;


            var point = door.Position;

            var doorBlocker = prop as DoorEntity;

           

            // A door with a positive blocker size also adds its blocker footprint to the zone
            // outline.
            if(doorBlocker != null && doorBlocker.Shape.blockerHeight > 0 && doorBlocker.Shape.blockerWidth > 0)
            {
                var doorBlockerHeight = doorBlocker.Shape.blockerHeight;
                var doorBlockerWidth = doorBlocker.Shape.blockerWidth;
                List<Vector2> positions = new List<Vector2>();
                // The rectangle is centred across the door's y by the blocker width and extends
                // toward -x by its height, then turned around the door by the door angle.
                positions.Add(new Vector2(point.x, point.y - doorBlockerWidth / 2f));
                positions.Add(new Vector2(point.x, point.y + doorBlockerWidth / 2f));
                positions.Add(new Vector2(point.x - doorBlockerHeight, point.y + doorBlockerWidth / 2f));
                positions.Add(new Vector2(point.x - doorBlockerHeight, point.y - doorBlockerWidth / 2f));
                List<Vector2> rotatedPositions = new List<Vector2>();
                foreach (var pos in positions)
                {
                    rotatedPositions.Add(RotatePoint(pos, point, doorBlocker.Angle));
                }
                CreateContour(rotatedPositions, zonesPoints);

                var predefinedProps = doorBlocker.Instance.gameObject.GetComponentsInChildren<PredefinedCommonPropsInstantiator>();
                // Every non-blocker child instantiator of the blocker becomes a door icon at its
                // grid cell.
                var propsInsideDoor = predefinedProps.FindAll(x => !x.isBlocker);
              
               
                    
                foreach (var propInsideDoor in propsInsideDoor)
                {
                    // Openness comes from the blocker door's state and the blocker config, so all
                    // its child icons share one state.
                    if (IsBlockerOutsideDoorOpen(door))
                    {
                        openDoorPoints.Add((Vector2) B.ABC.ToGridInt(propInsideDoor.transform.position));
                        openAngles.Add(propInsideDoor.transform.eulerAngles.y);
                    }                     
                    else                   
                        closeDoorPoints.Add((Vector2) B.ABC.ToGridInt(propInsideDoor.transform.position));
                }
                    
            }

            // Angles are appended only with open-door points, keeping openDoorPoints and
            // openAngles index-aligned for MakeIcons.
            if (IsDoorOpen(door))
            {
                openDoorPoints.Add(point);
                openAngles.Add(door.Angle);
            }
            else
                closeDoorPoints.Add(point);
        }

        // Stays 1 when no zone is drawn, so the thickness divisions below never divide by zero.
        float mapSize = 1f;

        foreach (var zone in R.game.world.shape.zones)
        {
            if(!showAllZones && zone.entity != R.game.world.CurrentZone)
                continue;
            // Bounds are taken with 2 units of padding at the map's rotation; a 200 by 150 area
            // over 50 by 25 bounds gives min(4, 6) = 4. With several zones the last one sets scale
            // and centre.
            var bounds = zone.shape.border.GetBoundsRotated(2f, scaler.transform.localEulerAngles.z);
            RectTransform parentRect = scaler.transform.parent as RectTransform;
            Vector2 areaSize = parentRect.sizeDelta;
            mapSize = Mathf.Min(areaSize.x / bounds.width, parentRect.sizeDelta.y / bounds.height);
            scaler.transform.localScale = Vector3.one * mapSize;
            // The negated bounds centre is rotated against the map rotation so the zone lands
            // centred after the scaler turns it.
            CenterOn((Quaternion.AngleAxis(-scaler.transform.localEulerAngles.z, new Vector3(0, 0, 1))) * (-bounds.center));
            foreach (var prop in zone.entity.OtherProps)
            {
                // Props without a state match with an empty state name, which PropAndState treats
                // as any state.
                var state = prop is StatePropEntity ? (prop as StatePropEntity).CurrentState.Name : string.Empty;
                IconPreset icon = IconFor(prop.Props, state);
                if (icon == null)
                    continue;
                var iconPoints = iconPropsPoints.TryGetOrCreate(icon);
                iconPoints.Add(prop.Position);
                // Angles are stored only for rotating presets, and for those every point gets one,
                // so both lists stay index-aligned.
                if (!icon.rotate)
                    continue;
                var iconAngles = iconPropsAngles.TryGetOrCreate(icon);
                iconAngles.Add(prop.Angle);
            }
            CreateContour(zone.shape.border, zonesPoints);

            foreach (var b in zone.buildings)
            {
                var propsIconBuildingSprite = new PropsInBuildingIcon();
                CreateContour(b.border, buildingsPoints);
                // The tag icon is placed only for buildings with an available room and a preset
                // for their tag.
                if (b.entity.Rooms.Any(r => r.IsAvailable))
                {
                    var buildingTag = b.tag == null ? null : buildingPresets.Find(p => p.tag == b.tag);
                    if (buildingTag != null)
                    {
                        var iconBuildingPoint = iconBuildingPoints.TryGetOrCreate(buildingTag);
                        iconBuildingPoint.Add(b.border.CenterFloat);
                    }
                }
                
                if (openStates != null)
                {
                    // Outside doors are added per building in addition to the blocker loop above.
                    foreach (var door in b.entity.OutsideDoors)
                    {
                        var point = door.Position;
                        if (IsDoorOpen(door))
                        {
                            openDoorPoints.Add(point);
                            openAngles.Add(door.Angle);
                        }                            
                        else
                            closeDoorPoints.Add(point);
                    }
                    if (!hidePropIcons)
                    {
                        foreach (var room in b.rooms)
                        {
                            // Props in unavailable rooms get no icons.
                            if (!room.entity.IsAvailable)
                                continue;
                            foreach (var prop in room.entity.Props)
                            {
                                var state = prop is StatePropEntity ? (prop as StatePropEntity).CurrentState.Name : string.Empty;
                                IconPreset icon = IconFor(prop.Props, state);
                                if (icon == null)
                                    continue;
                                // Icons are de-duplicated by sprite; the first prop with a sprite
                                // sets its angle.
                                bool unique = true;
                                foreach (var un in propsIconBuildingSprite.icons)
                                {
                                    if (un.sprite == icon.renderer.sprite)
                                    {
                                        unique = false;
                                    }
                                }
                                if (unique)
                                {
                                    propsIconBuildingSprite.icons.Add(
                                        (new PropsInBuildingIcon.Icons(icon.renderer.sprite, icon.rotate ? prop.Angle : 0f)));
                                    ++propsIconBuildingSprite.iconsCount;
                                }
                            }
                        }

                    }
                }
                GameObject goBuildingImage = null;
                if (propsIconBuildingSprite.icons.Count > 0)
                {
                    // A panel is created only for buildings with at least one icon.
                    goBuildingImage = Instantiate(contentBuildingImage);
                    foreach (var icon in propsIconBuildingSprite.icons)
                    {
                        goBuildingImage.GetComponent<MiniMapContentBuilding>().AddPropIcon(icon.sprite, icon.angle);
                    }

                    goBuildingImage.SetActive(true);
                    propsIconBuildingSprite.contentBuilding = goBuildingImage;
                    propsIconBuildingSprite.rect = new Rect();
                    // Panel height grows with the icon count, and the collider is set to half that
                    // size.
                    Vector2 sizeImage = new Vector2(propsIconBuildingSprite.contentBuilding.
                        GetComponent<RectTransform>().sizeDelta.x , propsIconBuildingSprite.contentBuilding.GetComponent<RectTransform>().sizeDelta.y * propsIconBuildingSprite.iconsCount);
                    propsIconBuildingSprite.boxCollider = propsIconBuildingSprite.contentBuilding.GetComponent<BoxCollider2D>();
                    propsIconBuildingSprite.boxCollider.GetComponent<BoxCollider2D>().size = sizeImage / 2;
                    propsIconBuildingSprite.contentBuilding.transform.SetParent(goBuildingImage.GetComponent<MiniMapContentBuilding>().parentForCopy);
                    propsIconBuildingSprite.contentBuilding.transform.localPosition = b.border.CenterFloat;
                    // The panel is placed at the building centre and rotated 45 degrees.
                    propsIconBuildingSprite.contentBuilding.transform.localRotation = Quaternion.AngleAxis(45f, Vector3.forward );
                    propsInBuildingsList.Add(propsIconBuildingSprite);
                }
            }
            // Refreshed after each zone, so the array holds the panels of all zones processed so
            // far.
            propsInBuildings = propsInBuildingsList.ToArray();
        }

        foreach (var hero in R.game.world.squad.Characters)
        {
            // Characters whose description and current state match a preset are drawn with that
            // preset.
            var characterState = hero.Instance.CurrentState;
            var iconCharacter = CharacterIconFor(hero.Description, characterState);
            if (iconCharacter == null)
                continue;
            var iconCharacterPoints = characterPoints.TryGetOrCreate(iconCharacter);
            iconCharacterPoints.Add(hero.TilePosition);
        }

        foreach(var hero in R.game.world.squad.Heroes)
        {
            // Inactive heroes are skipped; the rest are split into dead, in anabiosis, and alive
            // with a direction arrow.
            if (!hero.Instance.isActiveAndEnabled)
                continue;
            if (hero.Instance.IsDead)
                charactersDeadPoints.Add(hero.TilePosition);
            else if (!hero.Instance.IsDead && hero.Instance.IsInAnabiosis)
            	charactersAnabiosysPoints.Add(hero.TilePosition);
            else
                charactersDirectionsPoints.Add(hero.TilePosition);
        }

        // Same filter and order as the alive branch above, so these angles line up index by index
        // with charactersDirectionsPoints.
        var charactersAndAngles = R.game.world.squad.Heroes
            .FindAll(x => x.Instance.isActiveAndEnabled && !x.Instance.IsDead && !x.Instance.IsInAnabiosis);

        {
            var charactersAngles = new List<float>();
            if (charactersAndAngles.Any())
                charactersAngles = charactersAndAngles.Select(x => -x.Instance.Angle + 45).ToList();
            FillPoints(buildingsRenderer, buildingsPoints);
            FillPoints(zonesRenderer, zonesPoints);
            // Dividing by the map scale keeps icons the same on-screen size; scaledSize 20 at
            // mapSize 4 gives thickness 5.
            if(directionCharactersRenderer.scaledSize > 0f)
                directionCharactersRenderer.LineThickness = directionCharactersRenderer.scaledSize / mapSize;
            MakeIcons(directionCharactersRenderer, charactersDirectionsPoints, charactersAngle, charactersAngles);
            if (anabiosysCharactersRenderer.scaledSize > 0f)
                anabiosysCharactersRenderer.LineThickness = anabiosysCharactersRenderer.scaledSize / mapSize;
            MakeIcons(anabiosysCharactersRenderer, charactersAnabiosysPoints, charactersAngle);
            if(deadCharactersRenderer.scaledSize > 0f)
                deadCharactersRenderer.LineThickness = deadCharactersRenderer.scaledSize / mapSize;
            MakeIcons(deadCharactersRenderer, charactersDeadPoints, charactersAngle);
            if(openDoorsRenderer.scaledSize > 0f)
                openDoorsRenderer.LineThickness = openDoorsRenderer.scaledSize / mapSize;
            MakeIcons(openDoorsRenderer, openDoorPoints, openDoorsAngle, openAngles);
            if(closeDoorsRenderer.scaledSize > 0f)
                closeDoorsRenderer.LineThickness = closeDoorsRenderer.scaledSize / mapSize;
            MakeIcons(closeDoorsRenderer, closeDoorPoints, closeDoorsAngle);
            // Presets with no points this time are emptied so old icons do not remain.
            foreach (var icon in icons)
            {
                if (!iconPropsPoints.ContainsKey(icon))
                {
                    icon.renderer.Points = new Vector2[0];
                    continue;
                }
                var points = iconPropsPoints[icon];
                if(icon.renderer.scaledSize > 0f)
                    icon.renderer.LineThickness = icon.renderer.scaledSize / mapSize;
                MakeIcons(icon.renderer, points, icon.angle, !icon.rotate ? null : iconPropsAngles[icon]);
            }
            foreach (var icon in characterIcons)
            {
                if (!characterPoints.ContainsKey(icon))
                {
                    icon.renderer.Points = new Vector2[0];
                    continue;
                }
                var points = characterPoints[icon];
                if(icon.renderer.scaledSize > 0f)
                    icon.renderer.LineThickness = icon.renderer.scaledSize / mapSize;
                MakeIcons(icon.renderer, points, charactersAngle);
            }

            float dist = 0f;
            foreach (var buildingPresetPoint in buildingPresets)
            {
                if (!iconBuildingPoints.ContainsKey(buildingPresetPoint))
                {
                    buildingPresetPoint.renderer.Points = new Vector2[0];
                    continue;
                }
                if (buildingPresetPoint.renderer.scaledSize > 0f)
                    buildingPresetPoint.renderer.LineThickness = buildingPresetPoint.renderer.scaledSize / mapSize;
                var pos = iconBuildingPoints[buildingPresetPoint];
                // Icons are kept at least half their thickness plus iconDistance away from a door.
                dist = buildingPresetPoint.renderer.LineThickness / 2 + iconDistance;
                for (int i = 0; i < pos.Count; ++i)
                {
                    // List Find returns Vector2.zero when nothing matches, which the checks below
                    // test for.
                    var pointOpenDoor = openDoorPoints.Find(x => Vector2.Distance(x, pos[i]) < dist);
                    var pointCloseDoor = closeDoorPoints.Find(x => Vector2.Distance(x, pos[i]) < dist);
                    Vector2 newPosition = new Vector2();
                    if (pointOpenDoor != Vector2.zero || pointCloseDoor != Vector2.zero)
                    {
                        Vector2 pointDoors = pointOpenDoor != Vector2.zero ? pointOpenDoor : pointCloseDoor;
                        // The icon is pushed along the door-to-centre direction to exactly dist
                        // from the door; door (10, 10), centre (10, 10.5) and dist 1 give (10,
                        // 11).
                        newPosition =  pointDoors + (pos[i] - pointDoors).normalized * (dist);
                    }
                    else
                    {
                        newPosition = pos[i];
                    }

                    for (int j = 0; j < propsInBuildings.Length; j++)
                    {
                        // Finds this building's panel, which was placed at the same centre point.
                        if ((Vector2)propsInBuildings[j].contentBuilding.transform.localPosition == pos[i])
                        {
                            // A push toward larger x + y puts the panel on the other side.
                            if (newPosition.x + newPosition.y > pos[i].x + pos[i].y)
                            {
                                propsInBuildings[j].offsetToTheRight = true; 
                            }
                            else if (newPosition == pos[i])
                            {
                                // An icon that was not pushed looks for a door within three times
                                // dist and changes side when that door lies at smaller x + y.
                                var pointOpenDoorToTheRight =
                                    openDoorPoints.Find(x => Vector2.Distance(x, pos[i]) < dist * 3);
                                var pointCloseDoorToTheRight =
                                    closeDoorPoints.Find(x => Vector2.Distance(x, pos[i]) < dist * 3);
                                if (pointOpenDoorToTheRight != Vector2.zero || pointCloseDoorToTheRight != Vector2.zero)
                                {
                                    Vector2 pointDoorsToTheRight = pointOpenDoorToTheRight != Vector2.zero
                                        ? pointOpenDoorToTheRight
                                        : pointCloseDoorToTheRight;
                                    if ((pointDoorsToTheRight.x + pointDoorsToTheRight.y) <
                                        (pos[i].x + pos[i].y))
                                    {
                                        propsInBuildings[j].offsetToTheRight = true;
                                    }
                                }
                            }

                            // With dist 1 the panel moves by +0.385 on both axes on the right
                            // side, or by -0.4 otherwise.
                            propsInBuildings[j].offsetPosition = propsInBuildings[j].offsetToTheRight ? -dist / 2.6f : dist / 2.5f;
                            propsInBuildings[j].contentBuilding.transform.localPosition =
                                new Vector2(newPosition.x - propsInBuildings[j].offsetPosition,
                                    newPosition.y - propsInBuildings[j].offsetPosition);

                            // The x scale is negated on the right side so the panel is mirrored,
                            // and it is divided by mapSize like the icons.
                            var size = new Vector2(buildingPresetPoint.renderer.scaledSize / mapSize *
                                                   (propsInBuildings[j].offsetToTheRight ? -1 : 1),
                                buildingPresetPoint.renderer.scaledSize / mapSize);
                            propsInBuildings[j].contentBuilding.transform.localScale = size * propsIconScale;

                            propsInBuildings[j].contentBuilding.transform.localPosition =
                                (Vector2) propsInBuildings[j].contentBuilding.transform.localPosition + positionShift;
                            propsInBuildings[j].iconBuildingPos = newPosition;
                            propsInBuildings[j].radiusIconBuild = dist;
                            // The rect size comes from the collider and its world scale, centred
                            // on the ContentSizeFitter child's position; PropsInBuildingIcon is a
                            // class, so these writes update the stored element.
                            propsInBuildings[j].rect.size = propsInBuildings[j].boxCollider.size *
                                Mathf.Abs(propsInBuildings[j].boxCollider.transform.lossyScale.x);
                            propsInBuildings[j].rect.center = propsInBuildings[j].contentBuilding.GetComponentInChildren<ContentSizeFitter>().transform.position;
                        }
                    }
                    // The list holds the pushed positions so the tag icon is drawn where the panel
                    // was placed against.
                    pos[i] = newPosition;
                }
                MakeIcons(buildingPresetPoint.renderer, pos, buildingPresetPoint.angle);
            }
            // Overlaps between panels are resolved after all of them are placed.
            StartCoroutine(SetPropsInBuildingsSize(0));
        }
    }

    /// <summary>
    /// Flips a panel to the other side when its rect contains a corner of another panel's rect,
    /// then runs again, at most once per panel, while any flip happened.
    /// </summary>
    IEnumerator SetPropsInBuildingsSize(int repeatCount)
    {
        bool needStartCoroutine = false;
        for (int i = 0; i < propsInBuildings.Length; i++)
        { 
            foreach (var rect in propsInBuildings)
            {
                if (propsInBuildings[i].rect.Contains(new Vector2(rect.rect.xMax, rect.rect.yMax)) ||
                        propsInBuildings[i].rect.Contains(new Vector2(rect.rect.xMin, rect.rect.yMax)) || 
                        propsInBuildings[i].rect.Contains(new Vector2(rect.rect.xMax, rect.rect.yMin)) || 
                        propsInBuildings[i].rect.Contains(new Vector2(rect.rect.xMin, rect.rect.yMin)))
                    {
                        // A panel always contains its own corners, so identical rects are skipped
                        // to avoid flipping against itself.
                        if (propsInBuildings[i].rect != rect.rect)
                        {
                            // Flipping recomputes the offset, position, mirrored x scale and rect
                            // centre the same way DrawMap does; the rect size is kept.
                            propsInBuildings[i].offsetToTheRight = !propsInBuildings[i].offsetToTheRight;
                            propsInBuildings[i].offsetPosition = propsInBuildings[i].offsetToTheRight ? -propsInBuildings[i].radiusIconBuild / 2.6f : propsInBuildings[i].radiusIconBuild / 2.5f;
                            propsInBuildings[i].contentBuilding.transform.localPosition =
                                new Vector2(propsInBuildings[i].iconBuildingPos.x - propsInBuildings[i].offsetPosition,
                                    propsInBuildings[i].iconBuildingPos.y - propsInBuildings[i].offsetPosition);
                            propsInBuildings[i].contentBuilding.transform.localScale = new Vector2(propsInBuildings[i].contentBuilding.transform.localScale.x * -1, propsInBuildings[i].contentBuilding.transform.localScale.y);
                            propsInBuildings[i].contentBuilding.transform.localPosition = propsInBuildings[i].contentBuilding.transform.localPosition.ToVector2() + positionShift;
                            propsInBuildings[i].rect.center = propsInBuildings[i].contentBuilding
                                .GetComponentInChildren<ContentSizeFitter>().transform.position;
                            needStartCoroutine = true;
                            // After one flip the rest of this panel's comparisons are skipped
                            // until the next pass.
                            break;
                        }
                    }
            }
        }

        // The repeat count is capped at the panel count so panels that keep overlapping cannot
        // flip forever.
        if (needStartCoroutine && repeatCount < propsInBuildings.Length)
        {
            repeatCount++;
            yield return StartCoroutine(SetPropsInBuildingsSize(repeatCount));
        }
    }
}
