// A plain stand-in for the Unity engine: objects, the scene's game objects and their components.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name;
        internal bool destroyed;

        // As in Unity, a destroyed object compares equal to null.
        public static bool operator ==(Object a, Object b) => ReferenceEquals(a, b) || (Dead(a) && Dead(b));

        public static bool operator !=(Object a, Object b) => !(a == b);

        static bool Dead(Object o) => ReferenceEquals(o, null) || o.destroyed;

        public override bool Equals(object other) => base.Equals(other);

        public override int GetHashCode() => base.GetHashCode();

        /// <summary>
        /// Only GameObjects can be destroyed here; destroying a component throws
        /// InvalidCastException, where Unity removes just that component.
        /// </summary>
        public static void Destroy(Object obj) => Engine.doomed.Add((GameObject)obj);

        public static T FindObjectOfType<T>() where T : Object => Engine.Live().SelectMany(o => o.components).OfType<T>().FirstOrDefault();

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            // Only a GameObject original works here, and the rotation is ignored. Unity also
            // clones from a component, returning the clone's component, and applies the rotation.
            var source = (GameObject)(Object)original;
            var copies = new Dictionary<Object, Object>();
            var copy = Copy(source, parent, position - source.transform.position, copies);
            copy.name = source.name + "(Clone)";
            foreach (var pair in copies)
            {
                if (pair.Key is Component && !(pair.Key is Transform))
                {
                    foreach (var field in SerializedFields(pair.Key.GetType()))
                        field.SetValue(pair.Value, CopyValue(field.GetValue(pair.Key), copies));
                }
            }
            return (T)(Object)copy;
        }

        static GameObject Copy(GameObject source, Transform parent, Vector3 offset, Dictionary<Object, Object> copies)
        {
            var copy = new GameObject(source.name);
            copy.tag = source.tag;
            copy.layer = source.layer;
            copy.SetActive(source.activeSelf);
            copy.transform.position = source.transform.position + offset;
            copy.transform.localScale = source.transform.localScale;
            copy.transform.parent = parent;
            copies[source] = copy;
            copies[source.transform] = copy.transform;
            foreach (var component in source.components.Where(c => !(c is Transform)))
                copies[component] = copy.AddComponent(component.GetType());
            foreach (var child in source.transform.children)
                Copy(child.gameObject, copy.transform, offset, copies);
            return copy;
        }

        // Lists and arrays are copied; references into the copied tree point at the copies.
        static object CopyValue(object value, Dictionary<Object, Object> copies)
        {
            if (value is Object obj)
                return copies.TryGetValue(obj, out var copy) ? copy : obj;
            if (value is Array array)
            {
                var copy = (Array)array.Clone();
                for (int i = 0; i < copy.Length; i++)
                    copy.SetValue(CopyValue(copy.GetValue(i), copies), i);
                return copy;
            }
            if (value is IList list)
            {
                var copy = (IList)Activator.CreateInstance(value.GetType());
                foreach (var item in list)
                    copy.Add(CopyValue(item, copies));
                return copy;
            }
            // Other values are shared, even serializable class instances, which Unity's cloning
            // copies.
            return value;
        }

        // The fields Unity serializes: public ones and those marked [SerializeField], of the scripts and components.
        internal static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (; type != typeof(MonoBehaviour) && type != typeof(Component); type = type.BaseType)
            {
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (field.IsPublic || field.IsDefined(typeof(SerializeField)))
                        yield return field;
                }
            }
        }
    }

    public class GameObject : Object
    {
        public string tag = "Untagged";
        public int layer;
        public Transform transform;
        internal List<Component> components = new List<Component>();
        bool active = true;

        public GameObject(string name = "GameObject")
        {
            this.name = name;
            transform = AddComponent<Transform>();
            Engine.objects.Add(this);
        }

        public bool activeSelf => active;

        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value) => active = value;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type, true);
            component.gameObject = this;
            // As Unity's loading does, a serialized list or array left null starts empty.
            foreach (var field in SerializedFields(type))
            {
                if (typeof(IList).IsAssignableFrom(field.FieldType) && field.GetValue(component) == null)
                {
                    field.SetValue(component, field.FieldType.IsArray
                        ? Array.CreateInstance(field.FieldType.GetElementType(), 0)
                        : Activator.CreateInstance(field.FieldType));
                }
            }
            components.Add(component);
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public static GameObject Find(string name) => Engine.Live().FirstOrDefault(o => o.name == name);
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public string tag => gameObject.tag;

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public T[] GetComponents<T>() => gameObject.components.OfType<T>().ToArray();

        public T[] GetComponentsInChildren<T>()
        {
            if (!gameObject.activeInHierarchy)
                return new T[0];
            return GetComponents<T>().Concat(transform.children.SelectMany(c => c.GetComponentsInChildren<T>())).ToArray();
        }
    }

    // Positions are world positions; a parent only groups its children.
    public class Transform : Component
    {
        public Vector3 position;
        public Vector3 localScale = new Vector3(1, 1, 1);
        internal List<Transform> children = new List<Transform>();
        Transform parentTransform;

        public Transform parent
        {
            get { return parentTransform; }
            set
            {
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
            }
        }

        /// <summary>
        /// These are fixed world axes here; in Unity they turn with the transform's rotation, which
        /// the stub lacks.
        /// </summary>
        public Vector3 right => new Vector3(1, 0, 0);

        public Vector3 forward => new Vector3(0, 0, 1);

        public Transform GetChild(int index) => children[index];
    }

    public class MonoBehaviour : Component
    {
        internal bool awoken;
        internal bool started;
        internal List<(string method, float time)> invokes = new List<(string, float)>();

        public void Invoke(string methodName, float time) => invokes.Add((methodName, Time.time + time));

        public void CancelInvoke() => invokes.Clear();

        public static void print(object message) => Debug.Log(message);
    }
}
