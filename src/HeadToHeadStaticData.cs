/// <summary>
/// Head-to-head settings: playpass cost per game, rematch count and expiration time.
/// </summary>
public class HeadToHeadStaticData
{
	public int GameplayPlaypassCost;
	public int RemachesCount;
	public int ExpirationTime;
}
