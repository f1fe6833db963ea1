// Stand-in for UnityEngine.Camera: a view from its transform (looking along its forward axis)
// onto a screen of Screen.width x Screen.height pixels, perspective or orthographic. It converts
// points between world, viewport (0..1 across the view) and screen (pixels) space; nothing is
// rendered.
using System;
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        /// <summary>The first enabled camera tagged MainCamera, or null.</summary>
        public static Camera main
        {
            get
            {
                return FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled && c.gameObject.tag == "MainCamera");
            }
        }

        /// <summary>The vertical view angle in degrees (perspective).</summary>
        public float fieldOfView { get; set; } = 60f;

        public bool orthographic { get; set; }

        /// <summary>Half the view's height in world units (orthographic).</summary>
        public float orthographicSize { get; set; } = 5f;

        public float nearClipPlane { get; set; } = 0.3f;

        public int cullingMask { get; set; } = -1;

        public float aspect
        {
            get { return (float)Screen.width / Screen.height; }
        }

        /// <summary>Viewport x, y for a world point; z is its depth in front of the camera.</summary>
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float halfHeight = HalfHeightAt(local.z);
            return new Vector3(0.5f + local.x / (2f * halfHeight * aspect), 0.5f + local.y / (2f * halfHeight), local.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            return ViewportToScreenPoint(WorldToViewportPoint(position));
        }

        /// <summary>The world point at viewport x, y and depth z in front of the camera.</summary>
        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            float halfHeight = HalfHeightAt(position.z);
            var local = new Vector3((position.x - 0.5f) * 2f * halfHeight * aspect, (position.y - 0.5f) * 2f * halfHeight, position.z);
            return transform.position + transform.rotation * local;
        }

        public Vector3 ViewportToScreenPoint(Vector3 position)
        {
            return new Vector3(position.x * Screen.width, position.y * Screen.height, position.z);
        }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            return new Vector3(position.x / Screen.width, position.y / Screen.height, position.z);
        }

        /// <summary>The ray from the near plane through a viewport point.</summary>
        public Ray ViewportPointToRay(Vector3 position)
        {
            Vector3 origin = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
            Vector3 direction = orthographic ? transform.rotation * Vector3.forward : origin - transform.position;
            return new Ray(origin, direction);
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            return ViewportPointToRay(ScreenToViewportPoint(position));
        }

        private float HalfHeightAt(float depth)
        {
            return orthographic ? orthographicSize : depth * (float)Math.Tan(fieldOfView * Math.PI / 360.0);
        }
    }
}
