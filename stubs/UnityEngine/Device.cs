// Stand-in for the Unity engine: the device (Time, Input, Screen, Application).
using System;
using System.IO;

namespace UnityEngine
{
    /// <summary>The clock advances by the host's fixed step each frame; time is never scaled.</summary>
    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; internal set; }
        public static int frameCount { get; private set; }
        internal const float fixedDeltaTime = 0.02f;

        public static float realtimeSinceStartup
        {
            get { return time; }
        }

        internal static void Step(float step)
        {
            frameCount++;
            deltaTime = step;
            time += step;
        }

        internal static void Reset()
        {
            time = deltaTime = 0f;
            frameCount = 0;
        }
    }

    public enum KeyCode
    {
        F8 = 289,
        F10 = 291
    }

    /// <summary>
    /// The mouse (button 0) and a key as the host sets them; a press or release shows as Down/Up
    /// during the next frame only.
    /// </summary>
    public static class Input
    {
        static Vector3 mouse;
        static bool held, down, up;
        static KeyCode? keyDown;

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
            return keyDown == key;
        }

        /// <summary>Host side: presses the key for the next frame.</summary>
        public static void SetKey(KeyCode key)
        {
            keyDown = key;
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

        internal static void EndFrame()
        {
            down = up = false;
            keyDown = null;
        }

        internal static void Reset()
        {
            EndFrame();
            held = false;
            mouse = new Vector3(0f, 0f, 0f);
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
