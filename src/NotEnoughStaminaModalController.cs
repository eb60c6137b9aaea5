/*
 * Shows the out-of-stamina modal with two ways to refill tour tickets: paying hard currency
 * through the confirm button, or watching a rewarded ad. SetModalType marks a profile step and
 * fills the localized texts and the refill price. It enables the ad button only when a rewarded ad
 * is reported ready. Both paths invoke confirmCallback if one is set. When hard currency is short,
 * confirm closes this modal and opens the cash modal with the CASH type.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;



public class NotEnoughStaminaModalController : AbstractModalController
{
    public TextMeshProUGUI titleLabel;
    public TextMeshProUGUI buttonLabel;
    public TextMeshProUGUI contentLabel;
    public TextMeshProUGUI refilValue;
    public TextMeshProUGUI refillForAdValue;
    public Button refillForAdButton;

    public override void Start()
    {
        base.Start();
    }

    /// <summary>
    /// The modal closes right after the ad is requested. OnRewardedVideoWatched is passed as the
    /// completion callback, so it runs later, when this modal is already closed.
    /// </summary>
    public void OnWatchRewardedVideo()
    {
        Selrolor.FenvaLin.AdsManager.Instance.ShowRewardedAdvertisement(Selrolor.FenvaLin.AdsManager.TypeOfRewardedAdvertisement.STAMINA_REFILL,OnRewardedVideoWatched);
        Close();
    }

    void OnRewardedVideoWatched()
    {
        // Grants StaminaToGiveForAdsDefault, the same amount that SetModalType shows on the ad
        // button as "+N".
        GameDataManager.Instance.PlayerStateData.RefillTourTickets(GameDataManager.Instance.TourTicketStaticData.StaminaToGiveForAdsDefault);

        if (confirmCallback != null)
            confirmCallback();
    }

    public void SetModalType()
    {
        TdF.Player.PlayerProfile.Instance.SetStepDone("NotEnoughStaminaShown");
        titleLabel.text = TdF.Localization.LocalizationManager.Instance.GetLocalizedString("ID_NOT_ENOUGH_STAMINA_TITLE");
        contentLabel.text = TdF.Localization.LocalizationManager.Instance.GetLocalizedString("ID_NOT_ENOUGH_STAMINA_DESCRIPTION");
        buttonLabel.text = TdF.Localization.LocalizationManager.Instance.GetLocalizedString("ID_NOT_ENOUGH_STAMINA_BUTTON");
        refilValue.text = GameDataManager.Instance.TourTicketStaticData.RefillPriceForB.ToString();

        // The ad button is disabled and its text cleared on every call. An enabled state from an
        // earlier opening is therefore not kept when no ad is ready now.
        refillForAdButton.interactable = false;
        refillForAdValue.text = string.Empty;

        if (AdinCube.Rewarded.IsReady())

		{
            refillForAdButton.interactable = true;
            refillForAdValue.text = "+" + GameDataManager.Instance.TourTicketStaticData.StaminaToGiveForAdsDefault;
        }
    }

    public override void onConfirm()
    {
        SoundManager.Instance.PlaySound("BUY");
        // The balance is compared with RefillPriceForB, the price shown in refilValue. A balance
        // equal to the price is enough. The refill call here passes no amount, unlike the ad path.
        if (TdF.Player.PlayerInventory.Instance.HardCurrencyAmount >= GameDataManager.Instance.TourTicketStaticData.RefillPriceForB)
        {
            GameDataManager.Instance.PlayerStateData.RefillTourTickets();

            Close();
        }
        else
        {
            Close();
            OpenNotEnoughGashModal();
        }

        // Runs after both branches, including after the cash modal has been opened.
        if (confirmCallback != null)
            confirmCallback();
    }

    /// <summary>
    /// Sets the cash modal to CASH with the default goToShopAfterConfirm of true, so confirming it
    /// takes the player to the shop's first page.
    /// </summary>
    private void OpenNotEnoughGashModal()
    {
        Close();
        ScreenManager.Instance.NotEnoughCashModal.SetModalType(NotEnoughCashModalController.CashModalType.CASH);
        ScreenManager.OpenInteractiveElement(ScreenManager.Instance.NotEnoughCashModal);
    }
}
