/*
 * Shows one row of the head-to-head leagues list, setting the local player against one rival.
 * Build fills every label from the rival's match data and works out which stored side belongs to
 * the local player by checking who started the match. Both avatars load through FacebookManager
 * callbacks and reach their images through HeadToHeadLeaguesScreen helpers. Update refreshes the
 * expiry countdown about once per second. The play button appears only on the player's turn and
 * passes the rival to the callback set by Build or replaced by Refresh.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using Selrolor.TdF;
using TdF.Player;
using System;
using Selrolor.Playlive.Entities;
using TdF.Localization;
using TdF.ResourcesManagement.Loading;

public class HeadToHeadLeaguesRivalRow : MonoBehaviour
{
    [SerializeField] private Color backgroundColor1;
    [SerializeField] private Color backgroundColor2;
    [SerializeField] private Image backgroundImage;

    [SerializeField] private Image playerAvatarImage;
    [SerializeField] private TextMeshProUGUI playerNameLabel;
    [SerializeField] private TextMeshProUGUI playerParamsLabel;

    [SerializeField] private Image rivalAvatarImage;
    [SerializeField] private TextMeshProUGUI rivalNameLabel;
    [SerializeField] private TextMeshProUGUI rivalParamsLabel;

    [SerializeField] private Button playButton;
    [SerializeField] private TextMeshProUGUI matchesCountLabel;
    [SerializeField] private TextMeshProUGUI winsCountLabel;
    [SerializeField] private TextMeshProUGUI lastTurnLabel;
    [SerializeField] private TextMeshProUGUI expirationLabel;
    [SerializeField] private TextMeshProUGUI fansEarnedOrLostLabel;
    [SerializeField] private TextMeshProUGUI staminaCostLabel;

    /// <summary>
    /// Set by Build; UpdateExpirationLabel and PlayTapped read it, so Build must run before the row
    /// updates or is tapped.
    /// </summary>
    private HeadToHeadRivalData rivalReference;
    
    private Action<HeadToHeadRivalData> startGameCallback;

    /// <summary>
    /// Counts down in seconds; when it reaches zero the expiry label is rebuilt and the timer is
    /// reset to one second.
    /// </summary>
    private float expirationLabelUpdateTimer = 0;

    public void Build(int index, HeadToHeadRivalData _rivalReference, string faceboookId, Action<HeadToHeadRivalData> _startGameCallback)
    {
        rivalReference =_rivalReference;
        startGameCallback = _startGameCallback;

        // Alternates row colours by index: even rows use the first colour, odd rows the second.
        backgroundImage.color = index % 2 == 0 ? backgroundColor1 : backgroundColor2;

        Singleton<FacebookManager>.Instance.LoadProfilePictureWithoutFacebookAPI(faceboookId, (Texture texture) =>
        {
            HeadToHeadLeaguesScreen.FacebookAvatarLoaded(texture, playerAvatarImage);
        });

        Singleton<FacebookManager>.Instance.LoadProfilePictureWithoutFacebookAPI(rivalReference.FacebookId, (Texture texture) =>
        {
            HeadToHeadLeaguesScreen.FacebookAvatarLoaded(texture, rivalAvatarImage);
        });

        playerNameLabel.text = Singleton<GameDataManager>.Instance.PlayerStateData.PlayerDefinedTeamName;
        rivalNameLabel.text = rivalReference.Name;

        HeadToHeadLeaguesScreen.SetParamsText(playerParamsLabel, Singleton<GameDataManager>.Instance.MultiplayerStateData.SelectedTeam.GetValueAsInteger(), BikeManager.GetAverageBikeLevelOfTeam(Singleton<GameDataManager>.Instance.MultiplayerStateData.SelectedTeam), Singleton<PlayerProfile>.Instance.GetLeagueInternalName(), Singleton<PlayerProfile>.Instance.GetLeagueScore(), true);
        HeadToHeadLeaguesScreen.SetParamsText(rivalParamsLabel, rivalReference.TeamRating, BikeManager.GetAverageBikeLevelOfTeam(rivalReference.Team), rivalReference.LeagueInternalName, rivalReference.FansCount, true);


        // Match data stores results per starter and per challenged player, so this flag picks
        // which side belongs to the local player.
        bool iStarted = rivalReference.MatchData.PlayerIdThatStarted.Equals(Singleton<PlayerProfile>.Instance.GetProfile().Id);

        int matchesCount = rivalReference.MatchData.MatchesPlayedByPlayerThatStarted + rivalReference.MatchData.MatchesPlayedByPlayerThatWasChallenged;
        // Shows games played over the rematch limit, for example 2 played of 5 as "2/5" under the
        // localized matches word.
        matchesCountLabel.text = Singleton<LocalizationManager>.Instance.GetLocalizedString("ID_MATCHES") + "\n" + matchesCount.ToString() + "/" + Singleton<GameDataManager>.Instance.HeadToHeadStaticData.RemachesCount.ToString();

        int myWins = iStarted ? rivalReference.MatchData.MatchesWonByPlayerThatStarted : rivalReference.MatchData.MatchesWonByPlayerThatWasChallenged;
        int rivalWins = !iStarted ? rivalReference.MatchData.MatchesWonByPlayerThatStarted : rivalReference.MatchData.MatchesWonByPlayerThatWasChallenged;

        // The rival's wins come first, then the localized wins word, then the player's own wins.
        winsCountLabel.text = rivalWins.ToString() + " " + Singleton<LocalizationManager>.Instance.GetLocalizedString("ID_WINS") + " " + myWins.ToString();

        bool itsMyTurn = rivalReference.MatchData.IsPlayerTurn();

        playButton.gameObject.SetActive(itsMyTurn);

        TimeSpan l = ServerTime.Now - rivalReference.MatchData.LastTurnDate;
        // Total hours since the last turn are built from days and hours; 1 day 5 hours shows 29h.
        // Minutes are dropped.
        lastTurnLabel.text = string.Format("{0}h", Mathf.Abs(l.Hours + l.Days * 24)) + " " + Singleton<LocalizationManager>.Instance.GetLocalizedString("ID_AGO");

        // Resetting the timer to 0 makes the next call recompute the label at once instead of
        // waiting up to a second.
        expirationLabelUpdateTimer = 0f;
        UpdateExpirationLabel();

        int fansWonOrLostByPlayer = iStarted ? rivalReference.MatchData.FansWonOrLostByPlayerThatStarted : rivalReference.MatchData.FansWonOrLostByPlayerThatWasChallenged;

        if (fansWonOrLostByPlayer == 0)
        {
            fansEarnedOrLostLabel.text = "0";
        }
        else
        {
            // Gains read as earned in green and losses as lost in red, using TextMeshPro rich text
            // with the absolute value, so -30 shows the lost text followed by a red 30.
            fansEarnedOrLostLabel.text = Singleton<LocalizationManager>.Instance.GetLocalizedString(fansWonOrLostByPlayer > 0 ? "ID_EARNED" : "ID_LOST") + " " + "<color=" + (fansWonOrLostByPlayer > 0 ? "green" : "red") + ">" + Mathf.Abs(fansWonOrLostByPlayer).ToString() + "</color>";
        }

        // The stamina cost label is optional on the prefab, so it is filled only when both it and
        // the static data exist.
        if (staminaCostLabel != null && Singleton<GameDataManager>.Instance.HeadToHeadStaticData != null)
        {
            staminaCostLabel.text = Singleton<GameDataManager>.Instance.HeadToHeadStaticData.GameplayPlaypassCost.ToString();
        }
    }

    /// <summary>
    /// Replaces only the play callback; labels keep the values from the last Build.
    /// </summary>
    public void Refresh(Action<HeadToHeadRivalData> _startGameCallback)
    {
        startGameCallback = _startGameCallback;
    }

	void Update ()
    {
        UpdateExpirationLabel();
	}

    private void UpdateExpirationLabel()
    {
        expirationLabelUpdateTimer -= Time.deltaTime;

        if (expirationLabelUpdateTimer <= 0)
        {
            expirationLabelUpdateTimer = 1f;

            // Remaining time is shown as total hours, minutes and seconds, so 1 day 2 hours 3
            // minutes 4 seconds shows 26:03:04. Once the expiry date has passed, the localized
            // expired text is shown instead.
            TimeSpan tSpan = rivalReference.MatchData.ExpirationDate - ServerTime.Now;

            if (tSpan.TotalSeconds > 0)
            {
                expirationLabel.text = String.Format("{0}:{1:D2}:{2:D2}", Mathf.Abs(tSpan.Hours + tSpan.Days * 24), Mathf.Abs(tSpan.Minutes), Mathf.Abs(tSpan.Seconds));
            }
            else
            {
                expirationLabel.text = Singleton<LocalizationManager>.Instance.GetLocalizedString("ID_EXPIRED");
            }
        }   
    }


    public void PlayTapped()
    {
        startGameCallback.Invoke(rivalReference);
    }

    public void SimulateRivalPlaying()
    {
    }
}
