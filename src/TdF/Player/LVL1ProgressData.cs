/*
 * Holds career-wide progress for each competition: a performance score and a flag for unclaimed
 * objectives, both keyed by competition id. Update copies those two values from a competition's
 * LVL3ProgressData, and the getters read them back, returning 0 or false for unknown ids.
 * SaveToJSON flattens everything into one MiniJSON hashtable with prefixed keys, and LoadFromJSON
 * reads them back, but only for competitions listed in the game's static career data. The
 * constructor fixes the save tag and starts from empty dictionaries through Reset.
 */
namespace TdF.Player
{
  using System.Collections;
  using System.Collections.Generic;

  public class LVL1ProgressData : ISavedData
  {
    #region Fields
    /// <summary>
    /// Performance per competition id; GetCompetitionProgress treats 5 as full, so a stored 3 reads
    /// as 0.6.
    /// </summary>
    public Dictionary<int /*CompetitionId*/, int /*performance*/> PerformanceInCompetitions;


    /// <summary>
    /// Informs that there is something pending to claim for competition.
    /// </summary>
    public Dictionary<int, bool> NotClaimedCompetitionObjectives;

    #endregion

    #region Constructor

    public LVL1ProgressData()
    {
      // Tag is set only here and Reset leaves it alone, so it survives a reset.
      Tag = "CareerSave";

      this.Reset();
    }

    #endregion

    #region Properties

    public string Tag { get; set; }

    public string Timestamp { get; set; }

    public string CompetitionRelationId { get; set; }

    #endregion

    #region Methods

    /// <summary>
    /// Replaces both dictionaries with new empty ones rather than clearing them, so code still
    /// holding the old dictionaries keeps the old contents.
    /// </summary>
    public void Reset()
    {
      PerformanceInCompetitions = new Dictionary<int, int>();

      NotClaimedCompetitionObjectives = new Dictionary<int, bool>();

      Timestamp = null;
      CompetitionRelationId = null;
    }

    public float GetCompetitionProgress(int competitionId)
    {
      if (!PerformanceInCompetitions.ContainsKey(competitionId))
      {
        return 0f;
      }

      // Float division by 5, e.g. performance 4 gives 0.8; nothing clamps the stored value, so a
      // score above 5 gives more than 1.
      return PerformanceInCompetitions[competitionId] / 5f;
    }

    public int GetCompetitionProgressInt(int competitionId)
    {
      if (!PerformanceInCompetitions.ContainsKey(competitionId))
      {
        return 0;
      }

      return PerformanceInCompetitions[competitionId];
    }

    public bool HasAnythingNotClaimedForCompetition(int competitionId)
    {
      if (!NotClaimedCompetitionObjectives.ContainsKey(competitionId))
      {
        return false;
      }

      return NotClaimedCompetitionObjectives[competitionId];
    }




    public void LoadFromJSONObject(object json)
    {
      UnityEngine.Debug.LogError("LoadFromJSONObject not implemented!");
    }

    public void LoadFromJSON(string json)
    {
      // A null string changes nothing, and keys absent from the JSON leave existing entries and
      // properties as they were, because nothing is reset first.
      if (json != null)
      {
        Hashtable data = (Hashtable)MiniJSON.JsonDecode(json);
        if (data == null)
        {
          return;
        }

        if (data.ContainsKey("Timestamp"))
        {
          Timestamp = (string)data["Timestamp"];
        }

        if (data.ContainsKey("CRelId"))
        {
          CompetitionRelationId = (string)data["CRelId"];
        }

        // Iterate through list of all comptitions and retrieve data stored for it.
        for (int i = 0; i < Singleton<GameDataManager>.Instance.CareerStaticData.Competitions.Count; i++)
        {
          // Only ids present in the static career data are read, so saved entries for any other
          // competition id are skipped on load.
          int compId = Singleton<GameDataManager>.Instance.CareerStaticData.Competitions[i].CompetitionId;

          // Performance
          if (data.ContainsKey("P_" + compId))
          {
            // Parsing the ToString form accepts the value whether the decoder produced a number or
            // text; e.g. competition 12 is read from key P_12.
            int performance = int.Parse(data["P_" + compId].ToString());

            if (PerformanceInCompetitions.ContainsKey(compId))
            {
              PerformanceInCompetitions[compId] = performance;
            }
            else
            {
              PerformanceInCompetitions.Add(compId, performance);
            }
          }

          // Non-claimed status
          if (data.ContainsKey("NC_" + compId))
          {
            // The NC_ value must read as True or False for bool.Parse to accept it.
            bool notClaimed = bool.Parse(data["NC_" + compId].ToString());

            if (this.NotClaimedCompetitionObjectives.ContainsKey(compId))
            {
              this.NotClaimedCompetitionObjectives[compId] = notClaimed;
            }
            else
            {
              this.NotClaimedCompetitionObjectives.Add(compId, notClaimed);
            }
          }
        }
      }
    }





    public Dictionary<string, object> SaveToJSONObject()
    {
      UnityEngine.Debug.LogError("SaveToJSONObject not implemented!");

      return null;
    }

    public string SaveToJSON()
    {
      Hashtable data = SaveToJSONCreateHashtable();
      return MiniJSON.JsonEncode(data);
    }

    public Hashtable SaveToJSONCreateHashtable()
    {
      Hashtable data = new Hashtable();
      // Timestamp is written even when null, so the hashtable always has at least one entry;
      // HaveOnlyTimestampToSave depends on that count.
      data["Timestamp"] = Timestamp;

      if (CompetitionRelationId != null)
      {
        data["CRelId"] = CompetitionRelationId;
      }


      foreach (KeyValuePair<int, int> kvp in PerformanceInCompetitions)
      {
        // Keys are prefix plus id, e.g. id 12 with performance 3 gives P_12 = 3, the same names
        // LoadFromJSON looks up.
        data["P_" + kvp.Key] = kvp.Value;
      }

      foreach (KeyValuePair<int, bool> kvp in NotClaimedCompetitionObjectives)
      {
        data["NC_" + kvp.Key] = kvp.Value;
      }

      return data;
    }
    #endregion

    #region Methods - separatedAdditionalData

    public void LoadFromJSONAdditionalData(string json)
    {
      if (json != null)
      {
        Hashtable data = (Hashtable)MiniJSON.JsonDecode(json);
        if (data != null)
        {
          this.LoadFromJSONInternalAdditionalData(data);
        }
      }
    }

    public void LoadFromJSONObjectAdditionalData(object json)
    {
      if (json != null)
      {
        if (json is Dictionary<string, object>)
        {
          Dictionary<string, object> data = json as Dictionary<string, object>;
          this.LoadFromJSONInternalAdditionalData(new Hashtable(data));
        }
      }
    }

    private void LoadFromJSONInternalAdditionalData(Hashtable data)
    {
      UnityEngine.Debug.LogError("LoadFromJSONInternalAdditionalData not implemented in LVL1");
    }






    public string SaveToJSONAdditionalData()
    {
      return MiniJSON.JsonEncode(new Hashtable(this.SaveToJSONInternalAdditionalData(false)));
    }

    public Dictionary<string, object> SaveToJSONObjectAdditionalData()
    {
      return this.SaveToJSONInternalAdditionalData(true);
    }

    public Dictionary<string, object> SaveToJSONInternalAdditionalData(bool asObject)
    {
      UnityEngine.Debug.LogError("SaveToJSONInternalAdditionalData not implemented in LVL1");

      Dictionary<string, object> data = new Dictionary<string, object>();

      return data;
    }

    #endregion

    public bool HaveOnlyTimestampToSave()
    {
      Hashtable data = this.SaveToJSONCreateHashtable();
      // An empty career yields only the Timestamp entry, so the count is 1 and the result is true;
      // any relation id, performance or claim flag pushes it above 1.
      if ((data != null) && (data.Count > 1))
      {
        return false;
      }
      return true;
    }

    /// <summary>
    /// Overwrites the stored performance and claim flag with the current values from the
    /// competition's detailed progress, whether they went up or down.
    /// </summary>
    public void Update(LVL3ProgressData progressData)
    {
      int compId = progressData.CompetitionId;

      int performance = progressData.ObjectivesData.Performance;
      int maxPerformance = 5;

      if (this.PerformanceInCompetitions.ContainsKey(compId))
      {
        this.PerformanceInCompetitions[compId] = performance;
      }
      else
      {
        this.PerformanceInCompetitions.Add(compId, performance);
      }



      bool isThereAnythingToClaim = progressData.ObjectivesData.IsThereAnythingToClaim();
      if (this.NotClaimedCompetitionObjectives.ContainsKey(compId))
      {
        this.NotClaimedCompetitionObjectives[compId] = isThereAnythingToClaim;
      }
      else
      {
        this.NotClaimedCompetitionObjectives.Add(compId, isThereAnythingToClaim);
      }
    }
  }
}
