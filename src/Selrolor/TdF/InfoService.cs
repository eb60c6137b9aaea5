/*
 * Decides when to show one-time info popups and stores their state as integer flags in
 * PlayerProfile properties. The bike parts popup is offered only outside the mandatory tutorial
 * and only while popups are allowed. It also requires that the player owns few enough shop
 * cyclists of the reached league group. Confirming the popup sets its flag so it is not shown
 * again. The cyclist pack flag is set to 1 when a pack becomes unseen and back to 0 when all are
 * seen.
 */
using Selrolor.Playlive.Services;
using System;
using System.Linq;
using TdF.Localization;
using TdF.Player;
using UnityEngine;

namespace Selrolor.TdF
{
    public class InfoService : IInfoService
    {
        private const string CYCLIST_PACK_INFO_SAVE_KEY = "Info_PackNotSeen";
        private const string BIKE_PARTS_INFO_SAVE_KEY = "Info_BikePartsDist";

        #region bike parts info

        public bool BikePartsInfo_ShouldDisplay(LeagueCategory leagueAquired)
        {
            if (!TutorialController.IsMandatoryTutorialInProgress() && TDFScreenManager.ArePopupsAllowed())
            {
                // True while the stored flag is still at its default of 0, meaning the popup has
                // not been closed yet.
                bool hasSeenInfo = PlayerProfile.Instance.GetPropertyAsInt(BIKE_PARTS_INFO_SAVE_KEY, 0) == 0;
                if (hasSeenInfo)
                {
                    if (leagueAquired == LeagueCategory.SILVER)
                    {
                        // The threshold comes from game data and defaults to 0; with a threshold
                        // of 2, owning one or two silver shop cyclists still shows the popup,
                        // while owning three does not.
                        int last_bike_distr_info_silver_cyclists = GameDataManager.Instance.GetSimpleDataInt("bike_distr_info_silver_cyclists", 0);
                        // Counts silver cyclists that are sold in the shop and already bought by
                        // the player.
                        var buyableSliverCyclists = GameDataManager.Instance.CyclistsStaticDataList.FindAll(c => c.LeagueLevel == LeagueCategory.SILVER && c.AvailableInShop && PlayerInventory.Instance.BoughtCyclistsIds.Contains(c.CyclistId));
                        if (buyableSliverCyclists == null || buyableSliverCyclists.Count <= last_bike_distr_info_silver_cyclists)
                        {
                            return true;
                        }
                    }
                    else if (leagueAquired == LeagueCategory.GOLD || leagueAquired == LeagueCategory.PLATINUM || leagueAquired == LeagueCategory.DIAMOND || leagueAquired == LeagueCategory.MASTER)
                    {
                        int last_bike_distr_info_gold_cyclists = GameDataManager.Instance.GetSimpleDataInt("bike_distr_info_gold_cyclists", 0);
                        var buyableGoldCyclists = GameDataManager.Instance.CyclistsStaticDataList.FindAll(c => (c.LeagueLevel == LeagueCategory.GOLD || c.LeagueLevel == LeagueCategory.PLATINUM || c.LeagueLevel == LeagueCategory.DIAMOND || c.LeagueLevel == LeagueCategory.MASTER) && c.AvailableInShop && PlayerInventory.Instance.BoughtCyclistsIds.Contains(c.CyclistId));
                        if (buyableGoldCyclists == null || buyableGoldCyclists.Count <= last_bike_distr_info_gold_cyclists)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        public void BikePartsInfo_DisplayInfoPopupIfNeeded(LeagueCategory leagueAquired)
        {
            if (BikePartsInfo_ShouldDisplay(leagueAquired))
            {
                ScreenManager.Instance.ConfirmModal.Setup(
                  LocalizationManager.Instance.GetLocalizedString("ID_BIKE_PARTS_DIST_POPUP_TEXT_TITLE"),
                  LocalizationManager.Instance.GetLocalizedString("ID_BIKE_PARTS_DIST_POPUP_TEXT"),
                  LocalizationManager.Instance.GetLocalizedString("ID_LOGIN_OK_BTN"),
                  string.Empty, (confirmed) =>
                  {
                      // The flag is set whatever value the modal passes back, so closing the popup
                      // in any way stops further displays.
                      PlayerProfile.Instance.SetProperty(BIKE_PARTS_INFO_SAVE_KEY, 1);
                  },
                  false, true, true, true);
            }
        }

        #endregion

        #region cyclist pack info

        public bool AnyCyclistPackUnseen()
        {
            // 1 means at least one pack is unseen; an unset property reads as 0, so nothing counts
            // as unseen by default.
            return PlayerProfile.Instance.GetPropertyAsInt(CYCLIST_PACK_INFO_SAVE_KEY, 0) == 1;
        }

        public void SetAllCyclistPacksSeen()
        {
            PlayerProfile.Instance.SetProperty(CYCLIST_PACK_INFO_SAVE_KEY, 0);
        }

        public void SetCyclistPackUnseen()
        {
            PlayerProfile.Instance.SetProperty(CYCLIST_PACK_INFO_SAVE_KEY, 1);
        }

        #endregion
    }
}
