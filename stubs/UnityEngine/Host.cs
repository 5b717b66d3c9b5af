// Stand-in for the Unity engine: the player's side (frame loop, scenes, prefabs, web handlers).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// What the Unity player does around the scripts: builds scenes and prefabs from the builders
    /// registered here, runs frames at a fixed step and hands web forms to registered handlers.
    /// </summary>
    public static class Host
    {
        internal static readonly string resourcesFolder = Path.Combine(AppContext.BaseDirectory, "Resources");
        /// <summary>
        /// Every frame advances time by this fixed step, so Run(1f) runs Ceiling(30 - 0.001) = 30
        /// frames, while Unity's frame time follows real time.
        /// </summary>
        internal const float frameStep = 1f / 30f;
        public static string activeScene { get; private set; }

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Component> components = new List<Component>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Object> doomed = new List<Object>();
        internal static readonly Dictionary<string, Func<string, Dictionary<string, string>, string>> webHandlers = new Dictionary<string, Func<string, Dictionary<string, string>, string>>();
        static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        static readonly Dictionary<string, Func<GameObject>> prefabBuilders = new Dictionary<string, Func<GameObject>>();
        static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
        // hold > 0 while a scene or a copy is being put together: Awake/OnEnable wait for the end.
        internal static int hold;
        internal static int buildingPrefab;
        internal static string pendingScene;
        static float fixedTime;

        public static void RegisterScene(string name, Action build)
        {
            scenes[name] = build;
        }

        /// <summary>The prefab is built once, when Resources first asks for it, outside the scene.</summary>
        public static void RegisterPrefab(string resourcesPath, Func<GameObject> build)
        {
            prefabBuilders[resourcesPath] = build;
            prefabs.Remove(resourcesPath);
        }

        /// <summary>handler(url, form fields) answers the request's text.</summary>
        public static void RegisterWebHandler(string host, Func<string, Dictionary<string, string>, string> handler)
        {
            webHandlers[host] = handler;
        }

        public static void LoadScene(string name)
        {
            pendingScene = null;
            SwitchScene(name);
            Compact();
        }

        /// <summary>
        /// One frame: Start, FixedUpdate steps, Update, coroutines, animators, LateUpdate, OnGUI,
        /// end-of-frame coroutines, then destroys and a requested scene load.
        /// </summary>
        public static void Frame()
        {
            Time.Step(frameStep);
            foreach (var m in Behaviours())
                if (!m.destroyed && m.enableCalled && !m.started)
                {
                    m.started = true;
                    if (MonoBehaviour.Call(m, "Start", null, out var result) && result is System.Collections.IEnumerator routine && m.go.activeInHierarchy)
                        m.Run(routine);
                }
            fixedTime += Time.deltaTime;
            float frameDelta = Time.deltaTime;
            while (fixedTime >= Time.fixedDeltaTime)
            {
                fixedTime -= Time.fixedDeltaTime;
                Time.deltaTime = Time.fixedDeltaTime;
                Each("FixedUpdate");
            }
            Time.deltaTime = frameDelta;
            Each("Update");
            Resume(false);
            foreach (var c in components.ToArray())
                if (c is Animator a && a && a._enabled && a.go.activeInHierarchy)
                    a.Advance(Time.deltaTime);
            Each("LateUpdate");
            // OnGUI runs once a frame with a Repaint event only, unlike Unity, which also sends
            // Layout and input events and so calls OnGUI several times a frame.
            Event.current = new Event { type = EventType.Repaint };
            Each("OnGUI");
            Event.current = null;
            Resume(true);
            while (doomed.Count > 0)
            {
                var batch = doomed.ToArray();
                doomed.Clear();
                foreach (var o in batch)
                    DestroyNow(o);
            }
            if (pendingScene != null)
            {
                var name = pendingScene;
                pendingScene = null;
                SwitchScene(name);
            }
            Input.EndFrame();
            Compact();
        }

        public static void Run(float seconds)
        {
            int frames = (int)Math.Ceiling(seconds / frameStep - 0.001f);
            for (int i = 0; i < frames; i++)
                Frame();
        }

        public static void Pause(bool paused)
        {
            Broadcast("OnApplicationPause", paused);
        }

        public static void Quit()
        {
            Broadcast("OnApplicationQuit", null);
        }

        /// <summary>
        /// For tests: destroys every object (DontDestroyOnLoad ones and prefabs too), forgets the
        /// registries and loaded assets, sets the clock back to 0 and reloads PlayerPrefs.
        /// </summary>
        public static void Reset()
        {
            pendingScene = null;
            doomed.Clear();
            foreach (var g in objects.ToArray())
                if (g && g._transform._parent == null)
                    DestroyNow(g);
            objects.Clear();
            components.Clear();
            coroutines.Clear();
            scenes.Clear();
            prefabBuilders.Clear();
            prefabs.Clear();
            webHandlers.Clear();
            Resources.Clear();
            Time.Reset();
            Input.Reset();
            PlayerPrefs.Reload();
            RenderTexture.active = null;
            activeScene = null;
            fixedTime = 0f;
            hold = 0;
            buildingPrefab = 0;
        }

        /// <summary>Live root objects of the scene, DontDestroyOnLoad ones included.</summary>
        public static IEnumerable<GameObject> SceneObjects()
        {
            return objects.Where(g => g && !g.prefab && g._transform._parent == null).ToList();
        }

        internal static GameObject Prefab(string path)
        {
            if (prefabs.TryGetValue(path, out var built) && built)
                return built;
            if (!prefabBuilders.TryGetValue(path, out var build))
                return null;
            buildingPrefab++;
            try
            {
                built = build();
            }
            finally
            {
                buildingPrefab--;
            }
            MarkPrefab(built);
            prefabs[path] = built;
            return built;
        }

        static void MarkPrefab(GameObject g)
        {
            g.prefab = true;
            foreach (var t in g._transform.children)
                MarkPrefab(t.go);
        }

        /// <summary>Every scene object not kept by DontDestroyOnLoad goes, then the scene is built and woken.</summary>
        static void SwitchScene(string name)
        {
            if (!scenes.TryGetValue(name, out var build))
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been registered.");
                return;
            }
            foreach (var g in objects.ToArray())
                if (g && !g.prefab && !g.keep && g._transform._parent == null)
                    DestroyNow(g);
            activeScene = name;
            hold++;
            try
            {
                build();
            }
            finally
            {
                hold--;
            }
            foreach (var g in SceneObjects())
                MonoBehaviour.Activate(g);
        }

        internal static void DestroyNow(Object o)
        {
            if (!o)
                return;
            if (o is GameObject g)
            {
                if (g.activeInHierarchy)
                    MonoBehaviour.Deactivate(g);
                Dispose(g);
                g._transform._parent?.children.Remove(g._transform);
            }
            else if (o is Transform)
                Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
            else if (o is Component c)
            {
                if (c is MonoBehaviour m)
                {
                    m.StopAllCoroutines();
                    m.Sleep();
                    if (m.awoken)
                        MonoBehaviour.Call(m, "OnDestroy", null, out _);
                }
                c.destroyed = true;
                c.go.components.Remove(c);
            }
            else
                o.destroyed = true;
        }

        static void Dispose(GameObject g)
        {
            foreach (var c in g.components.ToArray())
                if (c is MonoBehaviour m && !m.destroyed)
                {
                    m.StopAllCoroutines();
                    if (m.awoken)
                        MonoBehaviour.Call(m, "OnDestroy", null, out _);
                }
            foreach (var t in g._transform.children.ToArray())
                Dispose(t.go);
            foreach (var c in g.components)
                c.destroyed = true;
            g.destroyed = true;
        }

        static List<MonoBehaviour> Behaviours()
        {
            var list = new List<MonoBehaviour>();
            foreach (var c in components)
                if (c is MonoBehaviour m)
                    list.Add(m);
            return list;
        }

        /// <summary>Calls the method on every started, enabled script of an active object.</summary>
        static void Each(string method)
        {
            foreach (var m in Behaviours())
                if (!m.destroyed && m.enableCalled && m.started)
                    MonoBehaviour.Call(m, method, null, out _);
        }

        static void Broadcast(string method, object arg)
        {
            foreach (var m in Behaviours())
                if (!m.destroyed && m.awoken && m.go.activeInHierarchy)
                    MonoBehaviour.Call(m, method, arg, out _);
        }

        static void Resume(bool endOfFrame)
        {
            foreach (var co in coroutines.ToArray())
                if (!co.done && co.atEndOfFrame == endOfFrame && co.Ready)
                    co.Step();
        }

        static void Compact()
        {
            objects.RemoveAll(g => g.destroyed);
            components.RemoveAll(c => c.destroyed);
            coroutines.RemoveAll(c => c.done);
        }
    }
}
