/*
 * Runs a paged jersey shop: jerseys come from the game data manager, sorted by league and then
 * cost, and are shown on the scroller's card views a page at a time. The card list is built once
 * on the first Update, then updateCardPage fills it, either when that first pass calls it or when
 * the scroller's page-change callback fires. Picking a card either equips an owned jersey or opens
 * the buy modal. Buying stores the pending jersey in jerseyBeingBought, removes currency through
 * confirmBuyCard, and records ownership, refreshes the cards and sends analytics in BuyFinished.
 */
using GameAnalyticsSDK;
#pragma warning disable 0618

using System;
using System.Collections.Generic;
using System.Linq;
using Selrolor.TdF;
using Selrolor.TdF.Main.Common;
using TdF.Shop;
using TdF.Player;
using UnityEngine;
using UnityEngine.UI;

public class JerseyShop : MonoBehaviour
{
    public CardsScroller scroller;

    /// <summary>
    /// Sorted once in Awake and indexed by buildCard, so a card's dataID is a position in this
    /// order.
    /// </summary>
    private List<JerseyStaticData> jerseyData;
    /// <summary>
    /// Card views in fill order, built from the scroller prefabs on the first Update; stays null
    /// until then.
    /// </summary>
    private List<JerseyCardView> cardList;

    /// <summary>
    /// Holds back card building until the first Update, and makes updateCardPage a no-op before
    /// that.
    /// </summary>
    private bool firstEntry = true;

    private int currentPage;
    private int lastSideScroller;
    private int totalPages;

    /// <summary>
    /// Set by CardSelected when an unowned jersey is picked, and read by confirmBuyCard and
    /// BuyFinished.
    /// </summary>
    private JerseyStaticData jerseyBeingBought;

    public TeamManagmentScreen teamManagementScreen;
    public TeamController teamController;

    private void Awake()
    {
        firstEntry = true;
        // Sorting on Cost + League * 100000 groups by league first while costs stay under 100000,
        // e.g. league 0 at cost 2000 gives 2000 and sorts before league 1 at cost 500, which gives
        // 100500.
        jerseyData = Singleton<GameDataManager>.Instance.JerseysStaticDataList.OrderBy(c => c.Cost + (int)c.League * 100000).ToList();
    }

    private void Update()
    {
        if( firstEntry )
        {
            // Cleared before Build and updateCardPage, otherwise updateCardPage would return at
            // once.
            firstEntry = false;

            Build();

            cardList = new List<JerseyCardView>();

            int pageCardsCount = scroller.cardPrefabList.Count / 2;

            int j = 0;
            for( int i = 0; i < pageCardsCount; i++ )
            {
                for( int k = 0; k < 2; k++ )
                {
                    // Interleaves the two halves of the prefab list, e.g. six prefabs give half 3
                    // and the order 0, 3, 1, 4, 2, 5.
                    int target = j + (pageCardsCount * k);
                    JerseyCardView card = scroller.cardPrefabList[target].GetComponent<JerseyCardView>();
                    cardList.Add( card );
                }

                j++;
            }

            currentPage = 0;
            updateCardPage();
        }
    }

    private void OnEnable()
    {
        // On the first enable cardList is still null, so this returns without work until Update
        // has built the cards.
        updateCards();
    }

    public void ResetCyclistData()
    {
    }

    private void Build()
    {
        scroller.changePageCallback = updateCardPage;
    }

    //single page
    public void updateCardPage()
    {
        if( firstEntry ) return;

        // Each page holds two cards per horizontal slot, e.g. 13 jerseys with 3 slots gives 6 per
        // page and ceil(13 / 6) = 3 pages.
        totalPages = Mathf.CeilToInt(jerseyData.Count / (float)( scroller.cardsOnScreenHorizontal * 2 ) );

        //hide all cards
        foreach( JerseyCardView card in cardList ) card.forceHide();

        if( totalPages <= 1 ) scroller.DisableControllers();
        else scroller.EnableControllers();

        int pageCardsCount = scroller.cardsOnScreenHorizontal * 2;
        List<int> boughtJerseyIds = Singleton<PlayerProfile>.Instance.GetBoughtJerseysIds();

        if( scroller.currentSideScroll != 0 )
        {
            // Pages wrap around, so with 3 pages, stepping back from page 0 lands on page 2 and
            // stepping forward from page 2 lands on page 0.
            currentPage = currentPage + scroller.currentSideScroll;
            lastSideScroller = scroller.currentSideScroll;

            if( currentPage < 0 ) currentPage = totalPages - 1;
            else if( currentPage >= totalPages ) currentPage = 0;

            // The first jersey index on the page; buildCard hides the cards that run past the end
            // of the list.
            int id = currentPage * pageCardsCount;

            if( scroller.currentSideScroll > 0 )
            {
                for( int i = 0; i < cardList.Count; i++ )
                {
                    buildCard( i, id, boughtJerseyIds );
                    id++;
                }
            }
            else
            {
                for( int i = 0; i < cardList.Count; i++ )
                {
                    bool done = buildCard( i, id, boughtJerseyIds );
                    id++;
                }
            }
        }
        else
        {
            // With no side scroll, the shop returns to page 0, resets the scroller, and fills the
            // cards from jersey 0 upward.
            currentPage = 0;
            scroller.resetPositions();

            int id = 0;
            for( int i = 0; i < cardList.Count; i++ )
            {
                id = i - pageCardsCount;
                if( id < 0 ) id = ( (int)( Mathf.Ceil( (float)jerseyData.Count / totalPages ) * totalPages ) ) + id;
                buildCard( i, i, boughtJerseyIds );
            }
        }

        AnimateChange( scroller.currentSideScroll );
    }

    private void AnimateChange( int side )
    {
        foreach( JerseyCardView card in cardList ) card.AnimateChange( side );
    }

    private void VerifyEmptyPage()
    {
        int emptyCheck = 0;

        // A card counts as on screen when its x lies between -width/4 and 3.5 widths, e.g. with a
        // width of 200, from -50 to 700.
        float maxX = ( cardList[0].CardRect.rect.width * 3.5f );
        float minX = -cardList[0].CardRect.rect.width / 4;

        foreach( JerseyCardView card in cardList )
        {
            if( card.CardRect.anchoredPosition.x < maxX && card.CardRect.anchoredPosition.x > minX && card.JerseyData != null && card.Shown )
            {
                emptyCheck++;
                card.forceShow();
            }
            else card.forceHide();
        }

        // If no visible card has data, the scroller positions are reset.
        if( emptyCheck <= 0 ) scroller.resetPositions();
    }

    /// <summary>
    /// Returns false and hides the card when dataID is outside the jersey list; otherwise it shows
    /// the card and fills it with the current team jersey, the selection callback and whether the
    /// jersey is owned.
    /// </summary>
    private bool buildCard( int cardID, int dataID, List<int> boughtJerseyIds )
    {
        if( dataID >= jerseyData.Count || dataID < 0 )
        {
            cardList[cardID].hide();
            return false;
        }

        cardList[cardID].forceShow();
        cardList[cardID].BuildCard( jerseyData[dataID],
            Singleton<GameDataManager>.Instance.PlayerStateData.PlayerDefinedTeamJersey, CardSelected, boughtJerseyIds.Contains( jerseyData[dataID].JerseyDataId ) );
        return true;
    }

    private void CardSelected( JerseyStaticData jersey )
    {
        GameDataManager gameManager = Singleton<GameDataManager>.Instance;

        List<int> boughtJerseyIds = Singleton<PlayerProfile>.Instance.GetBoughtJerseysIds();

        // An owned jersey becomes the team jersey at once; an unowned one goes through the buy
        // modal, whose confirm button calls confirmBuyCard.
        if( boughtJerseyIds.Contains( jersey.JerseyDataId ) )
        {
            gameManager.PlayerStateData.PlayerDefinedTeamJersey = jersey;
            teamController.ToTeamManagment( false );
            teamController.ChangeJerseyButton( gameManager.PlayerStateData.PlayerDefinedTeamJersey );
            updateCards();
        }
        else
        {
            jerseyBeingBought = jersey;

            var bjm = ((TDFScreenManager)ScreenManager.Instance).BuyJerseyModal;

            bjm.confirmCallback = confirmBuyCard;
            bjm.closeCallback = null;
            bjm.setData( jersey );
            ScreenManager.Instance.OpenInteractiveElement(bjm);
        }
    }

    internal void updateCards()
    {
        // Nothing to refresh before the first Update has built the cards.
        if( cardList == null ) return;

        List<int> boughtJerseyIds = Singleton<PlayerProfile>.Instance.GetBoughtJerseysIds();
        for( int i = 0; i < cardList.Count; i++ )
        {
            // Cards with no jersey data are refreshed as not owned.
            cardList[i].Refresh( Singleton<GameDataManager>.Instance.PlayerStateData.PlayerDefinedTeamJersey, cardList[i].JerseyData != null ? boughtJerseyIds.Contains( cardList[i].JerseyData.JerseyDataId ) : false );
        }
    }

    public void confirmBuyCard()
    {
        if ( jerseyBeingBought != null )
        {
            // With too little hard currency, the buy modal closes and the not-enough-cash modal
            // opens instead.
            if ( Singleton<PlayerInventory>.Instance.HardCurrencyAmount >= jerseyBeingBought.Cost )
            {
                // BuyFinished runs as the callback of the currency removal and relies on
                // jerseyBeingBought still being set.
                Singleton<PlayerInventory>.Instance.RemoveCurrencies( 0, jerseyBeingBought.Cost, BuyFinished );
            }
            else
            {
                ((TDFScreenManager)ScreenManager.Instance).BuyJerseyModal.Close( null );

                // not enough cash
                NotEnoughCashModalController notEnoughCashModal = ScreenManager.Instance.NotEnoughCashModal;
                notEnoughCashModal.SetModalType( NotEnoughCashModalController.CashModalType.CASH );
                ScreenManager.Instance.OpenInteractiveElement( notEnoughCashModal );
            }
        }
        else
        {
            Debug.LogError( "JerseyShop::confirmBuyCard - jerseyBeingBought is null!" );
        }
    }

    private void BuyFinished( bool success )
    {
        List<int> boughtJerseyIds = Singleton<PlayerProfile>.Instance.GetBoughtJerseysIds();
        // Ownership is stored by adding the id to the profile's list and writing the whole list
        // back.
        boughtJerseyIds.Add( jerseyBeingBought.JerseyDataId );

        Singleton<PlayerProfile>.Instance.SetBoughtJerseysIds( boughtJerseyIds );

        Singleton<SoundManager>.Instance.PlaySound( "BUY" );

        ((TDFScreenManager)ScreenManager.Instance).refreshUI();

        ((TDFScreenManager)ScreenManager.Instance).BuyJerseyModal.Close( null );

        updateCards();

        // analytics
        GameAnalytics.NewDesignEvent( "Shop:Jerseys:Id" + jerseyBeingBought.JerseyDataId );
        // The currency name has underscores removed before it goes to analytics.
        GameAnalytics.NewResourceEvent( GAResourceFlowType.Sink, Currency.HARD.ToString().Replace( "_", "" ), jerseyBeingBought.Cost, "Jersey", "BuyJersey" );
        // A second sink event is sent when the IAP manager's recent-purchase check returns true.
        if( Singleton<IAPManager>.Instance.LastIAPMade30MinsAgoIngame() )
        {
            GameAnalytics.NewResourceEvent( GAResourceFlowType.Sink, Currency.HARD.ToString().Replace( "_", "" ), jerseyBeingBought.Cost, "AfterIAP", "Jersey" );
        }
    }
}
