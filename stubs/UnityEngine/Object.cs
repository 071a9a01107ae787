// Stand-in for the Unity engine's object model (UnityEngine.Object, GameObject, Component, Transform,
// Behaviour, MonoBehaviour): a headless hierarchy with Unity's lifetime rules, no rendering.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Imitates Unity's object model without rendering. Objects register with Player, and destroyed
    /// ones compare equal to null. Activation walks the hierarchy and sends Awake, OnEnable and
    /// OnDisable through Player. Instantiate deep-copies a hierarchy and points references inside
    /// it at the copies.
    /// </summary>
    public class Object
    {
        internal bool destroyed;
        private string objectName = "";

        public virtual string name
        {
            get { return objectName; }
            set { objectName = value; }
        }

        /// <summary>
        /// A destroyed object compares equal to null, as in Unity.
        /// </summary>
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = IsNull(a);
            bool bNull = IsNull(b);
            if (aNull || bNull)
            {
                return aNull && bNull;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public static implicit operator bool(Object o)
        {
            return !IsNull(o);
        }

        private static bool IsNull(Object o)
        {
            return ReferenceEquals(o, null) || o.destroyed;
        }

        public override bool Equals(object other)
        {
            return other is Object o ? this == o : other == null && IsNull(this);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override string ToString()
        {
            return name + " (" + GetType().Name + ")";
        }

        /// <summary>
        /// Deferred to the end of the frame, as in Unity.
        /// </summary>
        public static void Destroy(Object obj)
        {
            Player.Destroy(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            // Unity keeps only a root object and warns when given a child, but this stub marks the
            // root of whatever hierarchy holds the target.
            go.transform.root.gameObject.keptOnLoad = true;
        }

        public static T[] FindObjectsOfType<T>(bool includeInactive = false) where T : Object
        {
            return Player.Objects(includeInactive).OfType<T>().ToArray();
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            return FindObjectsOfType<T>().FirstOrDefault();
        }

        /// <summary>
        /// A deep copy of the original's hierarchy under parent; references inside the copied
        /// hierarchy point at the copies.
        /// </summary>
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            GameObject source = original as GameObject ?? (original as Component).gameObject;
            var copies = new Dictionary<object, object>();
            GameObject copy = source.CloneTree(parent, copies);
            foreach (var pair in copies.ToList())
            {
                if (pair.Value is Component c && !(c is Transform))
                {
                    foreach (FieldInfo f in Player.Fields(c.GetType()))
                    {
                        if (f.GetValue(c) is Object value && copies.TryGetValue(value, out object mapped))
                        {
                            f.SetValue(c, mapped);
                        }
                    }
                }
            }
            if (copy.activeInHierarchy)
            {
                copy.Activate(true);
            }
            return original is GameObject ? copy as T : copies[original] as T;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool keptOnLoad;
        private bool active = true;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name)
        {
            this.name = name;
            // Every object gets a RectTransform in this stub, whereas Unity gives a plain
            // Transform to objects that are not UI.
            transform = new RectTransform { gameObject = this };
            components.Add(transform);
            Player.gameObjects.Add(this);
        }

        public Transform transform { get; }

        public GameObject gameObject => this;

        public bool activeSelf => active;

        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (active == value)
            {
                return;
            }
            bool was = activeInHierarchy;
            active = value;
            if (was != activeInHierarchy)
            {
                Activate(!was);
            }
        }

        /// <summary>
        /// Awake and OnEnable, or OnDisable, for every behaviour in this hierarchy.
        /// </summary>
        internal void Activate(bool on)
        {
            foreach (Component c in components.ToList())
            {
                if (c is Behaviour b)
                {
                    if (on)
                    {
                        b.Wake();
                    }
                    else if (b.enabled && b.awoken)
                    {
                        Player.Send(b, "OnDisable");
                    }
                }
            }
            foreach (Transform child in transform.children.ToList())
            {
                if (child.gameObject.active)
                {
                    child.gameObject.Activate(on);
                }
            }
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            components.Add(c);
            Player.FillSerializedFields(c);
            if (activeInHierarchy && c is Behaviour b)
            {
                b.Wake();
            }
            return c;
        }

        /// <summary>
        /// An engine or plug-in component that the object lacks is added blank on first ask; the
        /// program's own scripts are only found.
        /// </summary>
        public T GetComponent<T>()
        {
            foreach (Component c in components)
            {
                if (c is T t && !c.destroyed)
                {
                    return t;
                }
            }
            return Player.IsEngineComponent(typeof(T)) ? (T)(object)AddComponent(typeof(T)) : default;
        }

        public T GetComponentInChildren<T>()
        {
            T found = GetComponentsInChildren<T>(false).FirstOrDefault();
            return found != null ? found : GetComponent<T>();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            Collect(list, includeInactive);
            return list.ToArray();
        }

        private void Collect<T>(List<T> list, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy)
            {
                return;
            }
            list.AddRange(components.Where(c => !c.destroyed).OfType<T>());
            foreach (Transform child in transform.children)
            {
                child.gameObject.Collect(list, includeInactive);
            }
        }

        /// <summary>
        /// An active object by name, or by path from its root ("/Root/Child" or "Root/Child").
        /// </summary>
        public static GameObject Find(string name)
        {
            foreach (GameObject go in Player.gameObjects.ToList())
            {
                if (go.destroyed || !go.activeInHierarchy)
                {
                    continue;
                }
                if (!name.Contains("/") && go.name == name)
                {
                    return go;
                }
                if (name.Contains("/") && go.transform.parent == null)
                {
                    string path = name.TrimStart('/');
                    Transform t = path == go.name ? go.transform : path.StartsWith(go.name + "/") ? go.transform.Find(path.Substring(go.name.Length + 1)) : null;
                    if (t != null && t.gameObject.activeInHierarchy)
                    {
                        return t.gameObject;
                    }
                }
            }
            return null;
        }

        internal GameObject CloneTree(Transform parent, Dictionary<object, object> copies)
        {
            // The copy keeps the source's name, unlike Unity's Instantiate, which appends
            // "(Clone)" to the copied root's name.
            var copy = new GameObject(name) { active = active };
            copies[this] = copy;
            copies[transform] = copy.transform;
            copy.transform.SetParent(parent);
            foreach (Component c in components.Where(c => !(c is Transform)))
            {
                Component clone = c.Clone();
                clone.gameObject = copy;
                if (clone is Behaviour b)
                {
                    b.awoken = false;
                    b.started = false;
                }
                copy.components.Add(clone);
                copies[c] = clone;
            }
            foreach (Transform child in transform.children.ToList())
            {
                child.gameObject.CloneTree(copy.transform, copies);
            }
            return copy;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public override string name
        {
            get { return gameObject.name; }
            set { gameObject.name = value; }
        }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        public T GetComponentInChildren<T>()
        {
            return gameObject.GetComponentInChildren<T>();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            return gameObject.GetComponentsInChildren<T>(includeInactive);
        }

        /// <summary>
        /// What the host's "show" command prints for this component (its text, value or state);
        /// null when it has nothing to show.
        /// </summary>
        internal virtual string Shown => null;

        /// <summary>
        /// A copy for Instantiate: an engine component's events start without the listeners added
        /// at run time, and its lists are its own, as in Unity.
        /// </summary>
        internal Component Clone()
        {
            var copy = (Component)MemberwiseClone();
            if (GetType().Assembly == typeof(Component).Assembly)
            {
                foreach (FieldInfo f in Player.Fields(GetType()))
                {
                    object value = f.GetValue(this);
                    if (value is Events.UnityEventBase)
                    {
                        f.SetValue(copy, Activator.CreateInstance(value.GetType()));
                    }
                    else if (value is IList && !(value is Array))
                    {
                        f.SetValue(copy, Activator.CreateInstance(value.GetType(), value));
                    }
                }
            }
            return copy;
        }
    }

    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> children = new List<Transform>();
        private Transform parentTransform;

        public Transform parent
        {
            get { return parentTransform; }
            set { SetParent(value); }
        }

        public Transform root => parentTransform == null ? this : parentTransform.root;

        public int childCount => children.Count;

        /// <summary>
        /// In this stub, position, localPosition, eulerAngles and rotation are separate stored
        /// values, so setting one leaves the others unchanged. Unity keeps them linked to each
        /// other and to the parent.
        /// </summary>
        public Vector3 position { get; set; }

        public Vector3 localPosition { get; set; }

        public Vector3 eulerAngles { get; set; }

        public Quaternion rotation { get; set; }

        /// <summary>
        /// Reparenting in this stub sends no OnEnable or OnDisable, even when it changes
        /// activeInHierarchy, and it adjusts no position. Unity does both.
        /// </summary>
        public void SetParent(Transform newParent)
        {
            parentTransform?.children.Remove(this);
            parentTransform = newParent;
            newParent?.children.Add(this);
        }

        public Transform GetChild(int index)
        {
            return children[index];
        }

        /// <summary>
        /// A child by name or by path ("Row/Name"), inactive ones included; null when absent. A
        /// name may hold '/' (rows named after an ALDA stand-in's tty, "/dev/pts/3"): where Unity
        /// would only split the path, a child whose whole name matches is found too.
        /// </summary>
        public Transform Find(string path)
        {
            foreach (Transform c in children.Where(c => !c.destroyed))
            {
                Transform found = c.name == path ? c : path.StartsWith(c.name + "/") ? c.Find(path.Substring(c.name.Length + 1)) : null;
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        public IEnumerator GetEnumerator()
        {
            return children.ToList().GetEnumerator();
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchoredPosition { get; set; }

        public Rect rect { get; set; }
    }

    public class Behaviour : Component
    {
        internal bool awoken;
        internal bool started;
        private bool isEnabled = true;

        public bool enabled
        {
            get { return isEnabled; }
            set
            {
                if (isEnabled == value)
                {
                    return;
                }
                isEnabled = value;
                if (awoken && gameObject.activeInHierarchy)
                {
                    Player.Send(this, value ? "OnEnable" : "OnDisable");
                }
            }
        }

        internal void Wake()
        {
            if (!awoken)
            {
                awoken = true;
                Player.Send(this, "Awake");
            }
            if (enabled && !destroyed)
            {
                Player.Send(this, "OnEnable");
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return Player.StartCoroutine(this, routine);
        }

        public static void print(object message)
        {
            Debug.Log(message);
        }
    }
}
