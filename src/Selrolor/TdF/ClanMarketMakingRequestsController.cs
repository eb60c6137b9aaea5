/*
 * Builds the clan market screen where a player picks a bike part to request, with one tab per part
 * type. Setup stores the player's identity, builds a level-sorted list of requestable parts for
 * each type, then SelectTab fills the shared container. For each tab it shows pooled request views
 * for the parts the player may request, followed by locked panels for higher levels. Clear hides
 * the pooled views and resets their counters, so every redraw calls it before filling again. A
 * chosen part opens a confirmation popup, and a confirmed request spends soft currency before the
 * market controller is told and the tab is redrawn.
 */
using System.Collections.Generic;
using System.Linq;
using TdF;
using TdF.Localization;
using TdF.Player;
using TdF.ResourcesManagement;
using UnityEngine;
using System;

namespace Selrolor.TdF
{
    public class ClanMarketMakingRequestsController : MonoBehaviour
    {
        /// <summary>
        /// Caps the 1-based position up to which locked panels are drawn, so request views and
        /// locked panels together reach at most this many slots.
        /// </summary>
        private const int MAX_ITEMS_IN_REQUEST_VIEW = 9;

        [SerializeField] MarketRequestConfirmationPopup requestConfirmationPopup;
        [SerializeField] ClanMarketController marketController;

        [SerializeField] MarketRequestElementView makeRequestViewPrefab;
        [SerializeField] LockedMarketRequestPanelView lockedRequestVievPrefab;
        [SerializeField] Transform container;

        [SerializeField] List<MarketTabsAdjuster> sideTabs;

        [SerializeField] Sprite selectedTabSprite;
        [SerializeField] Sprite notSelectedTabSprite;

        /// <summary>
        /// Filled by SetupListsOfBikepartsPlayerCanRequest, one list per part type, each sorted by
        /// ascending level.
        /// </summary>
        List<BikePartItem> framesPlayerCanRequest = new List<BikePartItem>();
        List<BikePartItem> wheelsPlayerCanRequest = new List<BikePartItem>();
        List<BikePartItem> pedalsPlayerCanRequest = new List<BikePartItem>();
        List<BikePartItem> shiftersPlayerCanRequest = new List<BikePartItem>();
        List<BikePartItem> handleBarsPlayerCanRequest = new List<BikePartItem>();

        /// <summary>
        /// The list behind the visible tab, kept so Refresh can redraw it after a request without
        /// working out the type again.
        /// </summary>
        List<BikePartItem> currentlySelectedPartTypeList;

        /// <summary>
        /// Tab index 0 to 4 in the order frame, handlebar, pedal, shifter, wheel; it also picks
        /// which side tab SwapTabImages marks active.
        /// </summary>
        int currentlySelectedListsIndex;

        /// <summary>
        /// Read each time it is used, so lookups always see the current market data list held by
        /// GameDataManager.
        /// </summary>
        private List<BikePartMarketData> listWithBikePartsSpecyfications { get { return GameDataManager.Instance.BikePartsMarketDataList; } }

        string playersID;
        string playersName;

        public bool CanMakeNewRequest { get { return marketController.CanMakeNewRequest; } }

        #region Cached containers

        /// <summary>
        /// Pooled request views; currentMarketRequestElementId counts how many are in use since the
        /// last Clear, so views are reused instead of created again.
        /// </summary>
        List<MarketRequestElementView> cachedMarketRequestElementViews;
        int currentMarketRequestElementId;
        /// <summary>
        /// Pooled locked panels, counted by currentLockedMarketRequestPanelId in the same way as
        /// the request views.
        /// </summary>
        List<LockedMarketRequestPanelView> cachedLockedMarketRequestPanelView;
        int currentLockedMarketRequestPanelId;

        #endregion Cached containers

        /// <summary>
        /// Must run before the tabs are used, because it stores the asker identity that MakeRequest
        /// puts into each request and builds the part lists. It reopens the last selected tab, or
        /// tab 0 the first time.
        /// </summary>
        public void Setup(string _playersID, string _playersName)
        {
            playersID = _playersID;
            playersName = _playersName;

            SetupListsOfBikepartsPlayerCanRequest();
            SelectTab(currentlySelectedListsIndex);
        }

        /// <summary>
        /// Passes -1 as the level to highlight, so a redraw after a request never highlights a
        /// part.
        /// </summary>
        void Refresh()
        {
            Clear();

            SetViewElements(currentlySelectedPartTypeList, -1);
        }

        public void ClosePopups()
        {
            if (requestConfirmationPopup.gameObject.activeSelf)
            {
                requestConfirmationPopup.StartClosing();
            }
        }

        /// <summary>
        /// Hides every pooled view and sets both counters to zero. The next GetFree calls then hand
        /// out cached views from index 0 before any new ones are created.
        /// </summary>
        public void Clear()
        {
            if (cachedMarketRequestElementViews != null)
            {
                for (int i = 0; i < cachedMarketRequestElementViews.Count; i++)
                {
                    cachedMarketRequestElementViews[i].gameObject.SetActive(false);
                }
            }
            currentMarketRequestElementId = 0;

            if (cachedLockedMarketRequestPanelView != null)
            {
                for (int i = 0; i < cachedLockedMarketRequestPanelView.Count; i++)
                {
                    cachedLockedMarketRequestPanelView[i].gameObject.SetActive(false);
                }
            }
            currentLockedMarketRequestPanelId = 0;
        }

        /// <summary>
        /// Unknown types log an error and fall back to the frames list, so callers never get null.
        /// </summary>
        List<BikePartItem> GetBikePartsPlayerCanRequest(BikePartType type)
        {
            switch (type)
            {
                case BikePartType.FRAME:
                    return framesPlayerCanRequest;

                case BikePartType.HANDLEBAR:
                    return handleBarsPlayerCanRequest;

                case BikePartType.PEDAL:
                    return pedalsPlayerCanRequest;

                case BikePartType.SHIFTER:
                    return shiftersPlayerCanRequest;

                case BikePartType.WHEEL:
                    return wheelsPlayerCanRequest;
            }

            Debug.LogError("ClanMarketMakingRequestsController:: GetBikePartsPlayerCanRequest: asked for unknown bike parts category!");
            return framesPlayerCanRequest;
        }

        /// <summary>
        /// Each list is rebuilt as a new list, sorted by level, so the tabs show parts from low to
        /// high.
        /// </summary>
        void SetupListsOfBikepartsPlayerCanRequest()
        {
            framesPlayerCanRequest = FilterItemsPlayerCanRequestByType(BikePartType.FRAME);
            framesPlayerCanRequest = framesPlayerCanRequest.OrderBy(o => o.Level).ToList();

            handleBarsPlayerCanRequest = FilterItemsPlayerCanRequestByType(BikePartType.HANDLEBAR);
            handleBarsPlayerCanRequest = handleBarsPlayerCanRequest.OrderBy(o => o.Level).ToList();

            pedalsPlayerCanRequest = FilterItemsPlayerCanRequestByType(BikePartType.PEDAL);
            pedalsPlayerCanRequest = pedalsPlayerCanRequest.OrderBy(o => o.Level).ToList();

            wheelsPlayerCanRequest = FilterItemsPlayerCanRequestByType(BikePartType.WHEEL);
            wheelsPlayerCanRequest = wheelsPlayerCanRequest.OrderBy(o => o.Level).ToList();

            shiftersPlayerCanRequest = FilterItemsPlayerCanRequestByType(BikePartType.SHIFTER);
            shiftersPlayerCanRequest = shiftersPlayerCanRequest.OrderBy(o => o.Level).ToList();
        }

        /// <summary>
        /// Maps the tab index to a part type; any index outside 1 to 4 falls to FRAME. A pending
        /// highlight set on ClanMarketController takes priority over the chosen index and switches
        /// to that part's tab.
        /// </summary>
        public void SelectTab(int index)
        {
            currentlySelectedListsIndex = index;
            BikePartType type = BikePartType.FRAME;
            switch (currentlySelectedListsIndex)
            {
                case 0:
                default:
                    type = BikePartType.FRAME;
                    break;

                case 1:
                    type = BikePartType.HANDLEBAR;
                    break;

                case 2:
                    type = BikePartType.PEDAL;
                    break;

                case 3:
                    type = BikePartType.SHIFTER;
                    break;

                case 4:
                    type = BikePartType.WHEEL;
                    break;
            }

            int partLevelToHighlight = -1;
            // The highlight is read once and then reset to -1, so a later tab click is not pulled
            // back to the highlighted part.
            if (ClanMarketController.HighlightBikePartLevel > 0)
            {
                type = ClanMarketController.HighlightBikePartType;
                partLevelToHighlight = ClanMarketController.HighlightBikePartLevel + 1; // because it's + 1 on player bike part model
                ClanMarketController.HighlightBikePartLevel = -1; // reset highlight

                // set type index
                if (type == BikePartType.FRAME) { currentlySelectedListsIndex = 0; }
                if (type == BikePartType.HANDLEBAR) { currentlySelectedListsIndex = 1; }
                if (type == BikePartType.PEDAL) { currentlySelectedListsIndex = 2; }
                if (type == BikePartType.SHIFTER) { currentlySelectedListsIndex = 3; }
                if (type == BikePartType.WHEEL) { currentlySelectedListsIndex = 4; }
            }

            // Clear must run before SetViewElements, or the pooled views from the previous tab
            // would stay visible next to the new ones.
            Clear();

            List<BikePartItem> currentList = GetBikePartsPlayerCanRequest(type);
            currentlySelectedPartTypeList = currentList;
            SetViewElements(currentList, partLevelToHighlight);

            SwapTabImages(currentlySelectedListsIndex);
        }

        /// <summary>
        /// Marks only the tab at index as active and all others as inactive. An index outside the
        /// list marks no tab active.
        /// </summary>
        void SwapTabImages(int index)
        {
            for (int i = 0; i < sideTabs.Count; i++)
            {
                if (i == index)
                {
                    sideTabs[i].SetAsActive();
                }
                else
                {
                    sideTabs[i].SetAsInactive();
                }
            }
        }

        /// <summary>
        /// Keeps parts with level above 1 and at most the player's max level for that type. For
        /// example, a max level of 4 keeps levels 2, 3 and 4.
        /// </summary>
        List<BikePartItem> FilterItemsPlayerCanRequestByType(BikePartType type)
        {
            List<BikePartItem> allPossibleParts = ItemDatabase.Instance.GetBikePartList(type);
            int maxAvailableLevel = PlayerProfile.Instance.GetClubMarketMaxBikePartLevel(type);

            List<BikePartItem> possibleParts = allPossibleParts.FindAll(part => part.Level > 1 && part.Level <= maxAvailableLevel);

            return possibleParts;
        }

        /// <summary>
        /// Shows one request view for each part, highlighting the one whose level equals
        /// levelToHighlight. Then, from the full list of that type sorted by level, it adds locked
        /// panels at indices from listOfParts.Count + 1 up to MAX_ITEMS_IN_REQUEST_VIEW.
        /// </summary>
        void SetViewElements(List<BikePartItem> listOfParts, int levelToHighlight)
        {
            foreach (BikePartItem part in listOfParts)
            {
                BikePartMarketData partMarketData = GetItemsMarketData(part);
                MarketRequestElementView view = GetFreeMarketRequestElementView();
                view.Setup(this, part, partMarketData, part.Level == levelToHighlight ? true : false);
            }

            // An empty list shows no locked panels, because the part type is taken from the first
            // element.
            if (listOfParts != null && listOfParts.Count > 0)
            {
                //sort by lvl
                BikePartType type = listOfParts[0].Type;
                List<BikePartItem> itemsByType = ItemDatabase.Instance.GetBikePartList(type);
                itemsByType = itemsByType.OrderBy(o => o.Level).ToList();

                // Example: with 3 requestable parts, i runs from 4 to 9, so locked panels show
                // itemsByType[4] to [9]. Indices at or past the end of the type list are skipped.
                for (int i = listOfParts.Count + 1; i <= MAX_ITEMS_IN_REQUEST_VIEW; i++)
                {
                    if (i >= itemsByType.Count) continue;
                    LockedMarketRequestPanelView element = GetFreeLockedMarketRequestPanelView();
                    element.Setup(itemsByType[i].BundleName, itemsByType[i].ImageName, itemsByType[i].Level == levelToHighlight);
                }
            }
        }

        /// <summary>
        /// Hands out the next pooled view, creating one under the container when the pool is used
        /// up.
        /// </summary>
        MarketRequestElementView GetFreeMarketRequestElementView()
        {
            if (cachedMarketRequestElementViews == null)
            {
                cachedMarketRequestElementViews = new List<MarketRequestElementView>();
            }

            if (currentMarketRequestElementId >= cachedMarketRequestElementViews.Count)
            {
                MarketRequestElementView view = Instantiate(makeRequestViewPrefab, container);
                if (cachedMarketRequestElementViews.Count > 0)
                {
                    // A new view is placed right after the last cached request view, so request
                    // views stay ahead of the locked panels in the container.
                    view.transform.SetSiblingIndex(cachedMarketRequestElementViews[cachedMarketRequestElementViews.Count - 1].transform.GetSiblingIndex() + 1);
                }
                cachedMarketRequestElementViews.Add(view);
                currentMarketRequestElementId++;
                return view;
            }
            else
            {
                int currentIndex = currentMarketRequestElementId;
                currentMarketRequestElementId++;
                return cachedMarketRequestElementViews[currentIndex];
            }
        }

        LockedMarketRequestPanelView GetFreeLockedMarketRequestPanelView()
        {
            if (cachedLockedMarketRequestPanelView == null)
            {
                cachedLockedMarketRequestPanelView = new List<LockedMarketRequestPanelView>();
            }

            if (currentLockedMarketRequestPanelId >= cachedLockedMarketRequestPanelView.Count)
            {
                LockedMarketRequestPanelView view = Instantiate(lockedRequestVievPrefab, container);
                cachedLockedMarketRequestPanelView.Add(view);
                currentLockedMarketRequestPanelId++;
                return view;
            }
            else
            {
                int currentIndex = currentLockedMarketRequestPanelId;
                currentLockedMarketRequestPanelId++;
                return cachedLockedMarketRequestPanelView[currentIndex];
            }
        }

       /// <summary>
       /// Matches the item name against the market data label. If there is no match the result is
       /// null.
       /// </summary>
       BikePartMarketData GetItemsMarketData(BikePartItem item)
        {
            return listWithBikePartsSpecyfications.Find(p => p.bikePart_playliveLabel == item.ItemName);
        }

        /// <summary>
        /// Looks up the market data by label and builds an unended request stamped with the current
        /// server time. The popup then calls OnRequestConfirmed if the player confirms. An unknown
        /// label only logs an error.
        /// </summary>
        public void MakeRequest(string bikePartName)
        {
            BikePartRequest data = null;
            BikePartMarketData part = GetPartFromListOfSpecyfications(bikePartName);
            if (part != null)
            {
                data = new BikePartRequest(playersID, playersName, part, ServerTime.Now.Ticks, false);
                requestConfirmationPopup.SetupDataAndOpen(data, OnRequestConfirmed);
            }
            else
            {
                Debug.LogError("ClanMarketController::MakeRequset Selected item was not found in the spreadsheet!");
            }
        }

        /// <summary>
        /// Linear scan that returns the first entry whose label equals bikePartName, or null when
        /// none does.
        /// </summary>
        BikePartMarketData GetPartFromListOfSpecyfications(string bikePartName)
        {
            for (int i = 0; i < listWithBikePartsSpecyfications.Count; i++)
            {
                if (bikePartName.Equals(listWithBikePartsSpecyfications[i].bikePart_playliveLabel))
                {
                    return listWithBikePartsSpecyfications[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Spends only soft currency (the hard currency amount is 0). The market controller is told
        /// and the tab redrawn only when the removal succeeds.
        /// </summary>
        void OnRequestConfirmed(BikePartRequest bikePartData)
        {
            int softCurrencyPrice = bikePartData.costInSoftCurrency;

            PlayerInventory.Instance.RemoveCurrencies(softCurrencyPrice, 0, successfull => {

                if (successfull)
                {
                    marketController.OnBikepartRequestSuccesfull(bikePartData);

                    Refresh();

                    // The underscore is stripped from the currency name before it is reported as a
                    // soft currency sink.
                    GameAnalyticsSDK.GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Sink, "C_SOFT".Replace("_", string.Empty), softCurrencyPrice, "Market", "Request");
                }
                else
                {
                    marketController.ErrorPopup.Show(LocalizationManager.Instance.GetLocalizedString("ID_MARKET_SERVER_ERROR_BIKE_PART_REQUEST"));
                }
                // Runs on both success and failure, so the popup closes whatever the result.
                requestConfirmationPopup.StartClosing();

            });
        }
    }
}
