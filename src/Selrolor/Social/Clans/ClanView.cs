/*
 * Clan screen views; None comes first, so it is the default value 0.
 */
namespace Selrolor.Social.Clans
{
    public enum ClanView
    {
        None,
        List,
        Chat,
        AdvancedSearch,
        Detail,
        MemberProfile,
        Create,
        Progress,
        LogoSelection,
        LocationSelection,
        VsClanLeaderboard,
        Market,
        Event
    }
}
