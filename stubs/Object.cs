// Stand-in for the game engine's object model (UnityEngine.Object, GameObject, Component,
// Behaviour, MonoBehaviour, Transform, RectTransform) and its running scene. Only what the
// scripts call, plus what the example needs to build a scene. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
    public class Object
    {
        public virtual string name { get; set; }

        internal Object Copy() => (Object)MemberwiseClone();

        public static GameObject Instantiate(GameObject original) => Scene.Instantiate(original, null, null);

        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation) =>
            Scene.Instantiate(original, position, rotation);

        /// <summary>
        /// Takes a game object out of the scene at the end of the frame in which t seconds of game
        /// time have passed.
        /// </summary>
        public static void Destroy(Object obj, float t = 0.0f) => Scene.Destroy((GameObject)obj, t);

        public static Object FindObjectOfType(Type type) =>
            Scene.Objects().Where(o => o.activeInHierarchy).SelectMany(o => o.components).FirstOrDefault(type.IsInstanceOfType);

        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
    }

    public class GameObject : Object
    {
        public string tag = "Untagged";
        public int layer;
        public Transform transform;
        public List<Component> components = new List<Component>();
        public bool in_scene;
        private bool _active = true;

        public GameObject(string name = "GameObject")
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            components.Add(transform);
        }

        public bool activeSelf => _active;

        public bool activeInHierarchy => _active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// Activating an object of the running scene wakes the behaviours that had not woken yet.
        /// </summary>
        public void SetActive(bool value)
        {
            // Only Awake is sent here, and only when the object becomes active in the running
            // scene. Unity also sends OnEnable on activation and OnDisable on deactivation, which
            // this stub never calls.
            _active = value;
            if (value && in_scene && activeInHierarchy)
            {
                Scene.Awaken(this);
            }
        }

        public Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);

        public T GetComponent<T>() where T : Component => (T)GetComponent(typeof(T));

        public Component GetComponent(string type) => components.FirstOrDefault(c => c.GetType().Name == type);

        public Component AddComponent(Type type)
        {
            // The new component gets no Awake here, while Unity calls Awake at once when a script
            // is added to an active object.
            var component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Rigidbody rigidbody => GetComponent<Rigidbody>();
        public AudioSource audio => GetComponent<AudioSource>();
        public Renderer renderer => GetComponent<Renderer>();
        public Collider collider => GetComponent<Collider>();

        public static GameObject Find(string name) =>
            Scene.Objects().FirstOrDefault(o => o.name == name && o.activeInHierarchy);
    }

    public class Component : Object
    {
        public GameObject gameObject;

        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public Transform transform => gameObject.transform;
        public string tag => gameObject.tag;

        public Component GetComponent(Type type) => gameObject.GetComponent(type);
        public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();
        public Component GetComponent(string type) => gameObject.GetComponent(type);

        public Rigidbody rigidbody => gameObject.rigidbody;
        public AudioSource audio => gameObject.audio;
        public Renderer renderer => gameObject.renderer;
        public Collider collider => gameObject.collider;
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        public bool awoken;
        public bool started;

        private static readonly Dictionary<(Type, string), MethodInfo> _methods = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>
        /// Calls the behaviour's own method of that name, private or public, as the engine calls
        /// its messages; false when it has none.
        /// </summary>
        public bool Call(string method, params object[] args)
        {
            MethodInfo info = Method(method);
            if (info == null)
            {
                return false;
            }
            try
            {
                info.Invoke(this, args);
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
            return true;
        }

        private MethodInfo Method(string method)
        {
            var key = (GetType(), method);
            if (!_methods.TryGetValue(key, out MethodInfo info))
            {
                info = GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                _methods[key] = info;
            }
            return info;
        }
    }

    public enum Space { World, Self }

    /// <summary>
    /// Position and rotation are kept local to the parent; the world values follow the parent
    /// (scale is not kept).
    /// </summary>
    public class Transform : Component
    {
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public List<Transform> children = new List<Transform>();
        private Transform _parent;

        /// <summary>
        /// Setting the parent keeps the local position and rotation.
        /// </summary>
        public Transform parent
        {
            get => _parent;
            // Because the local values stay, the world position and rotation jump to follow the
            // new parent. Unity's parent setter keeps the world position and rotation instead.
            set
            {
                _parent?.children.Remove(this);
                _parent = value;
                _parent?.children.Add(this);
            }
        }

        public Vector3 position
        {
            get => _parent == null ? localPosition : _parent.position + _parent.rotation * localPosition;
            set => localPosition = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * (value - _parent.position);
        }

        public Quaternion rotation
        {
            get => _parent == null ? localRotation : _parent.rotation * localRotation;
            set => localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value;
        }

        public Vector3 up => rotation * Vector3.up;
        public Vector3 right => rotation * Vector3.right;

        /// <summary>
        /// Moves along the object's own axes.
        /// </summary>
        public void Translate(Vector3 translation) => position += rotation * translation;

        public void Rotate(Vector3 axis, float angle, Space relativeTo)
        {
            Quaternion turn = Quaternion.AngleAxis(angle, axis);
            rotation = relativeTo == Space.World ? turn * rotation : rotation * turn;
        }
    }

    public class RectTransform : Component
    {
        public Vector2 anchoredPosition;
    }

    /// <summary>
    /// The running scene: its root objects, the objects waiting to be destroyed, and the copies
    /// made by Instantiate. Objects built outside it (prefabs) are never found in it.
    /// </summary>
    public static class Scene
    {
        public static List<GameObject> roots = new List<GameObject>();
        private static readonly List<(GameObject gameObject, float time)> _destroy = new List<(GameObject, float)>();

        public static List<GameObject> Objects()
        {
            var list = new List<GameObject>();
            foreach (GameObject root in roots)
            {
                Collect(root, list);
            }
            return list;
        }

        public static List<GameObject> Tree(GameObject root)
        {
            var list = new List<GameObject>();
            Collect(root, list);
            return list;
        }

        private static void Collect(GameObject o, List<GameObject> list)
        {
            list.Add(o);
            foreach (Transform child in o.transform.children)
            {
                Collect(child.gameObject, list);
            }
        }

        /// <summary>
        /// Replaces the scene by these roots, then wakes their active behaviours in order.
        /// </summary>
        public static void Load(params GameObject[] objects)
        {
            foreach (GameObject root in roots.SelectMany(Tree))
            {
                root.in_scene = false;
            }
            roots.Clear();
            _destroy.Clear();
            foreach (GameObject root in objects)
            {
                Add(root);
            }
            foreach (GameObject root in objects)
            {
                Awaken(root);
            }
        }

        private static void Add(GameObject root)
        {
            roots.Add(root);
            foreach (GameObject o in Tree(root))
            {
                o.in_scene = true;
            }
        }

        public static void Awaken(GameObject root)
        {
            // Awake is the only message sent from here. Unity sends OnEnable right after Awake for
            // each enabled behaviour.
            foreach (MonoBehaviour behaviour in Tree(root).Where(o => o.activeInHierarchy).SelectMany(o => o.components.OfType<MonoBehaviour>()).ToList())
            {
                if (!behaviour.awoken)
                {
                    behaviour.awoken = true;
                    behaviour.Call("Awake");
                }
            }
        }

        /// <summary>
        /// Copies the whole hierarchy with its components, points the references inside the copy
        /// at the copy's own parts, puts it into the scene and wakes it at once.
        /// </summary>
        public static GameObject Instantiate(GameObject original, Vector3? position, Quaternion? rotation)
        {
            var map = new Dictionary<Object, Object>();
            GameObject copy = Clone(original, map);
            foreach (Component component in map.Values.OfType<Component>())
            {
                Remap(component, component.GetType(), map);
            }
            copy.transform.localPosition = position ?? copy.transform.localPosition;
            copy.transform.localRotation = rotation ?? copy.transform.localRotation;
            Add(copy);
            if (copy.activeInHierarchy)
            {
                Awaken(copy);
            }
            return copy;
        }

        private static GameObject Clone(GameObject original, Dictionary<Object, Object> map)
        {
            // Every copy keeps the original's name, while Unity appends "(Clone)" to the name of
            // the top object it instantiates.
            var copy = new GameObject(original.name) { tag = original.tag, layer = original.layer };
            copy.SetActive(original.activeSelf);
            copy.transform.localPosition = original.transform.localPosition;
            copy.transform.localRotation = original.transform.localRotation;
            map[original] = copy;
            map[original.transform] = copy.transform;
            foreach (Component component in original.components.Where(c => c != original.transform))
            {
                // MemberwiseClone copies every field, private and unserialized ones too. A List
                // field ends up shared by the original and the copy, since Remap rewrites only
                // single references and arrays. Unity copies serialized fields only and gives the
                // copy its own lists.
                var clone = (Component)component.Copy();
                clone.gameObject = copy;
                if (clone is MonoBehaviour behaviour)
                {
                    behaviour.awoken = false;
                    behaviour.started = false;
                }
                copy.components.Add(clone);
                map[component] = clone;
            }
            foreach (Transform child in original.transform.children)
            {
                Clone(child.gameObject, map).transform.parent = copy.transform;
            }
            return copy;
        }

        private static void Remap(Component component, Type type, Dictionary<Object, Object> map)
        {
            if (type == typeof(Component))
            {
                return;
            }
            foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                object value = field.GetValue(component);
                if (value is Object o && map.TryGetValue(o, out Object mapped))
                {
                    field.SetValue(component, mapped);
                }
                else if (value is Array array && typeof(Object).IsAssignableFrom(array.GetType().GetElementType()))
                {
                    var copy = (Array)array.Clone();
                    for (int i = 0; i < copy.Length; i++)
                    {
                        if (copy.GetValue(i) is Object item && map.TryGetValue(item, out Object mapped_item))
                        {
                            copy.SetValue(mapped_item, i);
                        }
                    }
                    field.SetValue(component, copy);
                }
            }
            Remap(component, type.BaseType, map);
        }

        public static void Destroy(GameObject gameObject, float delay) => _destroy.Add((gameObject, Time.time + delay));

        /// <summary>
        /// Called at the end of a frame: takes out the objects whose time has come.
        /// </summary>
        public static void DestroyDue()
        {
            foreach (var due in _destroy.Where(d => d.time <= Time.time).ToList())
            {
                _destroy.Remove(due);
                roots.Remove(due.gameObject);
                due.gameObject.transform.parent = null;
                foreach (GameObject o in Tree(due.gameObject))
                {
                    o.in_scene = false;
                }
            }
        }
    }
}
