using System;
using System.Collections.Generic;
using UniLinq;
using Balance;
using UnityEngine;
using Random = System.Random;

public class InterriorGenerator
{
    public GameObject root;
    private float currentSquare;
    private Dictionary<GridAnchor, List<Line>> lines = new Dictionary<GridAnchor, List<Line>>();
    private Dictionary<GridAnchor, List<Line>> buildingLines = new Dictionary<GridAnchor, List<Line>>();

    private List<Rect> rectangles;
    private GridShape building;

    private ArcticBaseConfig config;
    public Balance.ArcticBudgetConfig budget;
    private Random random;

    private List<BoxCollider> filledColliders = new List<BoxCollider>();
    private List<BoxCollider> filledInsColliders = new List<BoxCollider>();
    private List<BoxCollider> wallColliders = new List<BoxCollider>();

    private float wallWidth = 0.29f;
    private float totalSquare;
    private RoomEntity room;
    
    private float ratio = B.worldGeneration.ArcticBaseConfig.GridCellSize;
    private float wallOffset = B.worldGeneration.ArcticBaseConfig.generationSettings.fromWallOffset;


    public InterriorGenerator(RoomEntity room, Balance.ArcticBaseConfig config, Balance.ArcticBudgetConfig b, int seed,
        bool streetRoom = false)
    {
        budget = b;
        this.room = room;
        this.config = config;
        this.random = new Random(seed);
        rectangles = room.Shape.border.GetRectangles();
        totalSquare = rectangles.Sum(r => r.width * r.height);
        if (streetRoom)
        {
            building = room.Building.Shape.border;
            var squareToRemove =
                building.GetRectangles().Sum(rectangle => rectangle.width * rectangle.height);
            totalSquare -= squareToRemove;
            room.Shape.Area -= squareToRemove;
            var groups = from line in building.GetLines()
                group line by line.anchor;
            foreach (var grp in groups)
            {
                buildingLines[grp.Key] = new List<Line>(grp);
            }
        }

        var group1 = from line in room.Shape.border.GetLines()
            group line by line.anchor;

        foreach (var grp in group1)
        {
            lines[grp.Key] = new List<Line>(grp);
        }

        root = new GameObject();
        root.name = "Props";
        CreateWallColliders();
    }

    GridAnchor GetRandomAnchorNearVisibleWall(Random rand)
    {
        var val = rand.NextDouble();
        return (val > 0.5) ? GridAnchor.Left : GridAnchor.Down;
    }

    GridAnchor GetRandomAnchorNearWall(Random rand)
    {
        int rnd = rand.Range(1, 4);
        switch (rnd)
        {
            case 1:
                return GridAnchor.Up;
            case 2:
                return GridAnchor.Down;
            case 3:
                return GridAnchor.Left;
            default:
                return GridAnchor.Right;
        }
    }

    private GridAnchor GetRandomAnchor(Random rand)
    {
        int rnd = rand.Range(1, 2);
        if (rnd == 1)
            return GetRandomAnchorNearWall(rand);
        else
            return GridAnchor.None;
    }


    static float AnchorToAngle(GridAnchor anchor)
    {
        switch (anchor)
        {
            case GridAnchor.Left:
                return 90f;
            case GridAnchor.Right:
                return 270f;
            case GridAnchor.Up:
                return 180f;
            case GridAnchor.Down:
            default:
                return 0f;
        }
    }

    void RotateOnAnchor(PropRect rect)
    {
        rect.rotationAngle = AnchorToAngle(rect.anchor);
    }

    public void AddRect(Rect rect, string name)
    {
        var parent = new GameObject();
        parent.name = name;
        parent.SetParent(this.root);
        var pos = rect.position;
        parent.transform.position = new Vector3(pos.x, 0, pos.y) * ratio;
        parent.AddComponent<BoxCollider>();
        
        var box = parent.GetComponent<BoxCollider>(); 

        var size = rect.size;
        box.size = new Vector3(size.x, 1f, size.y) * ratio;
        box.center = new Vector3(box.center.x + box.size.x / 2, 1, box.center.z + box.size.z / 2); 
        
        filledInsColliders.Add(box);
    }

    public void Rotate(PropRect p, int angle)
    {
        p.rotationAngle += angle;
    }
    
    private void CreateWallColliders()
    {
        List<Line> linesWall = room.Shape.border.GetLines();
        if (building != null)
            linesWall.AddRange(building.GetLines());
        List<BoxCollider> wall = new List<BoxCollider>();
        CreateLineColliders(linesWall, wallWidth, root, ref wall);
        wallColliders.AddRange(wall);
        filledInsColliders.AddRange(wall);
    }
    
    public static void CreateLineColliders(List<Line> lines, float width, GameObject root, ref List<UnityEngine.BoxCollider> colliders)
    {
        var gsize = B.ABC.GridCellSize;
        foreach (Line line in lines)
        {
            GameObject gameObject = new GameObject();
            gameObject.name = "Wall";
            gameObject.SetParent(root);
            gameObject.transform.position = B.ABC.ToWorld(line.start);
            BoxCollider bcScript = gameObject.AddComponent<BoxCollider>();
            bcScript.size = new Vector3(width, gsize, line.Length * gsize);
            bcScript.center = new Vector3(bcScript.center.x, gsize / 2f, bcScript.center.z + bcScript.size.z / 2f);
            bcScript.transform.Rotate(new Vector3(0, AnchorToAngle(line.anchor) - 90f, 0));

            if (colliders != null) colliders.Add(bcScript);
        }
    }

    public void CreateLanternColliders()
    {
        var lantrens = room.Props.FindAll((x) => x.Props is Balance.LanternProps);
        foreach (var el in lantrens)
        {
            GameObject parent = new GameObject();
            filledInsColliders.Add(parent.AddComponent<BoxCollider>(el.Props.Model.asset.GetComponent<BoxCollider>()));
            parent.SetParent(root);
            parent.transform.position = new Vector3(el.Position.x * ratio, 0, el.Position.y * ratio);
            parent.transform.rotation = Quaternion.Euler(
                parent.transform.rotation.eulerAngles.x,
                parent.transform.rotation.eulerAngles.y + el.Angle,
                parent.transform.rotation.eulerAngles.z
                );
        }
    }

    private PropRect CreateEntityRect(PropsEntity entity)
    {
        var rect = CreatePropRect(entity.Props);
        if (B.worldGeneration.Editor.leavePropInspection)
        {
            var insp = rect.colliderObject.AddComponent<PropInspection>();
            insp.SetPropEntity(entity);
        }

        return rect;
    }

    private PropRect CreatePropRect(Balance.CommonProps props)
    {
        var gameObject = props.Model.asset.gameObject;
        var colliders = gameObject.GetComponents<UnityEngine.BoxCollider>();
        var trigger = Array.Find(colliders, x => x.isTrigger);
        var other = Array.FindAll(colliders, x => !x.isTrigger);
        var propRect = new PropRect();
        propRect.prop = props;
        var colliderObject = new GameObject();
        colliderObject.name = props.name;
        colliderObject.SetLayerRecursively(LayerMask.NameToLayer("Ignore Raycast"));
        propRect.colliderObject = colliderObject;
        
        colliderObject.SetParent(root);
        if (trigger != null && other != null)
        {
            colliderObject.AddComponent<BoxCollider>(trigger);
            var el = colliderObject.GetComponent<UnityEngine.BoxCollider>();
            el.isTrigger = true;
            if (other != null)
            {
                foreach (var item in other)
                {
                    colliderObject.AddComponent<BoxCollider>(item);
                }
            }

            var cols = colliderObject.GetComponents<UnityEngine.BoxCollider>();
            propRect.exCollider = Array.Find(cols, x => x.isTrigger);
            propRect.inCollider = Array.FindAll(cols, x => !x.isTrigger).ToList();
        }

        return propRect;
    }

    public void InsertPropColliders(Balance.CommonProps prop, Vector2 pos, float angle)
    {
        PropRect rect = CreatePropRect(prop);
        var goTransform = rect.colliderObject.transform;
        goTransform.position = new Vector3(pos.x, 0, pos.y) * ratio;
        goTransform.rotation = Quaternion.identity;
        goTransform.Rotate(new Vector3(0, angle, 0));

        if (rect.inCollider != null)
           filledInsColliders.AddRange(rect.inCollider);
        if (rect.exCollider != null)
            filledColliders.Add(rect.exCollider);
    }

    public bool Insert(PropsEntity entity, PropsEntity nearly)
    {
        Profile.Interval("InterriorGenerator::Insert");
        if (entity.Props.Model.asset == null)
        {
            Profile.IntervalEnd();
            GenLog.Warning(
                "class ATTEMPT_FAILED for '{0}' because it has not model", entity.Props.name);
            return false;
        }

        PropRect propRect = CreateEntityRect(entity);
        
        if (!this.Generate(propRect, entity, nearly))
        {
            if (SingletonComponent<GameBalanceSingletones>.Instance.GameSettings.WorldGenerationSettings.Editor.visualizeAttempts)
            {
                GameObject parentAttempt = new GameObject($"_{propRect.colliderObject.name}_attempts");
                parentAttempt.SetParent(root);
                parentAttempt.SetActive(false);
                int i = 0;
                foreach (var el in propRect.attempts)
                {
                    el.name = $"attempt_{i++}";
                    el.SetParent(parentAttempt);
                }
            }

            UnityEngine.Object.Destroy(propRect.colliderObject);
            Profile.IntervalEnd();
            return false;
        }

        entity.Position = propRect.position;
        entity.Anchor = propRect.anchor;
        entity.Angle = propRect.rotationAngle;

        Profile.IntervalEnd();
        return true;
    }

    bool Generate(PropRect propRect, PropsEntity entity, PropsEntity nearly)
    {
        if (room.IsFull)
        {
            GenLog.Event(
                "class ATTEMPT_FAILED for '{0}' : room is full",
                entity.Props.name);
            return false;
        }

        int attempt = 0;
        HashSet<Vector2Int> triedCorners = new HashSet<Vector2Int>();
        while (attempt++ < this.config.IndoorConfig.AttempsCount)
        {
            SetPropRectAnchor(propRect, propRect.prop.PropPosition);
            RotateOnAnchor(propRect);
            if (propRect.prop != null && propRect.prop.RotateFurniture)
            {
                float step = propRect.prop.RotationStep;
                if (step <= 0)
                    step = 90f;
                float max = propRect.prop.MaxAngle;
                float x = random.Next((int) Math.Round(-max / step), (int) Math.Round(max / step)) * step;
                propRect.rotationAngle = AnchorToAngle(propRect.anchor) + x;
            }

            if (entity.Props.PropPosition == Position.CornerRight ||
                entity.Props.PropPosition == Position.CornerLeft)
            {
                if (!SetRandomPointInCorner(propRect, random, triedCorners))
                {
                    GenLog.Event(
                        "class ATTEMPT_FAILED for '{0}' : can't SetRandomPointInCorner for {1} corners",
                        entity.Props.name,
                        triedCorners.Count());

                    return false;
                }
            }
            else if (nearly != null)
            {
                if (!SetRandomPointNearly(propRect, nearly, random))
                {
                    GenLog.Event(
                        "class ATTEMPT_FAILED for '{0}' : can't SetRandomPointNearly",
                        entity.Props.name);
                    return false;
                }
            }
            else
            {
                if (!SetRandomPoint(propRect, random))
                {
                    continue;
                }
            }

            if (IsValid(propRect))
            {
                if (B.worldGeneration.Editor.visualizeAttempts)
                {
                    propRect.attempts.ForEach((a) =>
                    {
#if UNITY_EDITOR
                        UnityEngine.Object.DestroyImmediate(a);
#else
                        UnityEngine.Object.Destroy(a);
#endif
                    });
                    propRect.attempts.Clear();
                }

                if (propRect.inCollider != null)
                    filledInsColliders.AddRange(propRect.inCollider);
                if (propRect.exCollider != null)
                    filledColliders.Add(propRect.exCollider);

                if (propRect.exCollider != null)
                {
                    currentSquare += (propRect.exCollider.size.x * propRect.exCollider.size.z) / (ratio * ratio);
                }

                return true;
            }
            else
            {
                if (B.worldGeneration.Editor.visualizeAttempts)
                    propRect.attempts.Add(UnityEngine.Object.Instantiate(propRect.colliderObject));
            }
        }

        GenLog.Event(
            "class ATTEMPT_FAILED for '{0}' : attemptsCount({1}) reached",
            entity.Props.name,
            this.config.IndoorConfig.AttempsCount);
        
        return false;
    }

    private void SetPropRectAnchor(PropRect prop, Position position)
    {
        switch ((Position) position)
        {
            case Position.Apart:
                prop.anchor = GridAnchor.None;
                break;
            case Position.NearWall:
            case Position.FarWallStreet:
                if (prop.prop.OnlyVisibleWalls)
                    prop.anchor = GetRandomAnchorNearVisibleWall(random);
                else
                    prop.anchor = GetRandomAnchorNearWall(random);
                break;
            case Position.Random:
                prop.anchor = GetRandomAnchor(random);
                break;
        }
    }

    void CreateProp(PropRect p)
    {
        var entity = p.prop.CreateEntity(null);
        entity.room = !p.outdoor ? this.room : null;
        entity.Position = p.position;
        entity.Anchor = p.anchor;
        entity.Angle = p.rotationAngle;
        this.room.Props.Add(entity);
    }

    bool SetRandomPointNearWall(PropRect prop, Random rnd)
    {
        var wallAnchor = prop.anchor;
        Line line;
        var attempts = 20;
        while (attempts-- > 0)
        {
            if (building != null)
            {
                if (prop.prop.PropPosition != Position.FarWallStreet)
                {
                    wallAnchor = GridShape.ReversedAnchor(wallAnchor);
                    line = buildingLines[wallAnchor].RandomChoice(rnd);
                }
                else
                {
                    line = lines[wallAnchor].RandomChoice(rnd);
                }
            }
            else
            {
                line = lines[wallAnchor].RandomChoice(rnd);
            }


            Vector2 extStart = BoundExtent(prop, GridShape.GridAnchorFromDirection(line.start - line.end));
            Vector2 extEnd = BoundExtent(prop, GridShape.GridAnchorFromDirection(line.end - line.start));


            var s = line.start + extStart;
            var e = line.end + extEnd;

            if (Vector3.Dot((s - e), (line.start - line.end)) < 0)
                continue;

            Vector2 mid = s + (e - s) * rnd.NextFloat();
            prop.position = WallOffset(mid, prop);
            return true;
        }

        return false;
    }

    Vector2 BoundExtent(PropRect prop, GridAnchor dir)
    {
        if (prop.exCollider == null)
            return Vector2.zero;

        float offset = (building == null ? this.wallOffset : this.wallOffset) * ratio;
        var transform = prop.colliderObject;
        transform.transform.rotation = Quaternion.identity;
        transform.transform.Rotate(new Vector3(0, prop.rotationAngle, 0));
        Vector3 pos = Vector3.zero;
        transform.transform.position = pos;
        var min = prop.exCollider.bounds.min;
        var max = prop.exCollider.bounds.max;

        switch (dir)
        {
            case GridAnchor.Up:
                pos.z -= max.z - pos.z + offset;
                break;
            case GridAnchor.Down:
                pos.z += pos.z - min.z + offset;
                break;
            case GridAnchor.Right:
                pos.x -= max.x - pos.x + offset;
                break;
            case GridAnchor.Left:
                pos.x += pos.x - min.x + offset;
                break;
        }

        return new Vector2(pos.x, pos.z) / ratio;
    }

    Vector2 WallOffset(Vector2 position, PropRect prop)
    {
        if (prop.exCollider == null)
            return position;

        float offset = (building == null ? this.wallOffset : this.wallOffset) * ratio;
        var transformObject = prop.colliderObject;
        transformObject.transform.position = new Vector3(position.x, 0, position.y) * ratio;
        transformObject.transform.rotation = Quaternion.identity;
        transformObject.transform.Rotate(new Vector3(0, prop.rotationAngle, 0));
        var transformPosition = transformObject.transform.position;
        var min = prop.exCollider.bounds.min;
        var max = prop.exCollider.bounds.max;

        switch (prop.anchor)
        {
            case GridAnchor.Up:
                transformPosition.z -= max.z - transformPosition.z + offset;
                break;
            case GridAnchor.Down:
                transformPosition.z += transformPosition.z - min.z + offset;
                break;
            case GridAnchor.Right:
                transformPosition.x -= max.x - transformPosition.x + offset;
                break;
            case GridAnchor.Left:
                transformPosition.x += transformPosition.x - min.x + offset;
                break;
        }


        return new Vector2(transformPosition.x, transformPosition.z) / ratio;
    }

    private void SetCornerPosition(PropRect prop, Vector2Int corner, GridAnchor anchor1, GridAnchor anchor2)
    {
        prop.anchor = anchor1;
        RotateOnAnchor(prop);
        prop.position = WallOffset(corner, prop);
        prop.anchor = anchor2;
        prop.position = WallOffset(prop.position, prop);
    }

    private bool CheckCorner(Vector2Int corner)
    {
        int index = room.Shape.border.points.FindIndex(point => point == corner);
        Vector2Int a = new Vector2Int();
        Vector2Int b = new Vector2Int();
        int count = this.room.Shape.border.points.Count;
        a = room.Shape.border.points[(index + 1) % count];
        b = room.Shape.border.points[(index + count - 1) % count];
        Vector3 a0 = new Vector3(a.x, a.y, 0);
        Vector3 b0 = new Vector3(b.x, b.y, 0);
        if (Vector3.Cross(a0 - (Vector3) corner, b0 - (Vector3) corner).z < 0)
        {
            return true;
        }

        return false;
    }

    List<Vector2Int> corners;

    private bool SetRandomPointInCorner(PropRect prop, Random rnd, HashSet<Vector2Int> triedCorners)
    {
        if (corners == null)
            corners = this.room.Shape.border.points.FindAll((p) => CheckCorner(p));

        var notTriedCorners = corners.FindAll(c => !triedCorners.Contains(c));
        if (notTriedCorners.Count() == 0)
            return false;
        
        var corner = notTriedCorners.RandomChoice(rnd);
        triedCorners.Add(corner);
        var lines = room.Shape.border.GetLines().FindAll(line => line.ContainsPoint(corner));
        var reversed = false;

        if (lines[0].anchor == GridAnchor.Left || lines[0].anchor == GridAnchor.Right)
        {
            var tmp = lines[0];
            lines[0] = lines[1];
            lines[1] = tmp;
        }
        
        if ((lines[1].anchor == GridAnchor.Left) != (prop.prop.PropPosition == Position.CornerLeft))
            reversed = true;

        if (lines[0].anchor == GridAnchor.Up)
            reversed = !reversed;
        if (reversed)
        {
            var tmp = lines[0];
            lines[0] = lines[1];
            lines[1] = tmp;
        }

        SetCornerPosition(prop, corner, lines[0].anchor, lines[1].anchor);
        return true;
    }

    public void ClearAllColliderLists()
    {
        if (B.worldGeneration.Editor.leavePropInspection)
            return;
        foreach (var s in filledColliders)
        {
            s.gameObject.SetActive(false);
            UnityEngine.Object.Destroy(s.transform.gameObject);
        }

        foreach (var s in wallColliders)
        {
            s.gameObject.SetActive(false);
            UnityEngine.Object.Destroy(s.transform.gameObject);
        }

        this.filledColliders.Clear();
        this.wallColliders.Clear();
    }

    private bool SetRandomPoint(PropRect prop, Random rnd)
    {
        if (prop.anchor == GridAnchor.None)
        {
            var rect = rectangles.RandomChoiceProbability(rnd, (Rect r) => r.width * r.height);
            var bound = Math.Max(prop.Size.x, prop.Size.y) / 2 + wallOffset;
            do
            {
                prop.position = new Vector2(
                    rect.x + bound + (rect.width - bound * 2) * rnd.NextFloat(),
                    rect.y + bound + (rect.height - bound * 2) * rnd.NextFloat()
                );
            } while (building != null && building.ContainsPoint(prop.position));
        }
        else
        {
            return this.SetRandomPointNearWall(prop, rnd);
        }

        return true;
    }

    private bool SetRandomPointNearly(PropRect prop, PropsEntity nearly, Random rnd)
    {
        var min = 1000000f;
        Vector2 pos = Vector2.zero;
        GridAnchor bestAnchor = prop.anchor;
        var bestAngle = prop.rotationAngle;
        bool isOk = false;
        for (int i = 0; i < B.worldGeneration.ArcticBaseConfig.IndoorConfig.AdditionalPropsAttempts; ++i)
        {
            SetPropRectAnchor(prop, prop.prop.PropPosition);
            RotateOnAnchor(prop);
            if (!SetRandomPoint(prop, rnd))
                continue;
            if (!IsValid(prop))
                continue;
            var diff = (prop.position - nearly.Position).sqrMagnitude;
            if (i == 0 || diff < min)
            {
                pos = prop.position;
                bestAnchor = prop.anchor;
                bestAngle = prop.rotationAngle;
                min = diff;
            }

            isOk = true;
        }

        prop.position = pos;
        prop.anchor = bestAnchor;
        prop.rotationAngle = bestAngle;
        return isOk;
    }

    private bool IsValid(PropRect prop)
    {
        var inCol = prop.colliderObject.transform;
        inCol.position = new Vector3(prop.position.x, 0, prop.position.y) * ratio;
        inCol.rotation = Quaternion.identity;
        inCol.Rotate(new Vector3(0, prop.rotationAngle, 0));
        if (prop.inCollider != null && filledColliders.Count > 0)
        {
            foreach (var x in prop.inCollider)
                if (filledColliders.Any(y => y.bounds.Intersects(x.bounds)))
                {
                    return false;
                }
        }

        if (prop.exCollider != null && filledInsColliders.Count != 0)
        {
            if (filledInsColliders.Any(x => x.bounds.Intersects(prop.exCollider.bounds)))
            {
                return false;
            }
        }

        if (building != null && building.ContainsPoint(prop.position))
        {
            return false;
        }

        return true;
    }

    public bool IsColliderValid(PropsEntity prop)
    {
        GameObject parent = new GameObject();
        BoxCollider collider = parent.AddComponent<BoxCollider>(
            prop.Props.Model.asset.GetComponent<BoxCollider>());
        parent.SetParent(root);
        parent.transform.position = new Vector3(prop.Position.x * ratio, 0, prop.Position.y * ratio);
        parent.transform.rotation = Quaternion.Euler(
            parent.transform.rotation.eulerAngles.x,
            parent.transform.rotation.eulerAngles.y + prop.Angle,
            parent.transform.rotation.eulerAngles.z
        );
        if (filledInsColliders.Count != 0)
        {
            if (filledInsColliders.Any(x => x.bounds.Intersects(collider.bounds)))
            {
                UnityEngine.Object.Destroy(parent);
                return false;
            }
        }

        UnityEngine.Object.Destroy(parent);
        return true;
    }
}
