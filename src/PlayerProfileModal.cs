using TMPro;
using TdF.Player;

/// <summary>
/// The player's profile: the team's name.
/// </summary>
public class PlayerProfileModal : AbstractModalController
{
	public TextMeshProUGUI teamNameLabel;

	public void Setup()
	{
		if (teamNameLabel != null)
		{
			teamNameLabel.text = PlayerProfile.Instance.UniqueTeamName;
		}
		Open();
	}
}
