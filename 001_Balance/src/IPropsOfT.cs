/*
 * Typed props base whose entity of type T supplies the holder, room and base entity. Init stores
 * the entity once and merges child meshes for static props. OnInit then syncs availability with
 * the room. The task locator is created the first time tasks exist (fuel entities get one even
 * without tasks) and is rebuilt after that. Its highlight proxy follows the current bounds
 * collider.
 */
using System;
using System.Collections.Generic;
using FullInspector;
using UnityEngine;
using UnityEngine.Rendering;
using Balance;
using UniLinq;

public abstract class IProps<T> : IProps where T : PropsEntity
{

    public override PropsEntity BaseEntity
    {
        get
        {
            return Entity;
        }
    }

    public override ITaskHolder Holder
    {
        get
        {
            return Entity;
        }
    }

    public override RoomEntity Room
    {
        get
        {
            // A null entity gives a null room, which IProps treats as available.
            return Entity?.room;
        }
    }

    [NotSerialized]
    public T Entity { get; private set; }

    public override bool IsAvailable
    {
        get
        {
            return gameObject.activeInHierarchy;
        }
        set
        {
            // Tasks are refreshed before activation. The locator's light is updated once the
            // object is active. The entity is notified last.
            if (value == gameObject.activeInHierarchy)
            {
                return;
            }
            if (value)
            {
                UpdateTaskLocator(Entity.Tasks);
            }
            gameObject.SetActive(value);
            if (value && Locator != null)
            {
                Locator.UpdateLight();
            }
            Entity.OnInstanceAvailable(value);
        }
    }

    public override Type GetEntityType()
    {
        return typeof(T);
    }

    public override InteractionPoint[] GetInteractionPoints()
    {
        UpdateInteractionPoints();
        // Only points active in the hierarchy are returned.
        return interactionPoints.FindAll(point => point.gameObject.activeInHierarchy);
    }

    void Combine()
    {
        var props = Entity.Props;
        // Meshes are merged only for props that don't avoid combining, aren't lanterns, and have
        // no states and no tasks. The merged mesh is cached on Entity.Props and reused after that.
        if (!props.AvoidCombineMesh && !(props is LanternProps))
        {
            if (props.states == null || props.states.Length == 0)
            {
                if (!props.AllTasks.Any())
                {
                    if (props.combinedMesh == null)
                    {
                        props.combinedMesh = CombineChildren.Combine(gameObject);
                    }
                    CombineChildren.Apply(props.combinedMesh, gameObject, false, props.castShadow ? ShadowCastingMode.On : ShadowCastingMode.Off, true);
                }
            }
        }
    }

    public override void Init(PropsEntity entity)
    {
        // Keeps the first entity it gets. A non-T argument throws InvalidCastException when the
        // cast runs.
        Entity = Entity ?? (T)entity;
        Combine();

        OnInit();
    }

    public override void UpdateTaskLocator(List<TaskInstance> tasks)
    {
        // With no tasks, no locator is created; an existing one is rebuilt to empty. Fuel entities
        // always go on to create or rebuild a locator.
        if (tasks.Count == 0 && !(Entity is FuelEntity))
        {
            if (Locator != null)
            {
                Locator.RebuildTasksAnyway(tasks);
            }

            return;
        }

        if (Locator == null)
        {
            Profile.Interval("locator = Instantiate");
            Locator = GameObject.Instantiate<TaskLocator>(B.res.prefabs.taskLocator.asset);
            Locator.SetParent(this);
            Profile.Interval("locator.Init");
            Locator.Init(Entity, tasks, null, this);
            
            // A null old collider means only a highlighter on the current bounds is added.
            ChangeBounds(null, bounds);
            
            var observer = GetComponent<RoomSituationObserver>();
            if (observer != null)
            {
                observer.UpdateLighting();
            }
        }
        else
        {
            Profile.Interval("locator.RebuildTasks");
            Locator.RebuildTasks(tasks);
        }
        Profile.IntervalEnd();
    }

    protected virtual void OnInit()
    {
        if (Room != null)
        {
            // Windows keep their own activity whatever the room's state.
            if (!(Entity.Props is WindowProps))
            {
                IsAvailable = Room.IsAvailable;
            }
        }
    }

    /// <summary>
    /// Removes the highlighter from the old collider, adds and initialises one on the new collider,
    /// and hands the locator the new proxy, or null.
    /// </summary>
    void ChangeBounds(BoxCollider oldBounds, BoxCollider newBounds)
    {
        ContourHighlighter proxy = null;
        if (oldBounds != null)
        {
            var oldProxy = oldBounds.gameObject.GetComponent<ContourHighlighter>();
            if (oldProxy != null)
            {
                GameObject.Destroy(oldProxy);
            }
        }
        
        if (newBounds != null)
        {
            proxy = newBounds.gameObject.AddComponent<ContourHighlighter>();
            proxy.Init();
        }

        if (Locator != null)
        {
            Locator.SetProxy(proxy);
        }
    }

    /// <summary>
    /// Runs before bounds is reassigned. If this creates the locator, the locator first gets a
    /// highlighter on the old collider, which the ChangeBounds call below then removes.
    /// </summary>
    protected override void OnChangeBounds(BoxCollider oldBounds, BoxCollider newBounds)
    {
        if (Entity != null)
        {
            UpdateTaskLocator(Entity.Tasks);
        }
        ChangeBounds(oldBounds, newBounds);
    }
}
