// A stand-in for the Unity engine's API, not the engine: scene objects, components and transforms, and the
// engine's part in adding a component and sending it a message, in plain C#.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class GameObject
    {
        private const BindingFlags k_Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        private readonly List<Component> m_Components = new List<Component>();
        private bool m_Active = true;

        public GameObject(string inName)
        {
            name = inName;
            transform = new Transform { gameObject = this };
            m_Components.Add(transform);
        }

        public string name { get; set; }

        public Transform transform { get; }

        public bool activeInHierarchy => m_Active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        internal IEnumerable<Component> Components => m_Components;

        public void SetActive(bool inValue) => m_Active = inValue;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        /// <summary>
        /// As the engine does: adds the required components first, gives each null serialized field of a
        /// [Serializable] class an empty instance, as the serializer does, then wakes the component on an active object.
        /// </summary>
        private Component AddComponent(Type inType)
        {
            foreach (var required in inType.GetCustomAttributes<RequireComponent>(true))
                if (!m_Components.Any(required.m_Type.IsInstanceOfType))
                    AddComponent(required.m_Type);

            var component = (Component)Activator.CreateInstance(inType);
            component.gameObject = this;
            foreach (var field in inType.GetFields(k_Members))
            {
                var type = field.FieldType;
                if (field.IsDefined(typeof(SerializeField)) && type.IsClass && type.IsDefined(typeof(SerializableAttribute), false) && field.GetValue(component) == null)
                    field.SetValue(component, RuntimeHelpers.GetUninitializedObject(type));
            }
            m_Components.Add(component);
            if (activeInHierarchy)
                Call(component, "Awake");
            return component;
        }

        public T GetComponent<T>() => m_Components.OfType<T>().FirstOrDefault();

        /// <summary>
        /// Calls the named method, public or private, on each component that has one.
        /// </summary>
        public void SendMessage(string inMethodName)
        {
            foreach (var component in m_Components.ToArray())
                Call(component, inMethodName);
        }

        private static void Call(Component inComponent, string inMethodName)
            => inComponent.GetType().GetMethod(inMethodName, k_Members, Type.EmptyTypes)?.Invoke(inComponent, null);
    }

    public class Component
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        /// <summary>
        /// Clears the list, then adds the components of this object and of its children, depth first; inactive
        /// objects are skipped unless asked for.
        /// </summary>
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> result)
        {
            result.Clear();
            AddInChildren(transform, includeInactive, result);
        }

        private static void AddInChildren<T>(Transform inTransform, bool includeInactive, List<T> ioResult)
        {
            if (!includeInactive && !inTransform.gameObject.activeInHierarchy)
                return;
            ioResult.AddRange(inTransform.gameObject.Components.OfType<T>());
            foreach (var child in inTransform.Children)
                AddInChildren(child, includeInactive, ioResult);
        }
    }

    public class MonoBehaviour : Component
    {
    }

    public class Transform : Component
    {
        private readonly List<Transform> m_Children = new List<Transform>();

        internal Transform parent { get; private set; }

        internal IEnumerable<Transform> Children => m_Children;

        public Vector3 localPosition { get; set; } = Vector3.zero;

        public Quaternion localRotation { get; set; } = Quaternion.identity;

        public Vector3 localScale { get; set; } = Vector3.one;

        /// <summary>
        /// Only worldPositionStays false is done: the local values are kept as they are.
        /// </summary>
        public void SetParent(Transform inParent, bool inWorldPositionStays)
        {
            parent?.m_Children.Remove(this);
            parent = inParent;
            inParent?.m_Children.Add(this);
        }

        public Vector3 position => parent == null ? localPosition : parent.localToWorldMatrix.MultiplyPoint3x4(localPosition);

        public Quaternion rotation => parent == null ? localRotation : parent.rotation * localRotation;

        public Vector3 lossyScale
        {
            get
            {
                var scale = localScale;
                if (parent != null)
                    scale.Scale(parent.lossyScale);
                return scale;
            }
        }

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                var local = Matrix4x4.TRS(localPosition, localRotation, localScale);
                return parent == null ? local : parent.localToWorldMatrix * local;
            }
        }

        public Matrix4x4 worldToLocalMatrix
        {
            get
            {
                var local = Matrix4x4.InverseTRS(localPosition, localRotation, localScale);
                return parent == null ? local : local * parent.worldToLocalMatrix;
            }
        }
    }
}
