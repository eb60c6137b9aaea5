/*
 * Shows the player's league group: a title, top-rank reward amounts, a highlighted line for the
 * local player, and one ranking row per group score. Refresh fills all of this from the group
 * scores and the player's league. It reuses row instances by index, instantiates any that are
 * missing and destroys surplus ones. Update refreshes the two countdown labels about once per
 * second from the league season's remaining time, separately from Refresh. The highlighted rank
 * and points start as dashes and are only replaced when a score's profile id equals the local
 * profile id.
 */
using Selrolor.Authentication;
using Selrolor.Playlive.Entities;
using Selrolor.Resources;
using System;
using System.Collections.Generic;
using TdF.Localization;
using TdF.Player;
using TdF.ResourcesManagement.Loading;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LeaguesScreenGroupRanking : MonoBehaviour {
    [SerializeField]
    private TextMeshProUGUI titleLabel;
    [SerializeField]
    private GameObject rewardsParent;
    [SerializeField]
    private TextMeshProUGUI rewardsMainLabel;
    [SerializeField]
    private TextMeshProUGUI rewardsSoftCurrencyLabel;
    [SerializeField]
    private TextMeshProUGUI rewardsHardCurrencyLabel;
    [SerializeField]
    private TextMeshProUGUI rewardsTimeLabel;

    [SerializeField]
    private TextMeshProUGUI playerHighlightedRank;
    [SerializeField]
    private Image playerHighlightedAvatar;
    [SerializeField]
    private TextMeshProUGUI playerHighlightedTeamName;
    [SerializeField]
    private TextMeshProUGUI playerHighlightedPoints;
    [SerializeField]
    private Image playerHighlightedNationality;
    [SerializeField]
    private Image playerHighlightedJersey;

    [SerializeField]
    private TextMeshProUGUI toBeAssignedInLeagueTimerLabel;

    [SerializeField]
    private GameObject rankingRowsParent;
    [SerializeField]
    private GameObject rankingRowPrefab;

    private List<RankingDetailContainer> rows = new List<RankingDetailContainer>();
    /// <summary>
    /// Starts at 0.2 s so the first countdown text appears shortly after the object starts
    /// updating; every later interval is 1 s.
    /// </summary>
    private float timeUpdateTimer = 0.2f; // 200ms aprox


    private void Update() {
        // Counts down by frame time; at 60 fps the first 0.2 s runs out after about 12 frames.
        timeUpdateTimer -= Time.deltaTime;

        if (timeUpdateTimer <= 0f) {
            // reset and update the remaining time every second
            timeUpdateTimer = 1f;

            TimeSpan leagueTimeLeft = PlayliveManager.Instance.GetLeagueSeasonEndTime();
            string timeString = Helpers.GetTimeLeftString(leagueTimeLeft);


            // A negative time span means the season end has passed, so both labels show the
            // loading text instead of a countdown. Both labels are written whichever one is
            // currently visible.
            if (leagueTimeLeft.TotalSeconds >= 0) {
                rewardsTimeLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_LEAGUE_GROUP_TOP_REWARDS_TIMER") + " " + timeString;
                toBeAssignedInLeagueTimerLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_LEAGUE_TO_BE_PLACED_IN_GROUP").Replace("{1}", timeString);
            } else {
                rewardsTimeLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_LOADING");
                toBeAssignedInLeagueTimerLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_LOADING");
            }
        }
    }

    public void Refresh(List<Score> groupScores, League playerLeague) {
        int coinReward = 0;
        int gemRewards = 0;
        // Used as the X in the "top X" label whenever no reward configuration is found.
        int numUsersGroups = 3;

        if (playerLeague != null) {

            // Only the first reward configuration is read: its soft and hard currency amounts and
            // its RankRangeEnd. The int cast truncates, so a RankRangeEnd of 10 makes the label
            // read top 10.
            IList<RewardConfiguration> Configs = playerLeague.Rewards;
            if (Configs == null || Configs.Count <= 0) {

                // When the league carries no rewards, the static league list is searched by name.
                // Find returns null if no entry matches, and Configs is then left null.
                Configs = GameDataManager.Instance.LeagueInfoList.Find(l => l.Name.Equals(playerLeague.Name))?.Rewards;
            }

            if (Configs != null && Configs.Count > 0) {
                coinReward = PlayliveLeaguesManager.GetCurrencyReward(Configs[0], "C_SOFT");
                gemRewards = PlayliveLeaguesManager.GetCurrencyReward(Configs[0], "C_HARD");
                numUsersGroups = (int) Configs[0].RankRangeEnd;
            }


            titleLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_LEAGUE_GROUP_TYPE").Replace("{1}", PlayliveLeaguesManager.GetLeagueLocalizedName(playerLeague.Name));

            // With a league, the countdown label is hidden and the rewards block shown. Without
            // one the reverse applies, though the reward labels below are still written with 0 and
            // the default 3.
            toBeAssignedInLeagueTimerLabel.gameObject.SetActive(false);
            rewardsParent.SetActive(true);
        } else {
            titleLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_LEAGUE_GROUP_TYPE_NOT_ASSIGNED");
            toBeAssignedInLeagueTimerLabel.gameObject.SetActive(true);
            rewardsParent.SetActive(false);
        }

        rewardsMainLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_LEAGUE_GROUP_TOP_X_REWARDS_LABEL").Replace("{1}", numUsersGroups.ToString());
        rewardsSoftCurrencyLabel.text = coinReward.ToString();
        rewardsHardCurrencyLabel.text = gemRewards.ToString();

        // Placeholder kept unless one of the scores below belongs to the local profile.
        playerHighlightedRank.text = "-"; // will vary dynamically
        playerHighlightedTeamName.text = PlayerProfile.Instance.UniqueTeamName;

        // AVATAR
        Texture2D playerTexture = FacebookManager.Instance.GetProfilePicture() as Texture2D;
        // With no profile picture the avatar sprite is left as it was; otherwise a sprite covering
        // the whole texture is created.
        if (playerTexture != null) {
            playerHighlightedAvatar.sprite = Sprite.Create(playerTexture, new Rect(0f, 0f, playerTexture.width, playerTexture.height), new Vector2(playerTexture.width, playerTexture.height));
        }

        playerHighlightedPoints.text = "-"; // will vary dynamically
        SpriteLoader.LoadSprite(playerHighlightedNationality, "flagssmall-gfx", GameDataManager.Instance.PlayerStateData.PlayerDefinedTeamNationality);
        SpriteLoader.LoadSprite(playerHighlightedJersey, "teamjerseys-gfx", GameDataManager.Instance.PlayerStateData.PlayerDefinedTeamJersey.JerseyDataId.ToString());

        // A null score list leaves previously built rows untouched.
        if (groupScores != null) {
            // CREATE the row for each user
            for (int i = 0; i < groupScores.Count; i++) {
                // A null rank falls back to the 1-based position (index 0 gives rank 1). A null
                // value becomes int.MinValue, which is shown as a dash on the highlighted line.
                int rank = groupScores[i].Rank == null ? (i + 1) : groupScores[i].Rank.Value;
                int value = groupScores[i].Value == null ? int.MinValue : groupScores[i].Value.Value;
                Profile profile = groupScores[i].Profile;
                // Scores with no profile or no properties are skipped without building a row for
                // that index.
                if (profile == null || profile.Properties == null) {
                    continue;
                }
                var properties = profile.Properties;
                // A missing or null property yields "NoName", a null Facebook id or nationality,
                // or jersey -1. A jersey value is parsed with int.Parse, which throws on
                // non-numeric text.
                string teamName = properties.ContainsKey("UniqueTeamName") ? (properties["UniqueTeamName"]!=null ? properties["UniqueTeamName"].ToString() : "NoName") : "NoName";
                string facebookId = properties.ContainsKey("FacebookId") ? (properties["FacebookId"] != null ? properties["FacebookId"].ToString() : null) : null;
                string nationality = properties.ContainsKey("Nationality") ? (properties["Nationality"] != null ? properties["Nationality"].ToString() : null) : null;
                int jersey = properties.ContainsKey("Jersey") ? (properties["Jersey"] != null ? int.Parse(properties["Jersey"].ToString()) : -1) : -1;
                // The local player's own row gets null rival data; every other row gets
                // HeadToHeadRivalData wrapping that score's profile.
                bool is_my_row = groupScores[i].ProfileId.Equals(PlayerProfile.Instance.GetProfile().Id);

                // Rows built by an earlier Refresh are rebuilt in place rather than instantiated
                // again.
                if(rows.Count > i) {
                    rows[i].Build(i, rank, teamName, value, jersey, nationality, facebookId, is_my_row ? null : new HeadToHeadRivalData(profile, null, false, false));
                }
                else {
                    GameObject auxiliarRow = Instantiate(rankingRowPrefab, Vector3.zero, Quaternion.identity);
                    // The parent is set without keeping world position false, so scale and local
                    // position are reset explicitly afterwards.
                    auxiliarRow.transform.SetParent(rankingRowsParent.transform);
                    auxiliarRow.transform.localScale = Vector3.one;
                    auxiliarRow.transform.localPosition = Vector3.zero;
                    RankingDetailContainer row = auxiliarRow.GetComponent<RankingDetailContainer>();

                    row.Build(i, rank, teamName, value, jersey, nationality, facebookId, is_my_row ? null : new HeadToHeadRivalData(profile, null, false, false));
                    rows.Add(row);
                }

                // Update dat player's info
                if (is_my_row) {
                    playerHighlightedRank.text = rank.ToString();
                    playerHighlightedTeamName.text = teamName;
                    playerHighlightedPoints.text = value <= int.MinValue ? "-" : value.ToString();
                }
            }


            // Clear out not used rows
            if (rows.Count > groupScores.Count) {
                for (int r = groupScores.Count; r < rows.Count; r++) {
                    DestroyImmediate(rows[r].gameObject);
                    rows[r] = null;
                }
            }

            rows.RemoveAll(r => r == null);
        }
    }
}
