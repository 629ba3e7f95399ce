/*
 * Supplies box mass properties for a collider. ComputeInertia fills the shared InertiaComputer
 * with a box whose mass equals its volume, placed in the rigidbody's frame, then multiplies it by
 * density; ComputeVolume returns the box volume in world scale.
 */
using System;
using UnityEngine;

namespace MassProperties.Internal
{
    [Serializable]
    class BoxColliderProperties : IColliderProperties
    {
        [SerializeField] private BoxCollider m_Collider;

        public BoxColliderProperties(BoxCollider inCollider)
        {
            m_Collider = inCollider;
        }

        public void ComputeInertia(ref InertiaComputer ioComp, Transform inRigidbodyTransform, float inDensity)
        {
            var t = m_Collider.transform;
            var center = m_Collider.center;
            var rot = Quaternion.identity;
            var extents = m_Collider.size * 0.5f;
            // On the rigidbody's own transform the collider's local center and size are used as
            // they are.
            if (t != inRigidbodyTransform)
            {
                // When computing with different transforms, compute matrix
                var m = inRigidbodyTransform.worldToLocalMatrix * t.localToWorldMatrix;
                center = m.MultiplyPoint3x4(center);
                rot = m.rotation;
                // Extents scale per axis; size (2,2,2) with relative scale (1,3,1) gives extents
                // (1,3,1).
                extents.Scale(m.lossyScale);
            }

            // Apply values
            ioComp.SetBox(extents, center, rot);
            ioComp.ScaleDensity(inDensity);
        }

        public float ComputeVolume()
        {
            // Uses world lossyScale, not scale relative to any rigidbody.
            var scale = m_Collider.transform.lossyScale;
            var size = m_Collider.size;
            size.Scale(scale);
            return InertiaComputer.ComputeBoxVolume(size);
        }
    }
}
