// Stand-in for the Unity engine: the device (Time, Input, Screen, Application).
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    /// <summary>The clock advances by the host's fixed step each frame.</summary>
    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; internal set; }
        public static float realtimeSinceStartup { get; private set; }
        public static int frameCount { get; private set; }
        internal const float fixedDeltaTime = 0.02f;

        internal static void Step(float step)
        {
            frameCount++;
            deltaTime = step;
            time += step;
            realtimeSinceStartup += step;
        }

        internal static void Reset()
        {
            time = deltaTime = realtimeSinceStartup = 0f;
            frameCount = 0;
        }
    }

    public enum KeyCode
    {
        None = 0,
        F8 = 289,
        F10 = 291
    }

    /// <summary>
    /// Mouse (button 0) and keys as the host sets them; a press or release shows as Down/Up during
    /// the next frame only.
    /// </summary>
    public static class Input
    {
        static Vector3 mouse;
        static bool held, down, up;
        static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();

        public static Vector3 mousePosition
        {
            get { return mouse; }
        }

        public static bool GetMouseButton(int button)
        {
            return button == 0 && held;
        }

        public static bool GetMouseButtonDown(int button)
        {
            return button == 0 && down;
        }

        public static bool GetMouseButtonUp(int button)
        {
            return button == 0 && up;
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return keysDown.Contains(key);
        }

        /// <summary>Host side: moves the mouse (screen pixels) and presses or releases button 0.</summary>
        public static void SetMouse(Vector3 position, bool pressed)
        {
            mouse = position;
            if (pressed && !held)
                down = true;
            if (!pressed && held)
                up = true;
            held = pressed;
        }

        /// <summary>Host side: presses or releases a key.</summary>
        public static void SetKey(KeyCode key, bool pressed)
        {
            if (pressed && keys.Add(key))
                keysDown.Add(key);
            if (!pressed)
                keys.Remove(key);
        }

        internal static void EndFrame()
        {
            down = up = false;
            keysDown.Clear();
        }

        internal static void Reset()
        {
            EndFrame();
            held = false;
            mouse = new Vector3(0f, 0f, 0f);
            keys.Clear();
        }
    }

    /// <summary>A portrait phone screen.</summary>
    public static class Screen
    {
        public static int width
        {
            get { return 1080; }
        }

        public static int height
        {
            get { return 1920; }
        }
    }

    public enum RuntimePlatform
    {
        WindowsEditor = 7,
        Android = 11
    }

    /// <summary>An Android device; its data folder comes from MATCH3_DATA or defaults to ~/.match3.</summary>
    public static class Application
    {
        public static bool isEditor
        {
            get { return false; }
        }

        public static RuntimePlatform platform
        {
            get { return RuntimePlatform.Android; }
        }

        public static string persistentDataPath
        {
            get
            {
                var path = Environment.GetEnvironmentVariable("MATCH3_DATA");
                if (string.IsNullOrEmpty(path))
                    path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".match3");
                Directory.CreateDirectory(path);
                return path;
            }
        }
    }
}
