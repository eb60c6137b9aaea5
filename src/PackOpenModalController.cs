/*
 * Shows the outcome of an opened pack and lets the player reveal it card by card. setData stores
 * the reward, sets the title, clears the text and initialises every reward card with
 * OnRewardCardClick as its click handler. Update then types visibleContent into Content one
 * character per frame. Each card click checks whether all visible cards are pressed and sets the
 * cyclist text once the cyclist card is pressed. The confirm button appears only after every
 * visible card is pressed, and Close then runs the follow-up popups with the recorded cyclist
 * league.
 */
using System;
using System.Collections.Generic;
using GameAnalyticsSDK;
using Selrolor.TdF;
using TdF.Localization;
using TdF.ResourcesManagement;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PackOpenModalController : AbstractModalController
{
    [Header("Animation")]
    public TextMeshProUGUI Title;
    public TextMeshProUGUI Content;
    public List<ShopPackRewardCardView> RewardCards;

    private ShopPackReward packReward;
    private string visibleContent;

    /// <summary>
    /// League of the cyclist revealed in this opening. Open resets it to BRONZE, a cyclist card
    /// click overwrites it, and Close passes it to the bike parts info popup.
    /// </summary>
    private LeagueCategory leagueCyclistReceived = LeagueCategory.BRONZE;

    public override void Open(UnityEngine.Object param = null)
    {
        base.Open(param);
        confirmButton.gameObject.SetActive(false);
        confirmCallback = null;
        // Reset on every open so a league from a previous pack does not reach Close when the new
        // pack has no cyclist.
        leagueCyclistReceived = LeagueCategory.BRONZE;
    }

    public override void Close(UnityEngine.Object param = null)
    {
        base.Close(param);
        (ScreenManager.Instance as TDFScreenManager).topUI.refresh();
        RateAppHelper.Instance.ShowRateAppPopupIfNeeded(RateAppConditionType.GOLD_CYCLIST_RECEIVED, RateAppConditionType.GOLD_CYCLIST_RECEIVED);
        ServiceLocator.Instance.Info.BikePartsInfo_DisplayInfoPopupIfNeeded(leagueCyclistReceived);
    }

    protected override void Update()
    {
        base.Update();
        // Typewriter reveal: each frame copies one more character of visibleContent into Content.
        // For example, with visibleContent "Hello" and Content "He", the next frame shows "Hel".
        // It works only while Content holds a prefix of visibleContent, which is why setData
        // clears both together.
        if (visibleContent != null && visibleContent.Length > Content.text.Length)
        {
            Content.text = visibleContent.Substring(0, Content.text.Length + 1);
        }
    }

    internal void setData(string name, uint rarityId, ShopPackReward _packReward)
    {
        packReward = _packReward;
        Title.text = LocalizationManager.Instance.GetLocalizedString(name);
        // Clearing both the shown and the target text restarts the reveal and keeps the prefix
        // rule from the Update method true.
        Content.text = visibleContent = string.Empty;
        confirmButton.gameObject.SetActive(false);

        // When the pack rolled a cyclist, the cards use that cyclist's league as their rarity
        // instead of the pack's rarityId.
        if (packReward != null && packReward.cyclistData != null)
        {
            rarityId = (uint)packReward.cyclistData.LeagueLevel;
        }
        for (int i = 0; i < RewardCards.Count; i++)
        {
            // Each card receives its list index, the shared reward and the click handler, so all
            // cards present parts of the same ShopPackReward.
            RewardCards[i].Init(packReward, (uint)i, rarityId, OnRewardCardClick);
        }
    }

    public void OnRewardCardClick()
    {
        bool allPressed = true;
        SoundManager.Instance.PlaySound("REPLACE_CYCLIST");
        for (int i = 0; i < RewardCards.Count; i++)
        {
            // Inactive cards count as pressed, so hidden slots never block the confirm button.
            // With no cards at all, allPressed stays true.
            allPressed &= RewardCards[i].IsPressed ||
                          !RewardCards[i].GameObject.activeSelf;
            // This runs on every click after the cyclist card has been pressed, so the text,
            // league and achievement reports are set again on each later click.
            if (RewardCards[i].Type == ShopPackRewardCardView.RewardCardViewType.Cyclist &&
                RewardCards[i].IsPressed)
            {
                // The format string is looked up by cyclist id, and the cyclist name fills its
                // placeholder. A null cyclistData gives the no-cyclist text instead.
                visibleContent = packReward.cyclistData == null ? LocalizationManager.Instance.GetLocalizedString("ID_NO_CYCLIST_IN_PACK") : string.Format(LocalizationManager.Instance.GetLocalizedString("ID_PACK_REWARD_CYCLIST_" + packReward.cyclistData.CyclistId), packReward.cyclistData.Name);

                if (packReward.cyclistData != null)
                {
                    RateAppHelper.Instance.HandleCyclist(packReward.cyclistData.LeagueLevel);
                    leagueCyclistReceived = packReward.cyclistData.LeagueLevel;

                    if (packReward.cyclistData.LeagueLevel == LeagueCategory.SILVER)
                    {
                        SocialManager.Instance.ReportAchievement(ChallengeType.SILVER_RIDER_RECEIVED);
                    }
                    if (packReward.cyclistData.LeagueLevel == LeagueCategory.GOLD)
                    {
                        SocialManager.Instance.ReportAchievement(ChallengeType.GOLD_RIDER_RECEIVED);
                    }
                    if (packReward.cyclistData.LeagueLevel == LeagueCategory.PLATINUM)
                    {
                        SocialManager.Instance.ReportAchievement(ChallengeType.PLATINUM_RIDER_RECEIVED);
                    }
                    if (packReward.cyclistData.LeagueLevel == LeagueCategory.DIAMOND)
                    {
                        SocialManager.Instance.ReportAchievement(ChallengeType.DIAMOND_RIDER_RECEIVED);
                    }
                    if (packReward.cyclistData.LeagueLevel == LeagueCategory.MASTER)
                    {
                        SocialManager.Instance.ReportAchievement(ChallengeType.MASTER_RIDER_RECEIVED);
                    }
                }
            }
        }
        // Tutorial analytics are sent only during the mandatory tutorial, on a click that leaves
        // every visible card pressed.
        if (TutorialController.IsMandatoryTutorialInProgress() && allPressed)
        {
            TutorialController.SendTutorialAnalytics(true, 2, -10);
        }
        // The confirm button, hidden in Open and setData, becomes visible only once every visible
        // card has been pressed.
        confirmButton.gameObject.SetActive(allPressed);
    }
}
