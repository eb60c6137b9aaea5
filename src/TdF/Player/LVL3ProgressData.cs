/*
 * Holds the detailed save for one competition: objectives, current stage, energy points, started
 * flag and the teams taking part, plus per-stage objectives saved as separate additional data. The
 * constructor seeds objective objects from the career's competition state when GameDataManager and
 * its state are available, so StageObjectivesData gets one entry per stage found there. Main and
 * additional data each save either as a MiniJSON string or as a dictionary of objects, chosen by
 * the asObject flag; loading accepts either form and checks each entry's runtime type. Team data
 * is kept in both forms so either save style can be written after a load.
 */
namespace TdF.Player
{
  using System.Collections;
  using System.Collections.Generic;

  public class LVL3ProgressData : ISavedData
  {
    #region Fields

    private bool _started;
    /// <summary>
    /// Raised by the CurrentEtapeId setter; loading writes _currentEtapeId directly, so a load does
    /// not raise it.
    /// </summary>
    private bool _shouldBeSaved;
    private long _currentEtapeId;
    private int _energyPointsAvailable;

    /// <summary>
    /// Holds data only about team data (graphics are filtered out).
    /// </summary>
    public List<string> TourTeamsJson;
    /// <summary>
    /// Same teams as TourTeamsJson in object form; LoadFromJSONInternal keeps both lists filled.
    /// </summary>
    public List<object> TourTeamsJsonObjects;

    public CompetitionObjectivesData ObjectivesData;
    public List<EtapeObjectivesData> StageObjectivesData;
    #endregion

    #region Constructor

    public LVL3ProgressData(int competitionId)
    {
      CompetitionId = competitionId;
      // Tag embeds the id, e.g. competition 7 gives LVL3_7; a later load with another CId changes
      // CompetitionId but not Tag.
      Tag = "LVL3_" + competitionId;
      Timestamp = null;
      _started = false;
      _shouldBeSaved = false;

      // if possible set objectives from competition state.
      CompetitionStateData compData =
        Singleton<GameDataManager>.Instance != null
        && Singleton<GameDataManager>.Instance.CareerStateData != null
        ? Singleton<GameDataManager>.Instance.CareerStateData.FindCompetition(competitionId)
        : null;

      TourTeamsJson = new List<string>();
      TourTeamsJsonObjects = new List<object>();

      // ObjectivesData is created even when no competition state was found, with null passed on.
      ObjectivesData = new CompetitionObjectivesData(compData);

      StageObjectivesData = new List<EtapeObjectivesData>();

      if (compData != null)
      {
        // Stage entries follow the state's stage list by position, which the S-keys of the
        // additional data rely on.
        for (int i = 0; i < compData.EtapesDataList.Count; i++)
        {
          StageObjectivesData.Add(new EtapeObjectivesData(compData.EtapesDataList[i]));
        }
      }
    }

    #endregion

    #region Properties

    public string Tag { get; set; }
    public string Timestamp { get; set; }

    public int CompetitionId { get; private set; }

    #region Data properties

    public bool Started
    {
      get { return _started; }
      set
      {
        _started = value;
      }
    }

    public bool ShouldBeSaved
    {
      get { return _shouldBeSaved; }
      set { _shouldBeSaved = value; }
    }

    public long CurrentEtapeId
    {
      get
      {
        return _currentEtapeId;
      }
      set
      {
        _currentEtapeId = value;
        // Any stage change marks the data as needing a save.
        ShouldBeSaved = true;
      }
    }

    /// <summary>
    /// Returns stored energy points which can be used to avoid fatique loose.
    /// </summary>
    public int EnergyPointsAvailable
    {
      get
      {
        return _energyPointsAvailable;
      }
      set
      {
        _energyPointsAvailable = value;
      }
    }

    #endregion

    #endregion

    #region Methods

    #region Loading

    public void LoadFromJSON(string json)
    {
      if (json != null)
      {
        Hashtable data = (Hashtable)MiniJSON.JsonDecode(json);
        if (data != null)
        {
          this.LoadFromJSONInternal(data);
        }
      }
    }

    public void LoadFromJSONObject(object json)
    {
      if (json != null)
      {
        if (json is Dictionary<string, object>)
        {
          Dictionary<string, object> data = json as Dictionary<string, object>;
          this.LoadFromJSONInternal(new Hashtable(data));
        }
      }
    }

    private void LoadFromJSONInternal(Hashtable data)
    {
      if (data != null)
      {
        if (data.ContainsKey("CId"))
        {
          this.CompetitionId = int.Parse(data["CId"].ToString());
        }

        if (data.ContainsKey("Obj"))
        {
          // Obj holds a nested JSON string when written by SaveToJSON and a nested object when
          // written by SaveToJSONObject, so the runtime type picks the loader.
          if (data["Obj"] is string)
          {
            this.ObjectivesData.LoadFromJson((string)data["Obj"]);
          }
          else
          {
            this.ObjectivesData.LoadFromJsonObject(data["Obj"]);
          }
        }

        if (data.ContainsKey("Started"))
        {
          // Started is saved only when true, as its ToString text, so a missing key means false.
          _started = bool.Parse((string)data["Started"]);
        }
        else
        {
          _started = false;
        }

        if (data.ContainsKey("CurrEId"))
        {
          // Parsed from the int text that SaveToJSONInternal writes and assigned to the field,
          // bypassing the setter; a missing key keeps the previous id.
          _currentEtapeId = int.Parse((string)data["CurrEId"]);
        }

        if (data.ContainsKey("EPAv"))
        {
          // EPAv is written only when nonzero, so its absence means 0; ToString lets a numeric or
          // text value parse.
          _energyPointsAvailable = int.Parse(data["EPAv"].ToString());
        }
        else
        {
          _energyPointsAvailable = 0;
        }
        
        this.TourTeamsJson.Clear();
        this.TourTeamsJsonObjects.Clear();

        // Team entries are read as T_0, T_1 and so on until the first missing index, so a gap ends
        // the scan.
        for (int i = 0; data.ContainsKey("T_" + i.ToString()); i++)
        {
          if (data["T_" + i.ToString()] is string)
          {
            this.TourTeamsJson.Add((string)data["T_" + i.ToString()]);
          }
          else
          {
            this.TourTeamsJsonObjects.Add(data["T_" + i.ToString()]);
          }
        }

        // When only the object form arrived, each entry is round-tripped through a fresh TeamData
        // to rebuild the string form, keeping both lists in the same order and count.
        if (TourTeamsJson.Count <= 0)
        {
          for (int i = 0; i < TourTeamsJsonObjects.Count; i++)
          {
            TeamData teamData = new TeamData(null, false, false);
            teamData.LoadFromJsonObject(TourTeamsJsonObjects[i], -1);
            TourTeamsJson.Add(teamData.SaveToJson());
          }
        }

        // The same conversion in the other direction for saves that held only JSON strings.
        if (TourTeamsJsonObjects.Count <= 0)
        {
          for (int i = 0; i < TourTeamsJson.Count; i++)
          {
            TeamData teamData = new TeamData(null, false, false);
            teamData.LoadFromJson(TourTeamsJson[i]);
            TourTeamsJsonObjects.Add(teamData.SaveToJsonObject());
          }
        }
      }
    }

    #endregion
    #region Saving

    public string SaveToJSON()
    {
      // The dictionary is copied into a Hashtable for MiniJSON; with asObject false every nested
      // part is already a JSON string.
      return MiniJSON.JsonEncode(new Hashtable(this.SaveToJSONInternal(false)));
    }

    public Dictionary<string, object> SaveToJSONObject()
    {
      return this.SaveToJSONInternal(true);
    }

    public Dictionary<string, object> SaveToJSONInternal(bool asObject)
    {
      Dictionary<string, object> data = new Dictionary<string, object>();
      // Stored as text, which LoadFromJSONInternal parses through ToString.
      data.Add("CId", CompetitionId.ToString());

      if (asObject)
      {
        data.Add("Obj", ObjectivesData.SaveToJsonObject());
      }
      else
      {
        data.Add("Obj", ObjectivesData.SaveToJson());
      }

      // Cast to int so the text matches the int.Parse used on load.
      data.Add("CurrEId", ((int)CurrentEtapeId).ToString());

      if (this.Started)
      {
        data.Add("Started", this.Started.ToString());
      }

      if (EnergyPointsAvailable != 0)
      {
        data.Add("EPAv", EnergyPointsAvailable);
      }

      // Only the list for the chosen form is written; LoadFromJSONInternal rebuilds the other list
      // from it.
      if (asObject)
      {
        for (int i = 0; i < TourTeamsJsonObjects.Count; i++)
        {
          data.Add("T_" + i, TourTeamsJsonObjects[i]);
        }
      }
      else
      {
        for (int i = 0; i < TourTeamsJson.Count; i++)
        {
          data.Add("T_" + i, TourTeamsJson[i]);
        }
      }

      return data;
    }
    #endregion

    #region Handling data, which can be stored in separated career save file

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
      if (data != null)
      {
        // Only indices already present in StageObjectivesData are filled; saved S-entries past
        // that count are ignored, and missing ones leave their stage untouched.
        for (int i = 0; i < StageObjectivesData.Count; i++)
        {
          string key = "S" + i.ToString();
          if (data.ContainsKey(key))
          {
            if (data[key] is string)
            {
              this.StageObjectivesData[i].LoadFromJson((string)data[key]);
            }
            else
            {
              this.StageObjectivesData[i].LoadFromJsonObject(data[key]);
            }
          }
        }
      }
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
      Dictionary<string, object> data = new Dictionary<string, object>();

      // Keys S0, S1 and so on follow list order, e.g. the third stage is S2, matching what
      // LoadFromJSONInternalAdditionalData reads.
      for(int i = 0; i < this.StageObjectivesData.Count; i++)
      {
        if (asObject)
        {
          data.Add("S" + i.ToString(), this.StageObjectivesData[i].SaveToJsonObject());
        }
        else
        {
          data.Add("S" + i.ToString(), this.StageObjectivesData[i].SaveToJson());
        }
      }

      return data;
    }
    #endregion
    #endregion
  }
}
