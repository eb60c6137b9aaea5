/*
 * Two ways to grant a bundle of rewards in one call. Each ends in either a success callback or an
 * exception callback.
 */
using System.Collections.Generic;

namespace Selrolor.TdF {
	public interface IRewardsService
	{
		/// <summary>
		/// Bike parts and boosters are given as plain counts here, not as explicit item lists.
		/// </summary>
		void GrantRewards(
			int softCurrency,
			int hardCurrency,
			string packNameToGive,
			int defaultDistributionBikeParts,
			int premiumSpinTokens,
			int randomBoosters,
			int stamina,
			int specificCyclistId,
			int specificCyclistIdTrainingLevel,
			string analyticEventType,
			System.Action callback,
			System.Action<System.Exception> errorCallback);

		/// <summary>
		/// Same argument order as GrantRewards, except that bike parts and boosters come as
		/// explicit lists.
		/// </summary>
		void GrantSpecificRewards(
			int softCurrency,
			int hardCurrency,
			string packNameToGive,
			List<BikePartItemReward> bikeParts,
			int premiumSpinTokens,
			List<BoosterRewardData> boosters,
			int stamina,
			int specificCyclistId,
			int specificCyclistIdTrainingLevel,
			string analyticEventType,
			System.Action callback,
			System.Action<System.Exception> errorCallback);
	}
}
