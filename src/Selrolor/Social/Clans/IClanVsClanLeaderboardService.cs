using Selrolor.UI;

namespace Selrolor.Social.Clans
{
    /// <summary>
    /// The clans leaderboard, delivered page by page to a list of scores.
    /// </summary>
    public interface IClanVsClanLeaderboardService : IServiceListDataProvider
    {
    }
}
