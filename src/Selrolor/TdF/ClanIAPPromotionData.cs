/*
 * Links a clan promotion to its static data by looking up PromotionId in GameDataManager's clan
 * promotion list; the constant marks this promotion type.
 */
using Selrolor.FenvaLin;
namespace Selrolor.TdF {
    /// <summary>
    /// Promotion associated with club events. Its data is sent with events in ClanIAPData.
    /// </summary>
    public class ClanIAPPromotionData : PromotionData {        
        public const int CLUB_IAP_PROMOTION_TYPE = -10;

        private ClanIAPPromotionStaticData _clanIAPPromotionStaticData;
        public ClanIAPPromotionStaticData ClanIAPPromotionStaticData { get { return GetStaticData() as ClanIAPPromotionStaticData; } }

        /// <summary>
        /// Caches the first successful lookup; a null result is not cached, so an unmatched id is
        /// searched again on each call.
        /// </summary>
        public override PromotionStaticData GetStaticData() {
            if( _clanIAPPromotionStaticData != null ) {
                return _clanIAPPromotionStaticData;
            }

            _clanIAPPromotionStaticData = GameDataManager.Instance.ClanIAPPromotions.Find( p => p.Id == PromotionId );

            return _clanIAPPromotionStaticData;
        }
    }
}
