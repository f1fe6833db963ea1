// Stand-in for UnityEngine.Plane: an infinite plane given by a unit normal and its distance from the origin.
namespace UnityEngine
{
    public struct Plane
    {
        private readonly Vector3 normal;
        private readonly float distance;

        public Plane(Vector3 inNormal, Vector3 inPoint)
        {
            normal = inNormal.normalized;
            distance = -Vector3.Dot(normal, inPoint);
        }

        /// <summary>
        /// True when the ray hits the plane in front of its origin. enter is the signed distance
        /// along the ray to the plane (negative when the plane is behind), 0 when they are parallel.
        /// </summary>
        public bool Raycast(Ray ray, out float enter)
        {
            float along = Vector3.Dot(ray.direction, normal);
            if (Mathf.Approximately(along, 0f))
            {
                enter = 0f;
                return false;
            }
            enter = (-Vector3.Dot(ray.origin, normal) - distance) / along;
            return enter > 0f;
        }
    }
}
