/*
 * Fills a ScrollRect with one ClanMarketElementView per clan bike part request. SetData clears the
 * content and flattens the per-member request and donation collections into two lists. For each
 * request it then counts the donations that match by part name, recipient and time window before
 * creating the row. AddNewElement adds a single row with no donations at the top without
 * rebuilding the list.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Selrolor.TdF
{
    /// <summary>
    /// RequireComponent keeps a ScrollRect on this object, so the lazy Scroll getter finds one.
    /// </summary>
    [RequireComponent(typeof(ScrollRect))]
    public class ClanMarketListController : MonoBehaviour
    {
        [SerializeField]
        private ClanMarketController marketController;
        [SerializeField]
        private ClanMarketElementView elementListPrefab;
        private ScrollRect _scroll;
        /// <summary>
        /// Looked up on first use and cached in _scroll.
        /// </summary>
        private ScrollRect Scroll
        {
            get
            {
                if (_scroll == null)
                {
                    _scroll = GetComponent<ScrollRect>();
                }
                return _scroll;
            }
        }

        /// <summary>
        /// Destroys every row under the content, walking from the last child down; Destroy takes
        /// effect at the end of the frame, so the rows still count as children until then.
        /// </summary>
        public void Clear()
        {
            int n = Scroll.content.transform.childCount;
            for (int i = n -1; i >= 0; --i)
            {
                Destroy(Scroll.content.transform.GetChild(i).gameObject);
            }
        }

        /// <summary>
        /// Rebuilds from scratch; rows keep no state across calls, so each new row's donationClicks
        /// starts at zero.
        /// </summary>
        public void SetData(List<ClanMembersBikePartDonations> listOfAllDonations, List<ClanMembersBikePartRequests> listOfAllRequests)
        {
            Clear();
            List<BikePartRequest> requests = CreateListOfRequests(listOfAllRequests);
            List<BikePartDonation> donations = CreateListOfDonations(listOfAllDonations);

            CreateViewElements(requests, donations);
        }

        /// <summary>
        /// A null outer list or null inner requests are skipped, so the result is never null, only
        /// possibly empty.
        /// </summary>
        private List<BikePartRequest> CreateListOfRequests(List<ClanMembersBikePartRequests> listOfAllRequests)
        {
            List<BikePartRequest> requests = new List<BikePartRequest>();
            if (listOfAllRequests != null && listOfAllRequests.Count > 0)
            {
                for (int i = 0; i < listOfAllRequests.Count; i++)
                {
                    if (listOfAllRequests[i].requests != null)
                    {
                        requests.AddRange(listOfAllRequests[i].requests);
                    }
                }
            }
            return requests;
        }

        private List<BikePartDonation> CreateListOfDonations(List<ClanMembersBikePartDonations> listOfAllDonations)
        {
            List<BikePartDonation> donations = new List<BikePartDonation>();
            if (listOfAllDonations != null && listOfAllDonations.Count > 0)
            {
                for (int i = 0; i < listOfAllDonations.Count; i++)
                {
                    if (listOfAllDonations[i].donations != null)
                    {
                        donations.AddRange(listOfAllDonations[i].donations);
                    }
                }
            }
            return donations;
        }

        /// <summary>
        /// Each row is parented before SetData, so SetData can move the player's own requests to
        /// the top of the content.
        /// </summary>
        private void CreateViewElements(List<BikePartRequest> requests, List<BikePartDonation> donations)
        {
            if (requests != null && requests.Count > 0)
            {
                for (int i = 0; i < requests.Count; i++)
                {
                    BikePartRequest request = requests[i];
                    int amounOfDonationsForThisRequest = CountDonationsForBikePart(donations, request);

                    ClanMarketElementData elementData = new ClanMarketElementData(request,
                        amounOfDonationsForThisRequest);

                    ClanMarketElementView listElement = Instantiate(elementListPrefab);
                    listElement.transform.SetParent(Scroll.content, false);
                    listElement.SetData(elementData);


                }
            }
        }

        /// <summary>
        /// A donation counts when its part label equals the requested part name, its receiver
        /// equals the asker and its time is inside the request window; every match counts, even
        /// past the requested amount, and the row view clamps the display.
        /// </summary>
        private int CountDonationsForBikePart(List<BikePartDonation> donations, BikePartRequest bikePartRequest)
        {
            int amount = 0;

            for (int i = 0; i < donations.Count; i++)
            {
                if (bikePartRequest.bikePartName.Equals(donations[i].bikePart_playliveLabel) &&
                    bikePartRequest.askerID.Equals(donations[i].receiverID) &&
                    DonationHappenedAfterRequestAndBeforeRequestEnds(donations[i], bikePartRequest))
                {
                    amount++;
                }
            }

            return amount;
        }

        /// <summary>
        /// Strict bounds: with a 60 minute limit, a request at ticks T accepts donations after T
        /// and before T + 36,000,000,000; a donation at exactly T is not counted.
        /// </summary>
        private bool DonationHappenedAfterRequestAndBeforeRequestEnds(BikePartDonation donations,
                                                                      BikePartRequest bikePartRequest)
        {

            if (donations.timeDonated_ticks >
                    bikePartRequest.timeRequested_ticks &&
                donations.timeDonated_ticks <
                    bikePartRequest.timeRequested_ticks + (marketController.TimeLimitations.minutesAfterRequestIsNotActive*600000000L))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Here data is set before parenting, so the explicit SetSiblingIndex(0) is what puts the
        /// new row at the top.
        /// </summary>
        public void AddNewElement(BikePartRequest request)
        {
            ClanMarketElementData elementData = new ClanMarketElementData(request, 0);

            ClanMarketElementView listElement = Instantiate(elementListPrefab);
            listElement.SetData(elementData);
            listElement.transform.SetParent(Scroll.content, false);
            listElement.transform.SetSiblingIndex(0);
        }


    }
}
