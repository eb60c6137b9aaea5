using System;


/// <summary>
/// Goals and rewards for a competition. A goal with a value of 0 may mean it is not set, but
/// nothing here enforces that.
/// </summary>
[Serializable]
public class CompetitionObjectivesStaticData
{
	public int RewardSoftCurrency;
	public int RewardPlayerExperience;
	public int RewardBikeCount;
	/// <summary>
	/// Number of times the player must finish first.
	/// </summary>
	public int BeTop1Amount;
	public int BeTopX;
	/// <summary>
	/// Number of times the player must reach the top BeTopX positions.
	/// </summary>
	public int BeTopXAmount;
	public int SprintPointsToGather;			//Collects X sprint points
	public int MountainPointsToGather;			//Collects X mountain points
	public int BeTopXTimeRanking;				//Reach top X position in the Time Ranking on Stage Y
    public int DefendTimeRankingJerseyXTimes;	//Defend the Yellow Jersey X times
    public int BeTopXSprintRanking;				//Reach top X position in the Sprint Ranking
    public int BeTopXSprintRankingAmount;		//Reach top X position Y times in the Sprint Ranking
	public int DefendSprintRankingJerseyXTimes;	//Defend the Green Jersey X times
	public int BeTopXMountainRanking;			//Reach top X position in the Mountain Ranking
	public int BeTopXMountainRankingAmount;		//Reach top X position Y times in the Mountain Ranking
	public int DefendMountainRankingJerseyXTimes; //Defend the Polka Dot Jersey X times
}
