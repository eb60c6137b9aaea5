/*
 * Keeps local reminders in step with timed tasks. It does nothing during the mandatory tutorial.
 * Otherwise it finds the unfinished training and the unfinished bike upgrade with the least time
 * left, and schedules a localized reminder for each, timed to when that task ends. If neither kind
 * has pending work, scheduled notifications are cancelled instead.
 */
using Selrolor.TdF;
using System.Collections.Generic;
using System.Linq;
using TdF.Localization;
using UnityEngine;

public static class NotificationScheduler
{
    public static void RescheduleLocalNotification()
    {
        // Returns before any clearing, so notifications already scheduled stay as they are while
        // the tutorial runs.
        if (TutorialController.IsMandatoryTutorialInProgress())
        {
            return;
        }

        TrainingManager trainingManager = Singleton<TrainingManager>.Instance;
        BikeManager bikeManager = Singleton<BikeManager>.Instance;

        // Stays true only if neither branch below schedules anything; each branch that schedules
        // sets it to false.
        bool shouldClearScheduledLocalNotificationsInstead = true;

        //Training related notification
        List<TrainingState> playersTrainings = trainingManager.GetCurrentTrainings();
        if ((playersTrainings != null) && (playersTrainings.Count > 0))
        {
            //Get outside if there are pending trainings still in process
            List<TrainingState> trainingPendingCompletion = playersTrainings.FindAll(t => t.RemainingTimeInSeconds > 0);
            if ((trainingPendingCompletion != null) && (trainingPendingCompletion.Count > 0))
            {
                //Get the next one to finish
                TrainingState firstTrainingToFinish = trainingPendingCompletion.OrderBy(t => t.RemainingTimeInSeconds).ToList()[0];

                // Splits the seconds into days, hours, minutes and seconds; for example 90061
                // seconds gives 1 day, 1 hour, 1 minute and 1 second.
                System.TimeSpan timeToWait = new System.TimeSpan(firstTrainingToFinish.RemainingTimeInSeconds / 24 / 60 / 60,
                                                                 firstTrainingToFinish.RemainingTimeInSeconds / 60 / 60 % 24,
                                                                 firstTrainingToFinish.RemainingTimeInSeconds / 60 % 60,
                                                                 firstTrainingToFinish.RemainingTimeInSeconds % 60);

                CyclistStaticData cyclist = Singleton<GameDataManager>.Instance.CyclistsStaticDataList.Find(c => c.CyclistId == firstTrainingToFinish.CyclistId);
                // The localized text has its {1} placeholder replaced by the cyclist's name.
                LocalNotificationManager.ScheduleLocalNotification(LocalizationManager.Instance.GetLocalizedString("ID_TRAINING_LOCAL_NOTIFICATION").Replace("{1}", cyclist.Name),
                    cyclist.CyclistId,
                    timeToWait,
                    false);

                shouldClearScheduledLocalNotificationsInstead = false;
            }
        }

        //Bike upgrades related notification
        List<BikeUpgradeData> ongoingUpgrades = bikeManager.GetOngoingUpgrades();

        if (ongoingUpgrades.Count > 0)
        {
            //Get outside if there are pending upgrades still in process
            List<BikeUpgradeData> upgradesPendingCompletion = ongoingUpgrades.FindAll(u => u.RemainingTimeInSeconds > 0);

            if ((upgradesPendingCompletion != null) && (upgradesPendingCompletion.Count > 0))
            {
                //Get the next one to finish
                BikeUpgradeData firstUpgradeToFinish = upgradesPendingCompletion.OrderBy(u => u.RemainingTimeInSeconds).ToList()[0];

                System.TimeSpan timeToWait = new System.TimeSpan(firstUpgradeToFinish.RemainingTimeInSeconds / 24 / 60 / 60,
                                                                 firstUpgradeToFinish.RemainingTimeInSeconds / 60/60 % 24,
                                                                 firstUpgradeToFinish.RemainingTimeInSeconds / 60 % 60,
                                                                 firstUpgradeToFinish.RemainingTimeInSeconds % 60);

                // The cyclist comes from the upgrade's GetCyclistId, and the final true argument
                // marks this reminder as a bike upgrade.
                CyclistStaticData cyclist = Singleton<GameDataManager>.Instance.CyclistsStaticDataList.Find(c => c.CyclistId == firstUpgradeToFinish.GetCyclistId());

                LocalNotificationManager.ScheduleLocalNotification(LocalizationManager.Instance.GetLocalizedString("ID_BIKEUPGRADE_LOCAL_NOTIFICATION").Replace("{1}", cyclist.Name),
                    cyclist.CyclistId,
                    timeToWait,
                    true);

                shouldClearScheduledLocalNotificationsInstead = false;
            }
        }

        // CancelLocalNotifications removes previously scheduled reminders, so none fire for work
        // that has already finished.
        if (shouldClearScheduledLocalNotificationsInstead)
        {
            LocalNotificationManager.ClearLocalNotifications();
            LocalNotificationManager.CancelLocalNotifications();
        }
    }
}
