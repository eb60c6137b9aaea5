using System.Collections.Generic;
using System.Linq;
using TdF.Player;
using UnityEngine;

/// <summary>
/// Pages through rider cards, one card per rider of the filtered list. The list holds the riders
/// the player owns, filtered by availability (ALL, OWNED, AVALIABLE for shop riders not owned)
/// and by league; subclasses replace ResetCyclistData or react to taps in buildCard.
/// </summary>
public class RiderSelectionFilters : MonoBehaviour
{
    public CardsScroller scroller;

    protected List<CyclistCardView> cardList;
    protected List<CyclistData> currentCyclistsData = new List<CyclistData>();
    protected bool initialized;

    // Set by subclasses before base.Awake; they pass on to every card.
    protected bool showBikeCards;
    protected bool showMoreInfoIcon;
    protected bool noActionPossible;

    private ShopFilteringType filter = ShopFilteringType.OWNED;
    private ShopFilteringType rarityFilter = ShopFilteringType.ALL;
    private int currentPage;

    public virtual void Awake()
    {
        initialized = false;
    }

    /// <summary>
    /// The cards are taken from the scroller on the first frame, when its card objects exist.
    /// </summary>
    public void Update()
    {
        if (!initialized && scroller != null)
        {
            initialized = true;
            scroller.changePageCallback = updateCardPage;
            cardList = new List<CyclistCardView>();
            for (int i = 0; i < scroller.cardPrefabList.Count; i++)
            {
                CyclistCardView card = scroller.cardPrefabList[i].GetComponent<CyclistCardView>();
                card.IsForBike = showBikeCards;
                card.IsForShowingMoreInfo = showMoreInfoIcon;
                card.isNoActionPossible = noActionPossible;
                cardList.Add(card);
            }
            currentPage = 0;
            ResetCyclistData();
            updateCardPage();
        }
    }

    public void UpdateFilter(ShopFilteringType _filter)
    {
        filter = _filter;
        Refresh();
    }

    public void UpdateRarityFilter(ShopFilteringType _rarityFilter)
    {
        rarityFilter = _rarityFilter;
        Refresh();
    }

    /// <summary>
    /// Owned riders come first, each group strongest first.
    /// </summary>
    public virtual void ResetCyclistData()
    {
        List<int> boughtIds = Singleton<PlayerInventory>.Instance.BoughtCyclistsIds;
        currentCyclistsData = new List<CyclistData>();
        foreach (CyclistStaticData staticData in Singleton<GameDataManager>.Instance.CyclistsStaticDataList)
        {
            bool owned = boughtIds.Contains(staticData.CyclistId);
            bool shown = filter == ShopFilteringType.OWNED ? owned :
                         filter == ShopFilteringType.AVALIABLE ? !owned && staticData.AvailableInShop :
                         owned || staticData.AvailableInShop;
            if (shown && MatchesRarityFilter(staticData.LeagueLevel))
            {
                currentCyclistsData.Add(new CyclistData(staticData, null));
            }
        }
        currentCyclistsData = currentCyclistsData.OrderByDescending(c => boughtIds.Contains(c.StaticData.CyclistId))
                                                 .ThenByDescending(c => c.GetOverallValueAsInt()).ToList();
    }

    private bool MatchesRarityFilter(LeagueCategory league)
    {
        switch (rarityFilter)
        {
            case ShopFilteringType.BRONZE: return league == LeagueCategory.BRONZE;
            case ShopFilteringType.SILVER: return league == LeagueCategory.SILVER;
            case ShopFilteringType.GOLD: return league == LeagueCategory.GOLD;
            case ShopFilteringType.PLATINUM: return league == LeagueCategory.PLATINUM;
            case ShopFilteringType.DIAMOND: return league == LeagueCategory.DIAMOND;
            case ShopFilteringType.MASTER: return league == LeagueCategory.MASTER;
            default: return true;
        }
    }

    /// <summary>
    /// Rebuilds the list and shows its first page.
    /// </summary>
    public void Refresh()
    {
        ResetCyclistData();
        if (scroller != null)
        {
            scroller.currentSideScroll = 0;
        }
        updateCardPage();
    }

    /// <summary>
    /// A side scroll moves one page that way, wrapping around; no side scroll shows the first page.
    /// </summary>
    public virtual void updateCardPage()
    {
        if (!initialized || cardList == null || cardList.Count == 0)
        {
            return;
        }

        int totalPages = Mathf.Max(1, Mathf.CeilToInt((float)currentCyclistsData.Count / cardList.Count));
        if (totalPages <= 1) scroller.DisableControllers();
        else scroller.EnableControllers();

        if (scroller.currentSideScroll != 0)
        {
            currentPage += scroller.currentSideScroll;
            if (currentPage < 0) currentPage = totalPages - 1;
            else if (currentPage >= totalPages) currentPage = 0;
        }
        else
        {
            currentPage = 0;
            scroller.resetPositions();
        }

        int id = currentPage * cardList.Count;
        for (int i = 0; i < cardList.Count; i++)
        {
            buildCard(i, id + i);
        }
    }

    /// <summary>
    /// Returns false and hides the card when dataID lies outside the list.
    /// </summary>
    protected virtual bool buildCard(int cardID, int dataID)
    {
        if (dataID < 0 || dataID >= currentCyclistsData.Count)
        {
            cardList[cardID].forceHide();
            return false;
        }

        cardList[cardID].forceShow();
        cardList[cardID].buildCard(currentCyclistsData[dataID]);
        return true;
    }

    /// <summary>
    /// Where the card of the rider stands, with its width as a fraction of the screen; zero when
    /// the rider is not on the page shown.
    /// </summary>
    public Vector3 GetPositionOfCyclist(CyclistStaticData csd, out float widthOfRectangle)
    {
        widthOfRectangle = 0f;
        if (cardList != null && csd != null)
        {
            CyclistCardView card = cardList.Find(c => c.Shown && c.cyclistModel != null && c.cyclistModel.StaticData.CyclistId == csd.CyclistId);
            if (card != null)
            {
                return card.GetCardPosition(out widthOfRectangle);
            }
        }
        return Vector3.zero;
    }
}
