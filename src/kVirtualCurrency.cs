/// <summary>
/// Keys of the virtual currencies in Playlive prices and rewards: C_SOFT the coins, C_HARD the cash.
/// </summary>
public static class kVirtualCurrency
{
    public const string C_SOFT = "C_SOFT";
    public const string C_HARD = "C_HARD";
}
