/*
 * Implements INavMeshAgent as a thin pass-through to a NavMeshAgent on the same GameObject, found
 * or added on first use, so the agent's own steering and path state are used. Enabling or
 * disabling this component does the same to the agent. Every property and method forwards to the
 * matching NavMeshAgent member. SetPath also reports whether the assigned path is complete.
 */
using UnityEngine;

public class NavMeshAgentSynchronized: MonoBehaviour, INavMeshAgent
{
    NavMeshAgent agentHolder = null;
    /// <summary>
    /// Looks up the NavMeshAgent once and caches it, adding one if the GameObject has none.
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
    public Vector3 destination              { get { return agent.destination; } }
    public bool hasPath                     { get { return agent.hasPath; } }
    public OffMeshLinkData nextOffMeshLinkData{ get { return agent.nextOffMeshLinkData; } }
    public Vector3 pathEndPosition          { get { return agent.pathEndPosition; } }
    public bool pathPending                 { get { return agent.pathPending; } }
    public NavMeshPathStatus pathStatus     { get { return agent.pathStatus; } }
    public float radius                     { get { return agent.radius; } set { agent.radius = value; } }
    public float speed                      { get { return agent.speed; } set { agent.speed = value; } }
    public float stoppingDistance           { get { return agent.stoppingDistance; } set { agent.stoppingDistance = value; } }
    public bool updatePosition              { get { return agent.updatePosition; } set { agent.updatePosition = value; } }
    public bool updateRotation              { get { return agent.updateRotation; } set { agent.updateRotation = value; } }
    public Vector3 velocity                 { get { return agent.velocity; } }
    public bool CalculatePath(Vector3 targetPosition, NavMeshPath path) { return agent.CalculatePath(targetPosition, path); }
    
 
    public void Resume() { agent.Resume(); }

    public NavMeshPath path
    {
        get { return agent.path; }
        set { agent.path = value; }
    }

    public void ResetPath() { agent.ResetPath(); }

    public bool SetDestination(Vector3 target) { return agent.SetDestination(target); }

    public float remainingDistance { get { return agent.remainingDistance; } }

    public bool SetPath(NavMeshPath newPath)
    {
        // The status is read back through the path getter after assignment, so it reflects the
        // agent's path rather than newPath directly.
        path = newPath;
        return path.status == NavMeshPathStatus.PathComplete;
    }

    public void Stop()
    {
        agent.Stop();
    }
}
