using System.Collections.Generic;
using UnityEngine;
using Selrolor.TdF;
using TdF.Player;

/// <summary>
/// Asks the player to rate the game. Rating opens the store page and the question is never asked
/// again; "not now" starts the count of sessions the question waits for.
/// </summary>
public class RateAppModalController : AbstractModalController
{
	protected override void Update()
	{
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			NotNowTapped();
		}
	}

	public void RateTapped()
	{
		Singleton<RateAppHelper>.Instance.AppRatedDontShowAnymore = true;
		Singleton<PlayerProfile>.Instance.SaveRateAppData(true);
		Close();
		Application.OpenURL(Globals.RATE_APP_LINK);
	}

	public void NotNowTapped()
	{
		PlayerStateData playerState = Singleton<GameDataManager>.Instance.PlayerStateData;
		playerState.SessionNumberFromNotLiked = 0;
		playerState.ShouldBeSaved = true;
		Close();
	}

	public override void TransitionOut(UIManager.IInteractiveElement _nextScreen = null, List<System.Action> callbacks = null)
	{
		Disable();
	}
}
