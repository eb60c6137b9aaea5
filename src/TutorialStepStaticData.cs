/// <summary>
/// Per-step tutorial settings: text, box position, trigger screen, gameplay pause, and whether taps
/// can advance it.
/// </summary>
public class TutorialStepStaticData
{
  public TutorialType TutorialType = 0;
  public int StepNumber = 0;
  public int PositionIndex = 0;
  public string TextLocalizationId = null;
  public bool IsSpecialActionNeeded = false;
  public bool ShouldPauseGameplay = false;
  public int SpecialValue;
  public string ScreenToTriggerOn = null;
}
