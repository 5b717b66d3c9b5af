// Stand-in for the Unity engine: scene loading.
namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        /// <summary>At the end of the frame the scene objects go (DontDestroyOnLoad ones stay) and the host builds the scene.</summary>
        public static void LoadScene(string sceneName)
        {
            Host.pendingScene = sceneName;
        }
    }
}
