using UnityEngine;

namespace MassProperties.Internal
{
    /// <summary>
    /// The mass properties of one collider shape.
    /// </summary>
    interface IColliderProperties
    {
        /// <summary>
        /// Sets the computer to the shape, at this density, in the rigidbody's space.
        /// </summary>
        void ComputeInertia(ref InertiaComputer ioComp, Transform inRigidbodyTransform, float inDensity);

        /// <summary>
        /// The shape's volume in world space.
        /// </summary>
        float ComputeVolume();
    }
}
