/*
 * Places a story event player on a prop picked at random from the props of every room, and reports
 * success through CheckCondition. SyncMatchedProps gathers props of one prop type or of a set of
 * types and filters them by camera frame. It can also filter them by state name and drop props
 * that another player of the same prefab already holds. The player then takes the chosen prop's
 * position and rotation plus the configured offsets.
 */
using System.Collections.Generic;
using UniLinq;
using Balance;
using FullInspector;
using UnityEngine;

/// <summary>
/// Abstract: this base only selects a prop and moves onto it; subclasses supply the rest of the
/// player.
/// </summary>
public abstract class AttachToPropStoryEventPlayer : StoryEventPlayerBase
{
    [SerializeField]
    [InspectorHideIf("canAttachToFewProps")]
    private CommonProps propsForAttach;

    [SerializeField]
    private bool inCameraFrame;

    [SerializeField]
    private bool canAttachToFewProps;
    [SerializeField]
    [InspectorShowIf("canAttachToFewProps")]
    private CommonProps[] props;

    [SerializeField]
    private Vector3 positionOffset;

    [SerializeField]
    private Vector3 rotationOffset;

    [SerializeField]
    private bool useCustomPropState;
    [SerializeField]
    [InspectorShowIf("useCustomPropState")]
    private string customPropState;

    [SerializeField]
    private bool canAttachToSamePropMultipleTimes = true;

    [HideInInspector]
    public PropsEntity AttachedToProp { get; protected set; }

    /// <summary>
    /// Each check selects a prop again; when nothing matches, AttachedToProp keeps its earlier
    /// value, so a prop found by a previous call still passes.
    /// </summary>
    protected override bool CheckCondition()
    {
        this.SyncMatchedProps();
        return this.AttachedToProp != null;
    }

    protected void SyncMatchedProps()
    {
        var propEntities = new List<PropsEntity>();
        foreach (var roomEntity in R.game.world.AllRooms)
        {
            if (canAttachToFewProps)
            {
                propEntities.AddRange(
                    roomEntity.Props.FindAll(
                        p => this.props.Contains(p.Props) && CameraFrameCondition(p.Instance)
                        ));
            }
            else
            {
                propEntities.AddRange(
                    roomEntity.Props.FindAll(
                        p => p.Props == this.propsForAttach && this.CameraFrameCondition(p.Instance)
                        ));
            }
        }

        // Only StatePropEntity props can fail this test; plain props stay in the list whatever
        // customPropState says.
        if (this.useCustomPropState)
        {
            propEntities.RemoveAll(
                r => r is StatePropEntity && (r as StatePropEntity).CurrentState.Name != this.customPropState
                );
        }

        if (!this.canAttachToSamePropMultipleTimes)
        {
            // Props already attached to by another player sharing this prefab are removed.
            propEntities.RemoveAll(
                r => ObjectWithPrefabRef.ObjectWithPrefabs.Any(
                    x => x != this && x.PrefabRef == this.PrefabRef
                        && x is AttachToPropStoryEventPlayer
                        && (x as AttachToPropStoryEventPlayer).AttachedToProp == r)
                );
        }

        if (propEntities.Count > 0)
        {
            // Offsets are added in world space: a prop at (2,0,4) with positionOffset (0,1,0) puts
            // the player at (2,1,4), and rotationOffset is added to the prop's Euler angles.
            this.AttachedToProp = propEntities.RandomChoice();
            this.transform.position = this.AttachedToProp.Instance.transform.position + this.positionOffset;
            this.transform.eulerAngles = this.AttachedToProp.Instance.transform.eulerAngles + this.rotationOffset;
        }
        else
        {
            Log.w("Can't find prop for AttachToPropStoryEventPlayer " + this.name, this.gameObject);
        }
    }

    protected bool CameraFrameCondition(IProps p)
    {
        // With inCameraFrame off every prop passes; otherwise the base overload judges the prop's
        // world position.
        if (!this.inCameraFrame)
        {
            return true;
        }
        return CameraFrameCondition(p.transform.position);
    }
}
