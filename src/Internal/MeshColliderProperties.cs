using System;
using UnityEngine;

namespace MassProperties.Internal
{
    /// <summary>
    /// The mass properties of a closed mesh, computed once and serialized with their collider, so that they survive reloads.
    /// </summary>
    [Serializable]
    class MeshColliderProperties : IColliderProperties
    {
        [SerializeField] private MeshCollider m_Collider;
        [SerializeField] private float m_Volume;
        [SerializeField] private Vector3 m_CenterOfMass;
        [SerializeField] private Matrix3x3 m_Inertia;

        /// <summary>
        /// The collider these properties were built for.
        /// </summary>
        public MeshCollider Collider => m_Collider;

        /// <summary>
        /// Sums the signed tetrahedra from the mesh's origin to each triangle: unit-density volume, center of mass,
        /// and inertia tensor about the origin.
        /// </summary>
        public MeshColliderProperties(MeshCollider inCollider)
        {
            m_Collider = inCollider;
            var vertices = inCollider.sharedMesh.vertices;
            var triangles = inCollider.sharedMesh.triangles;
            var moment = Vector3.zero;
            var covariance = new Matrix3x3();
            for (int i = 0; i < triangles.Length; i += 3)
            {
                var a = vertices[triangles[i]];
                var b = vertices[triangles[i + 1]];
                var c = vertices[triangles[i + 2]];
                var volume = (a.x * (b.y * c.z - b.z * c.y) - a.y * (b.x * c.z - b.z * c.x) + a.z * (b.x * c.y - b.y * c.x)) / 6.0f;
                var sum = a + b + c;
                m_Volume += volume;
                moment += sum * (volume / 4.0f);
                // Second moments of a tetrahedron with one vertex at the origin.
                covariance += (Outer(a) + Outer(b) + Outer(c) + Outer(sum)) * (volume / 20.0f);
            }

            m_CenterOfMass = moment / m_Volume;
            m_Inertia = Matrix3x3.Identity * (covariance.M11 + covariance.M22 + covariance.M33) - covariance;
        }

        private static Matrix3x3 Outer(Vector3 v) => new Matrix3x3(v.x * v.x, v.x * v.y, v.x * v.z, v.y * v.x, v.y * v.y, v.y * v.z, v.z * v.x, v.z * v.y, v.z * v.z);

        public void ComputeInertia(ref InertiaComputer ioComp, Transform inRigidbodyTransform, float inDensity)
        {
            var t = m_Collider.transform;
            ioComp.Set(m_Inertia, m_CenterOfMass, m_Volume);
            if (t != inRigidbodyTransform)
            {
                // When computing with a transform, compute a matrix
                var m = inRigidbodyTransform.worldToLocalMatrix * t.localToWorldMatrix;
                ioComp.Scale(m.lossyScale);
                ioComp.Transform(m.MultiplyPoint3x4(Vector3.zero), m.rotation);
            }

            ioComp.ScaleDensity(inDensity);
        }

        public float ComputeVolume()
        {
            var scale = m_Collider.transform.lossyScale;
            return m_Volume * scale.x * scale.y * scale.z;
        }
    }
}
