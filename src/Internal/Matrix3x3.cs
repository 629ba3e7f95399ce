/*
 * Gives the 3x3 matrix math that the inertia code needs: transpose, entrywise add and subtract,
 * scaling by a number, matrix products, and the rotation matrix of a unit quaternion. Entries are
 * nine public fields named by row then column, so the struct serializes along with the mesh
 * properties that hold one. MeshColliderProperties builds its inertia tensor from these operators
 * as Identity times the trace of the second moments, minus those moments. Every operation returns
 * a new matrix and leaves its operands unchanged.
 */
using System;
using UnityEngine;

namespace MassProperties.Internal
{
    /// <summary>
    /// A row-major 3x3 matrix, used for inertia tensors and rotations.
    /// </summary>
    [Serializable]
    struct Matrix3x3
    {
        /// <summary>
        /// Row one; M12 is row 1, column 2.
        /// </summary>
        public float M11, M12, M13;
        public float M21, M22, M23;
        public float M31, M32, M33;

        public Matrix3x3(float inM11, float inM12, float inM13, float inM21, float inM22, float inM23, float inM31, float inM32, float inM33)
        {
            M11 = inM11;
            M12 = inM12;
            M13 = inM13;
            M21 = inM21;
            M22 = inM22;
            M23 = inM23;
            M31 = inM31;
            M32 = inM32;
            M33 = inM33;
        }

        public static readonly Matrix3x3 Identity = new Matrix3x3(1.0f, 0.0f, 0.0f, 0.0f, 1.0f, 0.0f, 0.0f, 0.0f, 1.0f);

        /// <summary>
        /// Reads the entry at a row and a column, both from 0.
        /// </summary>
        public float this[int inRow, int inColumn]
        {
            get
            {
                // Row and column are flattened to one index from 0 to 8; for example [1, 2] gives
                // 5, which reads M23.
                switch (inRow * 3 + inColumn)
                {
                    case 0: return M11;
                    case 1: return M12;
                    case 2: return M13;
                    case 3: return M21;
                    case 4: return M22;
                    case 5: return M23;
                    case 6: return M31;
                    case 7: return M32;
                    case 8: return M33;
                    default: throw new IndexOutOfRangeException();
                }
            }
        }

        /// <summary>
        /// Swaps each entry across the diagonal, so M12 of the result is M21 of the input.
        /// </summary>
        public static Matrix3x3 Transpose(Matrix3x3 inMatrix)
            => new Matrix3x3(inMatrix.M11, inMatrix.M21, inMatrix.M31, inMatrix.M12, inMatrix.M22, inMatrix.M32, inMatrix.M13, inMatrix.M23, inMatrix.M33);

        public static Matrix3x3 Add(Matrix3x3 a, Matrix3x3 b)
            => new Matrix3x3(a.M11 + b.M11, a.M12 + b.M12, a.M13 + b.M13, a.M21 + b.M21, a.M22 + b.M22, a.M23 + b.M23, a.M31 + b.M31, a.M32 + b.M32, a.M33 + b.M33);

        /// <summary>
        /// The rotation matrix R with R * v = q * v.
        /// </summary>
        public static Matrix3x3 CreateFromQuaternion(Quaternion q)
        {
            // Assumes a unit quaternion. For 90° about z, q is (0, 0, √½, √½), so zz and wz are
            // 0.5, giving M11 = 0, M12 = −1, M21 = 1 and M33 = 1; the matrix then sends (1, 0, 0)
            // to (0, 1, 0).
            float xx = q.x * q.x, yy = q.y * q.y, zz = q.z * q.z;
            float xy = q.x * q.y, xz = q.x * q.z, yz = q.y * q.z;
            float wx = q.w * q.x, wy = q.w * q.y, wz = q.w * q.z;
            return new Matrix3x3(
                1.0f - 2.0f * (yy + zz), 2.0f * (xy - wz), 2.0f * (xz + wy),
                2.0f * (xy + wz), 1.0f - 2.0f * (xx + zz), 2.0f * (yz - wx),
                2.0f * (xz - wy), 2.0f * (yz + wx), 1.0f - 2.0f * (xx + yy));
        }

        /// <summary>
        /// Each entry is a row of a dotted with a column of b, so on column vectors a * b applies b
        /// first, then a.
        /// </summary>
        public static Matrix3x3 operator *(Matrix3x3 a, Matrix3x3 b) => new Matrix3x3(
            a.M11 * b.M11 + a.M12 * b.M21 + a.M13 * b.M31, a.M11 * b.M12 + a.M12 * b.M22 + a.M13 * b.M32, a.M11 * b.M13 + a.M12 * b.M23 + a.M13 * b.M33,
            a.M21 * b.M11 + a.M22 * b.M21 + a.M23 * b.M31, a.M21 * b.M12 + a.M22 * b.M22 + a.M23 * b.M32, a.M21 * b.M13 + a.M22 * b.M23 + a.M23 * b.M33,
            a.M31 * b.M11 + a.M32 * b.M21 + a.M33 * b.M31, a.M31 * b.M12 + a.M32 * b.M22 + a.M33 * b.M32, a.M31 * b.M13 + a.M32 * b.M23 + a.M33 * b.M33);

        public static Matrix3x3 operator *(Matrix3x3 a, float s)
            => new Matrix3x3(a.M11 * s, a.M12 * s, a.M13 * s, a.M21 * s, a.M22 * s, a.M23 * s, a.M31 * s, a.M32 * s, a.M33 * s);

        public static Matrix3x3 operator +(Matrix3x3 a, Matrix3x3 b) => Add(a, b);

        /// <summary>
        /// Written as adding b scaled by −1, so it yields the same entries as entrywise
        /// subtraction.
        /// </summary>
        public static Matrix3x3 operator -(Matrix3x3 a, Matrix3x3 b) => a + b * -1.0f;
    }
}
