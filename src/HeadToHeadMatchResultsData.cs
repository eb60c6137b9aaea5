
/// <summary>
/// Plain data holder for one head-to-head result: rewards, both match numbers, expiry, results and
/// rival reference.
/// </summary>
public class HeadToHeadMatchResultsData
{
    public string Title;
    public string Description;
    public int RewardFans;
    public int RewardXp;
    public int RewardSoftCurrency;
    public int PlayerMatchNumber;
    public int RivalMatchNumber;
    public bool IsExpired;
    public HeadToHeadMatchData.HeadToHeadMatchResults MatchResults;
    public HeadToHeadRivalData RivalReference;
}
