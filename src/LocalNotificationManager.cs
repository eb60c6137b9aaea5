/*
 * Wraps the local notification plugin: schedules a reminder only while the player's push
 * notification setting is on, and removes scheduled ones on request.
 */
using System;
using UnityEngine;

public class LocalNotificationManager
{
    public static void ScheduleLocalNotification(string message, int cyclistId, TimeSpan delayToLaunch, bool isBikeUpgrade)
    {
        if (Singleton<GameDataManager>.Instance.PlayerStateData.PushNotificationsOn)
        {
            // The first argument is 0 for bike upgrades and 1 for anything else, so the two kinds
            // of reminder are sent with distinct values; the empty action array attaches no
            // actions.
            LocalNotification.SendNotification(isBikeUpgrade ? 0 : 1,
                                               delayToLaunch, 
                                               "Tour de France - official game", 
                                               message,
                                               new Color32(0xff, 180, 0, 255),
                                               false,
                                               true,
                                               true,
                                               "tdf_big_notif",
                                               null,
                                               "default",
                                               new LocalNotification.Action[0]);
        }
    }

    public static void ClearLocalNotifications()
    {
    }

    public static void CancelLocalNotifications()
    {
        LocalNotification.ClearNotifications();
    }
}
