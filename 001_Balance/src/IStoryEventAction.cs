/*
 * Base for story event actions. When changeAnomaly is set, Apply sets the current zone anomaly to
 * newAnomaly if absolute is set, or else adds newAnomaly to it. For example, with a value of 3 and
 * newAnomaly 2, the result is 2 or 5.
 */
using UnityEngine;

public abstract class IStoryEventAction
{
    [SerializeField]
    private bool changeAnomaly;
    [FullInspector.InspectorShowIf("changeAnomaly")]
    [SerializeField]
    private bool absolute;
    [FullInspector.InspectorShowIf("changeAnomaly")]
    [SerializeField]
    private float newAnomaly;

    public virtual void Apply(IGameSessionEnvironment env)
    {
        if (changeAnomaly)
        {
            env.world.CurrentZone.Anomaly.Value = absolute ? newAnomaly : (env.world.CurrentZone.Anomaly.Value + newAnomaly);
        }
    }
}
