/*
 * Marks a spot where a character interacts. Reading Entity copies its settings into a new
 * InteractionPointEntity each time, so changes to that copy do not flow back. Angle comes from the
 * object's yaw, and an editor gizmo draws a unit line in that facing direction.
 */
using FullInspector;
using System.Collections.Generic;
using Balance;
using UnityEngine;

public class InteractionPoint : BaseBehavior
{
    public bool AnyAngle { get; private set; }

    [InspectorHideIf("AnyAngle")]
    public float Angle
    {
        get
        {
            // Example: yaw 90 gives Angle 0, and yaw 0 gives -90.
            return transform.eulerAngles.y - 90;
        }
    }

    public bool OverrideChangePose { get; private set; }

    [InspectorShowIf("OverrideChangePose")]
    public KeyValuePair<CharacterChangePoseAnimations, CharacterChangePoseAnimations> PoseAnimtaionsPair { get; set; }

    public Task[] OnlyForTasks { get; private set; }

    public InteractionPointEntity Entity
    {
        get
        {
            return new InteractionPointEntity()
               {
                   AnyAngle = this.AnyAngle,
                   Angle = this.Angle,
                   OverrideChangePose = this.OverrideChangePose,
                   PoseAnimtaionsPair = this.PoseAnimtaionsPair,
                   OnlyForTasks = this.OnlyForTasks,
                   Position = this.transform.position
               };
        }
    }

    private void OnDrawGizmos()
    {
        // In play mode, hiding can be switched on from the world-generation editor settings.
        if (Application.isPlaying && B.worldGeneration.Editor.hideInteractionPoints)
        {
            return;
        }

        var isBusyMock = true; //NOT USED AT THE MOMENT;
        Gizmos.color = isBusyMock ? Color.blue : Color.red;

        Vector3 p = transform.position;
        // Negating Angle maps it into the x/z plane so the line follows the object's forward
        // direction. Example: yaw 0 gives Angle -90 and angle 450, which draws toward (0, 0, 1).
        float angle = 360 - Angle;
        Vector3 dest = p + new Vector3(Mathf.Cos(Mathf.Deg2Rad * angle), 0f, Mathf.Sin(Mathf.Deg2Rad * angle));

        Gizmos.DrawLine(p, dest);
        Gizmos.DrawWireSphere(transform.position, isBusyMock ? 0.1f: 0.2f);
    }
}

public class InteractionPointEntity
{
    public bool AnyAngle { get; set; }

    public float Angle { get; set; }

    public bool OverrideChangePose { get; set; }

    public KeyValuePair<CharacterChangePoseAnimations, CharacterChangePoseAnimations> PoseAnimtaionsPair { get; set; }

    public Vector3 Position { get; set; }

    public Task[] OnlyForTasks { get; set; }
}
