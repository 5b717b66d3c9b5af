// Stand-in for the Unity engine: MonoBehaviour lifecycle and coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// A script. Its magic methods (Awake, OnEnable, Start, Update, ...) are found by name at any
    /// access level and called by the engine, as Unity does.
    /// </summary>
    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool awoken;
        [NonSerialized] internal bool enableCalled;
        [NonSerialized] internal bool started;

        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>Runs the routine now up to its first yield, then each frame as it asks.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null || !go.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            return Run(routine);
        }

        internal Coroutine Run(IEnumerator routine)
        {
            var co = new Coroutine(this, routine);
            Host.coroutines.Add(co);
            co.Step();
            return co;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null)
                routine.done = true;
        }

        public void StopAllCoroutines()
        {
            foreach (var co in Host.coroutines)
                if (ReferenceEquals(co.owner, this))
                    co.done = true;
        }

        /// <summary>Awake once, then OnEnable if enabled and active.</summary>
        internal void Wake()
        {
            if (!awoken)
            {
                awoken = true;
                Call(this, "Awake", null, out _);
            }
            if (_enabled && !enableCalled && !destroyed && go.activeInHierarchy)
            {
                enableCalled = true;
                Call(this, "OnEnable", null, out _);
            }
        }

        internal void Sleep()
        {
            if (enableCalled)
            {
                enableCalled = false;
                Call(this, "OnDisable", null, out _);
            }
        }

        internal void EnabledChanged()
        {
            if (!_enabled)
                Sleep();
            else if (awoken && Host.hold == 0 && go.activeInHierarchy)
                Wake();
        }

        /// <summary>The object became active in the hierarchy: wake its scripts and its children's.</summary>
        internal static void Activate(GameObject g)
        {
            if (!g.activeInHierarchy)
                return;
            foreach (var c in g.components.ToArray())
                if (c is MonoBehaviour m && !m.destroyed && g.activeInHierarchy)
                    m.Wake();
            foreach (var t in g._transform.children.ToArray())
                Activate(t.go);
        }

        /// <summary>The object became inactive: OnDisable, and its coroutines stop.</summary>
        internal static void Deactivate(GameObject g)
        {
            foreach (var c in g.components.ToArray())
                if (c is MonoBehaviour m)
                {
                    m.StopAllCoroutines();
                    m.Sleep();
                }
                else if (c is Animator a)
                    a.Rewind();
            foreach (var t in g._transform.children.ToArray())
                Deactivate(t.go);
        }

        /// <summary>
        /// Calls the named method (no parameter or one) if the script has it; an exception is logged
        /// and the frame goes on, as in Unity.
        /// </summary>
        internal static bool Call(MonoBehaviour m, string method, object arg, out object result)
        {
            result = null;
            var mi = Find(m.GetType(), method);
            if (mi == null)
                return false;
            var ps = mi.GetParameters();
            try
            {
                result = mi.Invoke(m, ps.Length == 0 ? null : new[] { Adapt(arg, ps[0].ParameterType) });
            }
            catch (TargetInvocationException e)
            {
                Debug.Exception(e.InnerException);
            }
            return true;
        }

        static MethodInfo Find(Type type, string name)
        {
            if (methods.TryGetValue((type, name), out var found))
                return found;
            for (var t = type; t != null && t != typeof(MonoBehaviour) && found == null; t = t.BaseType)
                foreach (var mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (mi.Name == name && mi.GetParameters().Length <= 1 && !mi.IsGenericMethodDefinition)
                    {
                        found = mi;
                        break;
                    }
            methods[(type, name)] = found;
            return found;
        }

        static object Adapt(object arg, Type type)
        {
            // An animation event hands its string parameter to a method that takes one.
            if (arg is AnimationEvent e && !type.IsInstanceOfType(arg))
                arg = type == typeof(string) ? e.stringParameter : null;
            if (arg == null)
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            return type.IsInstanceOfType(arg) ? arg : Convert.ChangeType(arg, type);
        }
    }

    /// <summary>A running coroutine; what it yields decides when it resumes.</summary>
    public sealed class Coroutine
    {
        internal readonly MonoBehaviour owner;
        readonly IEnumerator routine;
        internal bool done;
        int frame;
        float until;
        internal bool atEndOfFrame;
        Coroutine waitFor;
        WWW www;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            this.routine = routine;
        }

        internal bool Ready
        {
            get
            {
                return Time.frameCount >= frame && Time.time >= until && (waitFor == null || waitFor.done) && (www == null || www.isDone);
            }
        }

        internal void Step()
        {
            bool more;
            try
            {
                more = routine.MoveNext();
            }
            catch (Exception e)
            {
                Debug.Exception(e);
                more = false;
            }
            if (!more || done)
            {
                done = true;
                return;
            }
            var y = routine.Current;
            frame = Time.frameCount + 1;
            until = 0;
            atEndOfFrame = false;
            waitFor = null;
            www = null;
            if (y is WaitForSeconds w)
                until = Time.time + w.seconds;
            else if (y is WaitForEndOfFrame)
            {
                atEndOfFrame = true;
                frame = Time.frameCount;
            }
            else if (y is Coroutine c)
                waitFor = c;
            else if (y is IEnumerator nested)
                waitFor = owner.Run(nested);
            else if (y is WWW request)
                www = request;
        }
    }

    public sealed class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame
    {
    }
}
