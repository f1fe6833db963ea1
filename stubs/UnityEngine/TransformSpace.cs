// Stand-in for UnityEngine.Transform, spatial part: the local position, rotation and scale each
// transform stores, and the world-space values computed from them through the parent chain.
namespace UnityEngine
{
    public partial class Transform
    {
        private Vector3 localPositionValue;
        private Quaternion localRotationValue = Quaternion.identity;
        private Vector3 localScaleValue = Vector3.one;
        private Matrix4x4 worldBeforeReparent;
        private Quaternion rotationBeforeReparent;

        public Vector3 localPosition
        {
            get { return localPositionValue; }
            set { localPositionValue = value; }
        }

        public Quaternion localRotation
        {
            get { return localRotationValue; }
            set { localRotationValue = value; }
        }

        public Vector3 localScale
        {
            get { return localScaleValue; }
            set { localScaleValue = value; }
        }

        public Vector3 localEulerAngles
        {
            get { return localRotationValue.eulerAngles; }
            set { localRotationValue = Quaternion.Euler(value); }
        }

        public Vector3 position
        {
            get { return parent == null ? localPositionValue : parent.TransformPoint(localPositionValue); }
            set { localPositionValue = parent == null ? value : parent.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return parent == null ? localRotationValue : parent.rotation * localRotationValue; }
            set { localRotationValue = parent == null ? value : Quaternion.Inverse(parent.rotation) * value; }
        }

        public Vector3 eulerAngles
        {
            get { return rotation.eulerAngles; }
            set { rotation = Quaternion.Euler(value); }
        }

        /// <summary>
        /// The world scale along this transform's own axes; exact unless a rotated parent with a
        /// non-uniform scale skews the child.
        /// </summary>
        public Vector3 lossyScale
        {
            get { return ScaleAlongAxes(localToWorldMatrix, rotation); }
        }

        public Vector3 forward
        {
            get { return rotation * Vector3.forward; }
        }

        public Vector3 right
        {
            get { return rotation * Vector3.right; }
        }

        public Vector3 up
        {
            get { return rotation * Vector3.up; }
        }

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                Matrix4x4 local = Matrix4x4.TRS(localPositionValue, localRotationValue, localScaleValue);
                return parent == null ? local : parent.localToWorldMatrix * local;
            }
        }

        public Matrix4x4 worldToLocalMatrix
        {
            get { return localToWorldMatrix.inverse; }
        }

        public Vector3 TransformPoint(Vector3 position)
        {
            return localToWorldMatrix.MultiplyPoint3x4(position);
        }

        public Vector3 InverseTransformPoint(Vector3 position)
        {
            return worldToLocalMatrix.MultiplyPoint3x4(position);
        }

        /// <summary>Rotates a direction into world space; scale does not apply.</summary>
        public Vector3 TransformDirection(Vector3 direction)
        {
            return rotation * direction;
        }

        /// <summary>Rotates by Euler angles (degrees) about this transform's own axes.</summary>
        public void Rotate(Vector3 eulers)
        {
            localRotationValue = localRotationValue * Quaternion.Euler(eulers);
        }

        public void Rotate(float xAngle, float yAngle, float zAngle)
        {
            Rotate(new Vector3(xAngle, yAngle, zAngle));
        }

        /// <summary>Turns the transform by angle degrees about a world axis through a world point.</summary>
        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            Quaternion turn = Quaternion.AngleAxis(angle, axis);
            position = point + turn * (position - point);
            rotation = turn * rotation;
        }

        /// <summary>Points the forward axis at worldPosition, with the up axis toward worldUp.</summary>
        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            Vector3 direction = worldPosition - position;
            if (direction != Vector3.zero)
                rotation = Quaternion.LookRotation(direction, worldUp);
        }

        private static Vector3 ScaleAlongAxes(Matrix4x4 world, Quaternion worldRotation)
        {
            Matrix4x4 unrotated = Matrix4x4.TRS(Vector3.zero, Quaternion.Inverse(worldRotation), Vector3.one) * world;
            return new Vector3(unrotated.m00, unrotated.m11, unrotated.m22);
        }

        partial void BeforeReparent(bool worldPositionStays)
        {
            if (!worldPositionStays)
                return;
            worldBeforeReparent = localToWorldMatrix;
            rotationBeforeReparent = rotation;
        }

        partial void AfterReparent(bool worldPositionStays)
        {
            if (!worldPositionStays)
                return;
            // Keep the world placement: the new local matrix is the old world one seen from the new parent.
            Matrix4x4 local = parent == null ? worldBeforeReparent : parent.worldToLocalMatrix * worldBeforeReparent;
            localPositionValue = new Vector3(local.m03, local.m13, local.m23);
            localRotationValue = parent == null ? rotationBeforeReparent : Quaternion.Inverse(parent.rotation) * rotationBeforeReparent;
            localScaleValue = ScaleAlongAxes(local, localRotationValue);
        }
    }
}
