/*
 * Game-world prop model that holds a grid position, angle, props definition and task list, and
 * owns one spawned IProps instance. CreateInstance instantiates the model asset, and InitInstance
 * wires it up: it stores the instance, handles its trigger collider, initializes it, adds a room
 * observer, binds the item pool and UI, and reapplies the target highlight. The entity is
 * registered in its room's Props, or in a zone's OtherProps when it has no room. DestroyProps
 * removes it from there and destroys the object. Loot is read from the end actions of its tasks.
 */
using Balance;
using DungeonArchitect;
using FullInspector;
using System;
using System.Collections.Generic;
using UniLinq;
using UnityEngine;

public class PropsEntity : IGameObjectPropInstantiator, ITaskHolder {
    [UnityEngine.SerializeField]
    private string tutorialText;
    [UnityEngine.SerializeField]
    private Vector3 tutorialOffset;
    [UnityEngine.SerializeField]
    private Vector3 tutorialScreenOffset;
    [UnityEngine.SerializeField]
    private bool isTarget;
    [UnityEngine.SerializeField]
    private bool showButton;
    /// <summary>
    /// Serialized so that items survive a rebuilt instance. It is created lazily in InitInstance.
    /// </summary>
    [UnityEngine.SerializeField]
    private ItemsPool pool;
    public bool isCreatedByInstantiator;
    public PropsType type;

    [UnityEngine.SerializeField]
    private bool isQuest;

    /// <summary>
    /// Not serialized. SetTarget rebuilds it from the stored tutorial fields.
    /// </summary>
    [NonSerialized]
    private TutorialTooltip tutorial;
    [NonSerialized]
    private IProps instance = null;
    [NotSerialized]
    protected bool isBlocked = false;


    public PropsEntity()
        : base() {
        // Ensures Tasks is a non-null list, which the copy constructor and OnTaskCompleted rely
        // on.
        Tasks = Tasks ?? new List<TaskInstance>();
    }

    public PropsEntity( PropsEntity other )
        : this() {
        Props = other.Props;
        // The copy shares the Props reference but gets a new TaskInstance bound to itself for each
        // task. Position, room and instance are not copied.
        other.Tasks.ForEach( task => Tasks.Add( new TaskInstance( task.task, this ) ) );
    }

    public virtual bool IsStaticObject {
        get {
            return true;
        }
    }

    public Vector2 Position {
        get; set;
    }

    public float Angle {
        get; set;
    }

    public GridAnchor Anchor {
        get; set;
    }

    public CommonProps Props {
        get; set;
    }

    public virtual bool IsAvailable {
        get {
            return true;
        }
    }

    public void SetQuest( bool state ) {
        isQuest = state;
    }

    public bool IsQuest {
        get {
            // The props' forceQuest marks it as a quest regardless of SetQuest.
            return isQuest || Props.forceQuest;
        }
    }

    public string LogDesc {
        get {
            // Gives the props name followed by the loot item names in parentheses.
            return string.Format( "{0}({1})", Props.name, LootItems().LinearList( li => li.name ) );
        }
    }

    public IProps Instance {
        get {
            return instance;
        }

        protected set {
            instance = value;
        }
    }

    public bool IsTarget {
        get {
            return isTarget;
        }
    }

    public ZoneEntity ZoneAnyway {
        get {
            // Membership in a zone's list wins. The zone found by position is the fallback.
            return ZoneByLists ?? ZoneByShape;
        }
    }

    public ZoneEntity ZoneByLists {
        get {
            // SingleOrDefault throws if more than one zone lists this prop, and gives null if none
            // does.
            return R.game.world.ZoneEntities.SingleOrDefault( z => z.AllProps.Contains( this ) );
        }
    }

    public ZoneEntity ZoneByShape {
        get {
            // When zones overlap at the position, the current zone is chosen. Single throws if no
            // zone contains the point, or if several do and none is current.
            var zones = R.game.world.ZoneEntities.Where( z => ( z.Shape.shape.border.ContainsPoint( Position ) ) );
            if ( zones.Count() > 1 ) {
                return zones.Where( z => ( z == R.game.world.CurrentZone ) ).Single();
            } else {
                return zones.Single();
            }
        }
    }

    public TutorialTooltip SetTarget( bool isTarget,
                                      string tutorialText = null,
                                      bool showButton = false,
                                      Vector3 offset = default( Vector3 ),
                                      Vector3 scrOffset = default( Vector3 ) ) {
        // The arguments are stored so that InitInstance can reapply the same target and tooltip to
        // a new instance.
        this.isTarget = isTarget;
        this.tutorialText = tutorialText;
        this.tutorialOffset = offset;
        this.tutorialScreenOffset = scrOffset;
        this.showButton = showButton;
        // The instance must already exist; InitInstance sets it before calling here.
        if ( instance.Locator != null ) {
            if ( isTarget ) {
                instance.Locator.AddLights();
            } else {
                instance.Locator.RemoveLights();
            }
            instance.Locator.RefreshContour();
        }
        // Any old tooltip is destroyed first, so repeated calls never stack tooltips.
        if ( tutorial != null ) {
            UnityEngine.Object.Destroy( tutorial.gameObject );
            tutorial = null;
        }
        // A tooltip is made only for a target with non-empty text. Otherwise null is returned.
        if ( isTarget && !string.IsNullOrEmpty( tutorialText ) ) {
            tutorial = TutorialTooltip.Ctor( instance, tutorialText, showButton, offset, scrOffset );
        }
        return tutorial;
    }

    public virtual void OnInstanceAvailable( bool available ) {

    }

    void RemoveColliders() {
        // An instance carrying a ColliderSaver keeps its colliders untouched.
        if ( instance.GetComponent<ColliderSaver>() != null ) {
            return;
        }
        // In destroy mode the first trigger BoxCollider is destroyed, and in disable mode it is
        // disabled. Other modes leave it.
        if ( B.worldGeneration.ArcticBaseConfig.generationSettings.externalColliders == ArcticBaseConfig.ExternalColliders.destroy ) {
            var colliders = instance.GetComponents<BoxCollider>();
            UnityEngine.Object.Destroy( colliders.Find( collider => collider.isTrigger ) );
        } else if ( B.worldGeneration.ArcticBaseConfig.generationSettings.externalColliders == ArcticBaseConfig.ExternalColliders.disable ) {
            var colliders = instance.GetComponents<BoxCollider>();
            var collider = colliders.Find( col => col.isTrigger );
            if ( collider != null ) {
                collider.enabled = false;
            }
        }
    }

    /// <summary>
    /// Spawns a prop from the given props at the holder's place. It uses the holder's parent
    /// transform and local pose, takes the grid position and angle from the holder, and registers
    /// the prop in the holder's room, or in the zone found by position.
    /// </summary>
    public static PropsEntity CreateAndAttach( CommonProps props, ITaskHolder holder ) {
        var prop = props.CreateEntity( R.game.random );
        // The holder must be a PropsEntity or a CharacterEntity; any other holder fails the cast.
        var parentObject = holder is PropsEntity ? ((PropsEntity)holder).Instance.transform.parent : ((CharacterEntity)holder).Instance.transform.parent;
        if ( holder.room != null ) {
            holder.room.Props.Add( prop );
            prop.room = holder.room;
        }
        var go = prop.CreateInstance();
        go.SetParent( parentObject );

        go.transform.localPosition = holder.InstanceGameObject.transform.localPosition;
        go.transform.localRotation = holder.InstanceGameObject.transform.localRotation;

        if ( holder is PropsEntity ) {
            var propHolder = holder as PropsEntity;
            prop.Position = propHolder.Position;
            prop.Angle = propHolder.Angle;
        } else {
            var charHolder = holder as CharacterEntity;
            prop.Position = charHolder.TilePosition;
            prop.Angle = charHolder.Instance.Angle;
        }

        prop.Instance.UpdateTaskLocator( prop.Tasks );
        // A prop without a room is kept in the OtherProps of the zone that contains its position.
        if ( prop.room == null ) {
            prop.ZoneByShape.OtherProps.Add( prop );
        }
        return prop;
    }

    public void DestroyProps() {
        // The subclass hook runs before the entity leaves its room or zone and before its object
        // is destroyed.
        OnDestroyProps();
        bool removed = false;
        if ( room != null ) {
            removed = room.Props.Remove( this );
        } else {
            // Exactly one zone must list the prop, or Single throws.
            var zone = R.game.world.ZoneEntities.Single( z => z.OtherProps.Contains( this ) );
            removed = zone.OtherProps.Remove( this );
        }
        if ( instance != null ) {
            UnityEngine.Object.Destroy( instance.gameObject );
        }
    }

    protected virtual void OnDestroyProps() {

    }

    public virtual GameObject CreateInstance() {
        Profile.Interval( "Props.CreateInstance.Instantiate" );
        // A missing model asset is logged and null is returned, with no instance created.
        if ( Props.Model == null || Props.Model.asset == null ) {
            PointLog.e( "Can't create {0} because model is null!", Props.name );
            return null;
        }
        var model = (IProps)UnityEngine.Object.Instantiate( Props.Model.asset );
        Profile.IntervalEnd();
        InitInstance( model );
        return model.gameObject;
    }

    public virtual void InitInstance( IProps model ) {
        // The instance is stored first, because RemoveColliders and SetTarget below read it.
        instance = model;
        RemoveColliders();
        Profile.Interval( "Props.CreateInstance::Init" );
        instance.Init( this );
        Profile.Interval( "Props.CreateInstance::RoomSituationObserver" );
        instance.gameObject.AddComponent<RoomSituationObserver>().Room = room;
        var poolComponent = instance.GetComponent<ItemsPoolComponent>();
        if ( poolComponent != null ) {
            // The pool is created once, with the capacity of the first component. A rebuilt
            // instance reuses the same pool.
            pool = pool ?? new ItemsPool( poolComponent.Capacity );
            poolComponent.Ctor( pool, Props.name, this );
        }

        var ui = instance.GetComponentInChildren<PropsInterfaceUI>( true );
        if ( ui != null ) {
            ui.Ctor( instance );
        }


        // Target state kept in the serialized fields is reapplied to the fresh instance.
        if ( isTarget ) {
            SetTarget( isTarget,
                        tutorialText,
                        showButton,
                        tutorialOffset,
                        tutorialScreenOffset );
        }
        Profile.IntervalEnd();
    }

    public virtual string PrintInfo() {
        var result = ( "[Furniture] " + Props.name );
        if ( Tasks != null ) {
            foreach ( var task in Tasks ) {
                // Each task name goes on its own line, indented by four tabs.
                result += ( "\n\t\t\t\t" + task.task.name );
            }
        }
        return result;
    }



    #region Interfaces

    //ITaskHolder

    public TaskLocator Locator {
        get {
            return Instance.Locator;
        }
    }

    #region IHaveCaption

    public string name {
        get {
            return Props.name;
        }
    }

    public virtual string labelName {
        get {
            return name;
        }
    }

    public virtual string caption {
        get {
            return name;
        }
    }
    #endregion

    #region ITaskInterface
    public IEnumerable<TaskTag> taskTags {
        get {
            return Props.TaskTags;
        }
    }
    #endregion

    #region IUniversalUsable

    public RoomEntity room {
        get; set;
    }
    #endregion

    public List<TaskInstance> Tasks {
        get; protected set;
    }

    public InteractionPoint[] points {
        get {
            return Instance.GetInteractionPoints();
        }
    }

    public Vector3 InstancePos {
        get {
            return Instance.transform.position;
        }
    }

    public Vector3 ColliderPos {
        get {
            return Instance.Locator.GetTaskPosition();
        }
    }


    public GameObject InstanceGameObject {
        get {
            return Instance.gameObject;
        }
    }

    public virtual bool IsBlocked {
        get {
            return isBlocked;
        }

        set {
            isBlocked = value;
        }
    }

    public void OnTaskCompleted( TaskInstance instance ) {
        // The locator is refreshed only when the task was actually in this prop's list.
        if ( Tasks.Remove( instance ) ) {
            Instance.UpdateTaskLocator( Tasks );
        }
    }

    public virtual bool IsInSameRoom( RoomEntity room ) {
        // A null room stands for the street. A prop standing in its building's street room matches
        // it.
        if ( room == null && this.room != null ) {
            return this.room.Building.StreetRoom == this.room;
        }
        return this.room == room;
    }

    /// <summary>
    /// Lazily yields, in task order, the items from every AddSpecificItemsAction among each task's
    /// end actions.
    /// </summary>
    public virtual IEnumerable<ItemInstance> LootItemInstances( bool allStates = false ) {

        foreach ( var task in Tasks ) {

            var itemAdds = task.task.end.OfType<AddSpecificItemsAction>();

            foreach ( var itemAdd in itemAdds ) {
                foreach ( var item in itemAdd.GetItems() ) {
                    yield return item;
                }
            }

        }

    }

    public IEnumerable<Item> LootItems( bool allStates = false ) {
        foreach ( var item in LootItemInstances( allStates ) ) {
            // Projects each item instance to its Item.
            yield return item.item;
        }
    }

    #endregion
}
