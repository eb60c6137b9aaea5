/*
 * Shows one weekly multiplayer event's leaderboard for the chosen jersey classification: the top
 * fifty entries and, when the player ranks lower, a separator and a window of entries near the
 * player. Update calls Refresh every frame until the event's data exists. Refresh loads the jersey
 * tab sprites and stamina cost once, fetches current leaderboards and ranks, and then invokes
 * whichever Show method the currentShowRanking delegate holds. Each Show method fills the player's
 * own row, chains two score requests and passes both lists to FillRanking, which reuses pooled
 * rows through CreateRowObject.
 */
using System.Collections.Generic;
using Selrolor.Playlive.Entities;
using TdF.Localization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using TdF.Player;
using TdF.ResourcesManagement.Loading;

public class WeeklyEventMultiplayerRanking : MonoBehaviour
{
    private enum EJersyType
    {
        YELLOW,
        GREEN,
        POLKA
    }

    /// <summary>
    /// Created the first time a gap needs marking and kept afterwards; later lists only toggle it
    /// and move it.
    /// </summary>
    private GameObject separatorObject;

    [SerializeField] private Transform rankingRowsParent;
    /// <summary>
    /// Row views indexed by display slot; this class only adds to the list, and rows past the
    /// current list's length stay hidden.
    /// </summary>
    public List<RankingDetailContainer> rankingObjects = new List<RankingDetailContainer>();

    [SerializeField] private GameObject rankingRowPrefab;
    [SerializeField] private GameObject rankingSpacingRowPrefab;

    public TournamentType TournamentType;
    public List<TeamButtonsTabs> teamButtonList = new List<TeamButtonsTabs>();
    public Image SprintRankingJerseyImage;
    public Image TimeRankingJerseyImage;
    public Image MountainRankingJerseyImage;
    public RankingDetailContainer PlayerRank;
    public TextMeshProUGUI headerVictoriesOrPoints, competitionName;
    [SerializeField] private TextMeshProUGUI staminaCost;

    private MultiplayerStateData multiplayerData;
    private bool refreshed = false;

    /// <summary>
    /// Set by Awake to yellow and overwritten by tab clicks and by each Show method; Refresh calls
    /// it once the leaderboards arrive.
    /// </summary>
    private System.Action currentShowRanking;

    private bool waitingPlaylive = false;

    private void Awake()
    {
        currentShowRanking = ShowYellowRanking;
    }

    private void OnEnable()
    {
        for (int i = 0; i < teamButtonList.Count; i++)
        {
            // Copy of i so each listener keeps its own tab index rather than the loop variable's
            // final value.
            int id = i;
            // OnEnable runs on every enable, so clearing first stops duplicate listeners from
            // piling up.
            teamButtonList[i].button.onClick.RemoveAllListeners();
            teamButtonList[i].button.onClick.AddListener(() =>
            {
                SoundManager.Instance.PlaySound("MENU_SELECT");

                for (int j = 0; j < teamButtonList.Count; j++)
                {
                    teamButtonList[j].Disable();
                }

                teamButtonList[id].Enable();

                // Tab 0 selects yellow, tab 1 green, and any later tab polka. Only the delegate
                // changes here; the list is redrawn when Refresh next calls it.
                if (id == 0)
                {
                    currentShowRanking = ShowYellowRanking;
                }
                else if (id == 1)
                {
                    currentShowRanking = ShowGreenRanking;
                }
                else
                {
                    currentShowRanking = ShowPolkaRanking;
                }
            });
        }

        // Every enable refetches the board, but the jersey sprites reload only if ForceRefresh has
        // also cleared their flag.
        refreshed = false;
    }

    private void Update()
    {
        // Refresh sets refreshed only once the event's data exists, so this keeps retrying until
        // it does.
        if (!refreshed)
            Refresh();
    }

    public void ForceRefresh()
    {
        refreshed = false;
        jerseySpritesLoadInitialized = false;
    }

    private bool jerseySpritesLoadInitialized;

    private void Refresh()
    {
        multiplayerData = GameDataManager.Instance.MultiplayerStateData;

        // Runs at most once until ForceRefresh, and needs StaticData for the competition type and
        // stamina cost.
        if (multiplayerData != null && multiplayerData.MultiEventsData.ContainsKey(TournamentType) && multiplayerData.MultiEventsData[TournamentType] != null
            && multiplayerData.MultiEventsData[TournamentType].StaticData != null && !jerseySpritesLoadInitialized)
        {
            jerseySpritesLoadInitialized = true;
            var compType = multiplayerData.MultiEventsData[TournamentType].StaticData.Type;
            // The ITALY and TOUR_DE_FRANCE rule types each have their own sheet, and any other
            // type uses the third. The time, mountain and sprint frames are then taken from that
            // sheet.
            var jerseySpriteName = compType == CompetitionType.ITALY_RULES_COMPETITION ? "rankings-buttons-italy" : compType == CompetitionType.TOUR_DE_FRANCE_RULES_COMPETITION ? "rankings-buttons-tdf" : "rankings-buttons-lv";
            if (TimeRankingJerseyImage != null)
            {
                SpriteLoader.LoadSprite(TimeRankingJerseyImage, jerseySpriteName, "time");
            }

            if (MountainRankingJerseyImage != null)
            {
                SpriteLoader.LoadSprite(MountainRankingJerseyImage, jerseySpriteName, "mountain");
            }

            if (SprintRankingJerseyImage != null)
            {
                SpriteLoader.LoadSprite(SprintRankingJerseyImage, jerseySpriteName, "sprint");
            }

            var stamina = multiplayerData.MultiEventsData[TournamentType].StaticData.StaminaCost;
            if (staminaCost != null)
                staminaCost.text = stamina.ToString();
        }

        // Unlike the block above, this does not need StaticData, so the leaderboard still loads
        // when the name and sprites cannot.
        if (multiplayerData != null
            && multiplayerData.MultiEventsData.ContainsKey(TournamentType)
            && multiplayerData.MultiEventsData[TournamentType] != null && currentShowRanking != null)
        {
            // Set before the asynchronous fetch so that Update does not start another fetch on
            // every frame while the reply is pending.
            refreshed = true;

            if (multiplayerData.MultiEventsData[TournamentType].StaticData != null)
                competitionName.text =
                    LocalizationManager.Instance.GetLocalizedString(multiplayerData.MultiEventsData[TournamentType]
                        .StaticData.EventName);

            // The delegate is read when the fetch completes, so a tab picked in the meantime is
            // the one drawn.
            multiplayerData.MultiEventsData[TournamentType].FetchCurrentLeaderboardsAndRanks(() =>
            {
                currentShowRanking();
            }, null);
        }
    }

    public void ShowYellowRanking()
    {
        currentShowRanking = ShowYellowRanking;
        // Only yellow passes true, so its header reads victories; green and polka show points.
        SetupPlayerDataRow(multiplayerData.MultiEventsData[TournamentType].YellowRank.ToString(),
            multiplayerData.MultiEventsData[TournamentType].YellowScore.ToString(), true);
        int playerRank = multiplayerData.MultiEventsData[TournamentType].YellowRank;
        waitingPlaylive = true;
        // The second request starts only after the first returns, so FillRanking gets both lists
        // together. Its arguments are 20 and the rank minus 10, so a rank of 73 passes 63.
        multiplayerData.MultiEventsData[TournamentType].GetYellowScores(50, 0, (List<Score> scores) =>
        {
            multiplayerData.MultiEventsData[TournamentType].GetYellowScores(20, playerRank - 10,
                (List<Score> scoresCloseToPlayer) => { FillRanking(scores, scoresCloseToPlayer, playerRank); });
        });
    }

    public void ShowGreenRanking()
    {
        currentShowRanking = ShowGreenRanking;
        SetupPlayerDataRow(multiplayerData.MultiEventsData[TournamentType].GreenRank.ToString(),
            multiplayerData.MultiEventsData[TournamentType].GreenScore.ToString(), false);
        int playerRank = multiplayerData.MultiEventsData[TournamentType].GreenRank;
        waitingPlaylive = true;
        multiplayerData.MultiEventsData[TournamentType].GetGreenScores(50, 0, (List<Score> scores) =>
        {
            multiplayerData.MultiEventsData[TournamentType].GetGreenScores(20, playerRank - 10,
                (List<Score> scoresCloseToPlayer) => { FillRanking(scores, scoresCloseToPlayer, playerRank); });
        });
    }

    public void ShowPolkaRanking()
    {
        currentShowRanking = ShowPolkaRanking;
        SetupPlayerDataRow(multiplayerData.MultiEventsData[TournamentType].PolkaRank.ToString(),
            multiplayerData.MultiEventsData[TournamentType].PolkaScore.ToString(), false);
        int playerRank = multiplayerData.MultiEventsData[TournamentType].PolkaRank;
        waitingPlaylive = true;
        multiplayerData.MultiEventsData[TournamentType].GetPolkaScores(50, 0, (List<Score> scores) =>
        {
            multiplayerData.MultiEventsData[TournamentType].GetPolkaScores(20, playerRank - 10,
                (List<Score> scoresCloseToPlayer) => { FillRanking(scores, scoresCloseToPlayer, playerRank); });
        });
    }

    private void FillRanking(List<Score> scores, List<Score> scoresCloseToPlayer, int playerRank)
    {
        // Every pooled row is hidden first, and CreateRowObject reactivates only the slots it
        // fills, so rows left over from a longer list stay hidden.
        for (int i = 0; i < rankingObjects.Count; i++)
        {
            rankingObjects[i].gameObject.SetActive(false);
        }

        if (separatorObject != null)
            separatorObject.SetActive(false);

        int count = 0;
        for (int i = 0; i < scores.Count; i++)
        {
            CreateRowObject(count, scores[i].Profile, (int) scores[i].Rank, (int) scores[i].Value, playerRank);
            count++;
        }

        if (scoresCloseToPlayer != null && scoresCloseToPlayer.Count > 0)
        {
            // Used only when the nearby window reaches past rank 50. With nearby ranks 63 to 82, a
            // separator and twenty rows are added. With 45 to 64, there is no separator and only
            // 51 to 64 are added.
            if (scoresCloseToPlayer[scoresCloseToPlayer.Count - 1].Rank > 50)
            {
                // Rank 51 follows straight on from the top list, so the separator appears only
                // when ranks are skipped.
                if (scoresCloseToPlayer[0].Rank > 51)
                {
                    if (separatorObject == null)
                    {
                        separatorObject = Instantiate(rankingSpacingRowPrefab, rankingRowsParent);
                    }

                    separatorObject.gameObject.SetActive(true);
                    // Sibling index 50 places the separator after the first fifty rows under the
                    // parent.
                    separatorObject.transform.SetSiblingIndex(50);
                }

                for (int i = 0; i < scoresCloseToPlayer.Count; i++)
                {
                    // Skips nearby entries that the top list has already drawn.
                    if (scoresCloseToPlayer[i].Rank > 50)
                    {
                        CreateRowObject(count, scoresCloseToPlayer[i].Profile, (int) scoresCloseToPlayer[i].Rank,
                            (int) scoresCloseToPlayer[i].Value, playerRank);
                        count++;
                    }
                }
            }
        }

        waitingPlaylive = false;
    }

    private void CreateRowObject(int index, Profile profile, int rank, int value, int playerRank)
    {
        string nationality = null;
        string name = string.Empty;
        int jerseyId = -1;
        if (profile != null && profile.Properties != null)
        {
            nationality = profile.Properties.ContainsKey("Nationality") ? profile.Properties["Nationality"].ToString() : null;
            // int.Parse throws if the stored Jersey value is not an integer string.
            jerseyId = profile.Properties.ContainsKey("Jersey") ? int.Parse(profile.Properties["Jersey"].ToString()) : -1;
            name = profile.Properties.ContainsKey("UniqueTeamName") ? profile.Properties["UniqueTeamName"].ToString() : string.Empty;
        }

        RankingDetailContainer row = null;
        // Slots are filled in order from 0, so index is at most one past the pool's end and a new
        // row always lands at that index.
        if (index < rankingObjects.Count)
            row = rankingObjects[index];
        else
        {
            row = Instantiate(rankingRowPrefab, rankingRowsParent).GetComponent<RankingDetailContainer>();
            rankingObjects.Add(row);
        }

        row.gameObject.SetActive(true);
        // Takes index + 1 as the on-screen position, rank as the leaderboard rank, and a final
        // flag that is true on the player's own rank.
        row.Build(index + 1, rank, name, value, jerseyId, nationality, null, null, rank == playerRank);
    }


    /// <summary>
    /// Fills the pinned player row from the local profile and state data, not from the fetched
    /// leaderboard entries.
    /// </summary>
    private void SetupPlayerDataRow(string rank, string value, bool victories)
    {
        headerVictoriesOrPoints.text =
            LocalizationManager.Instance.GetLocalizedString(victories ? "ID_RANK_VICTORIES" : "ID_RANKINGS_POINTS");

        PlayerRank.labelRanking.text = rank;
        PlayerRank.labelRider.text = PlayerProfile.Instance.UniqueTeamName;
        PlayerRank.labelTime.text = value;

        SpriteLoader.LoadSprite(PlayerRank.flagImage, "flagssmall-gfx",
            GameDataManager.Instance.PlayerStateData.PlayerDefinedTeamNationality);
        SpriteLoader.LoadSprite(PlayerRank.jerseyImage, "teamjerseys-gfx", GameDataManager.Instance.PlayerStateData.PlayerDefinedTeamJersey.JerseyDataId.ToString());
    }
}
