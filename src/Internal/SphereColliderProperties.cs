/*
 * Gives a sphere collider's mass properties: ComputeInertia moves the collider's center into the
 * rigidbody's space and scales the radius by that space's x scale, then hands both to the
 * InertiaComputer and scales by density. ComputeVolume uses the collider's world x scale instead.
 */
using System;
using UnityEngine;

namespace MassProperties.Internal
{
    [Serializable]
    class SphereColliderProperties : IColliderProperties
    {
        [SerializeField] private SphereCollider m_Collider;

        public SphereColliderProperties(SphereCollider inCollider)
        {
            m_Collider = inCollider;
        }

        public void ComputeInertia(ref InertiaComputer ioComp, Transform inRigidbodyTransform, float inDensity)
        {
            var t = m_Collider.transform;
            var center = m_Collider.center;
            var radius = m_Collider.radius;
            if (t != inRigidbodyTransform)
            {
                // When computing with a transform, compute a matrix
                var m = inRigidbodyTransform.worldToLocalMatrix * t.localToWorldMatrix;
                // The center is an offset in the collider's space, so it goes through the whole
                // matrix, translation and rotation included.
                center = m.MultiplyPoint3x4(center);
                // A sphere stays a sphere: take the X scale.
                radius *= m.lossyScale.x;
            }

            // Apply values
            ioComp.SetSphere(radius, center);
            ioComp.ScaleDensity(inDensity);
        }

        public float ComputeVolume() => InertiaComputer.ComputeSphereVolume(m_Collider.radius * m_Collider.transform.lossyScale.x);
    }
}
