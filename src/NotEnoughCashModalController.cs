/*
 * Shows a modal telling the player they lack cash, coins or parts, and on confirm can switch to
 * the shop screen. Callers call SetModalType before opening it; that call fills the three labels
 * with localized text chosen by the type and stores the type and the go-to-shop flag. onConfirm
 * reads both stored values and then resets the flag to true, so turning off the shop jump lasts
 * for one confirmation only.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;
using Selrolor.Playlive.Entities;
using Selrolor.FenvaLin;
using TdF.Localization;
using Zenject;


public class NotEnoughCashModalController : AbstractModalController
{
    public ShopScreen shopScreen;

    /// <summary>
    /// The three parts-related values share one set of texts. onConfirm treats only CASH
    /// separately, so every other value, COIN included, sets the shop's starter content override
    /// instead of going to page 0.
    /// </summary>
    public enum CashModalType
    {
        CASH,
        COIN,
        BIKE_PARTS,
        UPGRADE_PART,
        UPGRADE_PARTS_MULTI
    }

    public TextMeshProUGUI titleLabel;
    public TextMeshProUGUI buttonLabel;
    public TextMeshProUGUI contentLabel;

    CashModalType modalType;
    /// <summary>
    /// Starts as true and is set back to true at the end of every onConfirm, so a false passed to
    /// SetModalType affects only the next confirmation.
    /// </summary>
    bool goToShopAfterConfirm = true;

    public override void Start()
    {
        base.Start();
    }

    public void SetModalType(CashModalType type, bool _goToShopAfterConfirm = true)
    {
        goToShopAfterConfirm = _goToShopAfterConfirm;
        modalType = type;
        switch (type)
        {
            case CashModalType.CASH:
                titleLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_NOT_CASH");
                contentLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_CASH_NEEDED");
                buttonLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_GET_MORE_CASH");
                break;
            case CashModalType.COIN:
                titleLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_NOT_COINS");
                contentLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_COINS_NEEDED");
                buttonLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_GET_MORE_COINS");
                break;
            // These three case labels fall through to the same bike-parts title, description and
            // button texts.
            case CashModalType.BIKE_PARTS:
            case CashModalType.UPGRADE_PART:
            case CashModalType.UPGRADE_PARTS_MULTI:
                titleLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_NOT_ENOUGH_BIKE_PARTS_TITLE");
                contentLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_NOT_ENOUGH_BIKE_PARTS_DESCRIPTION");
                buttonLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_NOT_ENOUGH_BIKE_PARTS_BUTTON");
                break;
            default:
                break;
        }
    }
    public override void onConfirm()
    {
        base.onConfirm();
        if (goToShopAfterConfirm)
        {
            shopScreen.directEnter = false;
            shopScreen.screenManager.Change(shopScreen);
            // For CASH, the shop's page view goes to index 0 after the screen change. Every other
            // type sets OverrideStarterContentId to 1 instead and leaves the page view alone.
            if (modalType == CashModalType.CASH)
            {
                shopScreen.pageView.GoTo(0);
            }
            else
            {
                shopScreen.OverrideStarterContentId = 1;
            }
        }

        goToShopAfterConfirm = true;
    }
}
