// A stand-in for the Unity engine's API, not the engine: colliders, meshes and the Rigidbody's mass properties,
// with Unity's defaults, in plain C#. There is no physics engine behind them.
namespace UnityEngine
{
    public class Collider : Component
    {
        public bool isTrigger { get; set; }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;
        public float radius { get; set; } = 0.5f;
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;
        public Vector3 size { get; set; } = Vector3.one;
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2.0f;
        public int direction { get; set; } = 1;
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }
    }

    public class Mesh
    {
        public Vector3[] vertices { get; set; }
        public int[] triangles { get; set; }
    }

    public class Rigidbody : Component
    {
        public float mass { get; set; } = 1.0f;
        public Vector3 centerOfMass { get; set; } = Vector3.zero;
        public Vector3 inertiaTensor { get; set; } = Vector3.one;
        public Quaternion inertiaTensorRotation { get; set; } = Quaternion.identity;

        public Vector3 worldCenterOfMass => transform.position + transform.rotation * centerOfMass;

        /// <summary>
        /// With no physics engine to compute it from the colliders, puts back the default.
        /// </summary>
        public void ResetCenterOfMass() => centerOfMass = Vector3.zero;

        /// <summary>
        /// With no physics engine to compute it from the colliders, puts back the defaults.
        /// </summary>
        public void ResetInertiaTensor()
        {
            inertiaTensor = Vector3.one;
            inertiaTensorRotation = Quaternion.identity;
        }
    }
}
