/*
 * Shows one trainable action as a card. BuildCard sets the static parts and the first state, which
 * can be level info, upgrade, or claim. Update then re-checks, at most once per second of unscaled
 * time, whether an upgrade is pending. If one is, it switches the card to a countdown or to claim.
 * In popup mode the card only displays data: taps and the periodic state check are both skipped.
 * Refresh rebuilds with the arguments stored by the last BuildCard call.
 */
using UnityEngine;
using System;
using TMPro;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Collections.Generic;
using TdF.Player;
using FenvaLin.ResourcesManagement.Loading;
using TdF.Localization;
using Selrolor.TdF;
using TdF.ResourcesManagement.Loading;

namespace Selrolor.FenvaLin
{
    public class ActionCardView : MonoBehaviour
    {
        [SerializeField] GameObject thinkingIcon;
        [SerializeField] Image actionIcon;
        [SerializeField] TextMeshProUGUI actionNameLabel;
        [SerializeField] TextMeshProUGUI actionNameLabelShadow;

        [SerializeField] Image backgroundLeft;
        [SerializeField] Image backgroundRight;
        [SerializeField] GameObject backgroundPartForIndividualActions;

        [SerializeField] GameObject upgradeParent;
        [SerializeField] TextMeshProUGUI upgradeToLevelLabel;

        [SerializeField] GameObject inProgressParent;
        [SerializeField] TextMeshProUGUI inProgressCostLabel;
        [SerializeField] Image inProgressCostIcon;
        [SerializeField] TextMeshProUGUI inProgressCostFreeLabel;
        [SerializeField] TextMeshProUGUI inProgressTimeLabel;

        [SerializeField] GameObject lockedParent;
        [SerializeField] GameObject toClaimParent;

        [SerializeField] GameObject infoLabelParent;
        [SerializeField] TextMeshProUGUI infoLabelLabel;

        [SerializeField] List<GameObject> tutorialUpgradeButtonGlow;
        public ActionLevelingData Data;
        /// <summary>
        /// When set, this level is shown instead of the action's current level. It is kept so that
        /// Refresh reproduces the same view.
        /// </summary>
        ActionLevelStaticData differentFromCurrentLevel;
        bool showingForPopup;
        /// <summary>
        /// While true, taps are ignored and the thinking icon shows. Think sets it.
        /// </summary>
        bool thinking;

        /// <summary>
        /// Starts at 0, so the first Update evaluates the state immediately.
        /// </summary>
        private float updateStateTimer;

        void Update()
        {
            UpdateUpgradeState();
        }

        public void BuildCard(ActionLevelingData data, ActionLevelStaticData _differentFromCurrentLevel = null, bool forUpgradePopup = false)
        {
            Data = data;
            differentFromCurrentLevel = _differentFromCurrentLevel;
            showingForPopup = forUpgradePopup;
            CyclistStateHandler.LoadCorrectIcon(actionIcon, Data.StaticData.ActionType);

            var actionNameText = CyclistStateHandler.GetActionName(Data.StaticData.ActionType, false);
            actionNameLabel.text = actionNameText;
            actionNameLabelShadow.text = actionNameText;

            backgroundPartForIndividualActions.gameObject.SetActive(CyclistStateHandler.IsIndividualyRegardedAction(data.StaticData.ActionType));

            // All states are cleared first. If no level data is found below, the card keeps only
            // its icon and name, with no state.
            HideAllStates();

            ActionLevelStaticData currentLevelData = differentFromCurrentLevel ?? data.GetCurrentLevelStaticDataAllowNull();
            if (currentLevelData != null)
            {
                var toBeClaimed = ActionsLevelingManager.Instance.ToBeClaimed(Data);
                var isUpgradeRequirementsMet = ActionsLevelingManager.Instance.CanUpgradeActionRequirementsMet(Data);
                var maxLevel = ActionsLevelingManager.Instance.DoesActionAtMaxLevel(Data);

                // The info label appears in the popup or at max level. It shows a max-level notice
                // or "level N".
                infoLabelParent.SetActive(forUpgradePopup || maxLevel);
                infoLabelLabel.text = maxLevel ? LocalizationManager.Instance.GetLocalizedString("ID_MAX_LEVEL_TRAINING") : LocalizationManager.Instance.GetLocalizedString("ID_LEVEL") + " " + currentLevelData.Level;

                upgradeParent.SetActive(!forUpgradePopup && !toBeClaimed && !maxLevel);
                // The "{1}" placeholder becomes the next level. For example, level 3 shows a
                // target of 4.
                upgradeToLevelLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_TRAIN_TO_LEVEL").Replace("{1}", (currentLevelData.Level + 1).ToString());

                inProgressParent.SetActive(false);

                lockedParent.SetActive(false);
                toClaimParent.SetActive(!forUpgradePopup && toBeClaimed && !maxLevel);

                // Both background halves use a sprite named after the displayed level number.
                SpriteLoader.LoadSprite(backgroundLeft, "generic-action-card-assets", currentLevelData.Level.ToString());
                SpriteLoader.LoadSprite(backgroundRight, "generic-action-card-assets", currentLevelData.Level.ToString());
            }


            // The same glow flag applies to every glow object. Null entries in the list are
            // skipped.
            bool tutorialGlowShouldBeShown = TutorialController.IsMandatoryTutorialInProgress() || PlayerProfile.Instance.ShouldTutorialGlowingBeShown();

            if (tutorialUpgradeButtonGlow != null)
            {
                for (int i = 0; i < tutorialUpgradeButtonGlow.Count; i++)
                {
                    if (tutorialUpgradeButtonGlow[i] != null)
                    {
                        tutorialUpgradeButtonGlow[i].SetActive(tutorialGlowShouldBeShown);
                    }
                }
            }
        }

        public void Refresh()
        {
            BuildCard(Data, differentFromCurrentLevel, showingForPopup);
        }


        /// <summary>
        /// Taps are forwarded to TeamManagmentScreen only outside popup mode and while not
        /// thinking.
        /// </summary>
        public void CardTapped()
        {
            if (showingForPopup) return;
            if (thinking) return;

            TeamManagmentScreen.TryToUpgradeAction(Data);
        }


        /// <summary>
        /// Runs every frame but does real work only once per second, unless forced. It uses
        /// unscaled time, so it keeps running when Time.timeScale is 0. A Level that differs from
        /// TargetLevel marks an upgrade in flight. This replaces the upgrade state set by BuildCard
        /// with a countdown or a claim state.
        /// </summary>
        private void UpdateUpgradeState(bool force = false)
        {
            if (showingForPopup)
                return;

            updateStateTimer -= Time.unscaledDeltaTime;
            if (updateStateTimer > 0 && !force) 
                return;
            updateStateTimer = 1.0f;

            thinkingIcon.SetActive(thinking);

            if (Data.Level != Data.TargetLevel)
            {
                upgradeParent.SetActive(false);
                // Once the end time has passed, the card shows claim rather than in-progress.
                if (Data.UpgradeEndTime > ServerTime.Now)
                {
                    SetInProgressState(Data.UpgradeEndTime, Data.GetSpeedUpCost());
                }
                else
                {
                    inProgressParent.SetActive(false);
                    toClaimParent.SetActive(true);
                }
            }
        }

        private void HideAllStates()
        {
            infoLabelParent.SetActive(false);
            upgradeParent.SetActive(false);
            inProgressParent.SetActive(false);
            lockedParent.SetActive(false);
            toClaimParent.SetActive(false);
        }

        private void SetInProgressState(DateTime endTime, int speedUpCost)
        {
            // The in-progress panel stays hidden in popup mode, but its labels are still filled
            // in.
            inProgressParent.SetActive(!showingForPopup);
            inProgressCostLabel.text = speedUpCost.ToString();

            // A cost of zero or less shows the free label instead of the cost and its icon.
            inProgressCostLabel.gameObject.SetActive(speedUpCost > 0);
            inProgressCostIcon.gameObject.SetActive(speedUpCost > 0);
            inProgressCostFreeLabel.gameObject.SetActive(speedUpCost <= 0);

            var duration = endTime - ServerTime.Now;
            // Days are folded into hours, so the hour field can go above 24. For example, 1 day, 2
            // h, 3 m and 4 s shows as "26:03:04".
            inProgressTimeLabel.text = String.Format("{0:D2}:{1:D2}:{2:D2}", duration.Days * 24 + duration.Hours,
                                                     duration.Minutes,
                                                     duration.Seconds);
        }

        private void Think(bool toThink = true)
        {
            thinking = toThink;
            thinkingIcon.SetActive(thinking);
        }
    }
}
