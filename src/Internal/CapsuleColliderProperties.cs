/*
 * Supplies capsule mass properties. ComputeInertia turns height into the cylinder's half length,
 * maps center, rotation and one uniform scale into the rigidbody's frame, builds the capsule along
 * the collider's direction axis, then multiplies by density; ComputeVolume uses the world X scale.
 */
using System;
using UnityEngine;

namespace MassProperties.Internal
{
    [Serializable]
    class CapsuleColliderProperties : IColliderProperties
    {
        [SerializeField] private CapsuleCollider m_Collider;

        public CapsuleColliderProperties(CapsuleCollider inCollider)
        {
            m_Collider = inCollider;
        }

        public void ComputeInertia(ref InertiaComputer ioComp, Transform inRigidbodyTransform, float inDensity)
        {
            var t = m_Collider.transform;
            var center = m_Collider.center;
            var rot = Quaternion.identity;
            var radius = m_Collider.radius;
            // InertiaComputer takes the half length of the cylinder; height includes both half-spheres.
            var halfLength = m_Collider.height * 0.5f - radius;
            if (t != inRigidbodyTransform)
            {
                // When computing with a transform, compute a matrix
                var m = inRigidbodyTransform.worldToLocalMatrix * t.localToWorldMatrix;
                center = m.MultiplyPoint3x4(center);
                rot = m.rotation;

                // If scaling applies, take the X scale.
                var s = m.lossyScale.x;
                radius *= s;
                // Radius and half length share one factor: radius 1 and height 4 give half length
                // 1, and scale 2 makes both 2.
                halfLength *= s;
            }

            // Apply values
            ioComp.SetCapsule(m_Collider.direction, radius, halfLength, center, rot);
            ioComp.ScaleDensity(inDensity);
        }

        public float ComputeVolume()
        {
            var s = m_Collider.transform.lossyScale.x;
            // Radius 0.5 and height 1 give half length 0, so the volume is only the sphere's.
            return InertiaComputer.ComputeCapsuleVolume(m_Collider.radius * s, (m_Collider.height * 0.5f - m_Collider.radius) * s);
        }
    }
}
