namespace Selrolor.Social.Clans
{
    /// <summary>
    /// Numeric translation keys passed to GetTranslationByKey as they are.
    /// </summary>
    public static class LocalizationKeys
    {
        public const int CLAN_LEADERBOARD_END_KEY = (int)LocKey.CLANS_ENDS_IN;
    }
}
