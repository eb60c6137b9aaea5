namespace Selrolor.TdF.Main.Common
{
    /// <summary>
    /// The game's two currencies, as named in analytics events: soft is earned in play, hard is the
    /// premium one.
    /// </summary>
    public enum Currency
    {
        SOFT,
        HARD
    }
}
