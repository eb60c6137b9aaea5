/*
 * Enumerates four debug topics declared in the clan namespace.
 */
namespace Selrolor.Social.Clans
{
    public enum DebugTopic
    {
        CLAN_CHAT,
        PHOTON,
        CACHING,
        DELAYS
    }
}
