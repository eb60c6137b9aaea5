/*
 * Extends promotion static data with appearance settings and the rewards given to clubmates when a
 * clan promotion is bought.
 */
using Selrolor.FenvaLin;
namespace Selrolor.TdF {
    public class ClanIAPPromotionStaticData : PromotionStaticData {
        public bool AppearOnEntry;
        public int AppearCountPerSession;
        public int AppearOnceEachXMinutes;

        public string ClubmatePackNameToGive;
        public int ClubmateBikePartsAmountToGive;
        public int ClubmateBoostersAmountToGive;
        public int ClubmateSpinTokensAmountToGive;
        public int ClubmateSoftCurrencyToGive;
        public int ClubmateHardCurrencyToGive;
        public int ClubmateStaminaToGive;

        public ClanIAPPromotionStaticData() {
            
        }

        /// <summary>
        /// A pack name counts only when it is longer than one character.
        /// </summary>
        public bool ShouldGiveClubmatePack { get { return ClubmatePackNameToGive != null && ClubmatePackNameToGive.Length > 1; } }

        public bool AnyClubmateRewardToClaim() {
            // True if the pack applies or any other amount is positive, e.g. only stamina 5 is
            // enough.
            return ( ClubmatePackNameToGive != null && ClubmatePackNameToGive.Length > 1 ) || ClubmateBikePartsAmountToGive > 0 || ClubmateBoostersAmountToGive > 0 || ClubmateSpinTokensAmountToGive > 0 || ClubmateSoftCurrencyToGive > 0 || ClubmateHardCurrencyToGive > 0 || ClubmateStaminaToGive > 0;
        }
    }
}
