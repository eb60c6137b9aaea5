/*
 * Holds one race team of five cyclists, which may be the local player's team, an AI team backed by
 * TeamStaticData or a multiplayer opponent. Name, nationality and jersey are resolved from
 * whichever of those sources applies. Construction and Reset fill the five cyclists from static
 * data, an explicit id list or the player's bought cyclists, and make sure one cyclist is the
 * leader. Saving writes the flags, team id, five cyclist slots and opponent display data; loading
 * rebuilds static data from the team id and then applies a forced jersey. Team value is cached
 * until ResetCache, and the override fields let callers set an opponent's strength, value and bike
 * levels directly.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Selrolor.Playlive.Entities;
using Selrolor.TdF;
using Zenject;

public class TeamData
{
    public bool IsPlayerTeam;
    public bool IsMultiplayer;
    public TeamStaticData StaticData;
    public List<CyclistData> Cyclists = new List<CyclistData>();
    public JerseyStaticData MultiplayerOpponentTeamJersey;

    /// <summary>
    /// Per-cyclist bike levels for an opponent; null until set, and cleared again by Reset.
    /// </summary>
    private int[] overridenOpponentBikeLevels;

    public bool IsHeadToHeadRival;

    /// <summary>
    /// Used only for multiplayer teams, this gets saved during save to follow new staff levels starting from doctor lvl x.
    /// </summary>
    public int MultiplayerStaffDoctorLevel;

    /// <summary>
    /// Used only for multiplayer teams, this gets saved during save to follow new staff levels starting from mechanic lvl x.
    /// </summary>
    public int MultiplayerStaffMechanicLevel;

    /// <summary>
    /// The jersey lookup needs multiForcedJerseyId, and Reset needs StaticData and IsPlayerTeam, so
    /// these are assigned first. The shared static leader cap is rewritten on every construction.
    /// </summary>
    public TeamData(TeamStaticData data = null, bool isPlayerTeam = false, bool isMultiplayerTeam = false, int[] cyclistIds = null, int _multiForcedJerseyId = -1, float _overridenStrength = -1f)
    {
        StaticData = data;
        overridenStrength = _overridenStrength;

        IsPlayerTeam = isPlayerTeam;
        IsMultiplayer = isMultiplayerTeam;
        multiForcedJerseyId = _multiForcedJerseyId;
        MultiplayerOpponentTeamJersey = IsMultiplayer && multiForcedJerseyId > 0 ? Singleton<GameDataManager>.Instance.JerseysStaticDataList.Find(j => j.JerseyDataId == multiForcedJerseyId) : null;

        Reset(cyclistIds);

        leaderCantBeStrongerThanTeammatesMoreThan = SimpleBalanceData.LEADER_CANT_BE_STRONGER_THAN_TEAMMATES_MORE_THAN;
    }

    /// <summary>
    /// The player team uses the player-defined name; other teams use static data's name, and
    /// otherwise the opponent name, which stays "Error" until it is set or loaded.
    /// </summary>
    public string Name
    {
        get
        {
            if (IsPlayerTeam)
            {
                return Singleton<GameDataManager>.Instance.PlayerStateData.PlayerDefinedTeamName;
            }
            else
            {
                if (StaticData != null)
                {
                    return StaticData.Name;
                }

                if (IsMultiplayer)
                {
                    return MultiplayerOpponentName;
                }

                return MultiplayerOpponentName;
            }
        }
    }

    public string Nationality
    {
        get
        {
            if (IsPlayerTeam)
            {
                return Singleton<GameDataManager>.Instance.PlayerStateData.PlayerDefinedTeamNationality;
            }
            if (IsMultiplayer)
            {
                return MultiplayerOpponentTeamNationality;
            }

            // FRANCE is the fallback when there is no static data.
            return StaticData != null ? StaticData.Nationality : "FRANCE";
        }
    }

    public JerseyStaticData Jersey
    {
        get
        {
            if (IsPlayerTeam)
            {
                return Singleton<GameDataManager>.Instance.PlayerStateData.PlayerDefinedTeamJersey;
            }
            if (IsMultiplayer)
            {
                return MultiplayerOpponentTeamJersey;
            }

            return StaticData != null ? StaticData.JerseyStaticDataReference : null;
        }
    }

    private Dictionary<string, object> SaveToJsonInternal(bool asObject, bool skipMultiNationality = false, bool saveTrainingAndBikeForMultiplayer = false)
    {
        Dictionary<string, object> data = new Dictionary<string, object>();

        // When saving for multiplayer, IsPlayer is left out so the receiving side loads this team
        // as a non-player team. Flags are stored as strings to match the bool.Parse((string)...)
        // calls on load.
        if (IsPlayerTeam && !saveTrainingAndBikeForMultiplayer)
        {
            data.Add("IsPlayer", IsPlayerTeam.ToString());
        }

        if (IsMultiplayer)
        {
            data.Add("IsMulti", IsMultiplayer.ToString());
        }

        // Only a positive strength override is written; on load a missing key restores -1, meaning
        // no override.
        if (overridenStrength > 0f)
        {
            data.Add("OvStr", overridenStrength.ToString());
        }

        if (StaticData != null)
        {
            // TeamId is read back as a 1-based index into the teams list.
            data.Add("Data", StaticData.TeamId.ToString());
        }

        // Always writes the five slots C_0 to C_4, with null in any slot beyond Cyclists.Count.
        for (int i = 0; i < 5; ++i)
        {
            if (i < Cyclists.Count)
            {
                if (asObject)
                {
                    data.Add("C_" + i, Cyclists[i].SaveToJsonObject(saveTrainingAndBikeForMultiplayer));
                }
                else
                {
                    data.Add("C_" + i, Cyclists[i].SaveToJson(saveTrainingAndBikeForMultiplayer));
                }
            }
            else
            {
                data.Add("C_" + i, null);
            }
        }

        /// staff levels - only for multiplayer
        if (saveTrainingAndBikeForMultiplayer)
        {
            // These come from the local Staff service, not from this object's MultiplayerStaff
            // fields, so the save carries the staff levels of the player doing the saving.
            data.Add("StaffD", Singleton<ServiceLocator>.Instance.Staff.GetCurrentStaffUpgradeLevel(StaffType.DOCTOR));
            data.Add("StaffM", Singleton<ServiceLocator>.Instance.Staff.GetCurrentStaffUpgradeLevel(StaffType.MECHANIC));
        }

        // "Error" is the unset-name sentinel from Reset, so it is never written.
        if (!skipMultiNationality && MultiplayerOpponentName != "Error")
        {
            data.Add("MultiName", MultiplayerOpponentName.ToString());
        }

        // This writes the team's own nationality (the local player's for the player team) under
        // the opponent key.
        if (!skipMultiNationality && !string.IsNullOrEmpty(Nationality))
        {
            data.Add("MultiNationality", Nationality);
        }

        if (!skipMultiNationality && MultiplayerOpponentTeamJersey != null)
        {
            // Stored as the jersey id string, which int.Parse reads back on load.
            data.Add("MultiJersey", MultiplayerOpponentTeamJersey.JerseyDataId.ToString());
        }

        return data;
    }


    public Dictionary<string, object> SaveToJsonObject(bool skipMultiNationality = false, bool saveTrainingAndBikeForMultiplayer = false)
    {
        return SaveToJsonInternal(true, skipMultiNationality, saveTrainingAndBikeForMultiplayer);
    }

    public string SaveToJson(bool skipMultiNationality = false, bool saveTrainingAndBikeForMultiplayer = false)
    {
        return MiniJSON.JsonEncode(new Hashtable(SaveToJsonInternal(false, skipMultiNationality, saveTrainingAndBikeForMultiplayer)));
    }

    public void LoadFromJson(string json, int forcedJerseyId = -1)
    {
        if (json != null)
        {
            Hashtable data = (Hashtable)MiniJSON.JsonDecode(json);

            if (data != null)
            {
                LoadFromJsonInternal(data, forcedJerseyId);
            }
        }
    }

    public void LoadFromJsonObject(object json, int forcedJerseyId = -1)
    {
        if (json != null && json is Dictionary<string, object>)
        {
            Dictionary<string, object> data = json as Dictionary<string, object>;

            LoadFromJsonInternal(new Hashtable(data), forcedJerseyId);
        }
    }

    private void LoadFromJsonInternal(Hashtable data, int forcedJerseyId = -1)
    {
        if (data != null)
        {
            // Missing flags load as false, so data saved with saveTrainingAndBikeForMultiplayer
            // loads as a non-player team.
            if (data.ContainsKey("IsPlayer"))
            {
                IsPlayerTeam = bool.Parse((string) data["IsPlayer"]);
            }
            else
            {
                IsPlayerTeam = false;
            }

            if (data.ContainsKey("IsMulti"))
            {
                IsMultiplayer = bool.Parse((string) data["IsMulti"]);
            }
            else
            {
                IsMultiplayer = false;
            }

            if (data.ContainsKey("OvStr"))
            {
                overridenStrength = Helpers.StringToFloat((string)data["OvStr"]);
            }
            else
            {
                overridenStrength = -1f;
            }

            int teamId = 0;
            if (data.ContainsKey("Data"))
            {
                teamId = int.Parse((string)data["Data"]);
            }

            // Player teams never keep static data. For other teams, an id outside 1..teams.Count,
            // including the 0 used when Data is absent, leaves StaticData null.
            if (!IsPlayerTeam)
            {
                List<TeamStaticData> teams = Singleton<GameDataManager>.Instance.TeamsStaticDataList;
                StaticData = teamId > 0 && teamId <= teams.Count ? teams[teamId - 1] : null;
            }
            else
            {
                StaticData = null;
            }

            // Reads C_0, C_1 and onward until a key is missing, adding placeholder cyclists as
            // needed; cyclists past the last saved slot keep their current state. A string value
            // is JSON text, and anything else is passed on as an object.
            for (int i = 0; data.ContainsKey("C_" + i); ++i)
            {
                while (Cyclists.Count <= i)
                {
                    Cyclists.Add(new CyclistData(null, this));
                }

                var key = "C_" + i;
                if (data[key] is string)
                {
                    Cyclists[i].LoadFromJson((string)data[key]);
                }
                else
                {
                    Cyclists[i].LoadFromJsonObject(data[key]);
                }
            }

            // fallback in case there is saved state where leaders dont match to correct cyclists
            bool hasLeaderSelected = false;
            for(int i=0; i < Cyclists.Count; ++i)
            {
                if(Cyclists[i].IsPlayerSelectedLeader)
                {
                    hasLeaderSelected = true;
                    break;
                }
            }
            if(!hasLeaderSelected)
            {
                Cyclists[0].IsPlayerSelectedLeader = true;
            }
            if (data.ContainsKey("MultiName"))
            {
                MultiplayerOpponentName = (string)data["MultiName"];
            }
            else
            {
                // Missing opponent data falls back to the "Error" name and a null nationality,
                // unlike the "FRANCE" that Reset sets, so Nationality then returns null for a
                // multiplayer team.
                MultiplayerOpponentName = "Error";
            }

            if (data.ContainsKey("MultiNationality"))
            {
                MultiplayerOpponentTeamNationality = (string)data["MultiNationality"];
            }
            else
            {
                MultiplayerOpponentTeamNationality = null;
            }

            if (data.ContainsKey("MultiJersey"))
            {
                // Find yields null when no jersey has that id, which lets the forced-jersey step
                // below fill it in.
                MultiplayerOpponentTeamJersey = Singleton<GameDataManager>.Instance.JerseysStaticDataList.Find(j => j.JerseyDataId == int.Parse((string)data["MultiJersey"]));
            }

            /// staff levels - only for multiplayer
            if (data.ContainsKey("StaffD"))
            {
                // Both staff levels keep their previous values when their keys are absent.
                MultiplayerStaffDoctorLevel = int.Parse(data["StaffD"].ToString());
            }

            if (data.ContainsKey("StaffM"))
            {
                MultiplayerStaffMechanicLevel = int.Parse(data["StaffM"].ToString());
            }
        }

        // Have to save and set forced jersey id after loading because data saved is only for displaying purposes
        if (forcedJerseyId < 0)
        {
            // A negative argument falls back to the id given at construction. This step runs even
            // when data was null.
            forcedJerseyId = multiForcedJerseyId;
        }
        // If we already have Jersey loaded from json data don't override it with forced id
        if (MultiplayerOpponentTeamJersey == null)
        {
            // Yields null for non-multiplayer teams or for ids of 0 or below.
            MultiplayerOpponentTeamJersey = IsMultiplayer && forcedJerseyId > 0 ? Singleton<GameDataManager>.Instance.JerseysStaticDataList.Find(j => j.JerseyDataId == forcedJerseyId) : null;
        }
    }

    public void Reset(int[] cyclistIds = null)
    {
        // Restores the opponent display defaults and clears the value and bike overrides before
        // the cyclists are rebuilt; the strength override and static data are left as they are.
        MultiplayerOpponentName = "Error";
        MultiplayerOpponentTeamNationality = "FRANCE";

        overridenOpponentTeamValue = -1f;
        overridenOpponentBikeLevels = null;

        InitIfNeeded(cyclistIds);
    }

    /// <summary>
    /// Picks the cyclist source in this order: the static team's list, then the explicit ids, then
    /// the player's bought cyclists sorted by highest league level first. Cyclists is then rebuilt
    /// from the first five entries.
    /// </summary>
    private void InitIfNeeded(int[] cyclistIds = null)
    {
        List<CyclistStaticData> table = new List<CyclistStaticData>();

        if (StaticData != null)
        {
            table = StaticData.CyclistsStaticDataReferencesList;
        }
        else if (cyclistIds != null)
        {
            Helpers.AssertError(cyclistIds.Length == 5, "TeamData::InitIfNeeded error - wrong lenght of cyclistIds array!");

            // Set the Cyclists to the values passed in.
            for (int i = 0; i < cyclistIds.Length; ++i)
            {
                // Unknown ids are logged and skipped, leaving the table short for the padding step
                // below.
                CyclistStaticData newCyclist = Singleton<GameDataManager>.Instance.CyclistsStaticDataList.Find(c => c.CyclistId == cyclistIds[i]);

                if (newCyclist != null)
                {
                    table.Add(newCyclist);
                }
                else
                {
                    UnityEngine.Debug.LogError("Cyclist with ID " + cyclistIds[i] + " dosnt exist!");
                }
            }
        }
        else if (IsPlayerTeam)
        {
            Helpers.AssertError(Singleton<TdF.Player.PlayerInventory>.Instance.BoughtCyclistsIds.Count >= 5,
                "TeamData::InitIfNeeded error - wrong count of bought cyclists: " +
                Singleton<TdF.Player.PlayerInventory>.Instance.BoughtCyclistsIds.Count);

            // Sort descending order by cards league level.
            table = Singleton<GameDataManager>.Instance.CyclistsStaticDataList.FindAll(c => Singleton<TdF.Player.PlayerInventory>.Instance.BoughtCyclistsIds.Contains(c.CyclistId)).OrderByDescending(c => c.LeagueLevel).ToList();
        }

        Helpers.AssertError(table.Count >= 5, "TeamData::InitIfNeeded - not enough cyclists! - " + table.Count);
        // Pads a short table with global cyclists at the missing positions: with 3 found, global
        // entries 3 and 4 are added.
        for (int i = table.Count; i < 5; ++i)
        {
            table.Add(Singleton<GameDataManager>.Instance.CyclistsStaticDataList[i]);
        }

        Helpers.AssertError(table.Count >= 5, "TeamData::InitIfNeeded - wrong amount of cyclist for the team, IsPlayerTeam: " + IsPlayerTeam + ", IsMultiplayer:" + IsMultiplayer);

        bool haveLeaderSet = false;
        // Existing cyclists are discarded, so any loaded cyclist state is lost when this runs.
        Cyclists.Clear();

        for (int i = 0; i < 5; ++i)
        {
            CyclistData cyclist = new CyclistData(table[i], this);
            haveLeaderSet = haveLeaderSet || cyclist.IsPlayerSelectedLeader;
            Cyclists.Add(cyclist);
        }

        // Unless a new CyclistData comes out already flagged as leader, the first cyclist becomes
        // the leader.
        if (!haveLeaderSet && Cyclists.Count > 0)
        {
            Cyclists[0].IsPlayerSelectedLeader = true;
        }
    }

    /// <summary>
    /// Passes on only the cyclist ids and the three constructor values, so overrides, opponent name
    /// and nationality start from Reset's defaults. Slots with no cyclist stay 0, and when
    /// StaticData is set the new team takes its cyclists from static data instead of the ids.
    /// </summary>
    public TeamData Clone()
    {
        int[] cyclistIds = null;

        if (Cyclists != null && Cyclists.Count > 0)
        {
            cyclistIds = new int[5];

            for (int i = 0; i < cyclistIds.Length && i < Cyclists.Count; ++i)
            {
                cyclistIds[i] = Cyclists[i].StaticData.CyclistId;
            }
        }

        return new TeamData(StaticData, IsPlayerTeam, IsMultiplayer, cyclistIds);
    }

    #region VALUE

    public void SetOverridenTeamValue(float value)
    {
        overridenOpponentTeamValue = value;
    }

    public float GetValue()
    {
        // A non-negative override replaces the computed value and skips the cache.
        if (overridenOpponentTeamValue >= 0f)
        {
            return overridenOpponentTeamValue;
        }
        // Averages the cyclists' overall values, always dividing by 5: values 60, 70, 80, 90 and
        // 100 give 80. The result stays cached, so changes to cyclists only show up after
        // ResetCache.
        if (teamValueCache < 0f)
        {
            teamValueCache = 0f;

            for (int i = 0; i < Cyclists.Count; ++i)
            {
                teamValueCache += Cyclists[i].GetOverallValue();
            }

            teamValueCache = teamValueCache / 5f;
        }

        return teamValueCache;
    }

    public int GetValueAsInteger()
    {
        // Rounds up, so 80.2 becomes 81.
        return UnityEngine.Mathf.CeilToInt(GetValue());
    }

    public void ResetCache()
    {
        teamValueCache = -1f;
    }

    #endregion

    #region TIME

    public float TotalTime()
    {
        float result = 0f;
        foreach (var cyclist in Cyclists)
        {
            result += cyclist.TotalTime;
        }

        return result;
    }

    #endregion

    #region BIKE

    public void SetOverridenBikeUpgradeLevels(int bikeLevel)
    {
        // Treats bikeLevel as a team total and splits it with integer division: 23 gives each of
        // the five cyclists 4, and the remainder of 3 is dropped.
        overridenOpponentBikeLevels = new int[] {
            bikeLevel / 5,
            bikeLevel / 5,
            bikeLevel / 5,
            bikeLevel / 5,
            bikeLevel / 5
        };
    }

    public void SetOverridenBikeUpgradeLevels(int[] bikeLevels)
    {
        // The array reference is kept as given, so later changes the caller makes to it show
        // through GetMultiplayerBikeUpgradeLevels.
        overridenOpponentBikeLevels = bikeLevels;
    }

    public int[] GetMultiplayerBikeUpgradeLevels()
    {
        return overridenOpponentBikeLevels;
    }

    public int[] GetCyclistIdsArray()
    {
        // Always five entries; an empty slot, or one without static data, gets id 1.
        var result = new int[5];

        result[0] = Cyclists.Count > 0 && Cyclists[0].StaticData != null ? Cyclists[0].StaticData.CyclistId : 1;
        result[1] = Cyclists.Count > 1 && Cyclists[1].StaticData != null ? Cyclists[1].StaticData.CyclistId : 1;
        result[2] = Cyclists.Count > 2 && Cyclists[2].StaticData != null ? Cyclists[2].StaticData.CyclistId : 1;
        result[3] = Cyclists.Count > 3 && Cyclists[3].StaticData != null ? Cyclists[3].StaticData.CyclistId : 1;
        result[4] = Cyclists.Count > 4 && Cyclists[4].StaticData != null ? Cyclists[4].StaticData.CyclistId : 1;

        return result;
    }

    public float GetOverridenStrength()
    {
        return overridenStrength;
    }

    #endregion

    #region COMMON DIFFICULTY CALCULATION
    /// <summary>
    /// The cyclists come from the passed cyclist's own team, while the strength override and
    /// GetValue come from this TeamData.
    /// </summary>
    public float GetTeamDifficultyMultiplicatorForCyclist(Cyclist cyclistToCalculate)
    {
        Cyclist leader = cyclistToCalculate.Team.Cyclists.Find(cl => cl.Data.IsLeader());

        if (leader == null)
        {
            leader = cyclistToCalculate.Team.Cyclists[0];
            UnityEngine.Debug.LogError("TeamData::GetTeamDifficultyMultiplicatorForCyclist - leader is null! Taking first cyclist.");
        }

        float teammatesAvgModifiedValue = 0f;
        for (int i = 0; i < cyclistToCalculate.Team.Cyclists.Count; ++i)
        {
            Cyclist cl = cyclistToCalculate.Team.Cyclists[i];
            if (cl == leader) continue;

            teammatesAvgModifiedValue += cl.Data.GetOverallValue();
        }
        // Divides by 4, the five-rider team minus the leader.
        teammatesAvgModifiedValue /= 4f;

        // With a positive strength override, both multiplicators scale the team from its computed
        // value up or down to that strength: an override of 90 over a value of 75 gives 1.2.
        // Otherwise both are 1.
        float leaderMultiplicator = (GetOverridenStrength() > 0 ? GetOverridenStrength() / GetValue() : 1f);
        float teammatesMultiplicator = (GetOverridenStrength() > 0 ? GetOverridenStrength() / GetValue() : 1f);

        /// Leader cant be stronger than teammatesMoreThan coefficient, leader multiplicator is modified if needed, pull strenght spreads on leader and teammates proportionaly
        if (leader.Data.GetOverallValue() > teammatesAvgModifiedValue * leaderCantBeStrongerThanTeammatesMoreThan)
        {
            // Lowers the leader's multiplicator so that the leader's value times it equals the
            // teammate average times teammatesMultiplicator times the cap. With cap 1.2, average
            // 50, leader 80 and multiplicator 1, the leader gets 0.75, since 80 × 0.75 = 60. The
            // next line works out algebraically to the teammates multiplicator it already had.
            leaderMultiplicator = (teammatesAvgModifiedValue * teammatesMultiplicator * leaderCantBeStrongerThanTeammatesMoreThan / leader.Data.GetOverallValue());
            teammatesMultiplicator = (leader.Data.GetOverallValue() * leaderMultiplicator / teammatesAvgModifiedValue / leaderCantBeStrongerThanTeammatesMoreThan);
        }

        return cyclistToCalculate.Data.IsLeader() ? leaderMultiplicator : teammatesMultiplicator;
    }

    /// <summary>
    /// Static, so all TeamData instances share it; it is set from SimpleBalanceData whenever a
    /// TeamData is constructed.
    /// </summary>
    private static float leaderCantBeStrongerThanTeammatesMoreThan;
    #endregion

    #region AB TESTS
    /// <summary>
    /// A positive value is a target strength override; -1 means none.
    /// </summary>
    private float overridenStrength = -1f;

    public string MultiplayerOpponentName = "Error";
    public string MultiplayerOpponentTeamNationality = "FRANCE";

    /// <summary>
    /// -1 means no value override.
    /// </summary>
    private float overridenOpponentTeamValue = -1f;

    private int multiForcedJerseyId = -1;

    /// <summary>
    /// -1 means the value has not been computed since the last ResetCache.
    /// </summary>
    private float teamValueCache = -1f;
    #endregion
}
