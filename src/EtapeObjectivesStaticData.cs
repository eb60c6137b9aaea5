/// <summary>
/// Holds one stage's objectives (a target rank, sprint and mountain points to gather) and its
/// rewards for success and failure. Each currency and experience reward is computed on every read
/// as the default plus the per-season increment times (season number − 1), taken from the player
/// profile singleton. Season 1 gives the default alone. A default of 100 with an increment of 20
/// gives 140 in season 3. With no profile instance, the default is returned. Bike counts are fixed
/// and do not scale by season.
/// </summary>
public class EtapeObjectivesStaticData
{
	public int RewardSoftCurrencyDefault;
	public int RewardSoftCurrencySeasonMul;
	public int RewardPlayerExperienceDefault;
	public int RewardPlayerExperienceSeasonMul;
	public int RewardBikeCount;
	public int BeTopX;
	public int SprintPointsToGather;
	public int MountainPointsToGather;
	public int FailedRewardSoftCurrencyDefault;
	public int FailedRewardSoftCurrencySeasonMul;
	public int FailedRewardPlayerExperienceDefaul;
	public int FailedRewardPlayerExperienceSeasonMul;
	public int FailedRewardBikeCount;

	public int RewardSoftCurrency
	{
		get
		{
			if (Singleton<global::TdF.Player.PlayerProfile>.Instance != null)
			{
				return this.RewardSoftCurrencyDefault + this.RewardSoftCurrencySeasonMul * (Singleton<global::TdF.Player.PlayerProfile>.Instance.GetSeasonNumber() - 1);
			}
			return this.RewardSoftCurrencyDefault;
		}
	}

	public int RewardPlayerExperience
	{
		get
		{
			if (Singleton<global::TdF.Player.PlayerProfile>.Instance != null)
			{
				return this.RewardPlayerExperienceDefault + this.RewardPlayerExperienceSeasonMul * (Singleton<global::TdF.Player.PlayerProfile>.Instance.GetSeasonNumber() - 1);
			}
			return this.RewardPlayerExperienceDefault;
		}
	}

	public int FailedRewardSoftCurrency
	{
		get
		{
			if (Singleton<global::TdF.Player.PlayerProfile>.Instance != null)
			{
				return this.FailedRewardSoftCurrencyDefault + this.FailedRewardSoftCurrencySeasonMul * (Singleton<global::TdF.Player.PlayerProfile>.Instance.GetSeasonNumber() - 1);
			}
			return this.FailedRewardSoftCurrencyDefault;
		}
	}

	public int FailedRewardPlayerExperience
	{
		get
		{
			if (Singleton<global::TdF.Player.PlayerProfile>.Instance != null)
			{
				return this.FailedRewardPlayerExperienceDefaul + this.FailedRewardPlayerExperienceSeasonMul * (Singleton<global::TdF.Player.PlayerProfile>.Instance.GetSeasonNumber() - 1);
			}
			return this.FailedRewardPlayerExperienceDefaul;
		}
	}
}
