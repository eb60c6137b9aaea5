using System;
using System.Collections.Generic;
using Selrolor.Playlive.Entities;

/// <summary>
/// A head-to-head opponent: a real player read from the profile properties they publish, or a
/// bot from the fake player list, and the series played against them. A bot's profile id is its
/// index in the fake player list followed by "_bot", short enough never to be looked up.
/// </summary>
public class HeadToHeadRivalData
{
    public string ProfileId;
    public string Name;
    public string Nationality;
    public int Jersey;
    public string FacebookId;
    public string LeagueInternalName;
    public int FansCount;
    public int TeamRating;
    public int BikeLevel;
    public TeamData Team;
    public HeadToHeadMatchData MatchData;

    /// <summary>
    /// With no series given, a new one is set up for the local player to start.
    /// </summary>
    public HeadToHeadRivalData(Profile profile, HeadToHeadMatchData matchData, bool shouldSelectFakePlayerAndMoreSideOpponents = false, bool shouldSelectShortStage = false)
    {
        ProfileId = profile.Id;
        Name = GetProperty(profile.Properties, "UniqueTeamName");
        Nationality = GetProperty(profile.Properties, "Nationality");
        Jersey = Convert.ToInt32(GetProperty(profile.Properties, "Jersey") ?? "0");
        FacebookId = GetProperty(profile.Properties, "FacebookId");
        LeagueInternalName = GetProperty(profile.Properties, "LeagueInternalName");
        FansCount = Convert.ToInt32(GetProperty(profile.Properties, "LeagueLevel") ?? "0");
        TeamRating = Convert.ToInt32(GetProperty(profile.Properties, "TeamRating") ?? "0");
        BikeLevel = Convert.ToInt32(GetProperty(profile.Properties, "BikeLevel") ?? "0");
        Team = new TeamData(null, false, true);
        string team = GetProperty(profile.Properties, "MultiTeam");
        if (team != null)
        {
            Team.LoadFromJson(team);
        }
        MatchData = matchData ?? new HeadToHeadMatchData(ProfileId, shouldSelectShortStage);
    }

    public HeadToHeadRivalData(MultiplayerPlayerStaticData fakePlayer, HeadToHeadMatchData matchData, bool shouldSelectFakePlayerAndMoreSideOpponents = false, bool shouldSelectShortStage = false)
    {
        ProfileId = Math.Max(0, Singleton<GameDataManager>.Instance.TournamentsFakePlayerList.IndexOf(fakePlayer)) + "_bot";
        Name = fakePlayer.Name;
        LeagueInternalName = Singleton<TdF.Player.PlayerProfile>.Instance.GetLeagueInternalName();
        TeamRating = (int)fakePlayer.GetTeamValue();
        BikeLevel = (fakePlayer.BikePart1UpgradeLevel + fakePlayer.BikePart2UpgradeLevel + fakePlayer.BikePart3UpgradeLevel + fakePlayer.BikePart4UpgradeLevel + fakePlayer.BikePart5UpgradeLevel) / 5;
        Team = new TeamData(null, false, true, new int[] { fakePlayer.Cyclist1Id, fakePlayer.Cyclist2Id, fakePlayer.Cyclist3Id, fakePlayer.Cyclist4Id, fakePlayer.Cyclist5Id });
        MatchData = matchData ?? new HeadToHeadMatchData(ProfileId, shouldSelectShortStage);
    }

    private static string GetProperty(IDictionary<string, object> properties, string key)
    {
        object value;
        return properties != null && properties.TryGetValue(key, out value) && value != null ? value.ToString() : null;
    }
}
