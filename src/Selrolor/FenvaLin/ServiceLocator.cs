/*
 * Holds one instance of each game service behind its interface, all created eagerly in the
 * constructor. The properties have private setters, so the set of services stays as built for the
 * life of the locator.
 */
namespace Selrolor.TdF
{
    internal class ServiceLocator : Singleton<ServiceLocator>
    {
        /// <summary>
        /// Every service is constructed here, in this order, before any can be requested.
        /// </summary>
        internal ServiceLocator()
        {
            DailyReward = new DailyRewardService();
            Logging = new LoggingService();
            Staff = new StaffUpgradeService();
            Weather = new WeatherUpgradeService();
            Info = new InfoService();
            PlayerBehaviour = new PlayerBehaviourDataService();
            ClubIAPInfo = new ClubIAPRewardInfoService();
            Rewards = new RewardsService();
            GDPR = new GDPRService();
        }

        public IDailyRewardService DailyReward { get; private set; }

        public ILoggingService Logging { get; private set; }

        public IStaffUpgradeService Staff { get; private set; }

        public IWeatherUpgradeService Weather { get; private set; }

        public IInfoService Info { get; private set; }

        public IPlayerBehaviourDataService PlayerBehaviour { get; private set; }

        public IClubIAPRewardInfoService ClubIAPInfo { get; private set; }

        public IRewardsService Rewards { get; private set; }

        public IGDPRService GDPR { get; private set; }
    }
}
