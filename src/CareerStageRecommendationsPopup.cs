using TMPro;

/// <summary>
/// Shows a career stage, from its start city to its end city, before the player prepares the team
/// for it.
/// </summary>
public class CareerStageRecommendationsPopup : AbstractModalController
{
	public TextMeshProUGUI stageLabel;

	public void Setup(EtapeStaticData stage)
	{
		if (stageLabel != null)
		{
			stageLabel.text = stage.StartCity + " - " + stage.EndCity;
		}
		Open();
	}
}
