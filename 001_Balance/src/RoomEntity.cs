/*
 * Holds one room's runtime state: its props, lanterns, roof tiles, lighting, availability and a
 * simulated temperature. SyncState must run first, because it builds the heat-emitter and
 * updatable-prop lists that the temperature getters and Update read, and it snaps Temperature to
 * its target. Each Update ticks the updatable props and moves Temperature toward
 * TargetTemperature. The speed depends on how many emitters heat and how many cool, and
 * OnTemperatureChanged is raised when the value moves. The IsAvailable setter reveals or hides the
 * room's roofs, lanterns, props, doors and characters together, while FakeVisit forces them
 * visible and records their prior active flags in the caller's dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using Balance;

public class RoomEntity {

    [NonSerialized]
    private List<WallLantern> lanterns = new List<WallLantern>();

    /// <summary>
    /// Temperature at the end of the last Update or SyncState; Update compares against it so
    /// OnTemperatureChanged fires only when the temperature actually moved.
    /// </summary>
    [SerializeField]
    private float previousTemperature;

    public readonly RoomTagTemplate rule;

    #region serialized properties

    [SerializeField]
    private bool isLightOn;

    /// <summary>
    /// Filled only by SyncState with props that implement IUpdate and report IsUpdateable true at
    /// that moment; Update iterates this list.
    /// </summary>
    [SerializeField]
    private List<IUpdate> updatetableProps;

    [SerializeField]
    private bool isAvailable;

    #endregion

    [NonSerialized]
    public List<RoofTile> roofTiles = new List<RoofTile>();


    /// <summary>
    /// Every room gets a prop container bound back to itself, so props added through it have their
    /// room set.
    /// </summary>
    private RoomEntity()
    {
        this.Props = new RoomPropsContainer(this);
        this.DecorProps = new List<PropsEntity>();
    }

    public RoomEntity(RoomTagTemplate rule) : this()
    {
        this.rule = rule;
    }

    /// <summary>
    /// Вызывается в том случае, когда хотя бы 1 персонаж добрался до тайла комнаты.
    /// </summary>
	[Obsolete("Crutch for marker of a destination point, see IsAvailable!")]
    public event Action OnReached;

    /// <summary>
    /// Вызывается один раз когда хотя бы 1 персонаж зашел(или вышел) из комнаты.
    /// Необходимо для однократного вызова событий EnterEffect'ов.
    /// </summary>
    public event Action<Boolean> OnLightOnOff;

    /// <summary>
    /// Событие срабатывает при каждом изменении температуры в комнате
    /// </summary>
    public event Action<float> OnTemperatureChanged;

    #region serialized properties

    public RoomShape Shape { get; set; }
    public BuildingEntity Building { get; set; }
    public EffectContainer Effects { get; set; }

    public Boolean IsLightOn {
        get { return this.isLightOn; }
        set {
            // Assigning the current value is ignored, so OnLightOnOff fires once per real switch
            // rather than on every assignment.
            if (this.isLightOn == value)
                return;

            this.isLightOn = value;

            if (this.OnLightOnOff != null) { this.OnLightOnOff(this.isLightOn); }
        }
    }

    public RoomTemplateBudget CustomBudget { get; set; }

    public float CurrentArea
    {
        get
        {
            return Props.Sum(prop => prop.Props.PropSquare);
        }
    }

    public bool IsFull
    {
        get
        {
            // Full when the props' summed footprint reaches the template's fill ratio of the
            // shape's area; e.g. 12 used of 40 gives 0.3, which counts as full if FilledSpace is
            // 0.3 or less.
            return (this.CurrentArea / this.Shape.Area) >= this.rule.FilledSpace;
        }
    }

    public RoomTag Tag { get; set; }

    public RoomPropsContainer Props { get; set; }
    public List<PropsEntity> DecorProps { get; set; }

    #region temperature related data

    public float Temperature { get; private set; }

    public float TargetTemperature
    {
        get
        {
            // The warmest of the base's ambient, the room's base, the strongest heater and the
            // received heat sets the level. Then the strongest cooling (the more negative of
            // received cold and emitter cold) is added and the result is clamped to 0..100.
            // Example: ambient 5, base 10, heater 30 and received 20 give 30; cold values -5 and
            // -12 add -12, so the target is 18.
            float res = Mathf.Max(this.Building.ArcticBase.Temperature, this.BaseTemperature);
            res = Mathf.Max(res, this.HeatTemperature);
            res = Mathf.Max(res, this.HeatRecieveTemperature) + Mathf.Min(this.FreezeRecieveTemperature, this.FreezeTemperature);

            return Mathf.Clamp(res, 0.0f, 100.0f);
        }
    }

    public float BaseTemperature { get; set; }
    public float BaseFreezingSpeed { get; set; }
    public float BaseHeatingSpeed { get; set; }

    public List<WallLantern> Lanterns
    {
        get { return this.lanterns; }
    }

    /// <summary>
    /// Данные обогревателей\кондиционеров.
    /// </summary>
    public float HeatTemperature
    {
        get
        {
            // Largest positive emitter temperature; 0 when no emitter heats, so it never raises
            // the maximum in TargetTemperature.
            float res = 0.0f;

            for (Int32 i = 0; i < this.HeatEmitters.Count; i++)
            {
                var emitter = this.HeatEmitters[i];

                if (emitter.Temperature <= 0f)
                    continue;

                res = Math.Max(res, emitter.Temperature);
            }

            return res;
        }
    }

    public float FreezeTemperature
    {
        get
        {
            // Most negative emitter temperature; 0 when none cools, so adding it in
            // TargetTemperature then changes nothing.
            float res = 0.0f;

            for (Int32 i = 0; i < this.HeatEmitters.Count; i++)
            {
                var emitter = this.HeatEmitters[i];

                if (emitter.Temperature >= 0f)
                    continue;

                res = Math.Min(res, emitter.Temperature);
            }

            return res;
        }
    }

    public int HeatersCount
    {
        get
        {
            int sum = 0;

            // Emitters at exactly 0 count as neither heaters nor freezers.
            for (int i = 0; i < this.HeatEmitters.Count; i++)
            {
                if (this.HeatEmitters[i].Temperature > 0.0f)
                    sum++;
            }

            return sum;
        }
    }

    public int FreezersCount
    {
        get
        {
            int sum = 0;

            for (int i = 0; i < this.HeatEmitters.Count; i++)
            {
                if (this.HeatEmitters[i].Temperature < 0.0f)
                    sum++;
            }

            return sum;
        }
    }

    public float HeatRecieveTemperature { get; set; }
    public float FreezeRecieveTemperature { get; set; }

    /// <summary>
    /// Null until SyncState fills it, so the getters above that loop over it need SyncState to have
    /// run.
    /// </summary>
    public List<IHeatEmitter> HeatEmitters { get; private set; }

    #endregion

    #endregion

    public void FakeVisit(Dictionary<GameObject, Boolean> oldState) {
        // Doors come from the building, and the Union below drops any entity that is both a door
        // and a room prop, so it is handled once.
        var doors = Building.GetDoorsForRoom(this).OfType<PropsEntity>();

        lanterns.ForEach(l => {
            // Only the first recorded state of an object is kept, so repeated calls sharing the
            // dictionary never overwrite the original active flag with a forced one.
            if (!oldState.ContainsKey(l.gameObject))
                oldState.Add(l.gameObject, l.gameObject.activeSelf);
        });
        lanterns.ForEach(x => { x.gameObject.SetActive(true); });

        foreach (var propsEntity in Props.Union(doors)) {
            // Props without a spawned instance have no game object to record or activate.
            if (propsEntity.Instance == null) continue;

            if (!oldState.ContainsKey(propsEntity.Instance.gameObject))
                oldState.Add(propsEntity.Instance.gameObject, propsEntity.Instance.gameObject.activeSelf);
            propsEntity.Instance.gameObject.SetActive(true);
        }
    }

    public Boolean IsAvailable 
    {
        get { return this.isAvailable; }
        set {
            // Unchanged values return early, so visuals, characters, OnReached and the progress
            // notification are touched only on a real change.
            if (value == this.isAvailable)
                return;

            this.isAvailable = value;

            // Roofs hide and lanterns show while the room is available, and the reverse when it is
            // not.
            this.roofTiles.ForEach(roof => { roof.gameObject.SetActive(!value); });
            lanterns.ForEach(lantern => { lantern.gameObject.SetActive(value); });

            var doors = this.Building.GetDoorsForRoom(this).OfType<PropsEntity>();

            foreach (var prop in this.Props.Union(doors))
            {
                if (prop.Instance != null)
                {
                    prop.Instance.IsAvailable = value;
                }
            }

            // Only squad characters currently in this room have their selectability tied to the
            // room's availability.
            foreach (var ch in R.game.world.squad.Characters)
            {
                if (ch.CurrentRoom == this)
                {
                    ch.Instance.IsSelectable = value;
                }
            }

            if (this.OnReached != null)
                this.OnReached();
            R.game.progress.OnGameDataChanged();
        }
    }

    public void SyncState()
    {
        // Rebuilds both lists from the current props, so it must be called again after props
        // change; an updatable prop is picked only if IsUpdateable is true now.
        HeatEmitters = Props.FindAll(x => x is IHeatEmitter).ConvertAll(x => x as IHeatEmitter);
        updatetableProps = Props.FindAll(x => x is IUpdate && ((IUpdate)x).IsUpdateable()).ConvertAll(x => x as IUpdate);
        // Temperature jumps straight to the target instead of easing toward it, and
        // previousTemperature is matched so the next Update sees no false change.
        Temperature = TargetTemperature;
        previousTemperature = Temperature;
        UpdateFrozen();
    }

    public interface IUpdate
    {
        void Update(double time);
        bool IsUpdateable();
    }

    public void Update(double time)
    {
        foreach(var propsEntity in updatetableProps)
        {
            propsEntity.Update(time);
        }

        float speed;
        float target = TargetTemperature;

        if(target < Temperature)
        {
            // Cooling speeds up with freezers and slows with heaters, and heating does the
            // reverse; the +1 keeps the ratio defined with no emitters. Example: BaseFreezingSpeed
            // 2 with 1 freezer and 3 heaters gives 2*2/4 = 1 per unit of time.
            speed = this.BaseFreezingSpeed * (FreezersCount + 1.0f) / (HeatersCount + 1.0f);
        }
        else
        {
            speed = this.BaseHeatingSpeed * (HeatersCount + 1.0f) / (FreezersCount + 1.0f);
        }

        // MoveTowards never overshoots, so the temperature settles exactly on the target.
        this.Temperature = Mathf.MoveTowards(Temperature, target, speed * (float)time);

        if (previousTemperature != Temperature)
            UpdateFrozen();
        
        previousTemperature = Temperature;
    }

    private void DrawIndexes()
    {
        // Colors the border by the shape's depth in the building, one color for each depth from 0
        // to 7 and black for any other value.
        switch(Shape.depthInBuilding)
        {
            case 0:
                DrawLines(Color.red);
                break;
            case 1:
                DrawLines(Color.blue);
                break;
            case 2:
                DrawLines(Color.yellow);
                break;
            case 3:
                DrawLines(Color.white);
                break;
            case 4:
                DrawLines(Color.green);
                break;
            case 5:
                DrawLines(Color.grey);
                break;
            case 6:
                DrawLines(Color.cyan);
                break;
            case 7:
                DrawLines(Color.magenta);
                break;
            default:
                DrawLines(Color.black);
                break;
        }
    }

    private void DrawLines(Color color)
    {
        // Draws a debug segment between every pair of border points, not only neighbours, at
        // height 0.5, scaled from grid units to world units by the cell size.
        var points = Shape.border.points;

        float gridCellSize = B.worldGeneration.ArcticBaseConfig.GridCellSize;
        for (int i = 0; i < points.Count; ++i)
        {
            var start = new Vector3(points[i].x, 0.5f, points[i].y) * gridCellSize;

            for(int k = 0; k < points.Count; ++k)
            {                
                var end = new Vector3(points[k].x, 0.5f, points[k].y) * gridCellSize;
                Debug.DrawLine(start, end, color);
            }
        }
    }

    private void UpdateFrozen()
    {
        // Subscribers receive the value TransparanseByTemperature derives from the current
        // temperature, not the temperature itself.
        if (OnTemperatureChanged != null)
            OnTemperatureChanged(B.gameSettings.visual.Frozen.TransparanseByTemperature(Temperature));
    }

    public string PrintInfo()
    {
        StringBuilder sb = new StringBuilder();

        // Output is the tag name, then one tab-indented line per prop taken from that prop's own
        // PrintInfo.
        sb.AppendFormat("[Room] Tag: {0}", Tag.name);

        Props.ForEach(prop => {
            sb.AppendFormat("\n\t\t\t{0}", prop.PrintInfo());
        });

        return sb.ToString();
    }
}
