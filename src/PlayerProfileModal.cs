/*
 * Shows the player's team name, level, XP against the XP needed for the next level, and a fill
 * bar, all read from the game data, then opens itself as the active interactive element. Escape
 * closes it, and closing only disables it.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using TdF.Player;

/// <summary>
/// The player's profile: team name, level and the experience towards the next level.
/// </summary>
public class PlayerProfileModal : AbstractModalController
{
	[SerializeField]
	private TextMeshProUGUI teamNameLabel;
	[SerializeField]
	private TextMeshProUGUI levelLabel;
	[SerializeField]
	private TextMeshProUGUI xpLabel;
	[SerializeField]
	private Image levelProgressBar;

	public void Setup()
	{
		// Each widget is optional in the prefab, and a missing one is skipped.
		PlayerStateData playerState = Singleton<GameDataManager>.Instance.PlayerStateData;
		if (teamNameLabel != null)
		{
			teamNameLabel.text = Singleton<PlayerProfile>.Instance.UniqueTeamName;
		}
		if (levelLabel != null)
		{
			levelLabel.text = playerState.Level.ToString();
		}
		if (xpLabel != null)
		{
			xpLabel.text = playerState.XP + " / " + playerState.XPNeededForNextLevel;
		}
		if (levelProgressBar != null)
		{
			// LevelProgress goes straight into the fill, which runs from 0 for empty to 1 for
			// full.
			levelProgressBar.fillAmount = playerState.LevelProgress;
		}
		ScreenManager.Instance.OpenInteractiveElement(this);
	}

	protected override void Update()
	{
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			Close();
		}
	}

	/// <summary>
	/// The next screen and the callbacks are ignored, so closing never hands over to another
	/// element and runs none of the callbacks.
	/// </summary>
	public override void TransitionOut(UIManager.IInteractiveElement _nextScreen = null, List<System.Action> callbacks = null)
	{
		Disable();
	}
}
