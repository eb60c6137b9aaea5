
/// <summary>
/// Pairs one league rank with its soft and hard currency amounts, stored as given and publicly
/// writable.
/// </summary>
public class PlayliveLeagueReward
{
    public int Rank;
    public int SoftCurrencyReward;
    public int HardCurrencyReward;

    public PlayliveLeagueReward(int rank, int softCurrencyReward, int hardCurrencyReward)
    {
        Rank = rank;
        SoftCurrencyReward = softCurrencyReward;
        HardCurrencyReward = hardCurrencyReward;
    }
}
