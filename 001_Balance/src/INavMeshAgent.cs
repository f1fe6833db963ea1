/*
 * Holds a navigation agent through members whose names and types match Unity's NavMeshAgent:
 * movement tuning, path queries and control, avoidance priority and enabled state. Unlike the
 * Unity class, destination here is read-only. Targets are set through SetDestination, and ready
 * paths through SetPath or the path setter.
 */
using UnityEngine;

public interface INavMeshAgent
{
    float acceleration { get; set; }
    float angularSpeed { get; set; }
    Vector3 destination { get; }
    bool hasPath { get; }
    OffMeshLinkData nextOffMeshLinkData { get; }
    Vector3 pathEndPosition { get; }
    bool pathPending { get; }
    NavMeshPathStatus pathStatus { get; }
    float radius { get; set; }
    float speed { get; set; }
    float stoppingDistance { get; set; }
    bool updatePosition { get; set; }
    bool updateRotation { get; set; }
    int avoidancePriority { get; set; }
    Vector3 velocity { get; }

    bool CalculatePath(Vector3 targetPosition, NavMeshPath path);
    void Resume();
    NavMeshPath path { get; set; }
    float remainingDistance { get; }
    void ResetPath();
    bool SetDestination(Vector3 target);
    bool SetPath(NavMeshPath newPath);
    void Stop();

    bool enabled { get; set; }
    bool isActiveAndEnabled { get; }
}
