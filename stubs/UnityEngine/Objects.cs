// A plain stand-in for the Unity engine: objects, components and transforms (own code).
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>The base of everything the engine owns; a destroyed one equals null.</summary>
    public class Object
    {
        public virtual string name { get; set; }
        internal bool destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed;
            bool bNull = b is null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => base.Equals(other);
        public override int GetHashCode() => base.GetHashCode();

        /// <summary>
        /// Only a GameObject is destroyed here; a Component passed in is left untouched, unlike
        /// Unity, which also destroys components.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj is GameObject gameObject)
                Engine.Kill(gameObject);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            // A Component passed here throws on the cast in this stub, unlike Unity, which accepts
            // a component and keeps its GameObject.
            Engine.objects.Remove((GameObject)target);
            Engine.kept.Add((GameObject)target);
        }

        // Copies the object, its children and components; references into the original point
        // into the copy. The copy keeps its local pose under parent.
        public static GameObject Instantiate(GameObject original, Transform parent)
        {
            var map = new Dictionary<Object, Object>();
            GameObject copy = Copy(original, parent, map);
            foreach (Object clone in map.Values)
            {
                if (clone is not Component || clone is Transform)
                    continue;
                for (var type = clone.GetType(); type != typeof(Component); type = type.BaseType)
                    foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (field.GetValue(clone) is Object value && map.TryGetValue(value, out Object inCopy))
                            field.SetValue(clone, inCopy);
            }
            foreach (Object clone in map.Values)
                if (clone is Behaviour behaviour)
                    Engine.Wake(behaviour);
            return copy;
        }

        private static GameObject Copy(GameObject original, Transform parent, Dictionary<Object, Object> map)
        {
            // The copy keeps the original's name in this stub, unlike Unity, which appends
            // "(Clone)" to the name of the top-level copy.
            var copy = new GameObject(original.name) { layer = original.layer };
            copy.transform.SetParent(parent);
            copy.transform.localPosition = original.transform.localPosition;
            copy.transform.localRotation = original.transform.localRotation;
            copy.transform.localScale = original.transform.localScale;
            map[original] = copy;
            map[original.transform] = copy.transform;
            foreach (Component component in original.components)
            {
                // MemberwiseClone copies every field, private and unserialized ones included, and
                // shares lists and arrays with the original, unlike Unity, which copies only
                // serialized fields and gives the copy its own lists.
                var clone = (Component)component.MemberwiseClone();
                clone.gameObject = copy;
                if (clone is Behaviour behaviour)
                    behaviour.awake = behaviour.started = false;
                copy.components.Add(clone);
                map[component] = clone;
            }
            foreach (Transform child in original.transform.children)
                Copy(child.gameObject, copy.transform, map);
            return copy;
        }
    }

    /// <summary>An object in a scene, holding a transform and components.</summary>
    public sealed class GameObject : Object
    {
        public readonly Transform transform;
        public int layer;
        internal readonly List<Component> components = new();
        internal bool prefab;

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            Engine.objects.Add(this);
        }

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            components.Add(component);
            if (!prefab && component is Behaviour behaviour)
                Engine.Wake(behaviour);
            return component;
        }

        public T GetComponent<T>()
        {
            foreach (Component component in components)
                if (component is T found)
                    return found;
            return default;
        }
    }

    /// <summary>A part of a GameObject.</summary>
    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }
    }

    /// <summary>A component that can be turned on and off.</summary>
    public class Behaviour : Component
    {
        private bool _enabled = true;
        internal bool awake, started;

        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value)
                    return;
                _enabled = value;
                if (awake && !destroyed)
                    Engine.Send(this, value ? "OnEnable" : "OnDisable");
            }
        }
    }

    /// <summary>The base of the game's scripts; the engine sends it messages.</summary>
    public class MonoBehaviour : Behaviour
    {
    }

    /// <summary>An asset: lives outside the scenes.</summary>
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new() => new T();
    }

    /// <summary>Position, rotation and scale in a hierarchy.</summary>
    public class Transform : Component
    {
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;
        internal readonly List<Transform> children = new();

        public Transform parent { get; private set; }

        public Vector3 position
        {
            get => parent == null ? localPosition : parent.TransformPoint(localPosition);
            set => localPosition = parent == null ? value : parent.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => parent == null ? localRotation : parent.rotation * localRotation;
            set => localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value;
        }

        public Vector3 lossyScale => parent == null ? localScale : Vector3.Scale(parent.lossyScale, localScale);

        // Keeps the world pose.
        public void SetParent(Transform newParent)
        {
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            Vector3 worldScale = lossyScale;
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
            SetPositionAndRotation(worldPosition, worldRotation);
            localScale = newParent == null ? worldScale : Vector3.Divide(worldScale, newParent.lossyScale);
        }

        public void SetPositionAndRotation(Vector3 newPosition, Quaternion newRotation)
        {
            position = newPosition;
            rotation = newRotation;
        }

        public void Rotate(Vector3 axis, float angle) => localRotation *= Quaternion.AngleAxis(angle, axis);
        public void Rotate(float xAngle, float yAngle, float zAngle) => localRotation *= Quaternion.Euler(xAngle, yAngle, zAngle);
        public void LookAt(Transform target) => rotation = Quaternion.LookRotation(target.position - position, Vector3.up);

        internal Vector3 TransformPoint(Vector3 point) => position + rotation * Vector3.Scale(lossyScale, point);
        internal Vector3 InverseTransformPoint(Vector3 point) => InverseTransformVector(point - position);
        internal Vector3 InverseTransformVector(Vector3 vector) => Vector3.Divide(Quaternion.Inverse(rotation) * vector, lossyScale);
    }
}
