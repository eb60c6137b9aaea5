/*
 * Fills a fixed set of card views from a longer data list one page at a time, following the page
 * steps a CardsScroller reports. UpdateCardsPage reads the scroller's currentSideScroll, moves
 * currentPage with wrap-around and has the caller's BuildCardDelegate fill each view with
 * consecutive data indices. When no side step is pending it restarts at page 0 instead. It then
 * animates the views in from the direction of travel. currentPage persists between calls and can
 * be read or cleared from outside.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

namespace Selrolor.TdF
{
    public class AbstractCardPageView : MonoBehaviour
    {
        private int totalPages;
        private int currentPage;
        private int lastSideScroller;



        public void UpdateCardsPage(int elementCount, List<CyclistCardView> cardList, CardsScroller scroller, BuildCardDelegate buildCard)
        {
            // A page holds twice cardsOnScreenHorizontal items; e.g. 19 elements with 4 per row
            // give ceil(19 / 8) = 3 pages.
            totalPages = (int)Mathf.Ceil((float)elementCount / (scroller.cardsOnScreenHorizontal * 2));

            foreach (CyclistCardView view in cardList)
            {
                view.forceHide();
            }

            if (totalPages <= 1)
            {
                scroller.DisableControllers();
            }
            else
            {
                scroller.EnableControllers();
            }


            //Going between pages
            int rowLength = scroller.cardsOnScreenHorizontal * 2;

            if (scroller.currentSideScroll != 0)
            {

                currentPage += scroller.currentSideScroll;
                lastSideScroller = scroller.currentSideScroll;

                // Wraps within 0..totalPages-1; e.g. going back from page 0 of 3 lands on page 2.
                if (currentPage < 0)
                {
                    currentPage = totalPages - 1;
                }
                else if (currentPage >= totalPages)
                {
                    currentPage = 0;
                }

                // Views get consecutive data indices starting at the page's first item; e.g. page
                // 2 with 8 per page feeds views 0, 1, 2… with data 16, 17, 18….
                int cardID = currentPage * rowLength;

                //Generate the cards based on direction
                if (scroller.currentSideScroll > 0)
                {
                    for (int i = 0; i < cardList.Count; i++)
                    {
                        buildCard(i, cardID);
                        cardID++;
                    }
                }
                else
                {
                    for (int i = 0; i < cardList.Count; i++)
                    {
                        bool result = buildCard(i, cardID);
                        cardID++;
                    }
                }
            }
            else
            {
                // With no side step pending the layout restarts: page 0, reset scroller positions,
                // and view i showing data item i.
                currentPage = 0;
                scroller.resetPositions();
                int count = 0;

                //re-initializing
                for (int i = 0; i < cardList.Count; i++)
                {

                    count = i - rowLength;

                    if (count < 0)
                    {
                        count = (int)(Mathf.Ceil((float)elementCount / totalPages) * totalPages) + count;
                    }

                    buildCard(i, i);
                }
            }

            // side is +1, -1 or 0; with 0 the cards fade in without a horizontal slide.
            animateChange(scroller.currentSideScroll, cardList);
        }

        void animateChange(int side, List<CyclistCardView> cardList)
        {
            foreach (CyclistCardView cardInfo in cardList)
            {
                // DOKill(true) completes any running tween first, so the new From tweens start
                // from each card's settled position.
                cardInfo.cardRect.DOKill(true);
                cardInfo.canvasGroup.DOKill(true);

                cardInfo.canvasGroup.DOFade(0, 0.3f).From();
                // With From(), each card fades in from transparent and slides from 100 units left
                // of its place when going to the next page, or from the right when going back.
                cardInfo.cardRect.DOLocalMoveX(cardInfo.cardRect.localPosition.x - side * 100f, 0.7f).From();
            }
        }

        public void ResetCurrentPage()
        {
            currentPage = 0;
        }

        public int GetCurrentPage()
        {
            return currentPage;
        }


        /// <summary>
        /// Shows only cards whose anchored x lies between -cardWidth/4 and 3.5 card widths and that
        /// have a model and Shown set, and hides the rest; e.g. a width of 200 keeps x in (-50,
        /// 700). If none is shown, the scroller layout is reset. Needs at least one view, since it
        /// reads cardList[0].
        /// </summary>
        private void VerifyEmptyPage(List<CyclistCardView> cardList, CardsScroller scroller)
        {
            int count = 0;
            var cardWidth = cardList[0].cardRect.rect.width;

            var maxCardScreenWidth = cardWidth * (3.5f);

            var minscreenwidth = -cardWidth / 4;

            foreach (CyclistCardView cardView in cardList)
            {
                if (cardView.cardRect.anchoredPosition.x < maxCardScreenWidth)
                {
                    if (cardView.cardRect.anchoredPosition.x > minscreenwidth)
                    {
                        if (cardView.cyclistModel != null && cardView.Shown)
                        {
                            count++;
                            cardView.forceShow();
                        }
                        else
                        {
                            cardView.forceHide();
                        }
                    }
                    else
                    {
                        cardView.forceHide();
                    }
                }
                else
                {
                    cardView.forceHide();

                }
            }

            if (count <= 0)
            {
                scroller.resetPositions();
            }
        }

        //Right here to be used by the other building cards
        public delegate bool BuildCardDelegate(int cyclistId, int dataId);

    }

}
