namespace Selrolor.Social.Clans
{
    /// <summary>
    /// Error texts of the Playlive clan services, cast to int for GetTranslationByKey. The numbers
    /// are those of the LocKey entries with the same meaning, as ClansLocalizer reads any key as a
    /// LocKey.
    /// </summary>
    public enum ClanTranslationKeys
    {
        CLAN_EXISTS_ERROR = LocKey.CLANS_CREATION_FAIL_CLAN_ALREADY_EXISTS,
        CAN_NOT_LIST_LOGOS = LocKey.CLANS_ERROR_NO_LOGOS_LOADED_YET,
        CLAN_EMPTY_LOGOS = LocKey.CLANS_ERROR_NO_LOGOS_FROM_SERVER,
        CLAN_CANNOT_GET_LOGOS = LocKey.CLANS_ERROR_SERVER_LOADING_LOGOS,
        CLAN_CANNOT_GET_CLAN_LIST = LocKey.CLANS_ERROR_SERVER_GETTING_CLANS,
        CANNOT_LIST_CLAN_MEMBERS = LocKey.CLANS_ERROR_SERVER_GETTING_CLAN_MEMBER_TROPHIES,
        CLAN_CANNOT_CREATE_CLAN = LocKey.CLANS_ERROR_SERVER_CREATING_CLAN,
        CLAN_CANNOT_GET_CLAN_INFO = LocKey.CLANS_ERROR_SERVER_GETTING_CLAN_INFO,
    }
}
