/*
 * Base for scene props, tying a component to its entity, room and task locator. SetState with a
 * state entity passes the state's name to the GameObjectStateController on the same object, then
 * refreshes the task locator with that state's tasks. Interaction points are found among the
 * children once and cached. If there are none, a default point is created at the object's origin.
 * SetBounds swaps the highlight collider and calls OnChangeBounds before storing the new value.
 */
using System.Collections.Generic;
using FullInspector;
using UnityEngine;
using Balance;

public interface ITaskLocatorHolder
{
    TaskLocator Locator { get; }
    ITaskHolder Holder { get; }
}

public abstract class IProps : BaseBehavior, ITaskLocatorHolder
{
    [SerializeField]
    protected BoxCollider bounds;

    protected InteractionPoint[] interactionPoints;

    public BoxCollider Bounds
    {
        get
        {
            return bounds;
        }
    }

    public bool IsRoomAvailable
    {
        get
        {
            // A props with no room counts as available.
            return Room == null || Room.IsAvailable;
        }
    }

    public Vector3 Position
    {
        get
        {
            return transform.position;
        }
    }

    public TaskLocator Locator { get; protected set; }

    public abstract ITaskHolder Holder { get; }

    public abstract RoomEntity Room { get; }

    public abstract PropsEntity BaseEntity { get; }

    public abstract bool IsAvailable { get; set; }

    public abstract void Init(PropsEntity entity);

    public abstract InteractionPoint[] GetInteractionPoints();

    protected void UpdateInteractionPoints()
    {       
        // Built once, including inactive children. Points added later are not picked up, including
        // those from AddInteractionPoint once the cache exists.
        if (interactionPoints == null)
        {
            interactionPoints = GetComponentsInChildren<InteractionPoint>(true);
            if (interactionPoints.Length == 0)
            {
                var obj = new GameObject
                {
                    name = "InteractionPoint"
                };                
                
                obj.transform.SetParent(transform);
                obj.transform.localPosition = Vector3.zero;

                InteractionPoint point = obj.AddComponent<InteractionPoint>();
                interactionPoints = new InteractionPoint[] { point };
            }
        }
    }

    public InteractionPoint[] GetAllInteractionPoints()
    {
        UpdateInteractionPoints();
        return interactionPoints;
    }

    public abstract System.Type GetEntityType();

    public abstract void UpdateTaskLocator(List<TaskInstance> tasks);

    public void SetState(StatePropEntity.State state, bool force = false)
    {
        // Does nothing outside play mode.
        if (!Application.isPlaying)
        {
            return;
        }

        SetState(state.Name, force);
        UpdateTaskLocator(state.TaskInstances);
    }

    public void SetState(string stateName, bool force = false)
    {
        // A null or empty name is ignored. A missing controller is only logged.
        if (!string.IsNullOrEmpty(stateName))
        {
            var controller = GetComponent<GameObjectStateController>();
            if (controller != null)
            {
                controller.SetState(stateName, force);
            }
            else
            {
                LogModule<LogModuleConfigs.Global>.e("Object {0} does not have GameObjectStateController, but state {1} is assigned", name, stateName);
            }
        }
    }

    #region Editor code

    [InspectorButton]
    void AddInteractionPoint()
    {
        var newObj = new GameObject("InteractionPoint");
        newObj.AddComponent<InteractionPoint>();
        newObj.SetParent(transform);
        newObj.transform.localPosition = Vector3.zero;
    }

    #endregion

    protected virtual void OnChangeBounds(BoxCollider oldBounds, BoxCollider newBounds)
    {
    }

    public void SetBounds(BoxCollider newBounds)
    {
        // The same collider again triggers no callback.
        if (bounds == newBounds)
        {
            return;
        }
        // The override still sees the old collider in bounds at this point.
        OnChangeBounds(bounds, newBounds);
        bounds = newBounds;
    }
}
