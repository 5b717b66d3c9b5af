// Stand-in for the Unity engine: GameObject, Component, Behaviour.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum SendMessageOptions
    {
        RequireReceiver,
        DontRequireReceiver
    }

    /// <summary>
    /// An object of the scene: a Transform, its components and its active flag. Objects built by the
    /// host's prefab builders are outside the scene: never active in the hierarchy, never found.
    /// </summary>
    public sealed class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> components = new List<Component>();
        [NonSerialized] internal Transform _transform;
        internal bool _active = true;
        internal bool prefab;
        internal bool keep;
        public string tag = "Untagged";

        public GameObject(string name)
        {
            this.name = name;
            prefab = Host.buildingPrefab > 0;
            Host.objects.Add(this);
            Attach(new Transform());
        }

        public Transform transform
        {
            get { return _transform; }
        }

        public bool activeInHierarchy
        {
            get { return !destroyed && !prefab && ActiveChain; }
        }

        /// <summary>Active itself and all its parents (prefabs included).</summary>
        internal bool ActiveChain
        {
            get { return _active && (_transform._parent == null || _transform._parent.go.ActiveChain); }
        }

        internal void Attach(Component c)
        {
            c.go = this;
            if (c is Transform t)
                _transform = t;
            components.Add(c);
            Host.components.Add(c);
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        /// <summary>Adds the component (and those it requires); Awake/OnEnable run now if the object is active.</summary>
        public Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type))
                return type == typeof(RectTransform) ? RectTransform.Replace(this) : _transform;
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var t in r.types)
                    if (t != null && GetComponent(t) == null)
                        AddComponent(t);
            var c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            if (c is BoxCollider box)
                box.Fit(GetComponent<Renderer>());
            // Awake and OnEnable run here only while Host.hold is zero. Otherwise they are left
            // for later, unlike Unity, which runs them inside AddComponent whenever the object is
            // active.
            if (Host.hold == 0 && c is MonoBehaviour m && activeInHierarchy)
                m.Wake();
            return c;
        }

        public Component GetComponent(Type type)
        {
            foreach (var c in components)
                if (!c.destroyed && type.IsInstanceOfType(c))
                    return c;
            return null;
        }

        public T GetComponent<T>()
        {
            foreach (var c in components)
                if (c is T t && !c.destroyed)
                    return t;
            return default(T);
        }

        /// <summary>Depth first, this object first; inactive objects only when asked.</summary>
        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            if (!includeInactive && !ActiveChain)
                return default(T);
            var own = GetComponent<T>();
            if (own != null)
                return own;
            foreach (var child in _transform.children)
            {
                var found = child.go.GetComponentInChildren<T>(includeInactive);
                if (found != null)
                    return found;
            }
            return default(T);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            Collect(found, includeInactive);
            return found.ToArray();
        }

        void Collect<T>(List<T> found, bool includeInactive)
        {
            if (!includeInactive && !ActiveChain)
                return;
            foreach (var c in components)
                if (c is T t && !c.destroyed)
                    found.Add(t);
            foreach (var child in _transform.children)
                child.go.Collect(found, includeInactive);
        }

        /// <summary>This object and its parents, active ones only.</summary>
        public T GetComponentInParent<T>()
        {
            for (var t = _transform; t != null; t = t._parent)
            {
                if (!t.go.ActiveChain)
                    continue;
                var own = t.go.GetComponent<T>();
                if (own != null)
                    return own;
            }
            return default(T);
        }

        /// <summary>OnEnable/OnDisable (and Awake on first activation) follow the change.</summary>
        public void SetActive(bool value)
        {
            if (_active == value)
                return;
            bool was = activeInHierarchy;
            _active = value;
            bool now = activeInHierarchy;
            if (was && !now)
                MonoBehaviour.Deactivate(this);
            else if (!was && now && Host.hold == 0)
                MonoBehaviour.Activate(this);
        }

        /// <summary>Calls the method of that name on every MonoBehaviour of this object.</summary>
        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            bool received = false;
            if (activeInHierarchy)
                foreach (var c in components.ToArray())
                    if (c is MonoBehaviour m && !m.destroyed)
                        received |= MonoBehaviour.Call(m, methodName, value, out _);
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        /// <summary>An active object of the scene with that name.</summary>
        public static GameObject Find(string name)
        {
            // The name is compared whole, so a name containing '/' only matches an object named
            // exactly that. Unity instead reads it as a path through the hierarchy.
            foreach (var g in Host.objects)
                if (g.name == name && g.activeInHierarchy)
                    return g;
            return null;
        }

        /// <summary>
        /// A tag that is not defined gives an empty array in this stub, unlike Unity, which throws
        /// for an undefined tag.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            var found = new List<GameObject>();
            foreach (var g in Host.objects)
                if (g.tag == tag && g.activeInHierarchy)
                    found.Add(g);
            return found.ToArray();
        }
    }

    /// <summary>A part of a GameObject; name and lookups go through its GameObject.</summary>
    public class Component : Object
    {
        [NonSerialized] internal GameObject go;

        public GameObject gameObject
        {
            get { return go; }
        }

        public Transform transform
        {
            get { return go._transform; }
        }

        public override string name
        {
            get { return go?.name; }
            set { go.name = value; }
        }

        public T GetComponent<T>()
        {
            return go.GetComponent<T>();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            return go.GetComponentInChildren<T>(includeInactive);
        }

        public T GetComponentInParent<T>()
        {
            return go.GetComponentInParent<T>();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            return go.GetComponentsInChildren<T>(includeInactive);
        }

        public bool CompareTag(string tag)
        {
            return go.tag == tag;
        }

        /// <summary>
        /// Only the name-only form exists here, so the message always requires a receiver. Unity's
        /// Component also has overloads taking a value and SendMessageOptions.
        /// </summary>
        public void SendMessage(string methodName)
        {
            go.SendMessage(methodName);
        }
    }

    /// <summary>A component that can be enabled and disabled.</summary>
    public class Behaviour : Component
    {
        internal bool _enabled = true;

        public bool enabled
        {
            get { return _enabled; }
            set
            {
                if (_enabled == value)
                    return;
                _enabled = value;
                (this as MonoBehaviour)?.EnabledChanged();
            }
        }
    }
}
