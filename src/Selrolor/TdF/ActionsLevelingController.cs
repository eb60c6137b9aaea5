/*
 * Shows one action card per entry of the actions-leveling static data, split between a top and a
 * bottom container. Start requests that data with DataReceived as the callback, the first Update
 * builds the cards, and Refresh updates the cards that exist; a refresh that arrives before that
 * first Update finds no cards and does nothing. GetPositionOfAction reports where a given action's
 * card sits on screen.
 */
using System.Collections.Generic;
using UnityEngine;
using Selrolor.FenvaLin;

namespace Selrolor.TdF
{
    public class ActionsLevelingController : MonoBehaviour
    {
        [SerializeField]
        private GameObject actionCardPrefab;
        [SerializeField]
        private Transform cardsParentTop;
        [SerializeField]
        private Transform cardsParentBottom;

        private List<ActionCardView> cardList;
        /// <summary>
        /// Makes the first Update call Build once, after Start has run.
        /// </summary>
        private bool firstEntry = true;

        private void Awake()
        {
            firstEntry = true;
        }

        private void Start()
        {
            ActionsLevelingManager.Instance.LoadActionsLevelingStaticData(DataReceived);

            Controller.Instance.InitCheck();
        }

        private void Update()
        {
            if (firstEntry)
            {
                firstEntry = false;
                Build();
            }
        }

        private void DataReceived()
        {
            Refresh();
        }

        public void Refresh()
        {
            UpdateCards();
        }

        private void Build()
        {
            // Skipped once cards exist, so repeated calls never duplicate them.
            if (cardList == null || cardList.Count <= 0)
            {
                var activationsList = ActionsLevelingManager.Instance.ActionLevelingDataList;
                cardList = new List<ActionCardView>();

                for (int i = 0; i < activationsList.Count; i++)
                {
                    // The first half, rounded up, goes to the top container; e.g. 5 actions put 3
                    // on top and 2 below.
                    ActionCardView card = Instantiate(actionCardPrefab, i < Mathf.CeilToInt(activationsList.Count / 2f) ? cardsParentTop : cardsParentBottom).GetComponent<ActionCardView>();
                    card.BuildCard(activationsList[i], null, false);
                    Helpers.ResetAnchorsPositionAndSize(card.transform.GetComponent<RectTransform>());
                    cardList.Add(card);

                }
            }
        }


        public void UpdateCards()
        {

            if (cardList != null)
            {


                for (int i = 0; i < cardList.Count; i++)
                {
                    cardList[i].Refresh();
                }
            }

        }
        
        /// <summary>
        /// Returns the mean of the matching card's four corners, with x stretched away from the
        /// screen centre on wide screens, and puts the card's width as a fraction of screen width
        /// in the out value. Returns zero and width 0 when no card matches or no cards are built.
        /// </summary>
        public Vector3  GetPositionOfAction(CyclistActionType action, out float widthOfRectangle )
        {
            widthOfRectangle = 0;

            RectTransform theActionTransform = null;

  

            if (cardList != null)
            {
                for (int i = 0; i < cardList.Count; i++)
                {
                     // There is no break, so if several cards share the action, the last one wins.
                     if(cardList[i].Data.StaticData.ActionType == action)
                    {
                        theActionTransform = cardList[i].transform.GetComponent<RectTransform>();
                    }
                }

            }

            if(theActionTransform != null)
            {
                var widthFactor = Screen.width / (float)Screen.height;

                Vector3[] v = new Vector3[4];
                theActionTransform.GetWorldCorners(v);

                Vector3 pos = Vector3.zero;

                float minX = float.MaxValue,
                    maxX = float.MinValue;

                for (int i = 0; i < v.Length; i++)
                {
                    // Above an aspect of 1.95 the x offset from the centre is scaled by aspect /
                    // 1.95; e.g. at 2340x1080 (2.1667) the scale is about 1.11, moving a corner at
                    // 2000 to about 2092.
                    var projectedX = ((v[i].x - Screen.width / 2) * (widthFactor > 1.95f ? widthFactor / 1.95f : 1f) + Screen.width / 2);

                    pos += new Vector3(projectedX, v[i].y, v[i].z);

                    if (projectedX < minX)
                        minX = projectedX;
                    if (projectedX > maxX)
                        maxX = projectedX;
                }

                // Example: projected corners at 900 and 1400 on a 2340-wide screen give about
                // 0.214.
                widthOfRectangle = (maxX - minX) /  Screen.width;

                return pos / v.Length;

            }

            return Vector3.zero ;
        }
    }
}
