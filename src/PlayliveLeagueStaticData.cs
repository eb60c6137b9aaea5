/// <summary>
/// A head-to-head league as the static table describes it; LeagueInternalName ties it to the
/// server's league.
/// </summary>
public class PlayliveLeagueStaticData
{
	public int LeagueId;
	public string LeagueInternalName;
	public string LeagueNameLocalizationId;
	public int HeadToHeadMatchSoftReward;
	public int HeadToHeadMatchXpReward;
	public int HeadToHeadMatchFansReward;
	public int HardCurrencyLeaguePromotionReward;
}
