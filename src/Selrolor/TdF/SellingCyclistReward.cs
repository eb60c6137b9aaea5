using System.Collections.Generic;
using Selrolor.Playlive.Entities;

namespace Selrolor.TdF
{
	/// <summary>
	/// What selling a rider gives: currencies and a number of bike parts for each part level from
	/// 2 to 10. The parts themselves are drawn once, on first request, so the popup and the grant
	/// show the same ones.
	/// </summary>
	public class SellingCyclistReward
	{
		public int SoftReward;
		public int HardReward;
		public int BikePartsLvl2Reward;
		public int BikePartsLvl3Reward;
		public int BikePartsLvl4Reward;
		public int BikePartsLvl5Reward;
		public int BikePartsLvl6Reward;
		public int BikePartsLvl7Reward;
		public int BikePartsLvl8Reward;
		public int BikePartsLvl9Reward;
		public int BikePartsLvl10Reward;

		private List<BikePartItemReward> selectedBikeParts;

		public List<BikePartItemReward> GetSelectedBikePartsRewards()
		{
			if (selectedBikeParts == null)
			{
				selectedBikeParts = new List<BikePartItemReward>();
				int[] countsForLevels = { BikePartsLvl2Reward, BikePartsLvl3Reward, BikePartsLvl4Reward, BikePartsLvl5Reward, BikePartsLvl6Reward, BikePartsLvl7Reward, BikePartsLvl8Reward, BikePartsLvl9Reward, BikePartsLvl10Reward };
				for (int i = 0; i < countsForLevels.Length; i++)
				{
					if (countsForLevels[i] > 0)
					{
						selectedBikeParts.AddRange(BikeManager.RandomizeBikePartRewards(countsForLevels[i], 5, false, BikePartType.FRAME, 1000, i + 2));
					}
				}
			}
			return selectedBikeParts;
		}

		/// <summary>
		/// Currencies and the drawn parts as one collection for the inventory; zero amounts are
		/// left out.
		/// </summary>
		public ItemsCollection GetRewardsCollection()
		{
			ItemsCollection collection = new ItemsCollection();
			if (SoftReward > 0)
			{
				collection.Add("C_SOFT", (uint)SoftReward);
			}
			if (HardReward > 0)
			{
				collection.Add("C_HARD", (uint)HardReward);
			}
			return BikeManager.ParseBikeRewardsToItemsCollection(GetSelectedBikePartsRewards(), collection);
		}
	}
}
