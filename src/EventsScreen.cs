using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The events hub: the daily challenge, the weekly and one-day events, the pack event and the bike
/// parts event side by side in a scroll. A redirect can ask it to open scrolled to one of them.
/// </summary>
public class EventsScreen : AbstractScreen
{
	[SerializeField]
	private DailyChallengeController dailyChallengeController;
	[SerializeField]
	private WeeklyEventController weeklyEventController;
	[SerializeField]
	private WeeklyEventController oneDayEventController;
	[SerializeField]
	private ScrollRect scroll;
	[SerializeField]
	private RectTransform dailyChallengeWindow;
	[SerializeField]
	private RectTransform packEventWindow;
	[SerializeField]
	private RectTransform bikePartsEventWindow;

	public bool ScrollToDailyChallengeWindow;
	public bool ScrollToPackEventWindow;
	public bool ScrollToBikePartsEventWindow;

	public override void TransitionIn()
	{
		SetupDailyChallenge();
		SetupWeeklyEvents();
		if (ScrollToDailyChallengeWindow)
		{
			ScrollTo(dailyChallengeWindow);
		}
		else if (ScrollToPackEventWindow)
		{
			ScrollTo(packEventWindow);
		}
		else if (ScrollToBikePartsEventWindow)
		{
			ScrollTo(bikePartsEventWindow);
		}
		ScrollToDailyChallengeWindow = false;
		ScrollToPackEventWindow = false;
		ScrollToBikePartsEventWindow = false;
		base.TransitionIn();
	}

	/// <summary>
	/// Opens the daily challenge screen once its data is fetched; false when the challenge can't
	/// be opened now (outdated, or a fetch already running).
	/// </summary>
	public bool GoToDailyChallengeLVL2()
	{
		SetupDailyChallenge();
		return dailyChallengeController.GoToLVL2WithCheck();
	}

	private void SetupDailyChallenge()
	{
		if (dailyChallengeController != null && !dailyChallengeController.SetupDone)
		{
			dailyChallengeController.Setup(OpenDailyChallengeScreen, RefreshTopUI);
		}
	}

	// Each window opens the events' screen set up for its type, as the redirect after its race does.
	private void SetupWeeklyEvents()
	{
		if (weeklyEventController != null)
		{
			weeklyEventController.Setup(TournamentType.STANDARD, OpenWeeklyEventScreen, RefreshTopUI);
		}
		if (oneDayEventController != null)
		{
			oneDayEventController.Setup(TournamentType.ONE_DAY_EVENT, OpenWeeklyEventScreen, RefreshTopUI);
		}
	}

	private void OpenWeeklyEventScreen(TournamentType type)
	{
		TDFScreenManager screens = ScreenManager.Instance as TDFScreenManager;
		(screens.WeeklyEventScreen as WeeklyScreen).Setup(type);
		screens.Change(screens.WeeklyEventScreen);
	}

	private void OpenDailyChallengeScreen()
	{
		ScreenManager.Instance.Change((ScreenManager.Instance as TDFScreenManager).DailyChallengeScreen);
	}

	private void RefreshTopUI()
	{
		(ScreenManager.Instance as TDFScreenManager).topUI.refresh();
	}

	/// <summary>
	/// Moves the scroll's content so the window stands at the view's left edge.
	/// </summary>
	private void ScrollTo(RectTransform window)
	{
		if (scroll == null || scroll.content == null || window == null)
		{
			return;
		}
		scroll.velocity = Vector2.zero;
		scroll.content.anchoredPosition = new Vector2(-window.anchoredPosition.x, scroll.content.anchoredPosition.y);
	}
}
