using System;
using UnityEngine;

namespace MassProperties.Internal
{
    /// <summary>
    /// A small point mass at a transform's origin, for a ColliderDensity with no shape to measure.
    /// </summary>
    [Serializable]
    class PointProperties : IColliderProperties
    {
        [SerializeField] private Transform m_Transform;
        [SerializeField] private float m_Mass;

        public PointProperties(Transform inTransform, float inMass)
        {
            m_Transform = inTransform;
            m_Mass = inMass;
        }

        public void ComputeInertia(ref InertiaComputer ioComp, Transform inRigidbodyTransform, float inDensity)
        {
            var position = Vector3.zero;
            if (m_Transform != inRigidbodyTransform)
                position = (inRigidbodyTransform.worldToLocalMatrix * m_Transform.localToWorldMatrix).MultiplyPoint3x4(position);

            // A point has no inertia of its own; moving it gives it the parallel axis term.
            ioComp.Set(new Matrix3x3(), Vector3.zero, m_Mass);
            ioComp.Translate(position);
            ioComp.ScaleDensity(inDensity);
        }

        /// <summary>
        /// A point has no volume.
        /// </summary>
        public float ComputeVolume() => 0.0f;
    }
}
