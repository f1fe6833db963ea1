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
        PropsInstance = GetComponent<IProps>();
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
    /// registered with the world once. It is never reset here, so it outlives the world it was
    /// registered with.
    /// </summary>
    static PredefinedPropsUpdates Updates;

    public void Init()
    {
        if(Props)
        {
            // Searches inactive children too; the found instance is initialised, while the
            // component from Awake is only re-enabled.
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
                    if(Updates == null)
                    {
                        Updates = new PredefinedPropsUpdates ();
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
