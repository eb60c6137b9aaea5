/*
 * Holds one tutorial's steps; its type comes from the first step, or NONE if empty.
 */
using System.Collections.Generic;

public class TutorialStaticData
{
  public List<TutorialStepStaticData> Steps = new List<TutorialStepStaticData>();

  public TutorialType TutorialType
  {
    get
    {
      return Steps != null && Steps.Count > 0 ? Steps[0].TutorialType : TutorialType.NONE;
    }
  }
}
