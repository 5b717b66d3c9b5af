// Stand-in for the GameAnalytics SDK (GameAnalyticsSDK): each event is written to the log.
using UnityEngine;

namespace GameAnalyticsSDK
{
    public enum GAErrorSeverity
    {
        Error,
        Critical
    }

    public enum GAResourceFlowType
    {
        Source,
        Sink
    }

    public static class GameAnalytics
    {
        public static void NewErrorEvent(GAErrorSeverity severity, string message)
        {
            Log("error " + severity + ": " + message);
        }

        public static void NewDesignEvent(string eventName)
        {
            Log("design " + eventName);
        }

        public static void NewDesignEvent(string eventName, float eventValue)
        {
            Log("design " + eventName + " = " + eventValue);
        }

        public static void NewResourceEvent(GAResourceFlowType flowType, string currency, float amount, string itemType, string itemId)
        {
            Log("resource " + flowType + " " + amount + " " + currency + " " + itemType + "/" + itemId);
        }

        /// <summary>
        /// Nothing is sent or validated here, unlike the real SDK; the signature is not even
        /// logged.
        /// </summary>
        public static void NewBusinessEventGooglePlay(string currency, int amount, string itemType, string itemId, string cartType, string receipt, string signature)
        {
            Log("business " + amount + " " + currency + " " + itemType + "/" + itemId + " cart " + cartType + " receipt " + receipt);
        }

        static void Log(string text)
        {
            UnityEngine.Debug.Log("GameAnalytics: " + text);
        }
    }
}
