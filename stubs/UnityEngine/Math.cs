// A stand-in for the Unity engine's API, not the engine: the vector, quaternion and matrix math that the
// project calls, done for real in plain C#.
using System;
using System.Globalization;

namespace UnityEngine
{
    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float inX, float inY, float inZ)
        {
            x = inX;
            y = inY;
            z = inZ;
        }

        public static Vector3 zero => new Vector3(0.0f, 0.0f, 0.0f);
        public static Vector3 one => new Vector3(1.0f, 1.0f, 1.0f);

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator -(Vector3 a) => new Vector3(-a.x, -a.y, -a.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);

        /// <summary>
        /// Multiplies each component by the matching component of the scale.
        /// </summary>
        public void Scale(Vector3 inScale)
        {
            x *= inScale.x;
            y *= inScale.y;
            z *= inScale.z;
        }

        public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2}, {2:F2})", x, y, z);
    }

    public struct Quaternion
    {
        public float x, y, z, w;

        public Quaternion(float inX, float inY, float inZ, float inW)
        {
            x = inX;
            y = inY;
            z = inZ;
            w = inW;
        }

        public static Quaternion identity => new Quaternion(0.0f, 0.0f, 0.0f, 1.0f);

        /// <summary>
        /// x, y, z and w by index 0 to 3.
        /// </summary>
        public float this[int inIndex]
        {
            get
            {
                switch (inIndex)
                {
                    case 0: return x;
                    case 1: return y;
                    case 2: return z;
                    case 3: return w;
                    default: throw new IndexOutOfRangeException();
                }
            }
            set
            {
                switch (inIndex)
                {
                    case 0: x = value; break;
                    case 1: y = value; break;
                    case 2: z = value; break;
                    case 3: w = value; break;
                    default: throw new IndexOutOfRangeException();
                }
            }
        }

        /// <summary>
        /// A zero quaternion divides by zero here and gives NaN components, unlike Unity, which
        /// returns the identity when the length is near zero.
        /// </summary>
        public Quaternion normalized
        {
            get
            {
                var length = Mathf.Sqrt(x * x + y * y + z * z + w * w);
                return new Quaternion(x / length, y / length, z / length, w / length);
            }
        }

        /// <summary>
        /// The rotation of inAngle degrees about inAxis.
        /// </summary>
        public static Quaternion AngleAxis(float inAngle, Vector3 inAxis)
        {
            var axis = inAxis / Mathf.Sqrt(Vector3.Dot(inAxis, inAxis));
            var half = inAngle * Mathf.PI / 360.0f;
            var s = (float)Math.Sin(half);
            return new Quaternion(axis.x * s, axis.y * s, axis.z * s, (float)Math.Cos(half));
        }

        /// <summary>
        /// The Hamilton product: b is applied first, then a.
        /// </summary>
        public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
            a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
            a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
            a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
            a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

        /// <summary>
        /// Rotates a vector: q * v * q⁻¹ for a unit quaternion.
        /// </summary>
        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            var r = q * new Quaternion(v.x, v.y, v.z, 0.0f) * new Quaternion(-q.x, -q.y, -q.z, q.w);
            return new Vector3(r.x, r.y, r.z);
        }

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:F5}, {1:F5}, {2:F5}, {3:F5})", x, y, z, w);
    }

    /// <summary>
    /// A default Matrix4x4 here holds no array, so reading any entry of it throws, unlike Unity,
    /// where the default is the all-zero matrix.
    /// </summary>
    public struct Matrix4x4
    {
        // Row-major, 16 values.
        private readonly float[] m_Values;

        private Matrix4x4(float[] inValues) => m_Values = inValues;

        private float this[int inRow, int inColumn] => m_Values[inRow * 4 + inColumn];

        /// <summary>
        /// Translation * rotation * scale.
        /// </summary>
        internal static Matrix4x4 TRS(Vector3 inPosition, Quaternion inRotation, Vector3 inScale)
        {
            var x = inRotation * new Vector3(inScale.x, 0.0f, 0.0f);
            var y = inRotation * new Vector3(0.0f, inScale.y, 0.0f);
            var z = inRotation * new Vector3(0.0f, 0.0f, inScale.z);
            return new Matrix4x4(new[] { x.x, y.x, z.x, inPosition.x, x.y, y.y, z.y, inPosition.y, x.z, y.z, z.z, inPosition.z, 0.0f, 0.0f, 0.0f, 1.0f });
        }

        /// <summary>
        /// The inverse of <see cref="TRS"/>: scale⁻¹ * rotation⁻¹ * translation⁻¹.
        /// </summary>
        internal static Matrix4x4 InverseTRS(Vector3 inPosition, Quaternion inRotation, Vector3 inScale)
        {
            var x = inRotation * new Vector3(1.0f, 0.0f, 0.0f) / inScale.x;
            var y = inRotation * new Vector3(0.0f, 1.0f, 0.0f) / inScale.y;
            var z = inRotation * new Vector3(0.0f, 0.0f, 1.0f) / inScale.z;
            var p = -inPosition;
            return new Matrix4x4(new[] { x.x, x.y, x.z, Vector3.Dot(x, p), y.x, y.y, y.z, Vector3.Dot(y, p), z.x, z.y, z.z, Vector3.Dot(z, p), 0.0f, 0.0f, 0.0f, 1.0f });
        }

        public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b)
        {
            var values = new float[16];
            for (int row = 0; row < 4; row++)
                for (int column = 0; column < 4; column++)
                    for (int k = 0; k < 4; k++)
                        values[row * 4 + column] += a[row, k] * b[k, column];
            return new Matrix4x4(values);
        }

        public Vector3 MultiplyPoint3x4(Vector3 inPoint) => new Vector3(
            this[0, 0] * inPoint.x + this[0, 1] * inPoint.y + this[0, 2] * inPoint.z + this[0, 3],
            this[1, 0] * inPoint.x + this[1, 1] * inPoint.y + this[1, 2] * inPoint.z + this[1, 3],
            this[2, 0] * inPoint.x + this[2, 1] * inPoint.y + this[2, 2] * inPoint.z + this[2, 3]);

        /// <summary>
        /// The scale of a TRS matrix: the lengths of its first three columns.
        /// </summary>
        public Vector3 lossyScale => new Vector3(ColumnLength(0), ColumnLength(1), ColumnLength(2));

        private float ColumnLength(int inColumn)
            => Mathf.Sqrt(this[0, inColumn] * this[0, inColumn] + this[1, inColumn] * this[1, inColumn] + this[2, inColumn] * this[2, inColumn]);

        /// <summary>
        /// The rotation of a TRS matrix: its columns divided by the scale, turned into a quaternion.
        /// </summary>
        public Quaternion rotation
        {
            get
            {
                var scale = new[] { ColumnLength(0), ColumnLength(1), ColumnLength(2) };
                var values = m_Values;
                float R(int inRow, int inColumn) => values[inRow * 4 + inColumn] / scale[inColumn];
                float trace = R(0, 0) + R(1, 1) + R(2, 2);
                if (trace > 0.0f)
                {
                    var s = Mathf.Sqrt(trace + 1.0f) * 2.0f;
                    return new Quaternion((R(2, 1) - R(1, 2)) / s, (R(0, 2) - R(2, 0)) / s, (R(1, 0) - R(0, 1)) / s, 0.25f * s);
                }
                if (R(0, 0) > R(1, 1) && R(0, 0) > R(2, 2))
                {
                    var s = Mathf.Sqrt(1.0f + R(0, 0) - R(1, 1) - R(2, 2)) * 2.0f;
                    return new Quaternion(0.25f * s, (R(0, 1) + R(1, 0)) / s, (R(0, 2) + R(2, 0)) / s, (R(2, 1) - R(1, 2)) / s);
                }
                if (R(1, 1) > R(2, 2))
                {
                    var s = Mathf.Sqrt(1.0f + R(1, 1) - R(0, 0) - R(2, 2)) * 2.0f;
                    return new Quaternion((R(0, 1) + R(1, 0)) / s, 0.25f * s, (R(1, 2) + R(2, 1)) / s, (R(0, 2) - R(2, 0)) / s);
                }
                var sz = Mathf.Sqrt(1.0f + R(2, 2) - R(0, 0) - R(1, 1)) * 2.0f;
                return new Quaternion((R(0, 2) + R(2, 0)) / sz, (R(1, 2) + R(2, 1)) / sz, 0.25f * sz, (R(1, 0) - R(0, 1)) / sz);
            }
        }
    }

    public static class Mathf
    {
        public const float PI = (float)Math.PI;

        public static float Abs(float inValue) => Math.Abs(inValue);

        public static float Sqrt(float inValue) => (float)Math.Sqrt(inValue);

        /// <summary>
        /// 1 for zero and above, -1 below.
        /// </summary>
        public static float Sign(float inValue) => inValue >= 0.0f ? 1.0f : -1.0f;
    }
}
