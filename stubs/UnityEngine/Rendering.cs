// Stand-in for the Unity engine: cameras, renderers, colliders, audio source and immediate GUI.
// Nothing is drawn, collided or played: these components hold the values the scripts set and read.
using UnityEngine.Audio;

namespace UnityEngine
{
    /// <summary>
    /// An orthographic camera over the screen (or its target texture): the view is
    /// 2 * orthographicSize high, centred on the camera.
    /// </summary>
    public class Camera : Behaviour
    {
        public float orthographicSize = 5f;
        public RenderTexture targetTexture;

        /// <summary>The enabled camera of an active object tagged "MainCamera".</summary>
        public static Camera main
        {
            get
            {
                foreach (var c in Host.components)
                    if (c is Camera cam && cam && cam._enabled && cam.CompareTag("MainCamera") && cam.go.activeInHierarchy)
                        return cam;
                return null;
            }
        }

        /// <summary>There is no renderer, so rendering leaves the target as it is.</summary>
        public void Render()
        {
        }

        float PixelWidth
        {
            get { return targetTexture != null ? targetTexture.width : Screen.width; }
        }

        float PixelHeight
        {
            get { return targetTexture != null ? targetTexture.height : Screen.height; }
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            var local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float h = orthographicSize, w = h * PixelWidth / PixelHeight;
            return new Vector3(0.5f + local.x / (2f * w), 0.5f + local.y / (2f * h), local.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var v = WorldToViewportPoint(position);
            return new Vector3(v.x * PixelWidth, v.y * PixelHeight, v.z);
        }
    }

    public class Canvas : Behaviour
    {
    }

    /// <summary>
    /// Its bounds are its local box (localBounds: one unit square, or the picture's box that the
    /// host sets) carried into world space by the transform.
    /// </summary>
    public class Renderer : Component
    {
        public int sortingOrder;
        public int sortingLayerID;
        public Bounds localBounds = new Bounds(Vector3.zero, new Vector3(1f, 1f, 0f));

        public Bounds bounds
        {
            get { return WorldBox(transform, localBounds); }
        }

        /// <summary>The world-space box around the local box's eight corners.</summary>
        internal static Bounds WorldBox(Transform t, Bounds local)
        {
            Vector3 lo = local.min, hi = local.max, min = default(Vector3), max = default(Vector3);
            for (int i = 0; i < 8; i++)
            {
                var p = t.TransformPoint(new Vector3((i & 1) == 0 ? lo.x : hi.x, (i & 2) == 0 ? lo.y : hi.y, (i & 4) == 0 ? lo.z : hi.z));
                min = i == 0 ? p : new Vector3(System.Math.Min(min.x, p.x), System.Math.Min(min.y, p.y), System.Math.Min(min.z, p.z));
                max = i == 0 ? p : new Vector3(System.Math.Max(max.x, p.x), System.Math.Max(max.y, p.y), System.Math.Max(max.z, p.z));
            }
            return new Bounds((min + max) * 0.5f, max - min);
        }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
        public bool flipX;
        public bool flipY;
    }

    /// <summary>Added to an object with a renderer, it fits the renderer's local box, as in Unity.</summary>
    public class BoxCollider : Component
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        internal void Fit(Renderer renderer)
        {
            if (renderer == null)
                return;
            center = renderer.localBounds.center;
            size = renderer.localBounds.size;
        }

        public Bounds bounds
        {
            get { return Renderer.WorldBox(transform, new Bounds(center, size)); }
        }
    }

    public class Collider2D : Behaviour
    {
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;
    }

    public class AudioSource : Behaviour
    {
        public AudioMixerGroup outputAudioMixerGroup;

        /// <summary>There is no audio output: the clip is not heard.</summary>
        public void PlayOneShot(AudioClip clip, float volumeScale = 1f)
        {
        }
    }

    /// <summary>Immediate-mode GUI: nothing is drawn, the matrix is kept.</summary>
    public static class GUI
    {
        public static Matrix4x4 matrix = Matrix4x4.identity;

        public static void Label(Rect position, string text)
        {
        }
    }

    public static class GUIUtility
    {
        /// <summary>GUI space is screen space under the identity GUI matrix that the scripts set.</summary>
        public static Vector2 ScreenToGUIPoint(Vector2 screenPoint)
        {
            return screenPoint;
        }
    }

    public enum EventType
    {
        Repaint = 7
    }

    /// <summary>The GUI event being handled; the engine calls OnGUI once a frame for Repaint.</summary>
    public class Event
    {
        public static Event current { get; internal set; }
        public EventType type { get; internal set; }
    }
}
