/// <summary>
/// Shows one league in the league list, with its badge, localized name, soft and hard currency
/// rewards, and a status text chosen from the player's rating and points. Exactly one status branch
/// runs. The highlight and progress bar are hidden first and turned on only by the branch that
/// needs them. Nothing is set when leagueConfig is null.
/// </summary>
public class LeagueInfoUI : UnityEngine.MonoBehaviour
{
    [UnityEngine.SerializeField]
    private UnityEngine.UI.Image badge;
    [UnityEngine.SerializeField]
    private TMPro.TextMeshProUGUI leagueNameLabel;
    [UnityEngine.SerializeField]
    private TMPro.TextMeshProUGUI softRewardLabel;
    [UnityEngine.SerializeField]
    private TMPro.TextMeshProUGUI hardRewardLabel;
    [UnityEngine.SerializeField]
    private TMPro.TextMeshProUGUI pointsNeededLabel;
    [UnityEngine.SerializeField]
    private UnityEngine.GameObject progressBarParent;
    [UnityEngine.SerializeField]
    private UnityEngine.UI.Image progressBarImage;
    [UnityEngine.SerializeField]
    private UnityEngine.UI.Image selectionHighlight;
    public void Setup(Selrolor.Playlive.Entities.League leagueConfig, int playerLeagueMinRating, int currentPlayerPoints, bool toBeReachedNext, bool willThisBeLeagueNextSeason)
    {
        if (leagueConfig != null)
        {
            TdF.ResourcesManagement.Loading.SpriteLoader.LoadSprite(badge, "leagues-badges-gfx", leagueConfig.Name);
            leagueNameLabel.text = PlayliveLeaguesManager.GetLeagueLocalizedName(leagueConfig.Name);
            // Only the first reward entry is read, and only its C_SOFT value; if none is found,
            // the label keeps its previous text.
            if (leagueConfig.Rewards != null && leagueConfig.Rewards.Count > 0)
            {
                foreach (System.Collections.Generic.KeyValuePair<string, uint> reward in leagueConfig.Rewards[0].Rewards)
                {
                    if (reward.Key.Equals("C_SOFT"))
                    {
                        softRewardLabel.text = reward.Value.ToString();
                    }
                }
            }
            // The hard reward comes from the static league data matched by internal name, and is 0
            // when no entry matches.
            PlayliveLeagueStaticData leagueStaticData = Singleton<GameDataManager>.Instance.LeagueStaticDataList.Find((PlayliveLeagueStaticData l) => l.LeagueInternalName.Equals(leagueConfig.Name));
            int hardCurrencyLeaguePromotionReward = ((leagueStaticData != null) ? leagueStaticData.HardCurrencyLeaguePromotionReward : 0);
            hardRewardLabel.text = hardCurrencyLeaguePromotionReward.ToString();
            // Reset first, because the branches below turn these on only in some cases.
            selectionHighlight.gameObject.SetActive(false);
            progressBarParent.gameObject.SetActive(false);
            // This league is the player's current one when its minimum rating equals the player's
            // league minimum. It is checked first, so the current league gets this text even when
            // the points exceed its threshold.
            if (playerLeagueMinRating == leagueConfig.MinRating)
            {
                pointsNeededLabel.gameObject.SetActive(true);
                pointsNeededLabel.text = Singleton<TdF.Localization.LocalizationManager>.Instance.GetLocalizedString("ID_LEAGUE_POINTS_CURRENT_LEAGUE").Replace("{1}", currentPlayerPoints.ToString()).Replace("{2}", leagueConfig.MinRating.ToString());
                // Green tint when this will be the league next season, neutral white otherwise,
                // both at about half alpha.
                if (willThisBeLeagueNextSeason)
                {
                    selectionHighlight.gameObject.SetActive(true);
                    selectionHighlight.color = new UnityEngine.Color(0.09f, 0.76f, 0f, 0.49f);
                }
                else
                {
                    selectionHighlight.gameObject.SetActive(true);
                    selectionHighlight.color = new UnityEngine.Color(1f, 1f, 1f, 0.49f);
                }
            }
            else if (willThisBeLeagueNextSeason || currentPlayerPoints >= leagueConfig.MinRating)
            {
                // A reached league is either next season's league or one whose minimum the points
                // meet, and only next season's league is highlighted.
                pointsNeededLabel.gameObject.SetActive(true);
                pointsNeededLabel.text = Singleton<TdF.Localization.LocalizationManager>.Instance.GetLocalizedString("ID_LEAGUE_POINTS_REACHED").Replace("{1}", currentPlayerPoints.ToString()).Replace("{2}", leagueConfig.MinRating.ToString());
                if (willThisBeLeagueNextSeason)
                {
                    selectionHighlight.gameObject.SetActive(true);
                    selectionHighlight.color = new UnityEngine.Color(0.09f, 0.76f, 0f, 0.49f);
                }
            }
            else if (toBeReachedNext)
            {
                // The next target league: the bar fills with points divided by the minimum rating,
                // so 300 of 500 gives 0.6.
                pointsNeededLabel.gameObject.SetActive(true);
                pointsNeededLabel.text = Singleton<TdF.Localization.LocalizationManager>.Instance.GetLocalizedString("ID_LEAGUE_POINTS_TO_GO").Replace("{1}", currentPlayerPoints.ToString()).Replace("{2}", leagueConfig.MinRating.ToString());
                progressBarParent.gameObject.SetActive(true);
                progressBarImage.fillAmount = currentPlayerPoints / (float)leagueConfig.MinRating;
            }
            else
            {
                // Any other league shows only its minimum rating.
                pointsNeededLabel.gameObject.SetActive(true);
                pointsNeededLabel.text = leagueConfig.MinRating.ToString();
            }
        }
    }
}
