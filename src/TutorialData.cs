/*
 * Tracks the current step of one tutorial against its static step list, and persists only whether
 * the tutorial is finished. Advancing past the last step, or resetting, runs Finalize. Finalize
 * fires the progress callback, clears the controller's current tutorial and asks the player
 * profile to save the tutorial state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GameAnalyticsSDK;

public class TutorialData
{
  public TutorialStaticData StaticData;
  /// <summary>
  /// Receives the owner's progress callback and is invoked from Finalize.
  /// </summary>
  private Action tutorialFinishedCallback;
  private int currentTutorialStep;

  public TutorialData(Action _tutorialProgressedCallback, TutorialStaticData _staticData)
  {
    tutorialFinishedCallback = _tutorialProgressedCallback;
    StaticData = _staticData;
  }

  public int CurrentStep
  {
    get
    {
      return currentTutorialStep;
    }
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

    // Only completion is stored. With 5 steps, step 5 writes "1" and any earlier step writes "0".
    // asObject changes nothing, because the value is a plain string.
    data.Add("F", currentTutorialStep == StaticData.Steps.Count ? "1" : "0");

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
    if (data != null && data.ContainsKey("F"))
    {
      // int.Parse throws on a non-numeric value, and any number other than 1 restarts the tutorial
      // at step 0.
      if (int.Parse(data["F"].ToString()) == 1)
      {
        //We load directly at the end, if needed, because the save is at the end
        currentTutorialStep = StaticData.Steps.Count;
      }
      else
      {
        currentTutorialStep = 0;
      }
    }
  }

  public bool IsFinished()
  {
    // Missing static data or steps count as finished, so such a tutorial is never shown.
    return StaticData == null || StaticData.Steps == null || currentTutorialStep >= StaticData.Steps.Count;
  }

  public bool IsNeededNowForScreen(string name)
  {
    if (CurrentStep >= 0 && CurrentStep < StaticData.Steps.Count
      && StaticData.Steps[CurrentStep].ScreenToTriggerOn.Equals(name))
      return true;

    return false;
  }

  public void NextStep()
  {
    currentTutorialStep++;
    // The event carries the new step: moving from step 2 to 3 reports 3.
    GameAnalytics.NewDesignEvent("Tutorial:" + StaticData.TutorialType.ToString() + ":" + (CurrentStep).ToString());
    if (IsFinished())
      Finalize();
  }

  public void PreviousStep()
  {
    currentTutorialStep--;
    if (currentTutorialStep < 0)
      currentTutorialStep = 0;
  }

  public void BoxTapped()
  {
    // Steps needing a special action ignore taps and advance only through a direct NextStep call.
    if (CurrentStep >= 0 && CurrentStep < StaticData.Steps.Count
      && !StaticData.Steps[CurrentStep].IsSpecialActionNeeded)
    {
      NextStep();
    }
  }

  public void Reset()
  {
    currentTutorialStep = 0;
    // Resetting also goes through Finalize, so it clears the current tutorial and triggers the
    // same save as finishing.
    Finalize();
  }

  private void Finalize()
  {
    if (tutorialFinishedCallback != null)
      tutorialFinishedCallback();

    Tutorial.TutorialController.Instance.SetCurrentTutorial(null);

    TdF.Player.PlayerProfile.Instance.SaveTutorialStateData(null, true);
  }
}
