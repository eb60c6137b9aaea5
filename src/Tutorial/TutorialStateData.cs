/*
 * Holds progress for every tutorial type except NONE, keyed by type, and converts it to and from
 * JSON. Saving writes a Timestamp plus one entry per tutorial, either as encoded JSON strings or
 * as nested dictionaries, and loading accepts either form per entry. Each TutorialData gets the
 * static data matching its type and a callback that sets ShouldBeSaved, so progress in any
 * tutorial marks the whole state as needing a save.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Tutorial {
  public class TutorialStateData
  {
    public string Timestamp { get; set; }

    private Dictionary<TutorialType, TutorialData> tutorials = new Dictionary<TutorialType, TutorialData>();

    /// <summary>
    /// Only set here, by the callback handed to every TutorialData.
    /// </summary>
    public bool ShouldBeSaved = false;

    public TutorialStateData()
    {
      Reset();
    }

    public string SaveToJSON()
    {
      return MiniJSON.JsonEncode(new Hashtable(SaveToJSONInternal(false)));
    }

    public Dictionary<string, object> SaveToJSONObject()
    {
      return SaveToJSONInternal(true);
    }

    public Dictionary<string, object> SaveToJSONInternal(bool asObject)
    {
      Dictionary<string, object> data = new Dictionary<string, object>();

      data.Add("Timestamp", Timestamp);

      foreach (KeyValuePair<TutorialType, TutorialData> record in tutorials)
      {
        if (asObject)
        {
          // Keys use the enum's integer value, e.g. a type whose value is 3 is stored under T_3.
          data.Add("T_" + ((int)record.Key).ToString(), record.Value.SaveToJSONObject());
        }
        else
        {
          data.Add("T_" + ((int)record.Key).ToString(), record.Value.SaveToJSON());
        }
      }

      return data;
    }

    public void LoadFromJSON(string json)
    {
      if (json != null)
      {
        Hashtable data = (Hashtable)MiniJSON.JsonDecode(json);
        if (data != null)
        {
          LoadFromJSONInternal(data);
        }
      }
    }

    public void LoadFromJSONObject(object json)
    {
      if (json != null && json is Dictionary<string, object>)
      {
        Dictionary<string, object> obj = json as Dictionary<string, object>;
        LoadFromJSONInternal(new Hashtable(obj));
      }
    }

    private void LoadFromJSONInternal(Hashtable data)
    {
      if (data != null)
      {
        if (data.ContainsKey("Timestamp"))
        {
          Timestamp = data["Timestamp"].ToString();
        }

        // Missing entries are created before reading, and types absent from the data keep their
        // current step.
        foreach (TutorialType type in Enum.GetValues(typeof(TutorialType)))
        {
          if (type != TutorialType.NONE)
          {
            if (!tutorials.ContainsKey(type))
            {
              // Find returns null when no static data matches, and such a TutorialData reports
              // itself finished.
              tutorials.Add(type, new TutorialData(TutorialProgressedCallback
                , GameDataManager.Instance.TutorialsStaticDataList.Find(t => t.TutorialType == type)));
            }
            string tKey = "T_" + ((int)type).ToString();
            if (data.ContainsKey(tKey))
            {
              // A string value is the nested encoding from SaveToJSON. Anything else is passed on,
              // and TutorialData reads it only if it is a Dictionary.
              if (data[tKey] is string)
              {
                tutorials[type].LoadFromJSON(data[tKey].ToString());
              }
              else
              {
                tutorials[type].LoadFromJSONObject(data[tKey]);
              }
            }
          }
        }
      }
    }

    public void Reset()
    {
      if (tutorials != null)
      {
        tutorials.Clear();
      }
      // Dropping the dictionary discards all progress, and InitIfNeeded then refills it with fresh
      // step-zero entries.
      tutorials = new Dictionary<TutorialType, TutorialData>();
      InitIfNeeded();
    }

    private void InitIfNeeded()
    {
      if (tutorials == null)
      {
        tutorials = new Dictionary<TutorialType, TutorialData>();
      }
      foreach (TutorialType type in Enum.GetValues(typeof(TutorialType)))
      {
        if (type != TutorialType.NONE)
        {
          if (!tutorials.ContainsKey(type))
          {
            tutorials.Add(type, new TutorialData(TutorialProgressedCallback
              , GameDataManager.Instance.TutorialsStaticDataList.Find(t => t.TutorialType == type)));
          }
        }
      }
    }

    public TutorialData GetTutorialOfType(TutorialType type)
    {
      // NONE is never stored, so it always yields null.
      return tutorials.ContainsKey(type) ? tutorials[type] : null;
    }

    public TutorialData GetTutorialOfTypeIfNotFinished(TutorialType type)
    {
      TutorialData data = GetTutorialOfType(type);
      // Finished tutorials come back as null, so callers treat them as absent.
      if (data != null && !data.IsFinished())
      {
        return data;
      }
      return null;
    }

    private void TutorialProgressedCallback()
    {
      ShouldBeSaved = true;
    }
  }
}
