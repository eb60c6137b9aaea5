/*
 * Tracks the player's result against one stage's objective and converts it to and from the
 * short-keyed JSON used for saving. The result fields are filled in once the stage is ridden, and
 * IsAchieved compares them with the stage's static objective. SaveToJsonObject and Load write and
 * read the same keys, so a field added to one must be added to the other.
 */
using System.Collections;
using System.Collections.Generic;
using Selrolor.TdF;

/// <summary>
/// The player's result against one stage's objective (be in the top X, gather sprint or mountain
/// points), the bike parts it gives and whether its rewards were claimed.
/// </summary>
public class EtapeObjectivesData
{
    public EtapeData EtapeDataReference;
    public bool Played;
    /// <summary>
    /// Best place of a player rider at the finish, from 1; 0 before the stage is ridden.
    /// </summary>
    public int BestStageRanking;
    public int SprintPointsGathered;
    public int MountainPointsGathered;
    public bool RewardsClaimed;
    public List<BikePartItemReward> SelectedBikeRewards = new List<BikePartItemReward>();

    public EtapeObjectivesData(EtapeData etapeData)
    {
        EtapeDataReference = etapeData;
    }

    public void Reset()
    {
        Played = false;
        BestStageRanking = 0;
        SprintPointsGathered = 0;
        MountainPointsGathered = 0;
        RewardsClaimed = false;
        // A new list rather than Clear, so a list handed out earlier keeps its entries.
        SelectedBikeRewards = new List<BikePartItemReward>();
    }

    public bool IsAchieved()
    {
        if (!Played)
            return false;
        EtapeObjectivesStaticData staticData = EtapeDataReference != null && EtapeDataReference.StaticData != null ? EtapeDataReference.StaticData.ObjectivesStaticData : null;
        // Without static objectives, a played stage counts as achieved.
        if (staticData == null)
            return true;
        // Only the first objective set above zero is checked, in the order top X, sprint points,
        // mountain points. Example: with BeTopX 10 and BestStageRanking 0 the result is false,
        // since 0 means the stage was not ridden.
        if (staticData.BeTopX > 0)
            return BestStageRanking > 0 && BestStageRanking <= staticData.BeTopX;
        if (staticData.SprintPointsToGather > 0)
            return SprintPointsGathered >= staticData.SprintPointsToGather;
        if (staticData.MountainPointsToGather > 0)
            return MountainPointsGathered >= staticData.MountainPointsToGather;
        return true;
    }

    #region json
    public Dictionary<string, object> SaveToJsonObject()
    {
        Dictionary<string, object> data = new Dictionary<string, object>();
        // Every value is written as a string, and booleans as "1" or "0". Load reads each value
        // through ToString, so string and number forms both parse.
        data.Add("P", Played ? "1" : "0");
        data.Add("R", BestStageRanking.ToString());
        data.Add("SP", SprintPointsGathered.ToString());
        data.Add("MP", MountainPointsGathered.ToString());
        data.Add("C", RewardsClaimed ? "1" : "0");
        List<object> bikes = new List<object>();
        for (int i = 0; i < SelectedBikeRewards.Count; i++)
            bikes.Add(SelectedBikeRewards[i].SaveToJsonObject());
        data.Add("B", bikes);
        return data;
    }

    public string SaveToJson()
    {
        return MiniJSON.JsonEncode(new Hashtable(SaveToJsonObject()));
    }

    public void LoadFromJson(string json)
    {
        // A null text, or JSON whose top level is not an object, leaves every field unchanged.
        Hashtable data = json != null ? MiniJSON.JsonDecode(json) as Hashtable : null;
        if (data != null)
            Load(data);
    }

    public void LoadFromJsonObject(object json)
    {
        // Any other type is ignored, and the fields keep their values.
        if (json is Dictionary<string, object>)
            Load(new Hashtable((Dictionary<string, object>)json));
        else if (json is Hashtable)
            Load((Hashtable)json);
    }

    void Load(Hashtable data)
    {
        Played = data.ContainsKey("P") && data["P"].ToString() == "1";
        // A missing key falls back to the value Reset gives. int.Parse throws on a value that is
        // not a whole number.
        BestStageRanking = data.ContainsKey("R") ? int.Parse(data["R"].ToString()) : 0;
        SprintPointsGathered = data.ContainsKey("SP") ? int.Parse(data["SP"].ToString()) : 0;
        MountainPointsGathered = data.ContainsKey("MP") ? int.Parse(data["MP"].ToString()) : 0;
        RewardsClaimed = data.ContainsKey("C") && data["C"].ToString() == "1";
        SelectedBikeRewards = new List<BikePartItemReward>();
        IEnumerable bikes = data.ContainsKey("B") ? data["B"] as IEnumerable : null;
        // A string is itself IEnumerable of chars, so it is excluded here.
        if (bikes != null && !(bikes is string))
        {
            foreach (object bike in bikes)
                SelectedBikeRewards.Add(bike is string ? new BikePartItemReward((string)bike) : new BikePartItemReward(bike, true));
        }
    }
    #endregion
}
