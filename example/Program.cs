/*
 * Builds one body with RigidbodyMass and five child colliders, each given a ColliderDensity, then
 * sends OnValidate and Start as messages and prints each density's volume and the Rigidbody's mass
 * properties. It then sends the gizmo message and prints the mass properties twice more: after
 * removing the sphere's density and after clearing the list.
 */
using System;
using UnityEngine;

namespace MassProperties
{
    /// <summary>
    /// Plays the engine's part for the scripts: makes the objects, adds the components and sends the messages that
    /// the editor and the player send, then prints what the scripts computed.
    /// </summary>
    static class Program
    {
        static void Main()
        {
            var body = new GameObject("Body");
            var rigidbodyMass = body.AddComponent<RigidbodyMass>();
            var rigidbody = body.GetComponent<Rigidbody>();

            var box = AddCollider<BoxCollider>(body, "Box");
            box.size = new Vector3(1.0f, 2.0f, 1.0f);
            var sphere = AddCollider<SphereCollider>(body, "Sphere (offset)");
            sphere.transform.localPosition = new Vector3(1.5f, 0.0f, 0.0f);
            var capsule = AddCollider<CapsuleCollider>(body, "Capsule (rotated)");
            capsule.transform.localRotation = Quaternion.AngleAxis(90.0f, new Vector3(0.0f, 0.0f, 1.0f));
            var mesh = AddCollider<MeshCollider>(body, "Mesh (tetrahedron)");
            // Only face 1, 2, 3 lies off the origin, so it alone gives the signed volume 1/6; the
            // other three faces each touch the origin and add zero.
            mesh.sharedMesh = new Mesh
            {
                vertices = new[] { Vector3.zero, new Vector3(1.0f, 0.0f, 0.0f), new Vector3(0.0f, 1.0f, 0.0f), new Vector3(0.0f, 0.0f, 1.0f) },
                triangles = new[] { 0, 2, 1, 0, 1, 3, 0, 3, 2, 1, 2, 3 },
            };
            var trigger = AddCollider<BoxCollider>(body, "Trigger");
            trigger.isTrigger = true;
            var densities = new[] { AddDensity(box, 1.0f), AddDensity(sphere, 2.0f), AddDensity(capsule, 0.5f), AddDensity(mesh, 1.0f), AddDensity(trigger, 1.0f) };

            // SendMessage reaches only the components of the body object itself, not the
            // ColliderDensity components on its children.
            body.SendMessage("OnValidate");
            body.SendMessage("Start");
            foreach (var density in densities)
                Console.WriteLine($"{density.gameObject.name}: volume {density.ComputeVolume():F4}");
            Print("After Start", rigidbody);

            body.SendMessage("OnDrawGizmosSelected");

            // densities[1] is the sphere's density, so this print shows the body without it.
            rigidbodyMass.RemoveDensity(densities[1]);
            Print("After RemoveDensity(Sphere)", rigidbody);

            // The test of Clear expects the mass to stay while the center and the inertia go back
            // to the Rigidbody defaults.
            rigidbodyMass.Clear();
            Print("After Clear", rigidbody);
        }

        /// <summary>
        /// Passing false to SetParent keeps the child's local values, so each new collider starts
        /// at the body's origin with no turn or scale.
        /// </summary>
        static T AddCollider<T>(GameObject inParent, string inName) where T : Collider
        {
            var child = new GameObject(inName);
            child.transform.SetParent(inParent.transform, false);
            return child.AddComponent<T>();
        }

        static ColliderDensity AddDensity(Collider inCollider, float inDensity)
        {
            var density = inCollider.gameObject.AddComponent<ColliderDensity>();
            density.Collider = inCollider;
            density.Density = inDensity;
            return density;
        }

        /// <summary>
        /// Vectors print with two decimals and quaternions with five, as the ToString overrides of
        /// these structs format them.
        /// </summary>
        static void Print(string inTitle, Rigidbody inRigidbody)
        {
            Console.WriteLine($"{inTitle}: mass {inRigidbody.mass:F4}, centerOfMass {inRigidbody.centerOfMass}, "
                + $"inertiaTensor {inRigidbody.inertiaTensor}, inertiaTensorRotation {inRigidbody.inertiaTensorRotation}");
        }
    }
}
