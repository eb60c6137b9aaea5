/// <summary>
/// Static settings for one clan reward tier, used to pick goals and set fan multipliers.
/// </summary>
public class ClanRewardStaticData {

	public int RequiredClanFans;
	public int PlayerFansGoalMultiplier;
	public string PackRewardName;
	public int ClanRewardLengthInMinutes;

	public ClanRewardStaticData() {

	}
}
