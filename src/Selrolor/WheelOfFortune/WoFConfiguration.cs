using System.Collections.Generic;

namespace Selrolor.WheelOfFortune
{
	/// <summary>
	/// One wheel: its slices, the spin price in tokens, whether it is the free or the premium
	/// wheel (Type, a WoFConfigType value) and the owned riders it asks for (ConditionRarity is a
	/// LeagueCategory value, ConditionRarityAmount the count).
	/// </summary>
	public class WoFConfiguration
	{
		public int Id { get; private set; }
		public int Type { get; private set; }
		public List<WoFReward> RewardsList { get; private set; }
		public int PriceInTokens { get; private set; }
		public int ConditionRarity { get; private set; }
		public int ConditionRarityAmount { get; private set; }

		public WoFConfiguration(int _id, List<WoFReward> _rewardsList, int _priceInTokens)
			: this(_id, (int)WoFConfigType.Free, _rewardsList, _priceInTokens, 0, 0)
		{
		}

		public WoFConfiguration(int _id, int _type, List<WoFReward> _rewardsList, int _priceInTokens, int _conditionRarity, int _conditionRarityAmount)
		{
			Id = _id;
			Type = _type;
			RewardsList = _rewardsList;
			PriceInTokens = _priceInTokens;
			ConditionRarity = _conditionRarity;
			ConditionRarityAmount = _conditionRarityAmount;
		}
	}
}
