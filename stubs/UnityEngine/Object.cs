// Stand-in for the Unity engine: Object (lifetime, Instantiate, search).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    /// <summary>
    /// Base of everything the engine owns. A destroyed object equals null and is false, as in Unity.
    /// </summary>
    public class Object
    {
        [NonSerialized] internal bool destroyed;
        [NonSerialized] string _name = "";

        public virtual string name
        {
            get { return _name; }
            set { _name = value; }
        }

        public static implicit operator bool(Object exists)
        {
            return !ReferenceEquals(exists, null) && !exists.destroyed;
        }

        public static bool operator ==(Object x, Object y)
        {
            bool a = x, b = y;
            return a && b ? ReferenceEquals(x, y) : a == b;
        }

        public static bool operator !=(Object x, Object y)
        {
            return !(x == y);
        }

        public override bool Equals(object other)
        {
            return other is Object o ? this == o : other == null && !this;
        }

        public override int GetHashCode()
        {
            return RuntimeHelpers.GetHashCode(this);
        }

        /// <summary>Destroyed at the end of the frame; until then the object is still alive.</summary>
        public static void Destroy(Object obj)
        {
            if (obj && !Host.doomed.Contains(obj))
                Host.doomed.Add(obj);
        }

        /// <summary>Keeps the object's root GameObject across scene loads.</summary>
        public static void DontDestroyOnLoad(Object target)
        {
            var g = target as GameObject ?? (target as Component)?.go;
            if (g)
                g._transform.root.go.keep = true;
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Clone(original, null, false, default(Vector3), default(Quaternion));
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)Clone(original, null, true, position, rotation);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return (T)Clone(original, parent, false, default(Vector3), default(Quaternion));
        }

        /// <summary>First component of the type on an active object in the scene.</summary>
        public static T FindObjectOfType<T>() where T : Object
        {
            var all = FindObjectsOfType<T>();
            return all.Length > 0 ? all[0] : null;
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var found = new List<T>();
            // Only components are searched, so FindObjectsOfType<GameObject>() returns an empty
            // array here. Unity returns the active GameObjects for it.
            foreach (var c in Host.components)
                if (c is T t && c && c.go.activeInHierarchy)
                    found.Add(t);
            return found.ToArray();
        }

        /// <summary>
        /// Copies a GameObject with its children and components (or a plain asset). References to
        /// objects inside the copied hierarchy point at their copies. Awake/OnEnable run on the copy
        /// once it is complete, if it is active.
        /// </summary>
        static Object Clone(Object original, Transform parent, bool place, Vector3 position, Quaternion rotation)
        {
            if (!original)
                throw new ArgumentException("The Object you want to instantiate is null.");
            var source = original as GameObject ?? (original as Component)?.go;
            if (source == null)
            {
                var asset = (Object)Activator.CreateInstance(original.GetType(), true);
                CopyFields(original, asset, null, 0);
                asset.name = original.name + "(Clone)";
                return asset;
            }
            var map = new Dictionary<Object, Object>();
            GameObject root;
            Host.hold++;
            try
            {
                root = CloneTree(source, map);
                foreach (var pair in map)
                    if (pair.Key is Component)
                        CopyFields(pair.Key, pair.Value, map, 0);
                root.name = source.name + "(Clone)";
                if (parent != null)
                    root._transform.SetParent(parent, false);
                if (place)
                {
                    root._transform.position = position;
                    root._transform.rotation = rotation;
                }
            }
            finally
            {
                Host.hold--;
            }
            if (Host.hold == 0)
                MonoBehaviour.Activate(root);
            return original is GameObject ? root : map[original];
        }

        static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name);
            copy._active = source._active;
            copy.tag = source.tag;
            if (source._transform is RectTransform)
                copy.AddComponent(typeof(RectTransform));
            map[source] = copy;
            map[source._transform] = copy._transform;
            foreach (var c in source.components)
            {
                if (c is Transform || c.destroyed)
                    continue;
                var n = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.Attach(n);
                map[c] = n;
            }
            foreach (var child in source._transform.children)
            {
                var cc = CloneTree(child.go, map);
                cc._transform._parent = copy._transform;
                copy._transform.children.Add(cc._transform);
            }
            return copy;
        }

        /// <summary>
        /// Copies the fields Unity would serialize: for the game's types public or [SerializeField]
        /// fields of serializable types; for the engine's own types every field not marked
        /// [NonSerialized] (their values live in private fields).
        /// </summary>
        static void CopyFields(object src, object dst, Dictionary<Object, Object> map, int depth)
        {
            for (var t = src.GetType(); t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                bool engine = t.Assembly == typeof(Object).Assembly;
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsDefined(typeof(NonSerializedAttribute), false) || f.IsInitOnly)
                        continue;
                    if (!engine && (!(f.IsPublic || f.IsDefined(typeof(SerializeField), false)) || !Serializable(f.FieldType)))
                        continue;
                    f.SetValue(dst, CopyValue(f.GetValue(src), map, depth));
                }
            }
        }

        static object CopyValue(object v, Dictionary<Object, Object> map, int depth)
        {
            if (v == null)
                return null;
            if (v is Object o)
                return map != null && map.TryGetValue(o, out var m) ? m : o;
            var t = v.GetType();
            if (t.IsValueType || v is string || depth > 8)
                return v;
            // Listeners added at run time are not copied, as in Unity: the copy gets its own event.
            if (IsEvent(t))
                return Activator.CreateInstance(t, true);
            if (v is Array a)
            {
                var r = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++)
                    r.SetValue(CopyValue(a.GetValue(i), map, depth + 1), i);
                return r;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var r = (IList)Activator.CreateInstance(t);
                foreach (var e in (IList)v)
                    r.Add(CopyValue(e, map, depth + 1));
                return r;
            }
            if (Serializable(t))
            {
                var r = t.GetConstructor(Type.EmptyTypes) != null ? Activator.CreateInstance(t) : RuntimeHelpers.GetUninitializedObject(t);
                CopyFields(v, r, map, depth + 1);
                return r;
            }
            return v;
        }

        static bool IsEvent(Type t)
        {
            for (; t != null; t = t.BaseType)
                if (t.Namespace == "UnityEngine.Events")
                    return true;
            return false;
        }

        /// <summary>Types that Unity serializes in a component's fields.</summary>
        internal static bool Serializable(Type t)
        {
            // Any value type passes here. Unity serializes only primitives, enums, its own structs
            // and structs marked [Serializable], so Unity's Instantiate does not copy a field of
            // an unmarked struct, while this stub does.
            if (t.IsValueType || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || IsEvent(t))
                return true;
            // The check recurses, so a List of Lists or an array of arrays counts as serializable.
            // Unity does not serialize such nested containers.
            if (t.IsArray)
                return Serializable(t.GetElementType());
            if (t.IsGenericType)
                return t.GetGenericTypeDefinition() == typeof(List<>) && Serializable(t.GetGenericArguments()[0]);
            return t.IsClass && t.IsDefined(typeof(SerializableAttribute), false) && t.Assembly != typeof(object).Assembly && !typeof(Delegate).IsAssignableFrom(t);
        }
    }
}
