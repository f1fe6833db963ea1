// Stand-in for UnityEngine.Matrix4x4: the callers only build translate-rotate-scale transforms, so
// this holds the top three rows of an affine matrix (the bottom row is always 0, 0, 0, 1).
namespace UnityEngine
{
    public struct Matrix4x4
    {
        public float m00, m01, m02, m03;
        public float m10, m11, m12, m13;
        public float m20, m21, m22, m23;

        /// <summary>Scales by s, then rotates by q, then moves by pos.</summary>
        public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s)
        {
            Vector3 r = q * Vector3.right * s.x;
            Vector3 u = q * Vector3.up * s.y;
            Vector3 f = q * Vector3.forward * s.z;
            return new Matrix4x4
            {
                m00 = r.x, m01 = u.x, m02 = f.x, m03 = pos.x,
                m10 = r.y, m11 = u.y, m12 = f.y, m13 = pos.y,
                m20 = r.z, m21 = u.z, m22 = f.z, m23 = pos.z,
            };
        }

        internal Vector3 MultiplyPoint3x4(Vector3 p)
        {
            return MultiplyVector(p) + new Vector3(m03, m13, m23);
        }

        internal Vector3 MultiplyVector(Vector3 v)
        {
            return new Vector3(
                m00 * v.x + m01 * v.y + m02 * v.z,
                m10 * v.x + m11 * v.y + m12 * v.z,
                m20 * v.x + m21 * v.y + m22 * v.z);
        }

        internal Matrix4x4 inverse
        {
            get
            {
                // Inverse of the 3x3 part by cofactors, then the translation moved back through it.
                float c00 = m11 * m22 - m12 * m21, c01 = m02 * m21 - m01 * m22, c02 = m01 * m12 - m02 * m11;
                float c10 = m12 * m20 - m10 * m22, c11 = m00 * m22 - m02 * m20, c12 = m02 * m10 - m00 * m12;
                float c20 = m10 * m21 - m11 * m20, c21 = m01 * m20 - m00 * m21, c22 = m00 * m11 - m01 * m10;
                float det = m00 * c00 + m01 * c10 + m02 * c20;
                if (det == 0f)
                    return default;
                float k = 1f / det;
                Matrix4x4 inv = new Matrix4x4
                {
                    m00 = c00 * k, m01 = c01 * k, m02 = c02 * k,
                    m10 = c10 * k, m11 = c11 * k, m12 = c12 * k,
                    m20 = c20 * k, m21 = c21 * k, m22 = c22 * k,
                };
                Vector3 t = -inv.MultiplyVector(new Vector3(m03, m13, m23));
                inv.m03 = t.x;
                inv.m13 = t.y;
                inv.m23 = t.z;
                return inv;
            }
        }

        /// <summary>Column i of the 3x4 part; w is the bottom row's 0 (1 for the last column).</summary>
        public Vector4 GetColumn(int i)
        {
            switch (i)
            {
                case 0: return new Vector4(m00, m10, m20, 0f);
                case 1: return new Vector4(m01, m11, m21, 0f);
                case 2: return new Vector4(m02, m12, m22, 0f);
                default: return new Vector4(m03, m13, m23, 1f);
            }
        }

        /// <summary>Sets column i of the 3x4 part; the bottom row stays 0, 0, 0, 1.</summary>
        public void SetColumn(int i, Vector4 v)
        {
            switch (i)
            {
                case 0: m00 = v.x; m10 = v.y; m20 = v.z; break;
                case 1: m01 = v.x; m11 = v.y; m21 = v.z; break;
                case 2: m02 = v.x; m12 = v.y; m22 = v.z; break;
                default: m03 = v.x; m13 = v.y; m23 = v.z; break;
            }
        }

        /// <summary>The transform b followed by the transform a.</summary>
        public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b)
        {
            Vector3 r = a.MultiplyVector(new Vector3(b.m00, b.m10, b.m20));
            Vector3 u = a.MultiplyVector(new Vector3(b.m01, b.m11, b.m21));
            Vector3 f = a.MultiplyVector(new Vector3(b.m02, b.m12, b.m22));
            Vector3 t = a.MultiplyPoint3x4(new Vector3(b.m03, b.m13, b.m23));
            return new Matrix4x4
            {
                m00 = r.x, m01 = u.x, m02 = f.x, m03 = t.x,
                m10 = r.y, m11 = u.y, m12 = f.y, m13 = t.y,
                m20 = r.z, m21 = u.z, m22 = f.z, m23 = t.z,
            };
        }
    }
}
