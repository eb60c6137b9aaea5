using System.Collections.Generic;
using UnityEngine;
using Selrolor.TdF;
using TdF.Player;

/// <summary>
/// Asks the player to rate the game. Confirming opens the store page and the question is never
/// asked again; cancelling ("not now") starts the count of sessions the question waits for.
/// </summary>
public class RateAppModalController : AbstractModalController
{
	protected override void Update()
	{
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			onCancel();
		}
	}

	public override void onConfirm()
	{
		Singleton<RateAppHelper>.Instance.AppRatedDontShowAnymore = true;
		Singleton<PlayerProfile>.Instance.SaveRateAppData(true);
		Application.OpenURL(Globals.RATE_APP_LINK);
		base.onConfirm();
	}

	public override void onCancel()
	{
		PlayerStateData playerState = Singleton<GameDataManager>.Instance.PlayerStateData;
		playerState.SessionNumberFromNotLiked = 0;
		playerState.ShouldBeSaved = true;
		base.onCancel();
	}

	public override void TransitionOut(UIManager.IInteractiveElement _nextScreen = null, List<System.Action> callbacks = null)
	{
		Disable();
	}
}
