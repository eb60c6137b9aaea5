/*
 * Holds tutorial progress in static flags, one per in-game and out-game part, which other screens
 * read through IsMandatoryTutorialInProgress. UpdateTutorial is the entry point for a global step:
 * it requests reward settings once, clears everything when tutorials are disabled, and otherwise
 * activates every scenario in ListTutorial that matches the step. A finished scenario calls
 * Remove. After the first two out-game parts, Remove saves the next step, swaps flags and loads
 * the gameplay scene; after the third it records that the tutorial is complete.
 * SendTutorialAnalytics maps part and step pairs to design-event names.
 */
using GameAnalyticsSDK;
using Selrolor.Playlive;
using Selrolor.Playlive.Entities;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TdF.Player;
using UnityEngine;
using Selrolor.CrossPromo.CrossPromoInternal;

public class TutorialController : MonoBehaviour
{
    /// <summary>
    /// Scenarios are matched against the incoming step by their tutorialStep field in
    /// UpdateTutorial.
    /// </summary>
    public List<AbstractOutgameTutorialScenario> ListTutorial;

    public TutorialResultsPopup TutorialResultsPopup;

    /// <summary>
    /// Stays null until the settings request succeeds, and is then filled and sorted by Label.
    /// </summary>
    public List<Setting> tutorialRewards;

    #region TUTORIAL DEFINITIONS

    /// <summary>
    /// Static, so these flags outlive scene loads and are shared by every instance; WelcomeScreen
    /// reads INGAME_TUTORIAL_I directly.
    /// </summary>
    public static bool INGAME_TUTORIAL_I = false;
    public static bool INGAME_TUTORIAL_II = false;
    public static bool INGAME_TUTORIAL_III = false;
    public static bool INGAME_TUTORIAL_IV = false;
    public static bool INGAME_TUTORIAL_V = false;

    public static bool OUTGAME_TUTORIAL_I = false;
    public static bool OUTGAME_TUTORIAL_II = false;
    public static bool OUTGAME_TUTORIAL_III = false;
    public static bool OUTGAME_TUTORIAL_IV = false;
    public static bool OUTGAME_TUTORIAL_V = false;
    public static bool OUTGAME_TUTORIAL_VI = false;

    #endregion

    /// <summary>
    /// When false, UpdateTutorial clears every flag and deactivates all scenarios instead of
    /// activating one.
    /// </summary>
    public bool EnabledTutorial;

    private AbstractOutgameTutorialScenario currentTutorialScenario;

    private AbstractModalController _OpaqueWaitingModal;

    /// <summary>
    /// Looks up the modal on first use and caches it. It returns null while ModalManager has no
    /// instance and tries again on later reads.
    /// </summary>
    private AbstractModalController OpaqueWaitingModal
    {
        get
        {
            if (_OpaqueWaitingModal == null && ModalManager.Instance != null)
            {
                _OpaqueWaitingModal = ModalManager.Instance.GetModal<AbstractModalController>("OpaqueWaitingModal");
            }
            return _OpaqueWaitingModal;
        }
    }

    /// <summary>
    /// Besides clearing all eleven flags, this hides the results popup and deactivates every
    /// scenario in ListTutorial.
    /// </summary>
    public void DisableAll()
    {
        INGAME_TUTORIAL_V = INGAME_TUTORIAL_IV = INGAME_TUTORIAL_III = INGAME_TUTORIAL_II = INGAME_TUTORIAL_I = false;
        OUTGAME_TUTORIAL_VI = OUTGAME_TUTORIAL_V = OUTGAME_TUTORIAL_IV = OUTGAME_TUTORIAL_III = OUTGAME_TUTORIAL_II = OUTGAME_TUTORIAL_I = false;

        TutorialResultsPopup.gameObject.SetActive(false);


        foreach (var tuto in ListTutorial)
        {
            tuto.DeactiveTutorial();
        }
    }

    /// <summary>
    /// True when any of the eleven flags is set; the modals use this to block user closes and skip
    /// UI refreshes.
    /// </summary>
    public static bool IsMandatoryTutorialInProgress()
    {
        return
            INGAME_TUTORIAL_I || INGAME_TUTORIAL_II || INGAME_TUTORIAL_III || INGAME_TUTORIAL_IV || INGAME_TUTORIAL_V ||
            OUTGAME_TUTORIAL_I || OUTGAME_TUTORIAL_II || OUTGAME_TUTORIAL_III || OUTGAME_TUTORIAL_IV || OUTGAME_TUTORIAL_V || OUTGAME_TUTORIAL_VI;
    }

    public bool UpdateTutorial(GlobalTutorialStep tutorialStep)
    {
        // Settings are requested only while tutorialRewards is null, and nothing below waits for
        // the reply. If the reply is null the field stays null, so the next call asks again.
        if (tutorialRewards == null)
        {
            PlayliveManager.Instance.GetTutorialRewardsSettings(delegate (IList<Setting> settings)
            {
                if (settings != null)
                {
                    tutorialRewards = new List<Setting>();
                    for (int i = 0; i < settings.Count; i++)
                    {
                        tutorialRewards.Add(settings[i]);
                    }

                    // The received settings are copied and then ordered by Label.
                    tutorialRewards = tutorialRewards.OrderBy(r => r.Label).ToList();
                }
            }, null);
        }
        // The flags cleared here are cleared again by DisableAll, which also hides the popup and
        // deactivates the scenarios.
        if (!EnabledTutorial)
        {
            INGAME_TUTORIAL_I = false;
            INGAME_TUTORIAL_II = false;
            INGAME_TUTORIAL_III = false;
            INGAME_TUTORIAL_IV = false;
            INGAME_TUTORIAL_V = false;
            OUTGAME_TUTORIAL_I = false;
            OUTGAME_TUTORIAL_II = false;
            OUTGAME_TUTORIAL_III = false;
            OUTGAME_TUTORIAL_IV = false;
            OUTGAME_TUTORIAL_V = false;
            OUTGAME_TUTORIAL_VI = false;
            DisableAll();
            return false;
        }
        bool outgameTutorial = false;
        // Every matching scenario is passed to Active, not only the first, and the result is true
        // if at least one matched.
        for (int i = 0; i < ListTutorial.Count; i++)
        {
            if (tutorialStep == ListTutorial[i].tutorialStep)
            {
                outgameTutorial = true;
                Active(ListTutorial[i]);
            }
        }
        return outgameTutorial;
    }

    public void ShowResultScreenIfNeeded(int tutorialStep)
    {
        // The results popup is set up only for steps 2, 5, 8, 12 and 16; any other step hides it.
        if (tutorialStep == 2 ||
            tutorialStep == 5 ||
            tutorialStep == 8 ||
            tutorialStep == 12 ||
            tutorialStep == 16)
        {
            TutorialResultsPopup.Setup(tutorialStep);
            return;
        }
        TutorialResultsPopup.gameObject.SetActive(false);
    }

    internal void Active(AbstractOutgameTutorialScenario scenarioController)
    {
        // Passing the current scenario again does nothing, so repeated calls with the same step do
        // not restart it. A new scenario is activated and then advanced once with Next.
        if (currentTutorialScenario != scenarioController)
        {
            currentTutorialScenario = scenarioController;
            scenarioController.ActiveTutorial();
            scenarioController.Next();
        }

    }

    internal void Remove(AbstractOutgameTutorialScenario scenarioController)
    {
        // Only the three out-game steps below are handled; any other step does nothing. Each
        // stores the numeric step value plus one through SetTutorialStep. The first two cases also
        // swap the finished out-game flag for the next in-game flag, show the opaque waiting modal
        // and load the "Gameplay" scene.
        switch (scenarioController.tutorialStep)
        {
            case GlobalTutorialStep.OUTGAME_I:
                PlayerProfile.Instance.SetTutorialStep(((int)scenarioController.tutorialStep) + 1, true);
                OUTGAME_TUTORIAL_I = false;
                INGAME_TUTORIAL_II = true;
                GameAnalytics.NewDesignEvent("Tutorial:BeforeIngame_2");
                OpaqueWaitingModal.Open();
                SceneRedirector.LoadScene("Gameplay", "gameplay-scene");
                break;
            case GlobalTutorialStep.OUTGAME_II:
                PlayerProfile.Instance.SetTutorialStep(((int)scenarioController.tutorialStep) + 1, true);
                OUTGAME_TUTORIAL_II = false;
                INGAME_TUTORIAL_III = true;
                GameAnalytics.NewDesignEvent("Tutorial:BeforeIngame_3");
                OpaqueWaitingModal.Open();
                SceneRedirector.LoadScene("Gameplay", "gameplay-scene");
                break;
            case GlobalTutorialStep.OUTGAME_III:
                PlayerProfile.Instance.SetTutorialStep(((int)scenarioController.tutorialStep) + 1, true);
                OUTGAME_TUTORIAL_III = false;
                // Deactivates the scenario last passed to Active rather than the argument.
                currentTutorialScenario.DeactiveTutorial();

                PlayerProfile.Instance.SetTutorialFinishTicks();

                FacebookManager.Instance.LogCompletedTutorialEvent();
                FacebookManager.Instance.LogFacebookEvent("TutorialComplete");

                GameAnalytics.NewDesignEvent("Tutorial:Complete");

                SocialManager.Instance.Auth(false);

                // Promotions tied to the end of the tutorial are checked two seconds later.
                Coroutiner.CallMethodWithDelay(() =>
                {
                    GameDataManager.Instance.PlayerStateData.CheckForPromotions(null, PromotionWhenToStart.ON_TUTORIAL_END);
                }, 2f);

                break;
        }
    }

    /// <summary>
    /// Sends new analytics events to GameAnalytics
    /// </summary>
    /// <param name="outgameTutorial">true - outgame tutorial events; false - ingame tutorial events</param>
    /// <param name="part">1, 2, 3 - tutorial parts</param>
    /// <param name="step">integer number - pass -1 for results screen</param>
    public static void SendTutorialAnalytics(bool outgameTutorial, int part, int step)
    {
        // Builds the event prefix: an out-game part 2 gives "Tuto:OT2:", so step 3 is sent as
        // "Tuto:OT2:desert_tour".
        string eventName = "Tuto:" + (outgameTutorial ? "O" : "I") + "T" + part + ":";

        // Stays null for any part and step pair not listed below, and then no event is sent.
        string eventFullName = null;

        if (!outgameTutorial && part == 1)
        {
            if (step == 6) { eventFullName = "escape_tap_r1"; }
            if (step == 9) { eventFullName = "sprint_tap_r1"; }
        }

        if (outgameTutorial && part == 1)
        {
            if (step == -1) { eventFullName = "result_screen_r1"; }
            if (step == 0) { eventFullName = "result_continue_r1"; }
            if (step == 2) { eventFullName = "congrats_screen_tap1"; }
            if (step == 3) { eventFullName = "congrats_screen_tap2"; }
            if (step == 4) { eventFullName = "stage_screen_continue"; }
        }

        if (!outgameTutorial && part == 2)
        {
            if (step == 2) { eventFullName = "mountain_text1"; }
            if (step == 3) { eventFullName = "mountain_text2"; }
            if (step == 4) { eventFullName = "mountain_text3"; }
            if (step == 7) { eventFullName = "catch_escape_tap_r2"; }
            if (step == 10) { eventFullName = "escape_tap_r2"; }
            if (step == 13) { eventFullName = "await_tap_r2"; }
            if (step == 15) { eventFullName = "sprint_tap_r2"; }
        }

        if (outgameTutorial && part == 2)
        {
            if (step == -1) { eventFullName = "result_screen_r2"; }
            if (step == 0) { eventFullName = "result_continue_r2"; }
            if (step == 2) { eventFullName = "my_career"; }
            if (step == 3) { eventFullName = "desert_tour"; }
            if (step == 4) { eventFullName = "stage_screen2_continue"; }
            if (step == 5) { eventFullName = "recommended_popup"; }
            if (step == 6) { eventFullName = "store_tap"; }
            if (step == 7) { eventFullName = "free_pack"; }
            if (step == 8) { eventFullName = "free_pack_open"; }
            // Besides -1, the negative values -10 and -11 are also mapped to events in the
            // out-game parts.
            if (step == -10) { eventFullName = "tap_to_reveal_cards"; }
            if (step == 9) { eventFullName = "claim_chest"; }
            if (step == 10) { eventFullName = "select_rider"; }
            if (step == 11) { eventFullName = "assign_rider"; }
            if (step == 12) { eventFullName = "replace_rider_ok_popup"; }
            if (step == 13) { eventFullName = "replaced_screen_close_tap"; }
            if (step == 14) { eventFullName = "lets_ride"; }
        }

        if (!outgameTutorial && part == 3)
        {
            if (step == 2) { eventFullName = "sprint_text1"; }
            if (step == 3) { eventFullName = "sprint_text2"; }
            if (step == 4) { eventFullName = "sprint_text3"; }
            if (step == 5) { eventFullName = "sprint_drag"; }
            if (step == 7) { eventFullName = "sprint_text4"; }
            if (step == 8) { eventFullName = "await_tap_r3"; }
            if (step == 11) { eventFullName = "escape_tap_r3"; }
            if (step == 14) { eventFullName = "supplies_tap_r3"; }
            if (step == 16) { eventFullName = "sprint_text5"; }
            if (step == 17) { eventFullName = "camera_focus"; }
            if (step == 18) { eventFullName = "sprint_text6"; }
            if (step == 19) { eventFullName = "camera_reset"; }
            if (step == 23) { eventFullName = "autoplay_on"; }
            if (step == 24) { eventFullName = "fast_forward_tap"; }
        }

        if (outgameTutorial && part == 3)
        {
            if (step == -1) { eventFullName = "result_screen_r3"; }
            if (step == 0) { eventFullName = "result_continue_r3"; }
            if (step == 2) { eventFullName = "daily_task"; }
            if (step == 3) { eventFullName = "daily_go_tap"; }
            if (step == 4) { eventFullName = "upgrade_text1"; }
            if (step == 5) { eventFullName = "upgrade_text2"; }
            if (step == 6) { eventFullName = "rider_tap_to_train"; }
            if (step == 7) { eventFullName = "rider_tap_to_pay"; }
            if (step == 8) { eventFullName = "rider_tap_to_skip"; }
            if (step == 9) { eventFullName = "rider_tap_to_collect"; }
            if (step == 10) { eventFullName = "upgrade_text3"; }
            if (step == -10) { eventFullName = "bike_tap_to_train"; }
            if (step == -11) { eventFullName = "bikeparts_select"; }
            if (step == 11) { eventFullName = "bike_tap_to_pay"; }
            if (step == 12) { eventFullName = "bike_tap_to_skip"; }
            if (step == 13) { eventFullName = "bike_tap_to_collect"; }
            if (step == 14) { eventFullName = "upgrade_text4"; }
            if (step == 15) { eventFullName = "action_tab_tap"; }
            if (step == 16) { eventFullName = "sprint_select"; }
            if (step == 17) { eventFullName = "sprint_pay"; }
            if (step == 18) { eventFullName = "sprint_skip"; }
            if (step == 19) { eventFullName = "sprint_collect"; }
            if (step == 20) { eventFullName = "daily_task_tap2"; }
            if (step == 21) { eventFullName = "daily_reward_collect"; }
            if (step == 22) { eventFullName = "main_menu_text1"; }
            if (step == 23) { eventFullName = "booster_text1"; }
            if (step == 24) { eventFullName = "booster_free_tap"; }
            if (step == 25) { eventFullName = "team_tap"; }
            if (step == 26) { eventFullName = "booster_slot_tap"; }
            if (step == 27) { eventFullName = "booster_drag"; }
            if (step == 28) { eventFullName = "main_menu_text2"; }
        }

        // Only a mapped pair reaches GameAnalytics, sent as prefix plus name.
        if (eventFullName != null)
        {
            GameAnalytics.NewDesignEvent(eventName + eventFullName);
        }
    }
}
