/*
 * Appends timestamped log messages to PlayerProfile string properties, one property per category,
 * and then pushes a profile update. Each stored value is a chain of quoted entries joined by "}{",
 * newest first. Older entries are kept only while the chain stays short.
 */
using Selrolor.Playlive.Services;
using System;
using TdF.Player;
using UnityEngine;

namespace Selrolor.TdF
{
    public class LoggingService : ILoggingService
    {
        private string[] splitSeparator;

        public LoggingService()
        {
            // The separator sits between the closing quote of one entry and the opening quote of
            // the next.
            splitSeparator = new string[1];
            splitSeparator[0] = "}{";
        }

        public void Log(LoggingCategory category, LoggingPiority priority, string message, System.Exception ex = null)
        {
            // A message "x" with an exception message "y" is stored as "<server time> - x -
            // Exception: - y".
            SaveInPlayerProfile(GetTypeKey(category), priority, ServerTime.Now.ToString() + " - " + message + ((ex != null && ex.Message != null) ? " - Exception: - " + ex.Message : string.Empty));
        }

        private string GetTypeKey(LoggingCategory category)
        {
            switch (category)
            {
                case LoggingCategory.NONE:
                    return "Z_Log_None";
                case LoggingCategory.OTHER:
                    return "Z_Log_Other";
                case LoggingCategory.SERVER:
                    return "Z_Log_Server";
                case LoggingCategory.GAMEPLAY:
                    return "Z_Log_Gameplay";
                case LoggingCategory.IAP:
                    return "Z_Log_IAP";
                default:
                    // Categories not listed above share this fallback key.
                    return "Z_Log_NotDefined";
            }
        }

        private void SaveInPlayerProfile(string type, LoggingPiority priority, string message)
        {
            string newValue = "\"" + message + "\"";
            string previousValue = PlayerProfile.Instance.GetPropertyAsString(type);

            if (previousValue != null)
            {
                // Splitting on "}{" turns the stored chain back into its separate entries and
                // drops empty pieces.
                string[] errorsArray = previousValue.Split(splitSeparator, System.StringSplitOptions.RemoveEmptyEntries);

                for (int i = 0; i < errorsArray.Length; i++)
                {
                    // The length is checked before each append, so the chain can pass 4000 by up
                    // to one entry; older entries beyond that point are dropped.
                    if (newValue.Length > 4000)
                    {
                        break;
                    }
                    else
                    {
                        newValue = newValue + splitSeparator[0] + errorsArray[i];
                    }
                }
            }

            // A value over 6000, which a single very long message can cause, is reported to
            // analytics and not stored, so the previous log stays unchanged.
            if (newValue.Length > 6000)
            {
                GameAnalyticsSDK.GameAnalytics.NewErrorEvent(GameAnalyticsSDK.GAErrorSeverity.Info, "LoggingService::SaveInPlayerProfile - new value over 6000 for type: " + type + " - new message: " + message);
            }
            else
            {
                PlayerProfile.Instance.SetProperty(type, newValue);
                // ERROR entries pass a no-op callback and null to UpdateProfile; other priorities
                // call it with null alone.
                if (priority == LoggingPiority.ERROR)
                {
                    PlayerProfile.Instance.UpdateProfile(() => { }, null);
                }
                else
                {
                    PlayerProfile.Instance.UpdateProfile(null);
                }
            }
        }
    }
}
