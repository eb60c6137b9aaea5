/// <summary>
/// Fills and opens the popup that shows the player's league rewards, choosing one of four title and
/// description pairs from the demotion and better-reward flags. Each text gets the yellow-tagged
/// league name and the per-match fans reward of the player's league. Currency rows with a value of
/// 0 are hidden. CustomConfirm confirms through the base controller and then runs the callback
/// stored by Setup.
/// </summary>
public class LeagueRewardsModal : AbstractModalController
{
    [UnityEngine.SerializeField]
    private TMPro.TextMeshProUGUI titleLabel;
    [UnityEngine.SerializeField]
    private TMPro.TextMeshProUGUI descriptionLabel;
    [UnityEngine.SerializeField]
    private TMPro.TextMeshProUGUI softCurrencyLabel;
    [UnityEngine.SerializeField]
    private TMPro.TextMeshProUGUI hardCurrencyLabel;
    [UnityEngine.SerializeField]
    private UnityEngine.GameObject laurels;
    [UnityEngine.SerializeField]
    private UnityEngine.UI.Image badge;
    private System.Action clickCallbackDelegate;
    public void Setup(System.Action clickCallback, Selrolor.Playlive.Entities.League playerLeague, PlayliveLeagueReward rewardData, bool isBetterReward, bool wasDemoted, bool noLeagueBefore = false)
    {
        clickCallbackDelegate = clickCallback;
        int matchFansReward = 0;
        // The fans reward stays 0 when there is no league or no static entry with that internal
        // name.
        if (playerLeague != null)
        {
            PlayliveLeagueStaticData leagueStaticData = Singleton<GameDataManager>.Instance.LeagueStaticDataList.Find((PlayliveLeagueStaticData l) => l.LeagueInternalName.Equals(playerLeague.Name));
            matchFansReward = ((leagueStaticData != null) ? leagueStaticData.HeadToHeadMatchFansReward : 0);
        }
        // Demotion wins over every other case, and the order of these checks decides which text is
        // shown.
        if (wasDemoted)
        {
            titleLabel.text = Singleton<TdF.Localization.LocalizationManager>.Instance.GetLocalizedString("ID_LEAGUE_DEMOTED_POPUP_TITLE");
            descriptionLabel.text = Singleton<TdF.Localization.LocalizationManager>.Instance.GetLocalizedString("ID_LEAGUE_DEMOTED_POPUP_DESCRIPTION").Replace("{1}", GetColouredLeagueName(playerLeague)).Replace("{2}", matchFansReward.ToString());
        }
        else if (isBetterReward && rewardData.SoftCurrencyReward <= 0 && rewardData.HardCurrencyReward <= 0 && !noLeagueBefore)
        {
            // A better league with no soft or hard currency, when the player had a league before,
            // uses the promoted-back texts.
            titleLabel.text = Singleton<TdF.Localization.LocalizationManager>.Instance.GetLocalizedString("ID_LEAGUE_PROMOTED_BACK_NEW_LEAGUE_POPUP_TITLE");
            descriptionLabel.text = Singleton<TdF.Localization.LocalizationManager>.Instance.GetLocalizedString("ID_LEAGUE_PROMOTED_BACK_NEW_LEAGUE_POPUP_DESCRIPTION").Replace("{1}", GetColouredLeagueName(playerLeague)).Replace("{2}", matchFansReward.ToString());
        }
        else if (isBetterReward)
        {
            // A better league that has currency, or the first league the player gets.
            titleLabel.text = Singleton<TdF.Localization.LocalizationManager>.Instance.GetLocalizedString("ID_LEAGUE_REWARDS_NEW_LEAGUE_POPUP_TITLE");
            descriptionLabel.text = Singleton<TdF.Localization.LocalizationManager>.Instance.GetLocalizedString("ID_LEAGUE_REWARDS_NEW_LEAGUE_POPUP_DESCRIPTION").Replace("{1}", GetColouredLeagueName(playerLeague)).Replace("{2}", matchFansReward.ToString());
        }
        else
        {
            // When the league is not better, the plain rewards texts are used.
            titleLabel.text = Singleton<TdF.Localization.LocalizationManager>.Instance.GetLocalizedString("ID_LEAGUE_REWARDS_POPUP_TITLE");
            descriptionLabel.text = Singleton<TdF.Localization.LocalizationManager>.Instance.GetLocalizedString("ID_LEAGUE_REWARDS_POPUP_DESCRIPTION").Replace("{1}", GetColouredLeagueName(playerLeague)).Replace("{2}", matchFansReward.ToString());
        }
        // With no league, the badge falls back to the sprite named Trainee.
        TdF.ResourcesManagement.Loading.SpriteLoader.LoadSprite(badge, "leagues-badges-gfx", (playerLeague != null) ? playerLeague.Name : "Trainee");
        softCurrencyLabel.text = rewardData.SoftCurrencyReward.ToString();
        hardCurrencyLabel.text = rewardData.HardCurrencyReward.ToString();
        // Each label's grandparent is hidden when that currency is 0, so only rewards above 0
        // show.
        softCurrencyLabel.transform.parent.parent.gameObject.SetActive(rewardData.SoftCurrencyReward > 0);
        hardCurrencyLabel.transform.parent.parent.gameObject.SetActive(rewardData.HardCurrencyReward > 0);
        // Laurels show only for a better reward that is not a demotion.
        laurels.SetActive(isBetterReward && !wasDemoted);
        Open();
    }
    private string GetColouredLeagueName(Selrolor.Playlive.Entities.League playerLeague)
    {
        if (playerLeague != null)
        {
            // A TextMeshPro rich-text color tag; a null league puts the [ERROR] placeholder into
            // the text instead.
            return "<color=yellow>" + PlayliveLeaguesManager.GetLeagueLocalizedName(playerLeague.Name) + "</color>";
        }
        return "[ERROR]";
    }
    public void CustomConfirm()
    {
        // The stored callback runs after onConfirm and is skipped when it is null.
        onConfirm();
        if (clickCallbackDelegate != null)
        {
            clickCallbackDelegate();
        }
    }
    public override void TransitionOut(UIManager.IInteractiveElement _nextScreen = null, System.Collections.Generic.List<System.Action> callbacks = null)
    {
        Disable();
    }
}
