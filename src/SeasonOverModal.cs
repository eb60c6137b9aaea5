using System.Collections.Generic;
using TMPro;
using UnityEngine;
using TdF.Player;

/// <summary>
/// Tells the player that the season is over and a new one starts, with the new season's number.
/// </summary>
public class SeasonOverModal : AbstractModalController
{
	[SerializeField]
	private TextMeshProUGUI seasonLabel;

	public void Setup()
	{
		if (seasonLabel != null)
		{
			seasonLabel.text = Singleton<global::TdF.Localization.LocalizationManager>.Instance.GetLocalizedString("ID_SEASON") + " " + Singleton<PlayerProfile>.Instance.GetSeasonNumber();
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

	public override void TransitionOut(UIManager.IInteractiveElement _nextScreen = null, List<System.Action> callbacks = null)
	{
		Disable();
	}
}
