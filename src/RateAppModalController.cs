using Selrolor.TdF;
using TdF.Player;
using UnityEngine;

/// <summary>
/// Asks the player to rate the game. Rating opens the store page and the question is not asked
/// again; closing leaves it to be asked another time.
/// </summary>
public class RateAppModalController : AbstractModalController
{
	[SerializeField]
	private string storeUrl;

	public override void onConfirm()
	{
		RateAppHelper.Instance.AppRatedDontShowAnymore = true;
		PlayerProfile.Instance.SaveRateAppData(true);
		Application.OpenURL(storeUrl);
		base.onConfirm();
	}
}
