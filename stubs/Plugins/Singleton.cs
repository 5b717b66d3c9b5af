// Stand-in for the Android native plugin's singleton base (SA.Common.Pattern.Singleton<T>): the
// first use of Instance creates the component on its own object, kept across scene loads.
using System;
using System.Collections;
using UnityEngine;

namespace SA.Common.Pattern
{
    public abstract class Singleton<T> : MonoBehaviour where T : MonoBehaviour
    {
        static T instance;

        public static T Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new GameObject(typeof(T).Name).AddComponent<T>();
                    DontDestroyOnLoad(instance.gameObject);
                }
                return instance;
            }
        }

        /// <summary>
        /// Whether the service object is alive, without creating it.
        /// </summary>
        protected static bool Exists
        {
            get { return instance != null; }
        }

        /// <summary>
        /// Runs an answer on the next frame, as the services answer after the call returns.
        /// </summary>
        protected void Later(Action answer)
        {
            StartCoroutine(RunLater(answer));
        }

        static IEnumerator RunLater(Action answer)
        {
            yield return null;
            answer();
        }
    }
}

namespace SA.Android.GMS.Auth
{
    /// <summary>
    /// The one local account that the sign-in stand-in signs in.
    /// </summary>
    internal static class LocalAccount
    {
        internal static string Name
        {
            get { return Environment.UserName; }
        }
    }
}
