using UnityEngine;

namespace MassProperties.Internal
{
    /// <summary>
    /// Allow to compute mass, center of mass and inertia tensor.
    /// </summary>
    struct InertiaComputer
    {
        private Matrix3x3 m_Inertia;
        private Vector3 m_COM;
        private float m_Mass;

        /// <summary>
        /// Sets a tensor without any transform.
        /// </summary>
        public void Set(Matrix3x3 inInertia, Vector3 inCOM, float inMass)
        {
            m_Inertia = inInertia;
            m_COM = inCOM;
            m_Mass = inMass;
        }

        private void SetDiagonal(float inMass, Vector3 inDiagonal)
        {
            m_Mass = inMass;
            m_COM = Vector3.zero;
            m_Inertia = new Matrix3x3(inDiagonal.x, 0.0f, 0.0f, 0.0f, inDiagonal.y, 0.0f, 0.0f, 0.0f, inDiagonal.z);
        }

        /// <summary>
        /// Applies a rotation to both inertia and center of mass.
        /// </summary>
        public void Rotate(Quaternion inRotation)
        {
            // No rot?
            if (inRotation.x == 0 && inRotation.y == 0 && inRotation.z == 0 && inRotation.w == 1)
                return;

            // We need the rotation matrix 
            var R = Matrix3x3.CreateFromQuaternion(inRotation);

            // Inertia tensor rotates with transpose.
            m_Inertia = R * m_Inertia * Matrix3x3.Transpose(R);

            // COM just rotates too.
            m_COM = inRotation * m_COM;
        }

        /// <summary>
        /// Applies a translation to both inertia and center of mass.
        /// </summary>
        public void Translate(Vector3 inTranslation)
        {
            // No movement?
            if (inTranslation.x == 0.0f && inTranslation.y == 0.0f && inTranslation.z == 0.0f)
                return;

            // Skew matrix of vector
            var last = m_COM;
            // The skew matrix of the COM is squared below. Since -[c]x[c]x = |c|²I - c cᵀ, the
            // difference of squared skews shifts the parallel axis term from the old COM to the
            // new one.
            var com = new Matrix3x3(0.0f, -last.z, last.y, last.z, 0.0f, -last.x, -last.y, last.x, 0.0f);

            // Skew matrix of next COM
            var next = last + inTranslation;

            // Properly handle with zero COM. Removes operations.
            if (next.x == 0.0f && next.y == 0.0f && next.z == 0.0f)
            {
                // When moving to the origin, the next skew term is zero, so only the old COM's
                // parallel axis term is removed. The squared skew is negative semidefinite, so
                // this lowers the inertia.
                m_Inertia += com * com * m_Mass;
            }
            else
            {
                var nextCom = new Matrix3x3(0.0f, -next.z, next.y, next.z, 0.0f, -next.x, -next.y, next.x, 0.0f);
                m_Inertia += (com * com - nextCom * nextCom) * m_Mass;
            }

            // This assumes the tensor is taken about the origin with the COM offset included,
            // which is the state Set and SetDiagonal leave it in.
            m_COM = next;
        }

        /// <summary>
        /// Applies a transform to both inertia and center of mass (R * M * RT + (TT1-TT2)*m), where RT = rotation matrix, T = translation as a matrix, m = mass,
        /// TT1 = translation squared as a skew matrix, TT2 = rotated translation squared as a skew matrix.
        /// </summary>
        public void Transform(Vector3 inTranslation, Quaternion inRotation)
        {
            Rotate(inRotation);
            Translate(inTranslation);
        }

        /// <summary>
        /// Scales the inertia and center of mass by a per-axis scale. The tensor is rebuilt from its second moments along each axis and its
        /// off-diagonal terms, each scaled by the matching axes, then everything is scaled by the volume ratio.
        /// </summary>
        public void Scale(Vector3 inScale)
        {
            // Let's do a variation on Set Box
            var m = m_Inertia;
            // The diagonal holds yy+zz, zz+xx and xx+yy. Half their sum minus each entry recovers
            // the second moments xx, yy and zz. For example, diagonal (5,4,3) gives 6-(5,4,3) =
            // (1,2,3).
            var diagonal = new Vector3(m.M11, m.M22, m.M33);
            var halfTrace = Vector3.Dot(diagonal, new Vector3(0.5f, 0.5f, 0.5f));
            var secondMoments = new Vector3(halfTrace, halfTrace, halfTrace) - diagonal;

            // row/column 1 -> scale x, row/column 2 -> scale y, row/column 3 -> scale z
            secondMoments.Scale(inScale);
            // Scaling twice multiplies each second moment by the square of its axis scale.
            secondMoments.Scale(inScale);
            var r1r1 = secondMoments.y + secondMoments.z; // yy + zz
            var r2r2 = secondMoments.z + secondMoments.x; // zz + xx
            var r3r3 = secondMoments.x + secondMoments.y; // xx + yy
            var r1r2 = m.M21 * inScale.x * inScale.y; // xy
            var r1r3 = m.M31 * inScale.x * inScale.z; // xz
            var r2r3 = m.M32 * inScale.y * inScale.z; // yz
            m_Inertia = new Matrix3x3(r1r1, r1r2, r1r3, r1r2, r2r2, r2r3, r1r3, r2r3, r3r3);

            // Mass and inertia also grow with volume, assuming the density stays fixed.
            var volScale = inScale.x * inScale.y * inScale.z;
            m_Inertia *= volScale;
            m_Mass *= volScale;
            m_COM.Scale(inScale);
        }

        /// <summary>
        /// <see cref="Scale(Vector3)"/>.
        /// </summary>
        public void Scale(float inScale)
        {
            var m = m_Inertia;
            var diagonal = new Vector3(m.M11, m.M22, m.M33);
            var halfTrace = Vector3.Dot(diagonal, new Vector3(0.5f, 0.5f, 0.5f));
            var secondMoments = new Vector3(halfTrace, halfTrace, halfTrace) - diagonal;

            // row/column 1 -> scale x, row/column 2 -> scale y, row/column 3 -> scale z
            var scaleSqr = inScale * inScale;
            // With a uniform scale s the moments grow by s² from distance and s³ from volume, s⁵
            // in total.
            var scaledMoments = secondMoments * scaleSqr;
            var r1r1 = scaledMoments.y + scaledMoments.z; // yy + zz
            var r2r2 = scaledMoments.z + scaledMoments.x; // zz + xx
            var r3r3 = scaledMoments.x + scaledMoments.y; // xx + yy
            var r1r2 = m.M21 * scaleSqr; // xy
            var r1r3 = m.M31 * scaleSqr; // xz
            var r2r3 = m.M32 * scaleSqr; // yz
            m_Inertia = new Matrix3x3(r1r1, r1r2, r1r3, r1r2, r2r2, r2r3, r1r3, r2r3, r3r3);

            var volScale = scaleSqr * inScale;
            m_Inertia *= volScale;
            m_Mass *= volScale;
            m_COM *= inScale;
        }

        /// <summary>
        /// Scales volume by scale. Should only be applied when the density changes, and only once.
        /// </summary>
        /// <param name="densityScale"></param>
        public void ScaleDensity(float densityScale)
        {
            // A density of zero zeroes the mass. Calling this twice multiplies the density in
            // twice.
            m_Inertia *= densityScale;
            m_Mass *= densityScale;
        }

        /// <summary>
        /// Centers the object on its center of mass.
        /// </summary>
        public void Center()
        {
            Translate(-m_COM);
        }

        /// <summary>
        /// Adds another computer to this one.
        /// </summary>
        public void Add(in InertiaComputer inOther)
        {
            var totalMass = m_Mass + inOther.m_Mass;
            // If the total mass is zero, for example when two zero-density shapes are added, this
            // divides by zero and the COM becomes NaN.
            var com = (m_COM * m_Mass + inOther.m_COM * inOther.m_Mass) / totalMass;
            m_Mass = totalMass;
            m_Inertia = Matrix3x3.Add(m_Inertia, inOther.m_Inertia);
            m_COM = com;
        }

        /// <summary>
        /// Computes Mass, CoM and Inertia from the inertia tensor and center of mass. This is where we transform directly the systems internal tensors
        /// into something useful for the rigidbody.
        /// </summary>
        public bool ComputeMassAndDiagInertia(out Vector3 diagTensor, out Quaternion orient, out float massOut, out Vector3 coM)
        {
            coM = m_COM;
            // Centring moves the tensor to the COM before diagonalizing, so the principal moments
            // are about the center of mass.
            Center();
            massOut = m_Mass;
            diagTensor = Diagonalize(in m_Inertia, out orient);

            // Any eigenvalue that is zero or negative reports failure, but the values are still
            // written into the outputs unchanged.
            if (diagTensor.x > 0 && diagTensor.y > 0 && diagTensor.z > 0)
                return true;

            Debug.Log("[InertiaComputer] Inertia tensor has negative components (ill-conditioned input expected). Approximation for inertia tensor will be used instead.");
            return false;
        }

        /// <summary>
        /// Given the inertia tensor, computes the eigenvectors & values using Jacobi rotations.
        /// </summary>
        /// <param name="m">The inertia tensor to diagonalize.</param>
        /// <param name="massFrame">Frame in which the tensor is diagonal (equal to the eigenvectors).</param>
        /// <returns>Diagonal of the inertia tensor (ie the eigenvalues).</returns>
        private static Vector3 Diagonalize(in Matrix3x3 m, out Quaternion massFrame)
        {
            var q = Quaternion.identity;
            var S = Matrix3x3.Identity;

            // At most 24 Jacobi sweeps are run. Each sweep rebuilds S from the accumulated
            // rotation, not incrementally, so rounding error does not pile up.
            for (int i = 0; i < 24; ++i)
            {
                var rotation = Matrix3x3.CreateFromQuaternion(q);
                S = Matrix3x3.Transpose(rotation) * m * rotation;

                // Partial pivot chases biggest to the diagonal term.
                float a12 = Mathf.Abs(S.M32);
                float a02 = Mathf.Abs(S.M31);
                float a01 = Mathf.Abs(S.M21);
                // Pick the biggest of the off-diagonal terms.
                int p = a12 > a02 && a12 > a01 ? 0 : a02 > a01 ? 1 : 2;
                int q1 = (p + 1) % 3, q2 = (q1 + 1) % 3;
                // The loop stops once the pivot is zero or negligible compared with the diagonal
                // gap.
                if (S[q2, q1] == 0.0f || Mathf.Abs(S[q1, q1] - S[q2, q2]) > 2e6f * Mathf.Abs(2.0f * S[q2, q1]))
                    break;

                float d = (S[q1, q1] - S[q2, q2]) / (2.0f * S[q2, q1]);
                float t = Mathf.Abs(d);
                var rot = new Quaternion();
                // For a large ratio the rotation angle is tiny, so a small-angle approximation
                // avoids overflow in d².
                if (t > 1000)
                {
                    IndexedRotation(ref rot, p, 1.0f / (4.0f * d), 1.0f);
                }
                else
                {
                    t = 1.0f / (t + Mathf.Sqrt(d * d + 1));
                    float c = 1 / Mathf.Sqrt(t * t + 1);
                    IndexedRotation(ref rot, p, Mathf.Sqrt((1 - c) / 2) * Mathf.Sign(d), Mathf.Sqrt((1 + c) / 2));
                }

                q = (q * rot).normalized; // Workaround for potential numerical drift.
            }

            massFrame = q;
            return new Vector3(S.M11, S.M22, S.M33);
        }

        // Build a rotation quaternion around the given axis index.
        private static void IndexedRotation(ref Quaternion quat, int axis, float s, float c)
        {
            quat.x = 0.0f;
            quat.y = 0.0f;
            quat.z = 0.0f;
            quat[axis] = s;
            quat.w = c;
        }

        /// <summary>
        /// Sets a box centered on origin.
        /// </summary>
        public void SetBox(Vector3 inExtents)
        {
            // ComputeBoxVolume takes a full size, but extents are half sizes, so multiplying by 8
            // gives the real volume. Extents of (1,1,1) give volume 8.
            var volume = ComputeBoxVolume(inExtents) * 8.0f;
            // This is mass over 3, the box formula m(b²+c²)/3 written with half extents.
            var massThird = (1.0f / 3.0f) * volume;
            var eSqr = new Vector3(inExtents.x * inExtents.x, inExtents.y * inExtents.y, inExtents.z * inExtents.z);
            SetDiagonal(volume, new Vector3((eSqr.y + eSqr.z) * massThird, (eSqr.z + eSqr.x) * massThird, (eSqr.x + eSqr.y) * massThird));
        }

        /// <summary>
        /// Sets a box.
        /// </summary>
        public void SetBox(Vector3 inExtents, Vector3 inTranslation, Quaternion inRotation)
        {
            SetBox(inExtents);
            Transform(inTranslation, inRotation);
        }

        /// <summary>
        /// Computes box volume.
        /// </summary>
        public static float ComputeBoxVolume(Vector3 inSize)
        {
            var vol = 1.0f;
            // Zero-size axes are skipped rather than zeroing the volume, so a flat box still has
            // nonzero mass.
            if (inSize.x != 0.0f)
                vol *= inSize.x;
            if (inSize.y != 0.0f)
                vol *= inSize.y;
            if (inSize.z != 0.0f)
                vol *= inSize.z;
            return vol;
        }

        /// <summary>
        /// Sets a sphere.
        /// </summary>
        public void SetSphere(float inRadius)
        {
            var vol = ComputeSphereVolume(inRadius);
            // This is the solid sphere formula 2/5·m·r², with mass equal to volume at unit
            // density.
            var x2 = vol * inRadius * inRadius * 0.4f;
            SetDiagonal(vol, new Vector3(x2, x2, x2));
        }

        /// <summary>
        /// Sets a sphere offset by a translation.
        /// </summary>
        public void SetSphere(float inRadius, Vector3 inTranslation)
        {
            SetSphere(inRadius);
            Transform(inTranslation, Quaternion.identity);
        }

        /// <summary>
        /// Computes sphere volume.
        /// </summary>
        public static float ComputeSphereVolume(float inRadius) => 4.18879032f * inRadius * inRadius * inRadius;

        /// <summary>
        /// Sets a capsule without transform from data.
        /// </summary>
        public void SetCapsule(int dir, float r, float l)
        {
            var vol = ComputeCapsuleVolume(r, l);
            var piRSqr = Mathf.PI * r * r;
            // This is the moment about the capsule's own axis, applied at the index given by dir,
            // which follows Unity's 0=x, 1=y, 2=z convention.
            var axialMoment = piRSqr * (r * r * r * 8f / 15f + l * r * r);
            var transverseMoment = piRSqr * (r * r * r * 8f / 15f + l * r * r * 1.5f + l * l * r * 4f / 3f + l * l * l * 2f / 3f);
            switch (dir)
            {
                case 0:
                    SetDiagonal(vol, new Vector3(axialMoment, transverseMoment, transverseMoment));
                    break;
                case 1:
                    SetDiagonal(vol, new Vector3(transverseMoment, axialMoment, transverseMoment));
                    break;
                default:
                    SetDiagonal(vol, new Vector3(transverseMoment, transverseMoment, axialMoment));
                    break;
            }
        }

        /// <summary>
        /// Sets a capsule with transform from data.
        /// </summary>
        public void SetCapsule(int dir, float r, float l, Vector3 inTranslation, Quaternion inRotation)
        {
            SetCapsule(dir, r, l);
            Transform(inTranslation, inRotation);
        }

        /// <summary>
        /// Computes capsule volume.
        /// </summary>
        public static float ComputeCapsuleVolume(float r, float l) => ComputeSphereVolume(r) + ComputeCylinderVolume(r, l);

        /// <summary>
        /// Volume of the cylindrical part of a capsule of radius r and half length l.
        /// </summary>
        private static float ComputeCylinderVolume(float r, float l) => Mathf.PI * r * r * (2.0f * l);
    }
}
