/// <summary>
/// Reward for selling a rider, by training level (row n is level n).
/// </summary>
public class SellingCyclistsRewardsStaticData
{
	public int Level;
	public int SoftReward;
	public int HardReward;
}

/// <summary>
/// Multipliers on the selling reward, by league level (row n is league n).
/// </summary>
public class SellingCyclistsRewardsMultipliersStaticData
{
	public int Level;
	public float SoftMultiplier = 1f;
	public float HardMultiplier = 1f;
}

/// <summary>
/// Extra reward for the bike of a sold rider, by bike level (row n is level n).
/// </summary>
public class SellingCyclistsRewardsForBikeStaticData
{
	public int Level;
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
}
