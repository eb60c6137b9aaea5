/*
 * Presents one shop pack: its title, price, possible card rarities, coin and bike part rewards,
 * and a countdown lock after purchase. buildCard fills the card from a ShopPackItem. For packs
 * with an IAP label, it also looks up the featured IAP package to show the store price and the
 * no-ads badge. Update polls the last purchase date about once a second to show or hide the lock.
 * onConfirm passes the pack to confirmCallback only while the lock is hidden, and GetCardPosition
 * gives callers an aspect-corrected position and width.
 */
using Selrolor.Playlive.Entities;
using Selrolor.TdF;
using System;
using System.Collections.Generic;
using TdF.Localization;
using TdF.ResourcesManagement;
using TdF.ResourcesManagement.Loading;
using TdF.Shop;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Selrolor.FenvaLin;

public class ShopPackCardView : MonoBehaviour
{
    public TextMeshProUGUI Title;
    public GameObject AllUsedState;
    public GameObject Content;
    public RectTransform RectTransform;
    public Image PackIcon;
    public Image BgPart;

    public Color LockedCardColor;
    public Color NormalCardColor;

    [Header("LockState")]
    [SerializeField] private GameObject lockedParent;
    [SerializeField] private TextMeshProUGUI lockedTimerLabel;

    [Header("Cyclist")]
    public GameObject SprinterSpecialty;
    public GameObject ClimberSpecialty;
    public GameObject RoulerSpecialty;
    public GameObject BaroudeurSpecialty;
    public GameObject PuncherSpecialty;
    public GameObject DomestiqueSpecialty;
    public GameObject TimeTrialistSpecialty;
    public GameObject LeadOutManSpecialty;

    [Space]
    public GameObject BronzeCardParent;
    public GameObject SilverCardParent;
    public GameObject GoldCardParent;
    public GameObject PlatinumCardParent;
    public GameObject DiamondCardParent;
    public GameObject MasterCardParent;

    [Header("Coins")]
    public GameObject CoinsParent;
    public TextMeshProUGUI CoinsReward;

    [Header("BikeParts")]
    public BikePartRewardView BikePartRewardView;

    [Header("Button")]
    public TextMeshProUGUI PackPrice;
    public Text IAPPrice;
    public GameObject HardCurrencyIcon;
    public GameObject SoftCurrencyIcon;
    public GameObject plusParent;

    [Header("Ads Modifier")]
    public GameObject AdsModifierBackground;

    public Action<ShopPackItem> confirmCallback;

    /// <summary>
    /// Set by buildCard for IAP packs; RefreshAdsModifier shows the no-ads badge only when this is
    /// non-null.
    /// </summary>
    private IAPPackage iapPackage;

    /// <summary>
    /// Countdown to the next lock check; starting at zero makes the first Update check right away.
    /// </summary>
    private float lockUpdateTimer = 0;

    public ShopPackItem ShopPackItem { get; private set; }

    private void Update()
    {
        lockUpdateTimer -= Time.unscaledDeltaTime;
        if (lockUpdateTimer <= 0 && ShopPackItem != null)
        {
            // Adding one second instead of resetting keeps checks about a second apart even when a
            // frame overshoots.
            lockUpdateTimer += 1f;

            DateTime lastBuyDate = ServiceLocator.Instance.PlayerBehaviour.GetLastDatePackPurchased(ShopPackItem.NameLocId);

            // BlockageTimer is taken as whole minutes: a value of 90.7 is truncated to 90, so the
            // lock ends 90 minutes after the last purchase.
            DateTime halfTime = lastBuyDate + new TimeSpan(0, (int)ShopPackItem.BlockageTimer, 0);

            if (halfTime > ServerTime.Now)
            {
                lockedParent.SetActive(true);

                TimeSpan timer = halfTime - ServerTime.Now;
                // Hours include whole days so the label does not roll over at 24; a remaining 1
                // day 3 h 5 min 9 s reads "27:05:09".
                lockedTimerLabel.text = string.Format("{0:D2}:{1:D2}:{2:D2}", timer.Days * 24 + timer.Hours, timer.Minutes, timer.Seconds);

                PackIcon.color = Color.grey;
            }
            else
            {
                lockedParent.SetActive(false);
                PackIcon.color = Color.white;
            }
        }
    }

    public void onConfirm()
    {
        // A missing lock object counts as unlocked; because the lock is refreshed about once a
        // second, a click can land just before it updates.
        if (lockedParent == null || lockedParent.activeSelf == false)
        {
            SoundManager.Instance.PlaySound("MENU_SELECT");
            confirmCallback(ShopPackItem);
        }
    }

    internal void buildCard(ShopPackItem _shopPack)
    {
        ShopPackItem = _shopPack;
        Title.text = LocalizationManager.Instance.GetLocalizedString(ShopPackItem.NameLocId);

        int soft = ShopPackItem.GetSoftCurrencyPrice();
        int hard = ShopPackItem.GetHardCurrencyPrice();

        bool iapPack = PackHasIAPLabel(_shopPack.IAPLabel);
        if (iapPack == false)
        {
            // Only the larger price is shown, with the icon of its currency. With soft 0 and hard
            // 50 the label reads 50 beside the hard icon, and equal prices show neither icon.
            PackPrice.text = Mathf.Max(soft, hard).ToString();
            HardCurrencyIcon.SetActive(soft < hard);
            SoftCurrencyIcon.SetActive(soft > hard);
            IAPPrice.gameObject.SetActive(false);
            PackPrice.gameObject.SetActive(true);

            // While this tutorial flag is set, the small pack is shown as free, with the label
            // recentred and both icons hidden.
            if(TutorialController.OUTGAME_TUTORIAL_II)
            {
                if (ShopPackItem.NameLocId.Equals("ID_SMALL_SHOP_PACK"))
                {
                    PackPrice.text = LocalizationManager.Instance.GetLocalizedString("ID_FREE").ToUpper();
                    PackPrice.alignment = TextAlignmentOptions.Midline;
                    PackPrice.rectTransform.anchorMax = new Vector2(0.98f, 0.8f);
                    PackPrice.rectTransform.anchoredPosition = Vector2.zero;
                    HardCurrencyIcon.SetActive(false);
                    SoftCurrencyIcon.SetActive(false);
                }                
            }

        }
        else
        {
            PackPrice.gameObject.SetActive(false);
            HardCurrencyIcon.SetActive(false);
            SoftCurrencyIcon.SetActive(false);
            IAPPrice.gameObject.SetActive(true);

            iapPackage = GetIAPPackege(ShopPackItem.IAPLabel);
            if (iapPackage != null)
            {
                // The displayed price is the store's localized string for the package's store id.
                UnityEngine.Purchasing.Product ident = IAPManager.Instance.GetStoreProduct(iapPackage.Content.StoreId);
                IAPPrice.text = ident.metadata.localizedPriceString;
            }
        }

        SpriteLoader.LoadSprite(PackIcon, "iap-packs-gfx", ShopPackItem.PackImageName, true, true);

        // A rarity row is shown whenever that rarity has a non-zero chance in the pack.
        BronzeCardParent.SetActive(ShopPackItem.BronzeCardProbability != 0);
        SilverCardParent.SetActive(ShopPackItem.SilverCardProbability != 0);
        GoldCardParent.SetActive(ShopPackItem.GoldCardProbability != 0);
        PlatinumCardParent.SetActive(ShopPackItem.PlatinumCardProbability != 0);
        DiamondCardParent.SetActive(ShopPackItem.DiamondCardProbability != 0);
        MasterCardParent.SetActive(ShopPackItem.MasterCardProbability != 0);

        // The coin label shows the x of the last reward entry while its visibility depends on the
        // first entry, so the list needs at least one entry.
        CoinsReward.text = Mathf.RoundToInt(ShopPackItem.SoftCurrencyRewards[ShopPackItem.SoftCurrencyRewards.Count - 1].x).ToString();
        CoinsParent.SetActive(ShopPackItem.SoftCurrencyRewards[0].x != 0);

        // The bike part row shows a frame icon with the pack's maximum part count; a maximum of
        // zero or less hides the row and the plus sign.
        BikePartRewardView.SetData(BikePartType.FRAME, ShopPackItem.MaxNumberOfBikeParts, false, true);
        if (ShopPackItem.MaxNumberOfBikeParts <= 0)
        {
            BikePartRewardView.gameObject.SetActive(false);
            plusParent.SetActive(false);
        }

        RefreshAdsModifier();
    }

    public void RefreshAdsModifier()
    {
        if (AdsModifierBackground != null)
        {
            if (iapPackage != null && Singleton<AdsManager>.Instance.NoAdsAfterIAP(iapPackage) == true)
            {
                AdsModifierBackground.SetActive(true);
            }
            else
            {
                AdsModifierBackground.SetActive(false);
            }

        }
    }

    bool PackHasIAPLabel(string iAPLabel)
    {
        // Both an empty label and a single dash send the pack down the in-game currency price
        // path.
        return !string.IsNullOrEmpty(iAPLabel) && !iAPLabel.Equals("-");
    }

    IAPPackage GetIAPPackege(string iAPLabel)
    {
        // Searches only the featured IAP list by label; a miss is logged and returns null, which
        // leaves the IAP price text unchanged.
        List<IAPPackage> pack = ItemDatabase.Instance.GetIAPShopList(IAPShopViewEnum.Feature);
        for (int i = 0; i < pack.Count; i++)
        {
            if (iAPLabel.Equals(pack[i].Label))
            {
                return pack[i];
            }
        }

        Debug.LogError("ShopPackCardView::GetIAPPackage: pack that you are looking for is not in list of pack!");

        return null;
    }

    public Vector3 GetCardPosition(out float widthOfRectangle)
    {
        float aspect = Screen.width / (float)Screen.height;

        const float idealAspect = 1.95f;

        Vector3[] corners = new Vector3[4];
        RectTransform.GetWorldCorners(corners);

        Vector3 correctCardPos = Vector3.zero;
        float leftMostCorner = float.MaxValue;
        float rightMostCorner = float.MinValue;

        for (int i = 0; i < corners.Length; i++)
        {
            // On screens wider than 1.95, each corner's offset from the screen centre is spread by
            // aspect / 1.95. On a 2400x1000 screen, a corner at x 1700 moves to (1700 - 1200) *
            // 2.4 / 1.95 + 1200, about 1815.
            float correctX = ((corners[i].x - Screen.width / 2) * (aspect > idealAspect ? (aspect / idealAspect) : 1) + Screen.width / 2);
            correctCardPos += new Vector3(correctX, corners[i].y, corners[i].z);

            if (correctX < leftMostCorner)
                leftMostCorner = correctX;

            if (correctX > rightMostCorner)
                rightMostCorner = correctX;
        }

        // The width is returned as a fraction of the screen width, and the position is the mean of
        // the four corrected corners.
        widthOfRectangle = (rightMostCorner - leftMostCorner) / Screen.width;

        correctCardPos /= corners.Length;

        return correctCardPos;
    }

    public void BlockCard()
    {
        Content.SetActive(false);
        AllUsedState.SetActive(true);
        BgPart.color = LockedCardColor;
        // The no-ads badge is forced off here and restored by UnblockCard through
        // RefreshAdsModifier.
        AdsModifierBackground.SetActive(false);
    }

    public void UnblockCard()
    {
        Content.SetActive(true);
        AllUsedState.SetActive(false);
        BgPart.color = NormalCardColor;
        RefreshAdsModifier();
    }


}
