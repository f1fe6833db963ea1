using UnityEngine;
using FullInspector;

/// <summary>
/// Binds a prop placed in the scene to a runtime entity from the assigned CommonProps.
/// </summary>
public class PredefinedCommonPropsInstantiator : BaseBehavior
{
    [SerializeField]
    private Balance.CommonProps Props;
    IProps PropsInstance;
    public bool isBlocker;

    protected override void Awake ()
    {
        base.Awake ();
        PropsInstance = GetComponentInChildren<IProps> (true);
        // Kept disabled until Init creates its entity, so it does not run without one.
        PropsInstance.enabled = false;
    }

    class PredefinedPropsUpdates : IUpdatable
    {
        public System.Collections.Generic.List<RoomEntity.IUpdate> updatableProps = new System.Collections.Generic.List<RoomEntity.IUpdate>();

        public void UpdateTime (double time)
        {
            foreach (var i in updatableProps)
            {
                i.Update(time);
            }
        }
    }
    /// <summary>
    /// Static holder shared by all instantiators, created on the first updatable prop and
    /// registered with the world once. It is recreated when the current world changes.
    /// </summary>
    static PredefinedPropsUpdates Updates;
    static object UpdatesWorld;

    public void Init()
    {
        if(Props)
        {
            // Searches inactive children too; the found instance is the same component found
            // in Awake, which is initialised and re-enabled.
            var instance = GetComponentInChildren<IProps> (true);
            if(instance)
            {
                PropsInstance.enabled = true;
                var entity = Props.CreateEntity ();
                entity.isCreatedByInstantiator = true;
                entity.InitInstance (instance);
                R.game.world.CurrentZone.OtherProps.Add (entity);
                var update = entity as RoomEntity.IUpdate;
                if(update != null && update.IsUpdateable ())
                {
                    if(Updates == null || !ReferenceEquals (UpdatesWorld, R.game.world))
                    {
                        Updates = new PredefinedPropsUpdates ();
                        UpdatesWorld = R.game.world;
                        R.game.world.AddUpdatableItem (Updates);
                    }
                    Updates.updatableProps.Add (update);
                }
            }else
            {
                LogModule<LogModuleConfigs.Global>.e ("Can't find IPropObject", this);
            }
        }
    }
}
