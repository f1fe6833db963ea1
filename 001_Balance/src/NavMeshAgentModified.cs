/*
 * Implements INavMeshAgent by steering movement itself. The NavMeshAgent, found or added on first
 * use, only computes paths and holds nextPosition and the tunables. Each Update accelerates toward
 * the current path corner, capped at speed, and turns the transform toward the velocity. It moves
 * on to the next corner once within stoppingDistance or past the segment's end. destination,
 * hasPath, pathStatus, velocity and remainingDistance come from this class's own path state, and
 * Stop and Resume only toggle a pause flag.
 */
using UnityEngine;

public class NavMeshAgentModified : MonoBehaviour, INavMeshAgent
{
    private const float epsilon = 0.000001f;

    NavMeshAgent agentHolder = null;
    /// <summary>
    /// Fetches the NavMeshAgent on this GameObject once and caches it, adding one if none exists.
    /// </summary>
    NavMeshAgent agent
    {
        get
        {
            if (agentHolder == null)
            {
                agentHolder = gameObject.GetComponent<NavMeshAgent>();
                if (agentHolder == null)
                {
                    agentHolder = gameObject.AddComponent<NavMeshAgent>();
                }
            }
            return agentHolder;
        }
    }

    private void OnDisable()
    {
        agent.enabled = false;
    }

    private void OnEnable()
    {
        agent.enabled = true;
    }

    /// <summary>
    /// Explicit implementations reachable only through an INavMeshAgent reference; on the class
    /// itself, enabled and isActiveAndEnabled remain this component's own.
    /// </summary>
    bool INavMeshAgent.isActiveAndEnabled   { get { return agent.isActiveAndEnabled; } }
    bool INavMeshAgent.enabled              { get { return agent.enabled; } set { agent.enabled = value; } }

    public int avoidancePriority             { get { return agent.avoidancePriority; } set { agent.avoidancePriority = value; } }
    public float acceleration                { get { return agent.acceleration; } set { agent.acceleration = value; } }
    public float angularSpeed                { get { return agent.angularSpeed; } set { agent.angularSpeed = value; } }
    /// <summary>
    /// destPoint is the last corner of the assigned path; lastPoint is the last corner seen by
    /// Update and is not cleared by ResetPath.
    /// </summary>
    public Vector3 destination              { get { return destPoint; } }
    public bool hasPath                     { get { return curPath != null; } }
    public OffMeshLinkData nextOffMeshLinkData{ get { return agent.nextOffMeshLinkData; } }
    public Vector3 pathEndPosition          { get { return lastPoint; } }
    public bool pathPending                 { get { return agent.pathPending; } }
    /// <summary>
    /// With no path the status reads PathComplete, not PathInvalid.
    /// </summary>
    public NavMeshPathStatus pathStatus     { get { return curPath == null ? NavMeshPathStatus.PathComplete : curPath.status; } }
    public float radius                     { get { return agent.radius; } set { agent.radius = value; } }
    public float speed                      { get { return agent.speed; } set { agent.speed = value; } }
    public float stoppingDistance           { get { return agent.stoppingDistance; } set { agent.stoppingDistance = value; } }
    public bool updatePosition              { get { return agent.updatePosition; } set { agent.updatePosition = value; } }
    public bool updateRotation              { get { return agent.updateRotation; } set { agent.updateRotation = value; } }
    public Vector3 velocity                 { get { return v; } }
    public bool CalculatePath(Vector3 targetPosition, NavMeshPath path) { return agent.CalculatePath(targetPosition, path); }
    
 
    /// <summary>
    /// While paused, Update does nothing, but the path and velocity are kept for resuming.
    /// </summary>
    public void Resume() { paused = false; }

    private NavMeshPath curPath;
    private int curPoint = -1;
    private bool paused;

    public NavMeshPath path
    {
        get { return curPath; }
        set
        {
            // Velocity survives a path change so the agent keeps its momentum when rerouted, even
            // though ResetPath zeroes it.
            var keptVelocity = v;
            ResetPath();
            v = keptVelocity;
            curPath = value;
            // An invalid path is stored but curPoint stays -1, so Update never follows it; a valid
            // path with no corners leaves destPoint at zero.
            if (curPath.status != NavMeshPathStatus.PathInvalid)
            {
                curPoint = 0;
                var corners = curPath.corners;
                if (corners.Length > 0)
                    destPoint = corners[corners.Length - 1];
            }
        }
    }

    public void ResetPath() { curPath = null; curPoint = -1; destPoint = Vector3.zero; v = Vector3.zero; }

    public bool SetDestination(Vector3 target)
    {
        var p = new NavMeshPath();

        // A failed calculation returns false and leaves the current path untouched.
        if (!agent.CalculatePath(target, p))
            return false;

        path = p;
        return true;
    }

    public float remainingDistance
    {
        get
        {
            if (path == null)
                return 0;

            if (path.status == NavMeshPathStatus.PathInvalid)
                return 0;

            var corners = path.corners;

            // A curPoint outside the corner range reads as zero distance.
            if (curPoint < 0 || curPoint >= corners.Length)
                return 0;

            // Distance from nextPosition to the current corner plus the remaining corner-to-corner
            // lengths; corners (0,0,0),(3,0,0),(3,0,4), curPoint 1 and position at the origin give
            // 3 + 4 = 7.
            float ret = (corners[curPoint] - agent.nextPosition).magnitude;
            for (int i = curPoint; i < corners.Length - 1; ++i)
                ret += (corners[i] - corners[i + 1]).magnitude;
            return ret;
        }
    }

    private Vector3 v, destPoint, lastPoint;

    /// <summary>
    /// Moves pos one step toward target on the horizontal plane, accelerating toward it (or away
    /// when slow) with speed capped at maxV, never past target, and updates v and the facing.
    /// </summary>
    private Vector3 Integrate(Vector3 pos, ref Vector3 v, Vector3 target, float maxV, float dt, bool slow)
    {
        target.y = pos.y;

        Vector3 a = (target - agent.nextPosition).normalized * acceleration;
        if (slow)
            a = -a;

        Vector3 deltaV = a * dt;
        float segDt = dt;

        if (deltaV.magnitude > epsilon)
        {
            Vector3 newV = v + deltaV;
            if (newV.magnitude > maxV)
                newV = newV.normalized * maxV;
            Vector3 realDeltaV = newV - v;
            // segDt is the share of dt during which acceleration still applied: v 4, maxV 5 and
            // a*dt 2 along v give newV 5, a real change of 1, so segDt is dt/2.
            segDt = realDeltaV.magnitude / deltaV.magnitude * dt;
            deltaV = realDeltaV;
        }

        Vector3 deltaDist = v * dt + a * segDt * segDt / 2f;

        // When slowing would reverse the velocity, it becomes a speed of 0.1 along its old
        // direction instead of flipping.
        if (slow && Vector3.Dot(v, deltaV) < 0)
            v = v.normalized * 0.1f;
        else
            v = v + deltaV;

        UpdateAngle(v, dt);

        if (deltaDist.magnitude > (target - pos).magnitude)
            return target;
        return pos + deltaDist;
    }

    /// <summary>
    /// Turns the transform about Y toward dir by at most angularSpeed*dt degrees, comparing only
    /// horizontal directions; an angularSpeed near zero leaves the facing as it is.
    /// </summary>
    void UpdateAngle(Vector3 dir, float dt)
    {
        dir.y = 0;
        dir = dir.normalized;
        var from = transform.forward;
        from.y = 0;
        from = from.normalized;


        float spd = angularSpeed;
        if (spd < epsilon)
            return;

        var axis = Vector3.Cross(dir, from).normalized;
        // The dot product's arccos, in degrees, is the gap and the cross product's y sign gives
        // the turn side; a 90 degree gap with angularSpeed 240 and dt 0.5 turns 90 degrees, not
        // 120.
        float angle = Mathf.Acos(Vector3.Dot(dir, from)) * 57.29578f;

        if (axis.y < 0)
            angle = -angle;

        float sign =  (angle < -epsilon) ? -1 : ((angle > epsilon) ? 1 : 0);

        float deltaAngle = spd * dt * sign;
        if (Mathf.Abs(deltaAngle) > Mathf.Abs(angle))
            deltaAngle = angle;

        var e = transform.eulerAngles;
        e.y -= deltaAngle;
        transform.eulerAngles = e;
    }

    /// <summary>
    /// Perpendicular distance from p to the infinite line through p0 and p1, computed as |(p-p0) x
    /// axis| / |axis|.
    /// </summary>
    private float PointLineDistance(Vector3 p, Vector3 p0, Vector3 p1)
    {
        var axis = (p1 - p0);
        float axisLength = axis.magnitude;

        var ret = Vector3.Cross(p - p0, axis).magnitude / axisLength;
        return ret;
    }

    void Update()
    {
        // Only PathComplete paths are followed, so a partial path with curPoint 0 leaves the agent
        // standing still.
        if (!paused && curPath != null && curPoint >= 0 && curPath.status == NavMeshPathStatus.PathComplete)
        {
            var corners = curPath.corners;
            if (curPoint < corners.Length)
            {
                lastPoint = corners[corners.Length-1];
                Vector3 target = corners[curPoint];

                var dt = Time.deltaTime;

                // Only the agent's nextPosition is written here; the transform is not moved by
                // this method.
                agent.nextPosition = Integrate(agent.nextPosition, ref v, target, speed, dt, false);

                var pos = agent.nextPosition;

                // A corner counts as reached within stoppingDistance, and the next frame heads for
                // the following one.
                if ((pos - target).magnitude <= agent.stoppingDistance + epsilon)
                {
                    curPoint++;
                }
                else // passed new possition?
                {
                    // A missed corner still counts as passed when the agent lies near the line
                    // from the previous corner and projects beyond its end: p0 (0,0,0), p1 (2,0,0)
                    // and pos (2.5,0,0.1) give t = 5/4 = 1.25.
                    if (curPoint > 0)
                    {
                        var p0 = corners[curPoint - 1];
                        var p1 = corners[curPoint];
                        if (PointLineDistance(pos, p0, p1) < agent.stoppingDistance) // passed line segments
                        {
                            var axis = p1 - p0;
                            double t = Vector3.Dot(pos - p0, axis) / Vector3.Dot(axis, axis);
                            if (t > 1.0f - epsilon) // passed second point
                                curPoint++;
                        }
                    }
                }

                // After the last corner the path is cleared, which also zeroes velocity and
                // destination.
                if (curPoint >= corners.Length)
                {
                    ResetPath();
                }
            }
        }
    }

    public bool SetPath(NavMeshPath newPath)
    {
        path = newPath;
        return path.status == NavMeshPathStatus.PathComplete;
    }

    public void Stop()
    {
        paused = true;
    }
}
