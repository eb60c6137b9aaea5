/*
 * Runs a clan market screen where members ask each other for bike parts and donate to open
 * requests. OnEnable prunes the player's own stale donations, reads the player's name and ID, then
 * has PlayliveCoroutineHandler.GetClanInfo fill clanMembersProfiles with the request and donation
 * properties. The OnGetClanInfo callback builds per-member request and donation lists, pays out
 * the player's ended requests, and hands the lists to the list and request sub-controllers. A
 * coroutine repeats the whole OnEnable sequence every secondsToWaitToRefresh seconds while the
 * component stays enabled. Every time window comes from the shared ClanMarketTimeLimitations in
 * minutes and is compared in ticks against ServerTime.Now.
 */
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using Selrolor.Playlive.Entities;
using Zenject;
using Selrolor.Social.Clans;
using TdF.Player;
using TdF.Localization;
using Selrolor.UI;
using System;
using GameAnalyticsSDK;
using TdF.ResourcesManagement;
using UnityEngine;
using Selrolor.CrossPromo.CrossPromoInternal;

namespace Selrolor.TdF
{
    /// <summary>
    /// MonoBehaviour whose listController and requestController must be assigned in the inspector
    /// before OnEnable runs, since both are called there and in the fetch callback.
    /// </summary>
    public class ClanMarketController : MonoBehaviour
    {
        /// <summary>
        /// Injected by Zenject; GetClanMembers on it is issued on every refresh alongside the
        /// property fetch.
        /// </summary>
        [Inject]
        IClanInfoGetter ClanInfoGetter {get; set;}

        /// <summary>
        /// Shows a localized server error when granting donated items or refunding coins fails.
        /// </summary>
        [Inject]
        public IPopup ErrorPopup { get; private set; }

        private string clanID = string.Empty;
        private string playerID = string.Empty;
        private string playerName = string.Empty;
        /// <summary>
        /// Continuation stored by CollectDonationsFromFinishedRequests and invoked by
        /// CollectionsCounter after each request is paid out.
        /// </summary>
        private Action OnAllRequestsCollectedAction;
        /// <summary>
        /// Number of ended, uncollected requests with a part name found in the current collection
        /// pass; CollectionsCounter decrements it.
        /// </summary>
        private int requestsToCollect = 0;
        /// <summary>
        /// The local player's own requests as read from PlayerProfile, kept so OnDonationsCollected
        /// can prune and save the same list after payouts.
        /// </summary>
        private ClanMembersBikePartRequests listOfPlayersBikeRequests;

        public static BikePartType HighlightBikePartType;
        public static int HighlightBikePartLevel;

        [SerializeField]
        private ClanMarketListController listController;
        [SerializeField]
        private ClanMarketMakingRequestsController requestController;

        /// <summary>
        /// Newest request of the local player, which CanMakeNewRequest uses for its cooldown;
        /// requests are kept newest first because new ones are inserted at index 0.
        /// </summary>
        private BikePartRequest playersCurrentRequest;
        private List<Profile> clanMembersProfiles = new List<Profile>();
        /// <summary>
        /// Rebuilt from scratch on every successful clan fetch, so entries never carry over between
        /// refreshes.
        /// </summary>
        private List<ClanMembersBikePartDonations> listOfAllMembersDonations;
        private List<ClanMembersBikePartRequests> listOfAllMembersRequests;

        /// <summary>
        /// Refresh interval in seconds, settable in the inspector.
        /// </summary>
        [SerializeField]
        private int secondsToWaitToRefresh = 15;
        private Coroutine refreshingCoroutine;
        /// <summary>
        /// Prevents a second refresh loop, because RefreshingCoroutine calls OnEnable itself on
        /// every tick.
        /// </summary>
        private bool startedRefreshingCoroutine = false;

        public bool CanMakeNewRequest
        {
            get
            {
                if (playersCurrentRequest != null)
                {
                    // Cooldown check in ticks: with a 60 minute gap and a request at tick T, a new
                    // request is allowed once the server clock passes T + 60 × 600,000,000 = T +
                    // 36,000,000,000.
                    return playersCurrentRequest.timeRequested_ticks + TimeLimitations.minutesAfterNextRequestCanBeMadeAfterPrev * TimeSpan.TicksPerMinute < ServerTime.Now.Ticks;
                }

                // With no recorded request there is no cooldown.
                return true;
            }
        }

        public MarketTimeLimitations TimeLimitations
        {
            // Read through the singleton on every access, so changed limits apply to the next
            // check.
            get { return Singleton<GameDataManager>.Instance.ClanMarketTimeLimitations; }
        }

        /// <summary>
        /// Runs both when Unity enables the component and on each refresh tick, so every step below
        /// repeats every interval.
        /// </summary>
        void OnEnable()
        {
            // Own donation slots are pruned and written back before the clan data is fetched.
            ClearPlayersOldDonations();
            GetPlayerNameAndID();
            // Asynchronous; the lists are built later in OnGetClanInfo, not by the time this
            // returns.
            GetClansInformationsAndSetupRequestDonationsData();

            // On refresh ticks the flag is already true, so the running loop is not nested inside
            // a new one.
            if (!startedRefreshingCoroutine)
                refreshingCoroutine = StartCoroutine(RefreshingCoroutine());
            requestController.ClosePopups();
        }

        void OnDisable()
        {
            // Stops the refresh loop; resetting the flag lets the next enable start a fresh one.
            if (refreshingCoroutine != null)
                StopCoroutine(refreshingCoroutine);
            startedRefreshingCoroutine = false;
        }

        IEnumerator RefreshingCoroutine()
        {
            // StartCoroutine runs this body up to the first yield immediately, so the flag is
            // already true when OnEnable returns.
            startedRefreshingCoroutine = true;
            while (true)
            {
                // The first refresh comes one full interval later, since OnEnable has just loaded
                // the data.
                yield return new WaitForSeconds(secondsToWaitToRefresh);
                OnEnable();
            }
        }

        private void GetPlayerNameAndID()
        {
            playerName = Singleton<PlayerProfile>.Instance.GetProfile().Name;
            playerID = Singleton<PlayerProfile>.Instance.GetProfile().Id;
        }

        private void GetClansInformationsAndSetupRequestDonationsData()
        {
            // Clan ID is taken from ClanSystem's static field on every refresh.
            clanID = Selrolor.Social.Clans.ClanSystem.myClansID;

            ClanInfoGetter.GetClanMembers(clanID, OnClanMembersReceived);

            // Emptied before the fetch because the same list instance is passed in and filled by
            // GetClanInfo.
            clanMembersProfiles.Clear();
            // Asks for the single request key and the six donation slot keys that
            // GetListOfBikeDonationsFromProfile later reads from each profile.
            Coroutiner.StartCoroutine(MonobehaviourSingleton<PlayliveCoroutineHandler>.Instance.GetClanInfo(clanID, OnGetClanInfo, clanMembersProfiles, new List<string> { "BikePartRequest", "BikePartDonation", "BikePartDonation1",
                "BikePartDonation2", "BikePartDonation3", "BikePartDonation4", "BikePartDonation5"}, PlayliveManager.ResourcesInitializer, false));
        }

        private void OnGetClanInfo(ClanInfo clanInfo, bool successful)
        {
            // On a failed fetch the previous lists and UI are left untouched until the next
            // refresh.
            if (!successful)
                return;

            GetListOfAllDonationsAndRequestsToShow();
            // Must follow the list building above, since SetData receives the lists that were just
            // rebuilt.
            SetupMakingRequestsAndDonations();
        }

        private void GetListOfAllDonationsAndRequestsToShow()
        {
            listOfAllMembersRequests = new List<ClanMembersBikePartRequests>();
            listOfAllMembersDonations = new List<ClanMembersBikePartDonations>();

            if (clanMembersProfiles != null && clanMembersProfiles.Count > 0)
            {
                for (int i = 0; i < clanMembersProfiles.Count; i++)
                {
                    // The local player is recognised by profile name; for that entry the locally
                    // stored profile data is used instead of the fetched copy.
                    if (!clanMembersProfiles[i].Name.Equals(Singleton<PlayerProfile>.Instance.GetProfile().Name))
                    {
                        ClanMembersBikePartRequests playersCBikePartRequests = GetListOfBikeRequestsFromProfile(clanMembersProfiles[i]);
                        if (playersCBikePartRequests != null)
                            listOfAllMembersRequests.Add(playersCBikePartRequests);

                        ClanMembersBikePartDonations playersCBikePartDonations = GetListOfBikeDonationsFromProfile(clanMembersProfiles[i]);
                        if (playersCBikePartDonations != null) 
                            listOfAllMembersDonations.Add(playersCBikePartDonations);
                    }
                    else
                    {
                        // GetPlayersExistingRequests never returns null, so the local player
                        // always gets a requests entry when present in the profiles.
                        ClanMembersBikePartRequests playersCBikePartRequests = GetPlayersExistingRequests();
                        if (playersCBikePartRequests != null)
                            listOfAllMembersRequests.Add(playersCBikePartRequests);

                        ClanMembersBikePartDonations playersCBikePartDonations = GetPlayersExistingDonations();
                        
                        if (playersCBikePartDonations != null) 
                            listOfAllMembersDonations.Add(playersCBikePartDonations);
                    }
                }
            }

            GetPlayersCRequestsAndSetLatestRequest();
            // Runs after the donation lists are complete because payouts count donations from
            // every member; it also runs before the final filtering, so requests are paid before
            // they can be pruned.
            CollectDonationsFromFinishedRequests(listOfPlayersBikeRequests.requests, OnDonationsCollected);

            // The per-profile parsers already filtered other members' data; these passes also
            // cover the local player's entries.
            for (int i = 0; i < listOfAllMembersRequests.Count; i++)
            {
                FilterOutOldRequests(listOfAllMembersRequests[i].requests);
            }

            for (int i = 0; i < listOfAllMembersDonations.Count; i++)
            {
                FilterOutOldDonations(listOfAllMembersDonations[i].donations);
            }
        }

        /// <summary>
        /// Merges the base donation key and slots 1 to 5 of one member's profile into a single
        /// list, drops expired donations, and tags each with the member's name.
        /// </summary>
        private ClanMembersBikePartDonations GetListOfBikeDonationsFromProfile(Profile profile)
        {
            ClanMembersBikePartDonations playersCBikePartData = new ClanMembersBikePartDonations();

            if (profile.Properties != null)
            {
                if (profile.Properties.ContainsKey("BikePartDonation"))
                {
                    playersCBikePartData.LoadFromJSON(profile.Properties["BikePartDonation"].ToString());
                }

                if (profile.Properties.ContainsKey("BikePartDonation1"))
                {
                    playersCBikePartData.LoadFromJSON(profile.Properties["BikePartDonation1"].ToString(), true);
                }

                if (profile.Properties.ContainsKey("BikePartDonation2"))
                {
                    playersCBikePartData.LoadFromJSON(profile.Properties["BikePartDonation2"].ToString(), true);
                }

                if (profile.Properties.ContainsKey("BikePartDonation3"))
                {
                    playersCBikePartData.LoadFromJSON(profile.Properties["BikePartDonation3"].ToString(), true);
                }
                if (profile.Properties.ContainsKey("BikePartDonation4"))
                {
                    playersCBikePartData.LoadFromJSON(profile.Properties["BikePartDonation4"].ToString(), true);
                }
                if (profile.Properties.ContainsKey("BikePartDonation5"))
                {
                    playersCBikePartData.LoadFromJSON(profile.Properties["BikePartDonation5"].ToString(), true);
                }
            }

            if (playersCBikePartData != null)
            {
                FilterOutOldDonations(playersCBikePartData.donations);
                if (playersCBikePartData != null && playersCBikePartData.donations != null && playersCBikePartData.donations.Count > 0)
                {
                    for (int i = 0; i < playersCBikePartData.donations.Count; i++)
                    {
                        // Giver names shown in the payout popup come from this stamped profile
                        // name, not from anything stored in the donation itself.
                        playersCBikePartData.donations[i].giverPlayerTeamName = profile?.Name;
                    }
                }
            }

            return playersCBikePartData;
        }

        /// <summary>
        /// Returns null when the profile has no request property, and the caller then skips that
        /// member; donations instead always yield an object.
        /// </summary>
        private ClanMembersBikePartRequests GetListOfBikeRequestsFromProfile(Profile profile)
        {
            ClanMembersBikePartRequests playersCBikePartData = null;

            if (profile.Properties != null && profile.Properties.ContainsKey("BikePartRequest"))
            {
                string requestsString = profile.Properties["BikePartRequest"].ToString();

                if (requestsString != null)
                {
                    playersCBikePartData = new ClanMembersBikePartRequests();
                    playersCBikePartData.LoadFromJSON(requestsString);
                }

                if (playersCBikePartData != null)
                {
                    // Removes vanished requests and marks ended ones before the list is shown.
                    FilterOutOldRequests(playersCBikePartData.requests);
                }
            }

            return playersCBikePartData;
        }

        private void SetupMakingRequestsAndDonations()
        {
            // Hands the freshly built lists to the list view, and the player identity to the
            // controller that creates new requests.
            listController.SetData(listOfAllMembersDonations, listOfAllMembersRequests);
            requestController.Setup(playerID, playerName);
        }

        private void GetPlayersCRequestsAndSetLatestRequest()
        {
            listOfPlayersBikeRequests = GetPlayersExistingRequests();

            if (listOfPlayersBikeRequests != null && listOfPlayersBikeRequests.requests != null && listOfPlayersBikeRequests.requests.Count > 0)
            {
                // Index 0 is the newest request; when the list is empty the field keeps whatever
                // value it held before.
                playersCurrentRequest = listOfPlayersBikeRequests.requests[0];
            }
        }

        /// <summary>
        /// Continuation after each request payout: prunes and saves the player's request list so
        /// the collected flag set in CollectionsCounter is stored in the profile.
        /// </summary>
        private void OnDonationsCollected()
        {
            FilterOutOldRequests(listOfPlayersBikeRequests.requests);
            UpdateRequestsOnServer(listOfPlayersBikeRequests);
        }

        /// <summary>
        /// Pools every member's donations, picks the player's requests whose active window has
        /// closed, and pays out each uncollected one that names a part. Payout grants items and
        /// refunds coins asynchronously, while the reward popup is filled right away with the
        /// aggregated items and giver names.
        /// </summary>
        private void CollectDonationsFromFinishedRequests(List<BikePartRequest> listOfBikeRequests, Action continueCallback)
        {
            OnAllRequestsCollectedAction = continueCallback;
            requestsToCollect = 0;

            List<BikePartDonation> allDonations = new List<BikePartDonation>();

            if (listOfAllMembersDonations != null && listOfAllMembersDonations.Count > 0)
            {
                for (int i = 0; i < listOfAllMembersDonations.Count; i++)
                {
                    if (listOfAllMembersDonations[i].donations != null)
                    {
                        allDonations.AddRange(listOfAllMembersDonations[i].donations);
                    }
                }
            }

            if (listOfBikeRequests != null && listOfBikeRequests.Count > 0)
            {

                List<BikePartRequest> bikePartRequestsEnded = new List<BikePartRequest>();
                for (int i = 0; i < listOfBikeRequests.Count; i++)
                {
                    if (CheckIfBikePartRequestTimeEnded(listOfBikeRequests[i].timeRequested_ticks))
                    {
                        bikePartRequestsEnded.Add(listOfBikeRequests[i]);
                    }
                }

                for (int b = 0; b < bikePartRequestsEnded.Count; b++)
                {
                    if (!bikePartRequestsEnded[b].collected && bikePartRequestsEnded[b].bikePartName != null)
                    {
                        // Counts only requests that the payout loop below will actually process.
                        requestsToCollect++;
                    }
                }
                List<BikePartItemReward> items = new List<BikePartItemReward>();
                List<string> DonationGiversNames = new List<string>();
                for (int i = 0; i < bikePartRequestsEnded.Count; i++)
                {
                    if (!bikePartRequestsEnded[i].collected)
                    {
                        BikePartRequest requestEnded = bikePartRequestsEnded[i];

                        if (requestEnded != null && requestEnded.bikePartName != null)
                        {
                            // Each valid donation counts as one part: a request for 5 with 3
                            // matching donations yields 3.
                            int numberOfItems = CountDonationsForBikePart(allDonations, requestEnded);

                            // The same list is passed back in, so giver names accumulate across
                            // all ended requests in this pass.
                            DonationGiversNames = GetDonationsGiversNamesForBikePart(allDonations, requestEnded, DonationGiversNames);
                            // CollectionsCounter runs only after the items, and any refund, are
                            // confirmed by the inventory.
                            AddItemsToPlayerInventoryAndGiveBackMoney(requestEnded, numberOfItems, CollectionsCounter);
                            if (numberOfItems > 0)
                            {
                                // Ended requests for the same part share one popup row: two
                                // requests receiving 2 and 3 parts give one entry with quantity 5.
                                var itemReward = items.Find(r => r.Item.ItemName.Equals(requestEnded.bikePartName));

                                if (itemReward == null)
                                {
                                    var iitem = Singleton<ItemDatabase>.Instance.GetItem(requestEnded.bikePartName);
                                    // Parts not found in the item database, or not bike parts, are
                                    // left out of the popup although the inventory grant above is
                                    // still issued.
                                    if (iitem != null && iitem is BikePartItem)
                                    {
                                        var bikePart = iitem as BikePartItem;
                                        var quantity = numberOfItems;
                                        items.Add(new BikePartItemReward(bikePart, quantity));
                                    }
                                }
                                else
                                {
                                    itemReward.Quantity += numberOfItems;
                                }
                            }
                        }
                    }

                }

                // Set up whenever the player has any requests, even if none ended, in which case
                // both lists are empty.
                ScreenManager.Instance.BikePartsReceivedInfoPopup.Setup(items, DonationGiversNames);
            }

        }

        /// <summary>
        /// Adds the distinct giver names of donations valid for the request to listToAdd, creating
        /// it when null, and returns it.
        /// </summary>
        private List<string> GetDonationsGiversNamesForBikePart(List<BikePartDonation> donations, BikePartRequest bikePartRequest, List<string> listToAdd)
        {
            if (listToAdd == null)
            {
                listToAdd = new List<string>();
            }

            for (int i = 0; i < donations.Count; i++)
            {
                if (IsDonationValid(donations[i], bikePartRequest))
                {
                    var donationName = donations[i].giverPlayerTeamName;
                    if (!listToAdd.Contains(donationName))
                    {
                        listToAdd.Add(donationName);
                    }
                }
            }
            return listToAdd;
        }

        private int CountDonationsForBikePart(List<BikePartDonation> donations, BikePartRequest bikePartRequest)
        {
            int count = 0;
            for (int i = 0; i < donations.Count; i++)
            {
                if (IsDonationValid(donations[i], bikePartRequest))
                {
                    count++;
                }
            }
            return count;
        }

        /// <summary>
        /// A donation counts only if its part label equals the request's part name, it went to the
        /// requester, and it was made strictly inside the active window. With a 120 minute window
        /// and a request at T, a donation at T + 119 minutes counts and one at exactly T + 120
        /// minutes does not.
        /// </summary>
        private bool IsDonationValid(BikePartDonation donation, BikePartRequest bikePartRequest)
        {
            if (bikePartRequest.bikePartName.Equals(donation.bikePart_playliveLabel)
                && bikePartRequest.askerID.Equals(donation.receiverID)
                && donation.timeDonated_ticks > bikePartRequest.timeRequested_ticks
                && donation.timeDonated_ticks < bikePartRequest.timeRequested_ticks + TimeLimitations.minutesAfterRequestIsNotActive * TimeSpan.TicksPerMinute)
            {
                return true;
            }
            return false;
        }

        private void AddItemsToPlayerInventoryAndGiveBackMoney(BikePartRequest bikePartRequest, int amountOfDonations, Action<BikePartRequest> onSuccessCallback)
        {
            ItemsCollection itemsToCollect = new ItemsCollection();
            // Grants at most the requested amount even if more donations matched.
            itemsToCollect.Add(bikePartRequest.bikePartName, (uint)Mathf.Min(bikePartRequest.ammountOfElementsRequested, amountOfDonations));
            // Refund is the unfilled count times the integer per-unit price: requesting 5 for 100
            // coins and receiving 3 grants 3 parts and refunds 2 × (100 / 5) = 40. With 10 coins
            // for 3 parts the unit price truncates to 3. The Max with 1 keeps a zero request count
            // from dividing by zero.
            var coinsToGiveBack = Mathf.Max(0, bikePartRequest.ammountOfElementsRequested - amountOfDonations) * (bikePartRequest.costInSoftCurrency / Mathf.Max(bikePartRequest.ammountOfElementsRequested, 1));
            Singleton<PlayerInventory>.Instance.AddItems(itemsToCollect, (success) =>
            {
                if (success)
                {
                    if (coinsToGiveBack > 0)
                    {

                        Singleton<PlayerInventory>.Instance.AddCurrencies(coinsToGiveBack, 0, (finishedSuccesfully) =>
                         {
                             if (finishedSuccesfully)
                             {
                                 (ScreenManager.Instance as TDFScreenManager).topUI.refresh();
                                 onSuccessCallback(bikePartRequest);
                             }
                             else
                             {
                                 ErrorPopup.Show(Singleton<LocalizationManager>.Instance.GetLocalizedString("ID_MARKET_SERVER_ERROR_ON_GETTING_DONATIONS"));
                             }
                         });
                        // Logged as soon as the currency grant is issued, before its callback
                        // reports the outcome; the currency name has its underscore removed.
                        GameAnalyticsSDK.GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, "C_SOFT".Replace("_", string.Empty), coinsToGiveBack, "Market", "Chargeback");

                    }
                    else
                    {
                        // Nothing to refund when the request was fully filled, so the request is
                        // marked collected right after the items are added.
                        onSuccessCallback(bikePartRequest);
                    }
                }
                else
                {
                    ErrorPopup.Show(Singleton<LocalizationManager>.Instance.GetLocalizedString("ID_MARKET_SERVER_ERROR_ON_GETTING_DONATIONS"));
                }
            });      
        }

        /// <summary>
        /// Marks the request collected and runs the stored continuation once per paid request, so
        /// the request list is saved after each payout.
        /// </summary>
        private void CollectionsCounter(BikePartRequest request)
        {
            request.MarkAsCollected();

            requestsToCollect--;
            OnAllRequestsCollectedAction.Invoke();
        }

        /// <summary>
        /// A request has ended once the server clock reaches request time plus the active window;
        /// exactly equal counts as ended.
        /// </summary>
        private bool CheckIfBikePartRequestTimeEnded(long timeRequested_ticks)
        {
            if (timeRequested_ticks + TimeLimitations.minutesAfterRequestIsNotActive * TimeSpan.TicksPerMinute > ServerTime.Now.Ticks)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Loads the player's merged donation slots, drops expired donations and writes the result
        /// back to the profile.
        /// </summary>
        private void ClearPlayersOldDonations()
        {
            ClanMembersBikePartDonations playersDonations = GetPlayersExistingDonations();
            FilterOutOldDonations(playersDonations.donations);

            UpdateDonationsOnServer(playersDonations);
        }

        void OnClanMembersReceived(List<ClanMemberInfo> _clanMembersInfo, bool success)
        {

        }

        /// <summary>
        /// Called after the player successfully makes a new request: refreshes the top bar, reloads
        /// and prunes the stored requests, puts the new one first, makes it the cooldown reference,
        /// saves, adds a row to the list view and sends an analytics event with the part name
        /// (underscores removed) and the amount.
        /// </summary>
        public void OnBikepartRequestSuccesfull(BikePartRequest bikePartData)
        {
            (ScreenManager.Instance as TDFScreenManager).topUI.refresh();
            ClanMembersBikePartRequests playersRequests = GetPlayersExistingRequests();
            if (playersRequests != null)
            {
                FilterOutOldRequests(playersRequests.requests);
            }
            if (playersRequests == null || playersRequests.requests == null)
            {
                playersRequests.requests = new List<BikePartRequest>();
            }
            // Inserting at the front keeps the newest-first order that FilterOutOldRequests and
            // GetPlayersCRequestsAndSetLatestRequest depend on.
            playersRequests.requests.Insert(0, bikePartData);
            playersCurrentRequest = bikePartData;
            UpdateRequestsOnServer(playersRequests);
            listController.AddNewElement(bikePartData);

            GameAnalytics.NewDesignEvent("Club:MarketRequests:" + bikePartData.bikePartName.Replace("_", string.Empty), bikePartData.ammountOfElementsRequested);
        }


        /// <summary>
        /// Always returns an object; with no stored string it is left as newly constructed.
        /// </summary>
        private ClanMembersBikePartRequests GetPlayersExistingRequests()
        {
            string requests = Singleton<PlayerProfile>.Instance.GetBikePartRequest();

            ClanMembersBikePartRequests playersCBikePartData = new ClanMembersBikePartRequests();
            if (requests != null)
            {
                playersCBikePartData.LoadFromJSON(requests);
            }
            return playersCBikePartData;
        }

        /// <summary>
        /// Reads the six donation slots of the local profile and merges them into one object whose
        /// list starts empty, so the result always has a non-null donations list.
        /// </summary>
        private ClanMembersBikePartDonations GetPlayersExistingDonations()
        {
            string donations0 = Singleton<PlayerProfile>.Instance.GetBikePartDonations(0);
            string donations1 = Singleton<PlayerProfile>.Instance.GetBikePartDonations(1);
            string donations2 = Singleton<PlayerProfile>.Instance.GetBikePartDonations(2);
            string donations3 = Singleton<PlayerProfile>.Instance.GetBikePartDonations(3);
            string donations4 = Singleton<PlayerProfile>.Instance.GetBikePartDonations(4);
            string donations5 = Singleton<PlayerProfile>.Instance.GetBikePartDonations(5);

            ClanMembersBikePartDonations playersCBikePartData = new ClanMembersBikePartDonations();
            playersCBikePartData.donations = new List<BikePartDonation>();
            if (donations0 != null)
            {
                playersCBikePartData.LoadFromJSON(donations0, true);
            }
            if (donations1 != null)
            {
                playersCBikePartData.LoadFromJSON(donations1, true);
            }
            if (donations2 != null)
            {
                playersCBikePartData.LoadFromJSON(donations2, true);
            }
            if (donations3 != null)
            {
                playersCBikePartData.LoadFromJSON(donations3, true);
            }

            if (donations4 != null)
            {
                playersCBikePartData.LoadFromJSON(donations4, true);
            }

            if (donations5 != null)
            {
                playersCBikePartData.LoadFromJSON(donations5, true);
            }

            return playersCBikePartData;
        }

        /// <summary>
        /// Walks from the end of the list, where the oldest requests sit, removing requests past
        /// the vanish time and flagging those past the active window as ended; it stops at the
        /// first request still active, relying on newest-first order. With an active window of 120
        /// minutes and a vanish time of 1440, a list of requests aged 10 minutes, 3 hours and 2
        /// days loses the last, flags the middle one and stops at the first.
        /// </summary>
        private void FilterOutOldRequests(List<BikePartRequest> reqests)
        {
            if (reqests == null || reqests.Count < 1)
                return;

            int count = reqests.Count;
            // Backward iteration keeps the remaining indices valid after RemoveAt.
            for (int i = count - 1; i >= 0; i--)
            {
                var timeRequestCanBeErased = reqests[i].timeRequested_ticks + TimeLimitations.minutesAfterRequestsVanishes * TimeSpan.TicksPerMinute;
                var timeRequestIsEnded = reqests[i].timeRequested_ticks + TimeLimitations.minutesAfterRequestIsNotActive * TimeSpan.TicksPerMinute;
                if (timeRequestCanBeErased < ServerTime.Now.Ticks)
                {
                    reqests.RemoveAt(i);
                    continue;
                }
                else if (timeRequestIsEnded < ServerTime.Now.Ticks)
                {
                    reqests[i].ended = true;
                }
                else
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Removes donations past the vanish time, walking from the end of the list and stopping at
        /// the first one still kept, so it relies on the oldest donations being at the end.
        /// </summary>
        private void FilterOutOldDonations(List<BikePartDonation> donations)
        {
            if (donations == null || donations.Count < 1)
                return;

            int count = donations.Count;
            for (int i = count - 1; i >= 0; i--)
            {
                var timeToBeErased = donations[i].timeDonated_ticks + TimeLimitations.minutesAfterDonationsVanishes * TimeSpan.TicksPerMinute;
                if (timeToBeErased < ServerTime.Now.Ticks)
                {
                    donations.RemoveAt(i);
                    continue;
                }
                else
                {
                    break;
                }
            }

        }

        private void UpdateDonationsOnServer(ClanMembersBikePartDonations playersDonations)
        {
            // The merged list is handed to SaveToJSON once per slot index, and each result is
            // stored in the profile slot with the same index.
            Singleton<PlayerProfile>.Instance.SetBikePartDonations(playersDonations.SaveToJSON(1), 1);
            Singleton<PlayerProfile>.Instance.SetBikePartDonations(playersDonations.SaveToJSON(2), 2);
            Singleton<PlayerProfile>.Instance.SetBikePartDonations(playersDonations.SaveToJSON(3), 3);
            Singleton<PlayerProfile>.Instance.SetBikePartDonations(playersDonations.SaveToJSON(4), 4);
            Singleton<PlayerProfile>.Instance.SetBikePartDonations(playersDonations.SaveToJSON(5), 5);
        }

        private void UpdateRequestsOnServer(ClanMembersBikePartRequests playersRequests)
        {
            // The whole request list is stored as one JSON string under the player's profile.
            Singleton<PlayerProfile>.Instance.SetBikePartRequest(playersRequests.SaveToJSON());
        }
    }

    /// <summary>
    /// Snapshot of one request with the number of donations it received, exposing read-only
    /// properties.
    /// </summary>
    public class ClanMarketElementData
    {
        private string idOfRequester;
        private string nameOfRequester;
        private string nameOfBikePart;
        private int ammountOfRequestedParts;
        private int ammountOfReceivedParts;
        private int costInSoftCurrency;
        private string bikePart_playliveLabel;
        private bool ended;
        private long timeOfRequest_ticks;

        /// <summary>
        /// The part name and the label are both copied from the request's bikePartName.
        /// </summary>
        public ClanMarketElementData(BikePartRequest _request, int _ammountOfDonations)
        {
            idOfRequester = _request.askerID;
            nameOfRequester = _request.askerName;
            nameOfBikePart = _request.bikePartName;
            ammountOfRequestedParts = _request.ammountOfElementsRequested;
            ammountOfReceivedParts = _ammountOfDonations;
            bikePart_playliveLabel = _request.bikePartName;
            ended = _request.ended;
            costInSoftCurrency = _request.costInSoftCurrency;
            timeOfRequest_ticks = _request.timeRequested_ticks;
        }
        public string IdOfRequester
        {
            get
            {
                return idOfRequester;
            }
        }

        public string NameOfRequester
        {
            get
            {
                return nameOfRequester;
            }
        }

        public int AmmountOfRequestedParts
        {
            get
            {
                return ammountOfRequestedParts;
            }
        }

        public int AmmountOfReceivedParts
        {
            get
            {
                return ammountOfReceivedParts;
            }
        }

        public int CostInSoftCurrency
        {
            get
            {
                return costInSoftCurrency;
            }
        }

        public string NameOfBikePart
        {
            get
            {
                return nameOfBikePart;
            }
        }

        public bool Ended
        {
            get
            {
                // Computed from the request time against the server clock on every read rather
                // than copied once, so a row can turn ended while it is on screen.
                return timeOfRequest_ticks + Singleton<GameDataManager>.Instance.ClanMarketTimeLimitations.minutesAfterRequestIsNotActive * TimeSpan.TicksPerMinute < ServerTime.Now.Ticks;
            }
        }

        public long TimeOfRequest_ticks
        {
            get
            {
                return timeOfRequest_ticks;
            }
        }
    }
}
