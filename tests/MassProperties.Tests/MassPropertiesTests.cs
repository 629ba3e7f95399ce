/*
 * Runs the mass scripts as a scene would: each test builds a body with RigidbodyMass, adds
 * colliders on it or on child objects with a ColliderDensity each, sends OnValidate then Start,
 * and compares the Rigidbody's mass, center of mass, principal moments and their rotation with
 * values worked out by hand. Helpers build tetrahedron meshes, child objects and densities.
 * Vectors are compared per component within a tolerance, and rotations up to sign.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace MassProperties
{
    /// <summary>
    /// The scripts as the engine joins them: components added to objects, then OnValidate, Start and the gizmo sent as messages.
    /// </summary>
    public class MassPropertiesTests
    {
        /// <summary>
        /// The z axis, used as the turning axis in AngleAxis calls.
        /// </summary>
        static readonly Vector3 k_Z = new Vector3(0.0f, 0.0f, 1.0f);

        // The tetrahedron (0, 0, 0), (1, 0, 0), (0, 1, 0), (0, 0, 1), faces outward, scaled per axis.
        static Mesh Tetrahedron(Vector3 inScale) => new Mesh
        {
            vertices = new[] { Vector3.zero, new Vector3(inScale.x, 0.0f, 0.0f), new Vector3(0.0f, inScale.y, 0.0f), new Vector3(0.0f, 0.0f, inScale.z) },
            triangles = new[] { 0, 2, 1, 0, 1, 3, 0, 3, 2, 1, 2, 3 },
        };

        /// <summary>
        /// Passing false to SetParent keeps local values, so the position set afterwards is the
        /// offset in the parent's space.
        /// </summary>
        static GameObject Child(GameObject inParent, Vector3 inPosition)
        {
            var child = new GameObject("Child");
            child.transform.SetParent(inParent.transform, false);
            child.transform.localPosition = inPosition;
            return child;
        }

        static ColliderDensity AddDensity(Collider inCollider, float inDensity)
        {
            var density = inCollider.gameObject.AddComponent<ColliderDensity>();
            density.Collider = inCollider;
            density.Density = inDensity;
            return density;
        }

        /// <summary>
        /// No Rigidbody is added here; one is read back only if adding RigidbodyMass brought it in
        /// as a required component.
        /// </summary>
        static Rigidbody Body(out GameObject outBody)
        {
            outBody = new GameObject("Body");
            outBody.AddComponent<RigidbodyMass>();
            return outBody.GetComponent<Rigidbody>();
        }

        /// <summary>
        /// Reaches only the body object's own components, not those on its children.
        /// </summary>
        static void Start(GameObject inBody)
        {
            inBody.SendMessage("OnValidate");
            inBody.SendMessage("Start");
        }

        /// <summary>
        /// Uses xUnit's tolerance overload, so the floats are widened to double.
        /// </summary>
        static void AssertVector(Vector3 inExpected, Vector3 inActual, double inTolerance = 1e-3)
        {
            Assert.Equal(inExpected.x, inActual.x, inTolerance);
            Assert.Equal(inExpected.y, inActual.y, inTolerance);
            Assert.Equal(inExpected.z, inActual.z, inTolerance);
        }

        // q and -q are the same rotation.
        static void AssertRotation(Quaternion inExpected, Quaternion inActual)
            => Assert.Equal(1.0, Math.Abs(inExpected.x * inActual.x + inExpected.y * inActual.y + inExpected.z * inActual.z + inExpected.w * inActual.w), 4);

        [Fact]
        public void ComputeVolume_OfEachShapeOnAScaledTransform()
        {
            var scaled = new GameObject("Scaled");
            scaled.transform.localScale = new Vector3(2.0f, 3.0f, 4.0f);
            var capsule = scaled.AddComponent<CapsuleCollider>();
            capsule.direction = 0;
            var mesh = scaled.AddComponent<MeshCollider>();
            mesh.sharedMesh = Tetrahedron(Vector3.one);

            // Sphere and capsule take the x scale, the box and the mesh each axis.
            Assert.Equal(4.0 / 3.0 * Math.PI, AddDensity(scaled.AddComponent<SphereCollider>(), 1.0f).ComputeVolume(), 4);
            // The unit box becomes 2 · 3 · 4 = 24.
            Assert.Equal(24.0, AddDensity(scaled.AddComponent<BoxCollider>(), 1.0f).ComputeVolume(), 4);
            // Along x with a scale of 2, radius 0.5 becomes 1 and height 2 becomes 4, so the two
            // caps make 4/3π and the cylinder of length 4 − 2 adds π · 1² · 2.
            Assert.Equal(4.0 / 3.0 * Math.PI + Math.PI * 2.0, AddDensity(capsule, 1.0f).ComputeVolume(), 4);
            // The unit tetrahedron's 1/6 times 24 is 4.
            Assert.Equal(4.0, AddDensity(mesh, 1.0f).ComputeVolume(), 4);
            // A density with no collider set measures nothing.
            Assert.Equal(0.0, scaled.AddComponent<ColliderDensity>().ComputeVolume());
        }

        [Fact]
        public void Start_SumsCollidersOfTheBodyAndItsActiveChildren()
        {
            var rigidbody = Body(out var body);
            // The body's place and turn must not appear in the results, which are in its local
            // space.
            body.transform.localPosition = new Vector3(5.0f, 0.0f, 0.0f);
            body.transform.localRotation = Quaternion.AngleAxis(90.0f, new Vector3(1.0f, 0.0f, 0.0f));

            // Mass 1: axial moment 0.115, transverse 0.3025.
            var capsule = body.AddComponent<CapsuleCollider>();
            capsule.direction = 2;
            // Radius 0.5 and height 2 give π · 0.25 · 1 + 4/3π · 0.125 = 5π/12, so this density
            // makes the mass exactly 1.
            AddDensity(capsule, 12.0f / (5.0f * Mathf.PI));
            // Mass 8: moments (34/3, 10/3, 40/3) about axes turned 30 degrees about z.
            var rotated = Child(body, Vector3.zero);
            rotated.transform.localRotation = Quaternion.AngleAxis(30.0f, k_Z);
            var box = rotated.AddComponent<BoxCollider>();
            // Volume 2 · 4 · 1 = 8; the moments are 8/12 · (16 + 1), 8/12 · (4 + 1) and 8/12 · (4
            // + 16).
            box.size = new Vector3(2.0f, 4.0f, 1.0f);
            AddDensity(box, 1.0f);
            // Radius 1, mass 4: moments 1.6.
            var offset = Child(body, new Vector3(0.0f, 0.0f, 3.0f));
            offset.transform.localScale = new Vector3(2.0f, 2.0f, 2.0f);
            // Radius 0.5 · 2 = 1 gives volume 4π/3, and times 3/π that is a mass of 4; the moment
            // is 2/5 · 4 · 1².
            AddDensity(offset.AddComponent<SphereCollider>(), 3.0f / Mathf.PI);
            // Left out.
            var trigger = Child(body, Vector3.zero).AddComponent<BoxCollider>();
            trigger.isTrigger = true;
            AddDensity(trigger, 1.0f);
            var inactive = Child(body, Vector3.zero);
            AddDensity(inactive.AddComponent<BoxCollider>(), 1.0f);
            // It stays in the hierarchy but is inactive, and the expected mass of 13 leaves it
            // out.
            inactive.SetActive(false);

            Start(body);

            // The center is at z = 4 * 3 / 13; the masses off it add 4212/169 about x and y.
            var about = 0.3025f + 1.6f + 4212.0f / 169.0f;
            // 1 + 8 + 4; the trigger and the inactive box add nothing.
            Assert.Equal(13.0, rigidbody.mass, 4);
            AssertVector(new Vector3(0.0f, 0.0f, 12.0f / 13.0f), rigidbody.centerOfMass);
            // The capsule and the sphere are round about z, so the box's 30° turn leaves their
            // moments as they are. The term 4212/169 is 9 · (12/13)² + 4 · (27/13)², for the
            // capsule and box at z = 0 and the sphere at z = 3.
            AssertVector(new Vector3(34.0f / 3.0f + about, 10.0f / 3.0f + about, 0.115f + 40.0f / 3.0f + 1.6f), rigidbody.inertiaTensor);
            // The box is the only shape with unequal moments about x and y, so its turn sets the
            // principal axes.
            AssertRotation(Quaternion.AngleAxis(30.0f, k_Z), rigidbody.inertiaTensorRotation);
        }

        [Fact]
        public void Start_ScalesWithTheBodyAndTheMeshTransform()
        {
            // A uniform body scale of 2 multiplies the volume by 8 and the moments by 32, and moves the center.
            var rigidbody = Body(out var body);
            body.transform.localScale = new Vector3(2.0f, 2.0f, 2.0f);
            // With the body scaled by 2, the unit box is 2 x 2 x 2: mass 8, moments 8/12 · (4 + 4)
            // = 16/3, and its offset (1, 1, 0) doubles.
            AddDensity(Child(body, new Vector3(1.0f, 1.0f, 0.0f)).AddComponent<BoxCollider>(), 1.0f);
            Start(body);
            Assert.Equal(8.0, rigidbody.mass, 4);
            AssertVector(new Vector3(2.0f, 2.0f, 0.0f), rigidbody.centerOfMass);
            AssertVector(new Vector3(16.0f / 3.0f, 16.0f / 3.0f, 16.0f / 3.0f), rigidbody.inertiaTensor);

            // A mesh scaled per axis by its transform weighs as the same mesh with scaled vertices.
            Rigidbody MeshBody(Vector3 inTransformScale, Vector3 inVertexScale)
            {
                var meshRigidbody = Body(out var meshBody);
                var child = Child(meshBody, new Vector3(1.0f, 0.0f, 0.0f));
                child.transform.localScale = inTransformScale;
                // The turn is applied after the scale in the child's transform, so the scaled mesh
                // should equal the vertex-scaled mesh turned, which is what the second body
                // builds.
                child.transform.localRotation = Quaternion.AngleAxis(30.0f, k_Z);
                var mesh = child.AddComponent<MeshCollider>();
                mesh.sharedMesh = Tetrahedron(inVertexScale);
                AddDensity(mesh, 1.0f);
                Start(meshBody);
                return meshRigidbody;
            }
            var scale = new Vector3(2.0f, 1.0f, 3.0f);
            var scaled = MeshBody(scale, Vector3.one);
            var expected = MeshBody(Vector3.one, scale);
            // Volume 2 · 1 · 3 / 6 = 1, so the mass at density 1 is 1.
            Assert.Equal(1.0, scaled.mass, 4);
            AssertVector(expected.centerOfMass, scaled.centerOfMass);
            AssertVector(expected.inertiaTensor, scaled.inertiaTensor, 1e-4);
            AssertRotation(expected.inertiaTensorRotation, scaled.inertiaTensorRotation);
        }

        [Fact]
        public void AddRemoveAndClear_EditTheListAtRunTime()
        {
            var rigidbody = Body(out var body);
            var rigidbodyMass = body.GetComponent<RigidbodyMass>();
            var a = AddDensity(body.AddComponent<BoxCollider>(), 1.0f);
            Start(body);
            Assert.Equal(1.0, rigidbody.mass, 4);

            var b = AddDensity(Child(body, new Vector3(0.0f, 2.0f, 0.0f)).AddComponent<BoxCollider>(), 1.0f);
            var c = AddDensity(Child(body, new Vector3(0.0f, -2.0f, 0.0f)).AddComponent<BoxCollider>(), 3.0f);
            // b adds mass 1 at y = 2 to a at 0, so the mass is 2 and the center is at y = 1.
            rigidbodyMass.AddDensity(b);
            Assert.Equal(2.0, rigidbody.mass, 4);
            AssertVector(new Vector3(0.0f, 1.0f, 0.0f), rigidbody.centerOfMass);

            // None of these recomputes: a recompute would count c, or drop b.
            rigidbodyMass.AddDensity(c, false);
            // This density belongs to an object outside the body and was never listed.
            rigidbodyMass.RemoveDensity(AddDensity(new GameObject("Other").AddComponent<BoxCollider>(), 1.0f));
            rigidbodyMass.RemoveDensity(b, false);
            Assert.Equal(2.0, rigidbody.mass, 4);
            AssertVector(new Vector3(0.0f, 1.0f, 0.0f), rigidbody.centerOfMass);

            rigidbodyMass.RemoveDensity(a);
            // Only c remains, with mass 3 at y = −2, so c was listed and b removed even though
            // neither step recomputed.
            Assert.Equal(3.0, rigidbody.mass, 4);
            AssertVector(new Vector3(0.0f, -2.0f, 0.0f), rigidbody.centerOfMass);

            // An empty list hands the center and the inertia back to the engine, and leaves the mass.
            rigidbodyMass.Clear();
            // The expected center, tensor and rotation are the Rigidbody's defaults.
            Assert.Equal(3.0, rigidbody.mass, 4);
            AssertVector(Vector3.zero, rigidbody.centerOfMass);
            AssertVector(Vector3.one, rigidbody.inertiaTensor);
            Assert.Equal(Quaternion.identity, rigidbody.inertiaTensorRotation);

            // Added at run time in a player, where OnValidate never runs, the body still finds its Rigidbody.
            var added = Body(out var addedBody);
            // A unit box at density 2 gives mass 2, with no OnValidate or Start sent.
            addedBody.GetComponent<RigidbodyMass>().AddDensity(AddDensity(addedBody.AddComponent<BoxCollider>(), 2.0f));
            Assert.Equal(2.0, added.mass, 4);
        }

        [Fact]
        public void ColliderAndDensity_ChangeAtRunTime()
        {
            var rigidbody = Body(out var body);
            var first = body.AddComponent<MeshCollider>();
            first.sharedMesh = Tetrahedron(Vector3.one);
            var second = body.AddComponent<MeshCollider>();
            second.sharedMesh = Tetrahedron(new Vector3(2.0f, 2.0f, 2.0f));
            // The two mesh colliders get no density of their own; only this one is on the list,
            // and its unit box gives mass 1.
            var density = AddDensity(body.AddComponent<BoxCollider>(), 1.0f);
            Start(body);
            Assert.Equal(1.0, rigidbody.mass, 4);

            density.Collider = body.AddComponent<SphereCollider>();
            // The volume follows whichever collider is currently set: a sphere of radius 0.5 gives
            // π/6, the unit tetrahedron 1/6, and the one with edges of 2 gives 8/6.
            Assert.Equal(Math.PI / 6.0, density.ComputeVolume(), 4);
            density.Collider = first;
            Assert.Equal(1.0 / 6.0, density.ComputeVolume(), 4);
            density.Collider = second;
            Assert.Equal(8.0 / 6.0, density.ComputeVolume(), 4);

            density.Density = 3.0f;
            body.GetComponent<RigidbodyMass>().UpdateMassProperties();
            // Density 3 times 8/6 is 4, counted only after the explicit recompute.
            Assert.Equal(4.0, rigidbody.mass, 4);
            // The second tetrahedron's center, and its moments: 1.6 about the diagonal (1, 1, 1), 1 across it.
            AssertVector(new Vector3(0.5f, 0.5f, 0.5f), rigidbody.centerOfMass);
            var tensor = rigidbody.inertiaTensor;
            // Sorted because the assertion does not fix which principal axis comes first; the
            // center is the vertex average of (0, 0, 0), (2, 0, 0), (0, 2, 0) and (0, 0, 2).
            var moments = new[] { tensor.x, tensor.y, tensor.z }.OrderBy(moment => moment).ToArray();
            AssertVector(new Vector3(1.0f, 1.0f, 1.6f), new Vector3(moments[0], moments[1], moments[2]));
        }

        [Fact]
        public void OnDrawGizmosSelected_DrawsThePrincipalAxesAtTheWorldCenter()
        {
            // Box 1 x 2 x 3 of mass 6: moments (6.5, 5, 2.5), one up from a body at (1, 2, 3) turned 90 degrees about z.
            var rigidbody = Body(out var body);
            body.transform.localPosition = new Vector3(1.0f, 2.0f, 3.0f);
            body.transform.localRotation = Quaternion.AngleAxis(90.0f, k_Z);
            // The local offset (0, 1, 0) turned 90° about z is (−1, 0, 0), which puts the box at
            // (0, 2, 3) in the world.
            var box = Child(body, new Vector3(0.0f, 1.0f, 0.0f)).AddComponent<BoxCollider>();
            // Mass 6; the moments are 6/12 · (4 + 9), 6/12 · (1 + 9) and 6/12 · (1 + 4).
            box.size = new Vector3(1.0f, 2.0f, 3.0f);
            AddDensity(box, 1.0f);
            Start(body);

            var output = new StringWriter();
            var standardOutput = Console.Out;
            // Console output is captured here; finally restores it even if the message throws.
            Console.SetOut(output);
            try
            {
                body.SendMessage("OnDrawGizmosSelected");
            }
            finally
            {
                Console.SetOut(standardOutput);
            }

            // Each line reads "Gizmos.DrawLine (x, y, z) (x, y, z)"; splitting on spaces, brackets
            // and commas and skipping the name leaves six numbers, start then end.
            var lines = output.ToString().Split('\n', StringSplitOptions.RemoveEmptyEntries)
                .Select(line => line.Split(new[] { ' ', '(', ')', ',' }, StringSplitOptions.RemoveEmptyEntries).Skip(1)
                    .Select(value => float.Parse(value, CultureInfo.InvariantCulture)).ToArray())
                .ToArray();
            // One line for each principal axis.
            Assert.Equal(3, lines.Length);
            var center = new Vector3(0.0f, 2.0f, 3.0f);
            // Each end is the center plus the axis in the world times its moment: local x turns to
            // world y (+6.5), local y to world −x (−5), and z stays (+2.5).
            var ends = new[] { new Vector3(0.0f, 8.5f, 3.0f), new Vector3(-5.0f, 2.0f, 3.0f), new Vector3(0.0f, 2.0f, 5.5f) };
            for (int i = 0; i < 3; i++)
            {
                // A tolerance of 0.01 matches the two decimals that Vector3 prints.
                AssertVector(center, new Vector3(lines[i][0], lines[i][1], lines[i][2]), 0.01);
                AssertVector(ends[i], new Vector3(lines[i][3], lines[i][4], lines[i][5]), 0.01);
            }
        }
    }
}
