/*
 * Shows tour tickets as a count, a refill timer text and a proportional progress bar. Start caches
 * localized strings, Update refreshes the display about once per second, and MainHUD also calls
 * UpdateStaminaCounter directly.
 */
using TdF;
using TdF.Player;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class StaminaController : MonoBehaviour
{
	[SerializeField]
	private TextMeshProUGUI labelCounter;

	[SerializeField]
	private TextMeshProUGUI labelTimer;

	[SerializeField]
	private Image progressBarImage;

	/// <summary>
	/// Static, so every instance shares the cached text. These stay empty until a Start has run.
	/// </summary>
	private static string ID_FULL_STRING = string.Empty;

	private static string ID_RESTORE_STRING = string.Empty;

	/// <summary>
	/// Starts at 0, so the first Update refreshes at once.
	/// </summary>
	private float timer;

	private void Start()
	{
		ID_FULL_STRING = Singleton<TdF.Localization.LocalizationManager>.Instance.GetLocalizedString("ID_FULL");
		// The trailing space separates this text from the time value appended after it.
		ID_RESTORE_STRING = Singleton<TdF.Localization.LocalizationManager>.Instance.GetLocalizedString("ID_RESTORE_IN") + " ";
	}

	private void Update()
	{
		timer -= Time.deltaTime;
		if (timer <= 0f)
		{
			timer = 1f;
			UpdateStaminaCounter();
		}
	}

	public void UpdateStaminaCounter()
	{
		Singleton<Controller>.Instance.InitCheck();
		int tourTickets = Singleton<PlayerProfile>.Instance.PlayerStateData.TourTickets;
		int maxTickets = Singleton<GameDataManager>.Instance.TourTicketStaticData.MaxTickets;
		labelCounter.text = tourTickets + "/" + maxTickets;
		if (Singleton<PlayerProfile>.Instance.PlayerStateData.IsTickesFull())
		{
			labelTimer.text = ID_FULL_STRING;
		}
		else
		{
			labelTimer.text = ID_RESTORE_STRING + Singleton<PlayerProfile>.Instance.PlayerStateData.GetTimeLeftForNextTourTicket();
		}
		// Fill ratio: 3 of 5 tickets gives 0.6, more tickets than the maximum clamps to 1, and a
		// maximum of 0 or less gives a full bar without dividing. anchorMax.x sets the width as a
		// fraction of the parent.
		float x = ((maxTickets <= 0) ? 1f : Mathf.Min(1f, tourTickets / (float)maxTickets));
		progressBarImage.rectTransform.anchorMax = new Vector2(x, 1f);
		progressBarImage.rectTransform.anchoredPosition = new Vector2(0f, 0f);
	}
}
