/*
 * Runs the shop screen. On entry it wires the not-enough-cash modal, resets the page view to an
 * optional starting tab and records store entry; leaving records store exit. RefreshShop refreshes
 * the packs, reloads the player inventory, then refreshes every purchase page under the page view
 * and resets paging, clearing the shared loading screen when it is done. Restore turns loading on
 * and passes RefreshShop as its completion callback, and startLoad activates the object and stores
 * a callback that doSomething invokes after one second.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TdF.Player;
using FenvaLin;

public class ShopScreen : FadeScreen
{
    public PageView pageView;
	public PacksController packsController;
    public int OverrideStarterContentId;

    [SerializeField]
    private MoraleItemsShop specialTab;

    private System.Action endLoadCallback;
    private NotEnoughCashModalController _NotEnoughCashModal;

    /// <summary>
    /// Lazy lookup: it is retried on each access while the result is null and cached once found.
    /// </summary>
    NotEnoughCashModalController NotEnoughCashModal{
        get
        {
            if (_NotEnoughCashModal == null && ModalManager.Instance != null)
            {
                _NotEnoughCashModal = ModalManager.Instance. GetModal<NotEnoughCashModalController>("NotEnoughCashModal");
            }
            return _NotEnoughCashModal;
        }
    }

    CyclistData cyclistToChange;
    public bool directEnter = true;

    public override void Start()
    {
        // Wiring is repeated in TransitionIn, which covers the case where the modal lookup
        // returned null here.
        WireNotEnoughCashModal();
    }

    private void WireNotEnoughCashModal()
    {
        if (NotEnoughCashModal != null)
        {
            NotEnoughCashModal.confirmCallback = confirmNoMoney;
        }
    }

    void OnEnable()
    {
        specialTab.ShopRefreshed();
		packsController.ShopRefreshed();

        // Remembers the previous screen as the back target, unless it is this screen or null.
        if (ScreenManager.Instance.prevScreen != this && ScreenManager.Instance.prevScreen != null)
        {
            customPrevScreen = ScreenManager.Instance.prevScreen;
        }
    }

    public override void TransitionIn()
    {
        base.TransitionIn();
        WireNotEnoughCashModal();

        // The override id applies to this entry only; ResetStarterContents clears it after 2
        // seconds. Invoke finds that method by its name string, so renaming the method breaks the
        // reset.
        pageView.startedContentID = OverrideStarterContentId;
        Invoke("ResetStarterContents", 2);
        pageView.Reset(false);

        PlayerProfile.Instance.SetStepDone("StoreEnter");

        GameAnalyticsSDK.GameAnalytics.NewDesignEvent("IngameStoreEntry");
        FacebookManager.Instance.LogFacebookEvent("IngameStoreEntry");
    }

    public override void TransitionOut(UIManager.IInteractiveElement _nextScreen = null, List<Action> callbacks = null)
    {
        base.TransitionOut(_nextScreen, callbacks);
        PlayerProfile.Instance.SetStepDone("StoreExit");
    }

    void ResetStarterContents()
    {
        OverrideStarterContentId = 0;
    }

    public void openBuyCashModal()
    {
    }

    public void confirmNoMoney()
    {
    }

    public void confirmBuyCash()
    {
    }

    public void Restore() {
        SetLoading(true);
        TdF.Shop.IAPManager.Instance.RestorePurchases(RefreshShop);
    }

    public void SetLoading(bool loading)
    {
        // Shows or hides the screen manager's shared loading screen.
        screenManager.LoadingScreen.SetActive(loading);
    }

    public void RefreshShop()
	{
		packsController.Refresh();

		// On failure only the loading screen is cleared; the pages are neither refreshed nor
		// reset.
		PlayerInventory.Instance.LoadPlayerInventory(() =>
        {
            foreach (var tab in pageView.GetComponentsInChildren<PurchasePageController>())
            {
                tab.Refresh();
            }
            pageView.startedContentID = 0;
            pageView.Reset(false);
            SetLoading(false);
        }, (ex)=>{SetLoading(false);});
    }

    IEnumerator doSomething()
    {

        yield return new WaitForSeconds(1);

        endLoadCallback();

    }

    #region FadeScreen implementation
	public override void startLoad(System.Action callback)
	{
		gameObject.SetActive(true);
		endLoadCallback = callback;
	}
	#endregion

    /// <summary>
    /// Returns the button position of the first tab whose label matches; when no tab matches, it
    /// returns the zero vector with a width of 0.
    /// </summary>
    public Vector3 GetPositionOfTab(string tabLabel, out float widthOfRectangle)
    {
        widthOfRectangle = 0.0f;

        for(int i = 0; i < pageView.contentList.Count; ++i)
        {
            if (pageView.contentList[i].label.Equals(tabLabel))
            {
                return pageView.contentList[i].twoStatesButton.GetButtonPosition(out widthOfRectangle);
            }
        }

        return Vector3.zero;
    }
}
