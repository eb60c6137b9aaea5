// Stand-in for GameAnalyticsSDK.GameAnalytics: the events are accepted and go nowhere (no analytics service here).
// The SDK's enums (GAErrorSeverity, GAProgressionStatus, GAResourceFlowType) are the project's own, in
// src/GameAnalyticsSDK, which this library can't see: they are taken as System.Enum.
using System;

namespace GameAnalyticsSDK
{
    public static class GameAnalytics
    {
        public static void NewDesignEvent(string eventName) { }
        public static void NewDesignEvent(string eventName, float eventValue) { }
        public static void NewErrorEvent(Enum severity, string message) { }
        public static void NewProgressionEvent(Enum progressionStatus, string progression01, int score) { }
        public static void NewResourceEvent(Enum flowType, string currency, float amount, string itemType, string itemId) { }
        public static void NewBusinessEventGooglePlay(string currency, int amount, string itemType, string itemId, string cartType, string receipt, string signature) { }
        public static void SetCustomDimension01(string customDimension) { }
    }
}
