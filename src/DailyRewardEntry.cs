/*
 * Shows one day's card in the daily reward strip. Setup fills in the day's title, amount and icon
 * from a DailyRewardData and must run before SetState, because SetState and RefreshExtraReward
 * read that stored data. SetState stores the active, claimed and tomorrow flags and restyles the
 * card. Update reads those flags every frame to pulse an unclaimed active card. RefreshExtraReward
 * asks the daily reward service for the bonus tied to a day and shows its icon, amount and bike
 * part level only on the active unclaimed card or on tomorrow's card.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using TdF.Localization;
using TdF.ResourcesManagement;
using TdF.ResourcesManagement.Loading;
using Selrolor.TdF;

public class DailyRewardEntry : MonoBehaviour
{
    [SerializeField]
    private RectTransform ObjectRectTrans;
    [SerializeField]
    private TextMeshProUGUI Title;
    [SerializeField]
    private Image Icon;
    [SerializeField]
    private Image IconBg;
    [SerializeField]
    private Image Glow;
    [SerializeField]
    private GameObject Outline;
    [SerializeField]
    private GameObject Checkmark;
    [SerializeField]
    private TextMeshProUGUI RewardValue;
    [SerializeField]
    private TextMeshProUGUI RewardShadowValue;
    [SerializeField]
    private float pulsingAnimationSpeed = 2f;
    [SerializeField]
    private GameObject extraRewardParent;
    [SerializeField]
    private TextMeshProUGUI extraRewardLabel;
    [SerializeField]
    private Image extraRewardPlusIcon;
    [SerializeField]
    private Image extraRewardIcon;
    [SerializeField]
    private Image extraRewardIconBg;
    [SerializeField]
    private TextMeshProUGUI extraRewardBikePartLevelLabel;
    [SerializeField]
    private bool moveHigherWhenActive;

    /// <summary>
    /// Stored by Setup and read later by SetState and RefreshExtraReward.
    /// </summary>
    private DailyRewardData rewardData;
    private bool isActiveDay;
    private bool isClaimed;
    private bool activeTomorrow;

    // animation constants
    private const float CARD_ANIM = 1f;
    private const float DELAY_BETWEEN_ROTATION = 1f;

    void Update()
    {
        // The pulse uses real time, so it keeps running when timeScale is zero. With speed 2,
        // Abs(Sin) repeats every π/2 ≈ 1.57 s, and the scale swings between 1.1 and 1.2.
        if (isActiveDay && !isClaimed)
        {
            transform.localScale = Vector3.one * Mathf.Lerp(1.1f, 1.2f, Mathf.Abs(Mathf.Sin(Time.realtimeSinceStartup * pulsingAnimationSpeed)));
        }
        else if (isActiveDay && isClaimed)
        {
            // A claimed active card stays at a fixed 1.1 scale. Inactive cards are not rescaled
            // here, so they keep the scale that SetState gave them.
            transform.localScale = Vector3.one * 1.1f;
        }
    }

    public void Setup(DailyRewardData dailyReward)
    {
        rewardData = dailyReward;
        Title.text = Singleton<LocalizationManager>.Instance.GetLocalizedString("ID_DAY") + " " + dailyReward.DayInRow;

        // Currency shows the larger of the two amounts: soft 100 and hard 5 gives "+ 100". Bike
        // parts show their count. A pack gives "+ 0", which the next line hides.
        RewardValue.text = "+ " + (dailyReward.isCurrency ? Mathf.Max(dailyReward.softCurrency, dailyReward.hardCurrency) : (dailyReward.isBikeParts ? dailyReward.bikePartsAmount : 0));
        RewardValue.gameObject.SetActive(dailyReward.isCurrency || dailyReward.isBikeParts);

        IconBg.enabled = dailyReward.isBikeParts;
        Icon.transform.localScale = Vector3.one;

        if(RewardShadowValue != null)
        {
            RewardShadowValue.text = RewardValue.text;
            RewardShadowValue.gameObject.SetActive(RewardValue.gameObject.activeSelf);
        }

        if (dailyReward.isPack)
        {
            SpriteLoader.LoadSprite(Icon, "iap-packs-gfx", dailyReward.packName, false, true);
        }
        else if (dailyReward.isCurrency)
        {
            // When hard is larger than soft, the money icon is used. Otherwise the soft icon grows
            // with the day: day 1 gives soft_1, days 2–3 give soft_2, and day 4 and later give
            // soft_3.
            SpriteLoader.LoadSprite(Icon, dailyReward.hardCurrency > dailyReward.softCurrency ? "menu-scene-generic-assets" : "small-icons-gfx", 
                dailyReward.hardCurrency > dailyReward.softCurrency ? "money_icon" : (dailyReward.DayInRow < 2 ? "daily_reward_soft_1" : (dailyReward.DayInRow < 4 ? "daily_reward_soft_2" : "daily_reward_soft_3")));
        }
        else if (dailyReward.isBikeParts)
        {
            SpriteLoader.LoadSprite(Icon, "bike-parts-gfx", "genericBikePart");
        }
    }

    public void SetState(bool _isActiveDay, bool _isClaimed, bool _activeTomorrow)
    {
        isActiveDay = _isActiveDay;
        isClaimed = _isClaimed;
        activeTomorrow = _activeTomorrow;

        // The active card goes last among its siblings, so it draws on top of its neighbours in
        // the UI layout. Other cards go first.
        if (isActiveDay)
        {
            transform.localScale = Vector3.one * 1.1f;
            Title.text = Singleton<LocalizationManager>.Instance.GetLocalizedString("ID_TODAY");
            transform.SetAsLastSibling();
            Glow.color = new Color(0, 1, 0, 0.4f);
            if (moveHigherWhenActive)
            {
                ObjectRectTrans.anchoredPosition = new Vector2(ObjectRectTrans.anchoredPosition.x, 80f);
            }
        }
        else
        {
            transform.localScale = Vector3.one;
            // Rebuilds the "Day N" title because an earlier active state may have replaced it with
            // the "today" text.
            Title.text = Singleton<LocalizationManager>.Instance.GetLocalizedString("ID_DAY") + " " + rewardData.DayInRow;
            transform.SetAsFirstSibling();
            Glow.color = new Color(1, 0.65f, 0, 0.4f);
            if (moveHigherWhenActive)
            {
                ObjectRectTrans.anchoredPosition = new Vector2(ObjectRectTrans.anchoredPosition.x, 80f);
            }
        }

        Outline.SetActive(isActiveDay);
        Checkmark.SetActive(isClaimed);
        // A claimed card swaps its icon for the checkmark.
        Icon.gameObject.SetActive(!Checkmark.activeSelf);
        // Keeps the value's visibility from Setup, and only hides it further once the card is
        // claimed.
        RewardValue.gameObject.SetActive(RewardValue.gameObject.activeSelf && !Checkmark.activeSelf);
        if (RewardShadowValue != null) RewardShadowValue.gameObject.SetActive(RewardShadowValue.gameObject.activeSelf && !Checkmark.activeSelf);
        IconBg.enabled = rewardData.isBikeParts && !Checkmark.activeSelf;

        RefreshExtraReward();
    }

    public void RefreshExtraReward()
    {
        // The active card reads the extra reward for the previous day index. Every other card
        // reads it for the current day.
        int day = isActiveDay ? DailyRewardsContainer.GetCurrentDay() - 1 : DailyRewardsContainer.GetCurrentDay();
        DailyExtraRewardData extraData = ServiceLocator.Instance.DailyReward.GetExtraRewardDataForDay(day);
        int extraReward = ServiceLocator.Instance.DailyReward.GetExtraRewardForDay(day);

        int amount = rewardData.GetExtraRewardAmount(extraReward);
        extraRewardLabel.text = "+" + amount;

        var bikePartType = DailyRewardData.GetBikePartType(extraReward, extraReward, extraReward);
        var bikePartItem = ItemDatabase.Instance.GetBikePartList(bikePartType).Find(b => b.Level == extraData.SelectedBikePartLevel);
        if(rewardData.IsBikeExtraReward(extraReward))
        {
            if (bikePartItem != null)
                SpriteLoader.LoadSprite(extraRewardIcon, bikePartItem.BundleName, bikePartItem.ImageName, false);
            else
                SpriteLoader.LoadSprite(extraRewardIcon, "bike-parts-gfx", "genericBikePart");
        }
        // These checks are not exclusive, so if more than one matches, the last sprite loaded
        // wins.
        if (rewardData.IsHardExtraReward(extraReward))
        {
            SpriteLoader.LoadSprite(extraRewardIcon, "menu-scene-generic-assets", "money_icon");
        }
        if (rewardData.IsSoftExtraReward(extraReward))
        {
            SpriteLoader.LoadSprite(extraRewardIcon, "career-level2-assets", "res_coins_alot");
        }
        if(rewardData.GetBoosterExtraRewardType(extraReward) == 0)
        {
            SpriteLoader.LoadSprite(extraRewardIcon, "generic-booster-card-assets", "4");
        }
        if (rewardData.GetBoosterExtraRewardType(extraReward) == 1)
        {
            SpriteLoader.LoadSprite(extraRewardIcon, "generic-booster-card-assets", "5");
        }
        if (rewardData.GetBoosterExtraRewardType(extraReward) == 2)
        {
            SpriteLoader.LoadSprite(extraRewardIcon, "generic-booster-card-assets", "7");
        }
        var isBikePart = rewardData.IsBikeExtraReward(extraReward);
        extraRewardIconBg.enabled = isBikePart;
        if (extraRewardBikePartLevelLabel != null)
        {
            // Shows or hides the level label's parent container, not only the label itself.
            extraRewardBikePartLevelLabel.gameObject.transform.parent.gameObject.SetActive(isBikePart);
            extraRewardBikePartLevelLabel.text = extraData.SelectedBikePartLevel + "\nlvl";
        }

        // Because && binds tighter than ||, the bonus shows on an active unclaimed card or on
        // tomorrow's card, and only when the amount is positive.
        extraRewardParent.SetActive((isActiveDay && !isClaimed || activeTomorrow) && amount > 0);
        // Tomorrow's card shows the plus icon in place of the amount label. The two never show at
        // the same time.
        extraRewardPlusIcon.gameObject.SetActive(activeTomorrow && extraRewardParent.activeSelf);
        extraRewardLabel.gameObject.SetActive(!extraRewardPlusIcon.gameObject.activeSelf && extraRewardParent.activeSelf);
    }
}
