// Stand-in for the Unity Ads SDK (UnityEngine.Advertisements): always initialized and ready; Show
// reports the ad as watched to the end.
using System;

namespace UnityEngine.Advertisements
{
    public enum ShowResult
    {
        Finished
    }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback { get; set; }
    }

    public static class Advertisement
    {
        public static bool isInitialized
        {
            get { return true; }
        }

        public static bool IsReady()
        {
            return true;
        }

        public static void Show(ShowOptions showOptions)
        {
            Debug.Log("Ad shown");
            if (showOptions != null && showOptions.resultCallback != null)
                showOptions.resultCallback(ShowResult.Finished);
        }
    }
}
