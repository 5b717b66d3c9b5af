// Stand-in for the Unity engine: Debug log and script attributes.
using System;

namespace UnityEngine
{
    /// <summary>Writes the log to stderr.</summary>
    public static class Debug
    {
        public static void Log(object message)
        {
            Console.Error.WriteLine(message ?? "Null");
        }

        public static void LogWarning(object message)
        {
            Console.Error.WriteLine("Warning: " + (message ?? "Null"));
        }

        public static void LogError(object message)
        {
            Console.Error.WriteLine("Error: " + (message ?? "Null"));
        }

        internal static void Exception(Exception e)
        {
            Console.Error.WriteLine("Exception: " + e);
        }

        /// <summary>Draws a line in the editor's scene view; there is none.</summary>
        public static void DrawRay(Vector3 start, Vector3 dir, Color color)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    /// <summary>AddComponent adds the required components first.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        internal readonly Type[] types;

        /// <summary>
        /// Only the three-type form is given here, while Unity's attribute also has constructors
        /// taking one or two types.
        /// </summary>
        public RequireComponent(Type requiredComponent, Type requiredComponent2, Type requiredComponent3)
        {
            types = new[] { requiredComponent, requiredComponent2, requiredComponent3 };
        }
    }

    public sealed class AddComponentMenu : Attribute
    {
        /// <summary>
        /// The menu path is dropped, since there is no editor menu to place the component in.
        /// </summary>
        public AddComponentMenu(string menuName)
        {
        }
    }

    public sealed class ExecuteInEditMode : Attribute
    {
    }

    public sealed class CreateAssetMenuAttribute : Attribute
    {
    }
}

namespace UnityEngine.Serialization
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class FormerlySerializedAsAttribute : Attribute
    {
        public FormerlySerializedAsAttribute(string oldName)
        {
        }
    }
}
