using System;
using Selrolor.Playlive.Entities;

namespace Selrolor.FenvaLin
{
    /// <summary>
    /// Rewarded and interstitial ads through the ad SDK. Interstitials are only for players who
    /// have not bought anything; rewarded ads are offered whenever the SDK has one ready.
    /// </summary>
    public class AdsManager : Singleton<AdsManager>
    {
        public enum TypeOfRewardedAdvertisement
        {
            STAMINA_REFILL,
            INCREASE_REWARD
        }

        /// <summary>
        /// What an INCREASE_REWARD ad adds: the soft currency multiplier (1.5 gives half as much
        /// again) or the extra bike parts.
        /// </summary>
        [Serializable]
        public class RewardsConfiguration
        {
            public float softCurrencyMultiplier = 1.5f;
            public int additionalBikeParts = 1;
        }

        public RewardsConfiguration rewardsConfiguration = new RewardsConfiguration();

        private bool initialized = false;
        private bool interstitialsForPlayer = true;

        public void Init()
        {
            if (initialized)
            {
                return;
            }
            initialized = true;
            RefreshPlayerConfiguration();
        }

        /// <summary>
        /// Called after every purchase: a player who has paid sees no more interstitials.
        /// </summary>
        public void RefreshPlayerConfiguration()
        {
            interstitialsForPlayer = GameDataManager.Instance.PlayerStateData.InAppPurchasesMade == 0;
        }

        /// <summary>
        /// Whether buying the package turns the interstitials off: true for any package while the
        /// player still sees them.
        /// </summary>
        public bool NoAdsAfterIAP(IAPPackage package)
        {
            return package != null && interstitialsForPlayer;
        }

        /// <summary>
        /// Shows an interstitial on the way to the given screen when the player gets them and one is
        /// ready; returns whether it was shown.
        /// </summary>
        public bool CheckIfInterstitialIsNeeded(Enum screenToRedirect)
        {
            if (!initialized || !interstitialsForPlayer || !AdinCube.Interstitial.IsReady())
            {
                return false;
            }
            return AdinCube.Interstitial.Show();
        }

        public bool CheckIfRewardedAdsAvailable(TypeOfRewardedAdvertisement type)
        {
            return AdinCube.Rewarded.IsReady();
        }

        /// <summary>
        /// An INCREASE_REWARD ad needs a configuration that adds something.
        /// </summary>
        public bool ConditionsForRewardFulfilled(TypeOfRewardedAdvertisement type)
        {
            if (type == TypeOfRewardedAdvertisement.INCREASE_REWARD)
            {
                return rewardsConfiguration.softCurrencyMultiplier > 1f || rewardsConfiguration.additionalBikeParts > 0;
            }
            return true;
        }

        /// <summary>
        /// onWatched runs once the ad has been watched to the end; nothing happens when no ad is
        /// ready. amount is the reward shown to the player (-1 for the default).
        /// </summary>
        public void ShowRewardedAdvertisement(TypeOfRewardedAdvertisement type, Action onWatched, int amount = -1)
        {
            if (!AdinCube.Rewarded.IsReady())
            {
                return;
            }
            AdinCube.Rewarded.Show(onWatched);
        }
    }
}
