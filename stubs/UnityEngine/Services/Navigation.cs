// Stand-in for Unity's navigation (in its old namespace UnityEngine): NavMesh, NavMeshAgent,
// NavMeshPath, NavMeshPathStatus, NavMeshHit, NavMeshObstacle, OffMeshLinkData. There is no baked
// navigation mesh here: the whole world is walkable, a path is the straight line from start to
// end, and an agent walks it at its speed, one step each frame.
namespace UnityEngine
{
    public enum NavMeshPathStatus
    {
        PathComplete = 0,
        PathPartial = 1,
        PathInvalid = 2,
    }

    public sealed class NavMeshPath
    {
        internal Vector3[] points = new Vector3[0];

        public NavMeshPathStatus status { get; internal set; } = NavMeshPathStatus.PathInvalid;

        public Vector3[] corners
        {
            get { return (Vector3[])points.Clone(); }
        }

        internal void Set(params Vector3[] path)
        {
            points = path;
            status = NavMeshPathStatus.PathComplete;
        }
    }

    public struct NavMeshHit
    {
        public Vector3 position { get; internal set; }
    }

    /// <summary>Off-mesh links are parts of a baked mesh, so an agent here never meets one.</summary>
    public struct OffMeshLinkData
    {
    }

    /// <summary>A carved hole in the navigation mesh; with no mesh here it carves nothing.</summary>
    public class NavMeshObstacle : Behaviour
    {
    }

    public static class NavMesh
    {
        public const int AllAreas = -1;

        public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int areaMask, NavMeshPath path)
        {
            path.Set(sourcePosition, targetPosition);
            return true;
        }

        /// <summary>Traces the straight line; nothing blocks it, so it reaches the target.</summary>
        public static bool Raycast(Vector3 sourcePosition, Vector3 targetPosition, out NavMeshHit hit, int areaMask)
        {
            hit = new NavMeshHit { position = targetPosition };
            return false;
        }

        /// <summary>Every point lies on the walkable plane, so the nearest is the point itself.</summary>
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = new NavMeshHit { position = sourcePosition };
            return true;
        }

        /// <summary>A mesh without edges has no closest edge.</summary>
        public static bool FindClosestEdge(Vector3 sourcePosition, out NavMeshHit hit, int areaMask)
        {
            hit = new NavMeshHit { position = sourcePosition };
            return false;
        }
    }

    /// <summary>
    /// Walks its path straight from corner to corner at speed (scaled time), each frame in its
    /// Update; on arrival within stoppingDistance the path is done and cleared. With updatePosition
    /// off it moves only nextPosition, leaving the transform to its owner. Disabling it drops its path.
    /// </summary>
    public class NavMeshAgent : MonoBehaviour
    {
        private NavMeshPath current;
        private int corner;
        private bool stopped;
        private bool hasOwnPosition;
        private Vector3 ownPosition;

        public float speed { get; set; } = 3.5f;

        public float acceleration { get; set; } = 8f;

        public float angularSpeed { get; set; } = 120f;

        public float radius { get; set; } = 0.5f;

        public float stoppingDistance { get; set; }

        public int avoidancePriority { get; set; } = 50;

        public bool updatePosition { get; set; } = true;

        public bool updateRotation { get; set; } = true;

        public bool pathPending
        {
            get { return false; }
        }

        private Vector3 destinationPoint;

        /// <summary>Setting it walks there, as SetDestination does.</summary>
        public Vector3 destination
        {
            get { return destinationPoint; }
            set { SetDestination(value); }
        }

        public Vector3 velocity { get; private set; }

        public OffMeshLinkData nextOffMeshLinkData
        {
            get { return default(OffMeshLinkData); }
        }

        public bool hasPath
        {
            get { return current != null; }
        }

        public NavMeshPathStatus pathStatus
        {
            get { return current == null ? NavMeshPathStatus.PathComplete : current.status; }
        }

        public NavMeshPath path
        {
            get
            {
                var copy = new NavMeshPath();
                if (current != null)
                    copy.Set(current.corners);
                return copy;
            }
            set
            {
                ResetPath();
                if (value.status == NavMeshPathStatus.PathInvalid || value.points.Length == 0)
                    return;
                current = new NavMeshPath();
                current.Set(value.corners);
                current.status = value.status;
                corner = 0;
                destinationPoint = current.points[current.points.Length - 1];
            }
        }

        public Vector3 pathEndPosition
        {
            get { return current == null ? nextPosition : current.points[current.points.Length - 1]; }
        }

        /// <summary>The agent's own simulated position; the transform follows it while updatePosition.</summary>
        public Vector3 nextPosition
        {
            get { return updatePosition || !hasOwnPosition ? transform.position : ownPosition; }
            set
            {
                ownPosition = value;
                hasOwnPosition = true;
                if (updatePosition)
                    transform.position = value;
            }
        }

        public float remainingDistance
        {
            get
            {
                if (current == null)
                    return 0f;
                float distance = 0f;
                Vector3 from = nextPosition;
                for (int i = corner; i < current.points.Length; i++)
                {
                    distance += Vector3.Distance(from, current.points[i]);
                    from = current.points[i];
                }
                return distance;
            }
        }

        public bool SetDestination(Vector3 target)
        {
            var straight = new NavMeshPath();
            NavMesh.CalculatePath(nextPosition, target, NavMesh.AllAreas, straight);
            path = straight;
            return true;
        }

        public bool CalculatePath(Vector3 targetPosition, NavMeshPath path)
        {
            return NavMesh.CalculatePath(nextPosition, targetPosition, NavMesh.AllAreas, path);
        }

        public void ResetPath()
        {
            current = null;
            velocity = Vector3.zero;
        }

        /// <summary>Halts on the path, keeping it for Resume.</summary>
        public void Stop()
        {
            stopped = true;
            velocity = Vector3.zero;
        }

        public void Resume()
        {
            stopped = false;
        }

        /// <summary>A disabled agent leaves the navigation mesh and loses its path, as in Unity.</summary>
        private void OnDisable()
        {
            ResetPath();
        }

        private void Update()
        {
            if (current == null || stopped)
                return;
            if (remainingDistance <= stoppingDistance)
            {
                ResetPath();
                return;
            }
            Vector3 position = nextPosition;
            float step = speed * Time.deltaTime;
            while (corner < current.points.Length && step > 0f)
            {
                Vector3 target = current.points[corner];
                float distance = Vector3.Distance(position, target);
                if (distance > step)
                {
                    position = Vector3.MoveTowards(position, target, step);
                    break;
                }
                position = target;
                step -= distance;
                corner++;
            }
            Vector3 moved = position - nextPosition;
            velocity = Time.deltaTime > 0f ? moved / Time.deltaTime : Vector3.zero;
            nextPosition = position;
            if (updateRotation && updatePosition && (moved.x != 0f || moved.z != 0f))
                transform.rotation = Quaternion.LookRotation(new Vector3(moved.x, 0f, moved.z));
            if (corner >= current.points.Length || remainingDistance <= stoppingDistance)
            {
                current = null;
                velocity = Vector3.zero;
            }
        }
    }
}
