/*
 * Decides whether to show a bike-part info popup for an acquired league, and tracks whether any
 * cyclist pack is unseen.
 */
using UnityEngine;

namespace Selrolor.TdF
{
    public interface IInfoService
    {
        // --- Bike Part Info ---
        bool BikePartsInfo_ShouldDisplay(LeagueCategory leagueAquired);
        void BikePartsInfo_DisplayInfoPopupIfNeeded(LeagueCategory leagueAquired);
		
		bool AnyCyclistPackUnseen();
		void SetAllCyclistPacksSeen();
		void SetCyclistPackUnseen();
    }
}
