using MassProperties.Internal;
using System.Collections.Generic;
using UnityEngine;

namespace MassProperties
{
    /// <summary>
    /// Attached to a collider to compute volume, center of mass and inertia. Does not save the inertia since it depends on how the Rigidbody
    /// organizes its shapes. So it must be computed dynamically.
    /// </summary>
    [ExecuteAlways]
    public class ColliderDensity : MonoBehaviour
    {
        /// <summary>
        /// Whether this mass property should be computed in the rigidbody inertia tensor. Expected TRUE in almost any normal cases.
        /// </summary>
        public bool CanCompute => m_Properties != null && (m_Collider == null || !m_Collider.isTrigger);

        /// <summary>
        /// Density of this mass.
        /// </summary>
        public float Density
        {
            get => m_Density;
            set => m_Density = value;
        }

        /// <summary>
        /// Collider which computes the mass properties. The mass is determined from its form. Rules: SphereCollider =&gt; sphere, Box =&gt; box ...
        /// </summary>
        public Collider Collider
        {
            get => m_Collider;
            set
            {
                if (m_Collider != value)
                {
                    m_Collider = value;
                    // In edit mode the properties are only built on the next Awake, so a collider
                    // swap outside play mode is not reflected until then.
                    if (Application.isPlaying)
                        EnsureProperties();
                }
            }
        }

        [SerializeField] private float m_Density = 1.0f;
        [SerializeField] private Collider m_Collider = null;
        [SerializeField, HideInInspector] MeshColliderProperties m_MeshProperties;

        IColliderProperties m_Properties;

        private void Awake() => EnsureProperties();

        /// <summary>
        /// Creates the internal mass properties depending on the collider type.
        /// </summary>
        private void EnsureProperties()
        {
            // A trigger collider still gets properties here; CanCompute is what keeps triggers out
            // of the sum.
            switch (m_Collider)
            {
                case SphereCollider sp:
                    m_Properties = new SphereColliderProperties(sp);
                    return;
                case BoxCollider b:
                    m_Properties = new BoxColliderProperties(b);
                    return;
                case CapsuleCollider c:
                    m_Properties = new CapsuleColliderProperties(c);
                    return;
                case MeshCollider m:
                    // The serialized mesh properties are reused when they were built for this
                    // collider, so whatever they hold survives reloads; properties built for another
                    // collider, or for none, are rebuilt.
                    if (m_MeshProperties.Collider != m)
                        m_MeshProperties = new MeshColliderProperties(m);
                    m_Properties = m_MeshProperties;
                    return;
                default:
                    // Any other collider type, or no collider at all, falls back to a small point
                    // mass at this transform.
                    m_Properties = new PointProperties(transform, 0.1f);
                    return;
            }
        }

        /// <summary>
        /// This is where the inertia is computed and modified by any collider.
        /// </summary>
        internal void ComputeInertia(ref InertiaComputer ioComp, Transform inRigidbodyTransform)
            => m_Properties?.ComputeInertia(ref ioComp, inRigidbodyTransform, m_Density);

        /// <summary>
        /// Computes volume from the collider. If it has no properties yet, creates them first.
        /// </summary>
        public float ComputeVolume()
        {
            // Lazy creation lets volume be queried from the editor before Awake has run.
            if (m_Properties == null)
                EnsureProperties();
            return m_Properties.ComputeVolume();
        }
    }

    /// <summary>
    /// This component computes the inertia tensor and saves it into the attached Rigidbody. Because this component isn't saved, allow to have coherent values
    /// after undo / redo, or object duplications.
    /// </summary>
    [RequireComponent(typeof(Rigidbody))]
    public class RigidbodyMass : MonoBehaviour
    {
        [SerializeField] private bool m_Serialize = true;
        [SerializeField] private List<ColliderDensity> m_Colliders = new List<ColliderDensity>();

        // We keep a reference on the rigidbody so that even if no longer connected to an object, we can clear the Rb's inertia tensors.
        [SerializeField, HideInInspector] Rigidbody m_Rigidbody = null;

        /// <summary>
        /// Caches the rigidbody where OnValidate never runs, as for a component added at run time in a player.
        /// </summary>
        private void Awake() => m_Rigidbody = GetComponent<Rigidbody>();

        /// <summary>
        /// Keep updated the rigidbody reference and refresh collider list.
        /// </summary>
        private void OnValidate()
        {
            // The rigidbody reference is cached here so it stays usable later, even without a
            // GetComponent call.
            m_Rigidbody = GetComponent<Rigidbody>();
            // No need to refresh list if we don't serialize collider densities.
            if (m_Serialize)
            {
                // The list is rebuilt from scratch, so entries added through AddDensity are
                // dropped on the next validation while serialization is on.
                m_Colliders.Clear();
                // Inactive children are skipped, so disabled colliders never contribute mass.
                GetComponentsInChildren(false, m_Colliders);
            }
        }

        /// <summary>
        /// Defers mass properties refresh to runtime, since OnValidate is also called when loading the scene files, unfortunately.
        /// </summary>
        private void Start()
        {
            // With serialization off the list is left empty and mass is only set through the Add,
            // Remove and Clear calls.
            if (m_Serialize)
                UpdateMassProperties();
        }

        /// <summary>
        /// Adds a mass property to this component.
        /// </summary>
        public void AddDensity(ColliderDensity inCollider, bool inUpdateMass = true)
        {
            m_Colliders.Add(inCollider);
            if (inUpdateMass)
                UpdateMassProperties();
        }

        /// <summary>
        /// Removes a mass property. The mass is only updated if it was found by reference.
        /// </summary>
        public void RemoveDensity(ColliderDensity inCollider, bool inUpdateMass = true)
        {
            // Remove returns false for an entry that is not in the list, so a miss never triggers
            // a recompute.
            if (m_Colliders.Remove(inCollider) && inUpdateMass)
                UpdateMassProperties();
        }

        /// <summary>
        /// Clears all mass properties. Accepts a flag to prevent mass update, useful for bulk operations.
        /// </summary>
        public void Clear(bool inUpdateMass = true)
        {
            m_Colliders.Clear();
            if (inUpdateMass)
                UpdateMassProperties();
        }

        /// <summary>
        /// Computes the total mass and inertia tensor by summing all colliders inertia, and set it up in the Rigidbody. If no colliders are attached, this
        /// will reset the rigidbody center of mass and inertia tensor to Unity's.
        /// </summary>
        public void UpdateMassProperties()
        {
            // When no mass properties are set, reset the rigidbody's inertia tensor.
            if (m_Colliders.Count == 0)
            {
                // An empty list hands mass properties back to Unity's own collider-based
                // computation; the mass value is left unchanged.
                m_Rigidbody.ResetCenterOfMass();
                m_Rigidbody.ResetInertiaTensor();
                return;
            }

            var baseComputer = new InertiaComputer();
            // One scratch computer is reused; each ComputeInertia call overwrites it completely
            // with Set, so nothing leaks between colliders.
            var densityComputer = new InertiaComputer();
            for (int i = 0; i < m_Colliders.Count; i++)
            {
                var massProp = m_Colliders[i];
                // Triggers and entries without properties are skipped. If every entry is skipped,
                // the total mass is zero and Add divides by it, giving a NaN center of mass.
                if (!massProp.CanCompute)
                    continue;

                massProp.ComputeInertia(ref densityComputer, transform);
                // Contributions are already expressed in the rigidbody's local frame, so they can
                // be summed directly.
                baseComputer.Add(in densityComputer);
            }

            // Only the x component of lossyScale is used, so a non-uniform scale on the rigidbody
            // is treated as uniform. A scale of 2 multiplies mass by 8 and inertia by 32.
            baseComputer.Scale(transform.lossyScale.x);

            // Calculate mass, center of mass and inertia tensor.
            baseComputer.ComputeMassAndDiagInertia(out var inertiaTensor, out var inertiaRotation, out var mass, out var center);

            // Assign base inertia.
            m_Rigidbody.mass = mass;
            // The center is read before ComputeMassAndDiagInertia recentres the tensor, so it
            // stays in rigidbody local space.
            m_Rigidbody.centerOfMass = center;
            m_Rigidbody.inertiaTensor = inertiaTensor;
            m_Rigidbody.inertiaTensorRotation = inertiaRotation;
        }

        private void OnDrawGizmosSelected()
        {
            // Each axis line has a length equal to its principal moment, so the lines are in
            // inertia units, not distances.
            var wcom = m_Rigidbody.worldCenterOfMass;
            // The principal frame is local to the body, so the world rotation is applied first.
            var orient = transform.rotation * m_Rigidbody.inertiaTensorRotation;
            var inertiaTensor = m_Rigidbody.inertiaTensor;
            var x = orient * new Vector3(inertiaTensor.x, 0, 0);
            var y = orient * new Vector3(0, inertiaTensor.y, 0);
            var z = orient * new Vector3(0, 0, inertiaTensor.z);
            Gizmos.DrawLine(wcom, wcom + x);
            Gizmos.DrawLine(wcom, wcom + y);
            Gizmos.DrawLine(wcom, wcom + z);
        }
    }
}
