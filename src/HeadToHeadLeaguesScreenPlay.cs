/*
 * Shows the opponent card of the play tab: while no rival has been chosen, and for at least four
 * seconds, it spins placeholders and cycles random fake names and stats. The leagues screen
 * supplies the start callback and tutorial through Refresh and hands in the chosen rival through
 * OpponentChosen. Once both conditions end, SetOpponent fills the card once and Update stops
 * animating. PlayTapped passes the selected rival to the stored callback, gated by tutorial step.
 */
using System;
using TdF.Localization;
using UnityEngine;
using UnityEngine.SocialPlatforms.Impl;
using UnityEngine.UI;
using TMPro;

public class HeadToHeadLeaguesScreenPlay : MonoBehaviour
{
	[SerializeField]
	private GameObject mainContainerParent;

	[SerializeField]
	private GameObject tooManyRivalsInfoParent;

	[SerializeField]
	private Sprite loaderSprite;

	[SerializeField]
	private Sprite profileDefaultSprite;

	[SerializeField]
	private Image loaderIcon;

	[SerializeField]
	private Image avatarIcon;

	[SerializeField]
	private Image flagIcon;

	[SerializeField]
	private Image jerseyIcon;

	[SerializeField]
	private TextMeshProUGUI nameLabel;

	[SerializeField]
	private TextMeshProUGUI paramsLabel;

	[SerializeField]
	private TextMeshProUGUI softReward;

	[SerializeField]
	private TextMeshProUGUI xpReward;

	[SerializeField]
	private TextMeshProUGUI fansReward;

	[SerializeField]
	private Button playButton;

	[SerializeField]
	private TextMeshProUGUI staminaCostLabel;

	private Action<HeadToHeadRivalData> startGameCallback;

	/// <summary>
	/// Minimum seconds the loading animation runs, even when a rival arrives sooner.
	/// </summary>
	private float opponentLoadingMinTime = 4f;

	private float opponentLoadingTimer;

	/// <summary>
	/// Counts down to the next fake-name change; starting at 0 makes the first loading frame change
	/// it at once.
	/// </summary>
	private float opponentLoadingParamsUpdateTimer;

	private bool opponentLoaded;

	/// <summary>
	/// Set by SetOpponent; from then Update only toggles the two containers.
	/// </summary>
	private bool rivalSelectedAndLoaded;

	private HeadToHeadRivalData selectedRival;

	private TutorialData currentTutorialData;

	private void Start()
	{
		// Restarts the minimum loading time and reward labels use the player's league, or the
		// first league when the player has none.
		opponentLoadingTimer = opponentLoadingMinTime;
		rivalSelectedAndLoaded = false;
		string playerLeagueInternalName = Singleton<GameDataManager>.Instance.LeagueInfoList[0].Name;
		Selrolor.Playlive.Entities.League playerLeague = Singleton<PlayliveManager>.Instance.GetPlayerLeague();
		if (playerLeague != null)
		{
			playerLeagueInternalName = playerLeague.Name;
		}
		PlayliveLeagueStaticData playliveLeagueStaticData = Singleton<GameDataManager>.Instance.LeagueStaticDataList.Find((PlayliveLeagueStaticData l) => l.LeagueInternalName.Equals(playerLeagueInternalName));
		if (playliveLeagueStaticData != null)
		{
			softReward.text = "+" + playliveLeagueStaticData.HeadToHeadMatchSoftReward + " " + Singleton<LocalizationManager>.Instance.GetLocalizedString("ID_SHOP_SOFT_CURRENCY").ToLower();
			xpReward.text = "+" + playliveLeagueStaticData.HeadToHeadMatchXpReward + " " + Singleton<LocalizationManager>.Instance.GetLocalizedString("ID_XP_POINTS").ToLower();
			fansReward.text = "+" + playliveLeagueStaticData.HeadToHeadMatchFansReward + " " + Singleton<LocalizationManager>.Instance.GetLocalizedString("ID_FANS").ToLower();
		}
	}

	private void Update()
	{
		// With too many rivals pending, the info panel replaces the whole opponent card.
		bool blockNewRivals = Singleton<PlayliveManager>.Instance.ShouldBlockNewHeadToHeadRivals();
		mainContainerParent.SetActive(!blockNewRivals);
		tooManyRivalsInfoParent.SetActive(blockNewRivals);
		if (rivalSelectedAndLoaded)
		{
			return;
		}
		// Read before the timers drop, so loading still shows on the frame the timer crosses zero.
		bool isOpponentLoading = opponentLoadingTimer > 0f || !opponentLoaded;
		opponentLoadingTimer -= Time.unscaledDeltaTime;
		opponentLoadingParamsUpdateTimer -= Time.unscaledDeltaTime;
		if (isOpponentLoading)
		{
			flagIcon.sprite = loaderSprite;
			jerseyIcon.sprite = loaderSprite;
			avatarIcon.sprite = profileDefaultSprite;
			loaderIcon.transform.parent.gameObject.SetActive(value: true);
			loaderIcon.transform.localEulerAngles += new Vector3(0f, 0f, Time.unscaledDeltaTime * 200f);
			flagIcon.transform.localEulerAngles += new Vector3(0f, 0f, Time.unscaledDeltaTime * 100f);
			jerseyIcon.transform.localEulerAngles += new Vector3(0f, 0f, Time.unscaledDeltaTime * 100f);
			// Every 0.1 seconds a random fake player name and random stats are shown; with Unity's
			// integer Random.Range the upper bounds are exclusive, so rating is 10 to 98, bike 5
			// to 49 and fans 10000 to 99998.
			if (opponentLoadingParamsUpdateTimer <= 0f)
			{
				opponentLoadingParamsUpdateTimer = 0.1f;
				nameLabel.text = Singleton<GameDataManager>.Instance.TournamentsFakePlayerList[UnityEngine.Random.Range(0, Singleton<GameDataManager>.Instance.TournamentsFakePlayerList.Count)].Name;
				HeadToHeadLeaguesScreen.SetParamsText(paramsLabel, UnityEngine.Random.Range(10, 99), UnityEngine.Random.Range(5, 50), Singleton<GameDataManager>.Instance.LeagueInfoList[UnityEngine.Random.Range(0, Singleton<GameDataManager>.Instance.LeagueInfoList.Count)].Name, UnityEngine.Random.Range(10000, 99999), onlyTeamAndBike: false);
			}
		}
		else
		{
			SetOpponent();
		}
	}

	/// <summary>
	/// Called by the leagues screen on each refresh; the cost label shows the normal ticket cost
	/// even in the tutorial.
	/// </summary>
	public void Refresh(Action<HeadToHeadRivalData> _startGameCallback, TutorialData _tutorialData)
	{
		startGameCallback = _startGameCallback;
		currentTutorialData = _tutorialData;
		if (staminaCostLabel != null && Singleton<GameDataManager>.Instance.HeadToHeadStaticData != null)
		{
			staminaCostLabel.text = Singleton<GameDataManager>.Instance.HeadToHeadStaticData.GameplayPlaypassCost.ToString();
		}
	}

	/// <summary>
	/// Called by the rival search; setting opponentLoaded lets Update stop the loading once the
	/// minimum time has also passed.
	/// </summary>
	public void OpponentChosen(HeadToHeadRivalData rival)
	{
		opponentLoaded = true;
		selectedRival = rival;
	}

	private void SetOpponent()
	{
		if (selectedRival != null)
		{
			// Hides the loader and stops the spin so flag and jersey show upright.
			loaderIcon.transform.parent.gameObject.SetActive(value: false);
			flagIcon.transform.localEulerAngles = Vector3.zero;
			jerseyIcon.transform.localEulerAngles = Vector3.zero;
			// The avatar is loaded only for rivals with a FacebookId; others keep the default
			// profile sprite set during loading.
			if (selectedRival.FacebookId != null)
			{
				Singleton<FacebookManager>.Instance.LoadProfilePictureWithoutFacebookAPI(selectedRival.FacebookId, delegate(Texture texture)
				{
					HeadToHeadLeaguesScreen.FacebookAvatarLoaded(texture, avatarIcon);
				});
			}
			TdF.ResourcesManagement.Loading.SpriteLoader.LoadSprite(flagIcon, "flagssmall-gfx", selectedRival.Nationality);
			// A Jersey of 0 falls back to the sprite key 23.
			TdF.ResourcesManagement.Loading.SpriteLoader.LoadSprite(jerseyIcon, "teamjerseys-gfx", (selectedRival.Jersey != 0) ? selectedRival.Jersey.ToString() : 23.ToString());
			nameLabel.text = selectedRival.Name;
			HeadToHeadLeaguesScreen.SetParamsText(paramsLabel, selectedRival.TeamRating, selectedRival.BikeLevel, selectedRival.LeagueInternalName, selectedRival.FansCount);
			rivalSelectedAndLoaded = true;
		}
		else
		{
			UnityEngine.Debug.LogError("HeadToHeadLeaguesScreenPlay::SetOpponent - rival is null");
		}
	}

	public bool IsRivalSelected()
	{
		return selectedRival != null;
	}

	public string GetSelectedRivalProfileId()
	{
		if (selectedRival != null)
		{
			return selectedRival.ProfileId;
		}
		return null;
	}

	public void ScoutTapped()
	{
		if (selectedRival != null)
		{
			ScreenManager.Instance.HeadToHeadScoutingModal.Setup(Singleton<GameDataManager>.Instance.MultiplayerStateData.SelectedTeam, selectedRival);
		}
	}

	/// <summary>
	/// Without a tutorial this always starts the game. In the tutorial, steps 1 and 2 advance the
	/// step and start the game, steps 13 and below otherwise do nothing, and steps above 13 start
	/// normally; for example step 5 returns without starting.
	/// </summary>
	public void PlayTapped()
	{
		if (currentTutorialData != null)
		{
			if (currentTutorialData.CurrentStep == 1 || currentTutorialData.CurrentStep == 2)
			{
				currentTutorialData.NextStep();
			}
			else if (currentTutorialData.CurrentStep <= 13)
			{
				return;
			}
		}
		startGameCallback(selectedRival);
	}
}
