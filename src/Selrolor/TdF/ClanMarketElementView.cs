/*
 * Shows one clan market request as a list row and lets the local player donate a bike part to it.
 * SetData takes a ClanMarketElementData, works out the soft currency reward per part, fills the
 * name, progress and level texts, loads the part image, starts the countdown and picks the button
 * state. A donate click bumps a local click counter and grants the reward through PlayerInventory,
 * whose callback removes one matching part. It then appends a donation record to the profile and
 * calls SetData again with the same data, so the counter shows in the progress and button state.
 * The countdown coroutine is kept in timeCoroutine, so a later SetData or disabling the object can
 * stop it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Selrolor.Playlive.Entities;
using Selrolor.TdF;
using TdF.Localization;
using TdF.Player;
using TdF.ResourcesManagement;
using TdF.ResourcesManagement.Loading;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Selrolor.TdF
{
    public class ClanMarketElementView : MonoBehaviour
    {
        [SerializeField]
        private TextMeshProUGUI membersName;
        [SerializeField]
        private TextMeshProUGUI bikePartName;
        [SerializeField]
        private TextMeshProUGUI donatedAndRequestedPartsCount;
        [SerializeField]
        private Image bikePartImage;
        [SerializeField]
        private Button donateButton;
        [SerializeField]
        private TextMeshProUGUI statusText;

        /// <summary>
        /// Sprites swapped onto the donate button image; the ended and missing-part states both use
        /// cantDonateButtonSprite.
        /// </summary>
        [SerializeField]
        private Sprite activeButtonSprite;
        [SerializeField]
        private Sprite fullfilledButtonSprite;
        [SerializeField]
        private Sprite cantDonateButtonSprite;

        [SerializeField]
        private TextMeshProUGUI timer;
        [SerializeField]
        private GameObject timerContainer;
        /// <summary>
        /// The running countdown, if any; it is stopped before a new one starts and on disable, so
        /// at most one countdown writes to this row's timer.
        /// </summary>
        private Coroutine timeCoroutine;

        /// <summary>
        /// Kept so RefreshElementsView and MakeDonation can reuse the request data after a click.
        /// </summary>
        private ClanMarketElementData providedElementData;
        /// <summary>
        /// Item looked up by the request's part name; null when the database has no BikePartItem of
        /// that name, and then donating is disabled.
        /// </summary>
        private BikePartItem referencedBikePart;

        /// <summary>
        /// Soft currency paid for each donated part, recomputed on every SetData.
        /// </summary>
        private int costOfSingleDonation;

        /// <summary>
        /// Clicks made on this row since it was created; never reset, and added to the received
        /// count from the data, so the row reflects the player's own donations before fresh data
        /// arrives.
        /// </summary>
        private int donationClicks = 0;

        private Action<ClanMarketElementData> onDonateClickAction;

        /// <summary>
        /// Stops the countdown so it doesn't keep writing to the timer while the row is inactive.
        /// </summary>
        private void OnDisable()
        {
            if (timeCoroutine != null)
            {
                StopCoroutine(timeCoroutine);
            }
        }

        /// <summary>
        /// Can run repeatedly on the same row; RefreshElementsView calls it after each click with
        /// the same data object.
        /// </summary>
        public void SetData(ClanMarketElementData data)
        {
            // Listeners from an earlier call are dropped here; SetButtonListener adds exactly one
            // again at the end.
            donateButton.onClick.RemoveAllListeners();
            
            providedElementData = data;

            IfPlayersRequestPlaceAsFirstSibling(providedElementData.IdOfRequester);

            // Guards the division: with zero requested parts the divisor becomes 1, so cost 300
            // gives 300 per donation, while 300 with 3 requested gives 100, and integer division
            // makes 100 with 3 requested give 33.
            int donationOffset = 0;

            if (data.AmmountOfRequestedParts == 0)
            {
                donationOffset++;
            }

            costOfSingleDonation = data.CostInSoftCurrency / (data.AmmountOfRequestedParts + donationOffset);

            membersName.text = data.NameOfRequester;

            // Clamped so the counter never passes the request: 2 received plus 2 clicks against 3
            // requested shows 3/3.
            int donated = data.AmmountOfReceivedParts + donationClicks;

            if (donated > data.AmmountOfRequestedParts)
            {
                donated = data.AmmountOfRequestedParts;
            }

            donatedAndRequestedPartsCount.text = string.Concat(donated, "/", data.AmmountOfRequestedParts);

            // The `as` cast yields null when the item isn't a BikePartItem; the image is then not
            // loaded and the level text prints only the suffix.
            referencedBikePart =
                Singleton<ItemDatabase>.Instance.GetItem(data.NameOfBikePart) as BikePartItem;
            if (referencedBikePart != null)
            {
                SpriteLoader.LoadSprite(bikePartImage, referencedBikePart.BundleName, referencedBikePart.ImageName, false);
            }

            bikePartName.text = string.Concat(referencedBikePart?.Level, "\nlvl");

            //true if parts donated == parts requested
            bool fullfilled = data.AmmountOfRequestedParts - (data.AmmountOfReceivedParts + donationClicks) > 0
                                  ? false
                                  : true;

            

            // Ended requests hide the timer; open ones show the time left and may start the
            // per-second countdown.
            IfValidStartTimer(data.Ended, data.TimeOfRequest_ticks);

            // Fulfilled is computed from the unclamped total, so clicks beyond the requested count
            // still mean fulfilled, and a request for 0 parts is always fulfilled.
            SetButtonStatus(data.Ended, fullfilled, costOfSingleDonation);

            // The listener is attached last; a button left non-interactable by SetButtonStatus
            // won't fire it.
            SetButtonListener();
        }

        /// <summary>
        /// Compares by profile Id and moves the row to the top of its parent, so it only has an
        /// effect once the row is parented.
        /// </summary>
        private void IfPlayersRequestPlaceAsFirstSibling(string idOfRequester)
        {
            string myId = Singleton<PlayerProfile>.Instance.GetProfile().Id;

            if (idOfRequester.Equals(myId))
            {
                transform.SetAsFirstSibling();
            }
        }

        /// <summary>
        /// The request ends at its start ticks plus the clan market limit in minutes, at
        /// 600,000,000 ticks per minute (10,000,000 ticks per second).
        /// </summary>
        private void IfValidStartTimer(bool ended, long ticks)
        {
            if (ended)
            {
                timerContainer.SetActive(false);
                return;
            }else
            timerContainer.SetActive(true);
            
            //recreating exact time request will stop
            
            long timeRequestWillStop = ticks + (Singleton<GameDataManager>.Instance.ClanMarketTimeLimitations.minutesAfterRequestIsNotActive*600000000L);
            // Example: with 75m 30s left, 45,300,000,000 ticks give 4530 seconds and 75 minutes,
            // shown as 1h 15m; 754 seconds would show 12m 34s. Past the end the value is negative.
            long timeoutTicksLeft = timeRequestWillStop - ServerTime.Now.Ticks;
            int secondsLeft = (int)(timeoutTicksLeft / 10000000);
            int minutesLeft = secondsLeft / 60;
            //if more than hour
            if (secondsLeft > 3600)
            {
                //hours left
                int hoursLeft = minutesLeft / 60;
                //minutes after hour
                int minutesLeftAfterHoursCalc = minutesLeft % 60;
                // Over an hour only hours and minutes are shown and no countdown runs, so this
                // text stays until the next SetData.
                timer.text = string.Concat(hoursLeft, "h ", minutesLeftAfterHoursCalc.ToString("00"), "m");
            }
            else
            {
                //seconds after last minute count
                int secondsAfterLastMinutCount = secondsLeft % 60;
                timer.text = string.Concat(minutesLeft, "m ", secondsAfterLastMinutCount.ToString("00"), "s");
            }


            // Under an hour a per-second countdown takes over; any previous one is stopped first
            // so two never write to the same timer.
            if (secondsLeft < 3600)
            {
                if (timeCoroutine != null)
                {
                    StopCoroutine(timeCoroutine);
                }
                timeCoroutine = StartCoroutine(CountingTimeCoroutine(secondsLeft));
            }
        }

        /// <summary>
        /// Rewrites the timer once a second from secondsLeft down to 0, then shows a growing row of
        /// dots for ten seconds before hiding the timer; a negative start skips straight to the
        /// dots.
        /// </summary>
        private IEnumerator CountingTimeCoroutine(int secondsLeft)
        {
            while (secondsLeft >= 0)
            {

                int minutesLeft = secondsLeft / 60;
                int secondsWithoutMinutes = secondsLeft % 60;
                timer.text = string.Concat(minutesLeft, "m ", secondsWithoutMinutes.ToString("00"), "s");
                secondsLeft--;

                yield return new WaitForSeconds(1f);
            }
            // After expiry: one dot, then one more each second, up to eleven.
            timer.text = ".";

            for (int i = 0; i < 10; i++)
            {
                yield return new WaitForSeconds(1f);
                timer.text = string.Concat(timer.text, ".");
            }


            // Only the timer is hidden; the button state stays as it was until SetData runs again.
            timerContainer.SetActive(false);
        }

        /// <summary>
        /// Picks one of five outcomes: fulfilled, donatable, missing part, ended, or the player's
        /// own open request; only the donatable outcome leaves the button interactable.
        /// </summary>
        private void SetButtonStatus(bool ended, bool fullfilled, int costOfSingleDonation)
        {
            if (fullfilled)
            {
                SetButtonFullfilledOrSelfRequestState();

                statusText.text = Singleton<LocalizationManager>.Instance.GetLocalizedString("ID_CLAN_MARKET_FULLFILLED");
            }
            else
            {

                // Own requests are detected here by name, while the row ordering uses the profile
                // Id.
                if (!providedElementData.NameOfRequester.Equals(Singleton<PlayerProfile>.Instance.GetProfile().Name))
                {
                    if (!ended)
                    {


                        //check if we have part of this kind
                        if (PlayerHasNeededBikePart())
                        {
                            // Donatable means an open request by someone else while the player
                            // owns a matching part; the text is the localized donate label
                            // followed by the reward per part.
                            SetButtonActiveState();

                            statusText.text = string.Concat(
                                                Singleton<LocalizationManager>.Instance.GetLocalizedString("ID_CLAN_MARKET_DONATE"), " ",
                                                costOfSingleDonation.ToString());
                        }
                        else
                        {
                            SetButtonDontHavePartState();
                            statusText.text = Singleton<LocalizationManager>.Instance.GetLocalizedString("ID_CLANS_MARKET_CANT_DONATE");
                        }

                    }
                    else
                    {
                        SetButtonEndedState();
                        statusText.text = Singleton<LocalizationManager>.Instance.GetLocalizedString("ID_CLAN_MARKET_REQUEST_ENDED");
                    }
                }
                else // requested by me and not fullfilled
                {
                    if (ended)
                    {
                        SetButtonEndedState();
                        statusText.text = Singleton<LocalizationManager>.Instance.GetLocalizedString("ID_CLAN_MARKET_REQUEST_ENDED");

                    }
                    else
                    {
                        // Own open request: non-interactable with the cant-donate sprite, but with
                        // its own status text.
                        SetButtonDontHavePartState();
                        statusText.text = Singleton<LocalizationManager>.Instance.GetLocalizedString("ID_CLANS_MARKET_MY_REQUEST");
                    }
                }
            }
        }

        private void SetButtonActiveState()
        {
            donateButton.interactable = true;
            donateButton.image.sprite = activeButtonSprite;
        }

        private void SetButtonFullfilledOrSelfRequestState()
        {
            donateButton.interactable = false;
            donateButton.image.sprite = fullfilledButtonSprite;
        }

        private void SetButtonEndedState()
        {
            donateButton.interactable = false;
            donateButton.image.sprite = cantDonateButtonSprite;

        }

        /// <summary>
        /// Same look as the ended state; only the status text set by the caller differs.
        /// </summary>
        private void SetButtonDontHavePartState()
        {
            donateButton.interactable = false;
            donateButton.image.sprite = cantDonateButtonSprite;
        }

        /// <summary>
        /// Matches on part type and level, not on the exact item name; returns false when the item
        /// lookup failed.
        /// </summary>
        private bool PlayerHasNeededBikePart()
        {
            if (referencedBikePart == null)
            {
                return false;
            }

            if (Singleton<PlayerInventory>.Instance.GetAmountOfBikeParts(referencedBikePart.Type, referencedBikePart.Level) > 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Repeats the removal done in SetData so the button only ever carries DonatedClickReaction
        /// once.
        /// </summary>
        private void SetButtonListener()
        {
            donateButton.onClick.RemoveAllListeners();
            donateButton.onClick.AddListener(DonatedClickReaction);
        }

        /// <summary>
        /// The click count goes up first so the closing refresh shows the new donation and
        /// re-evaluates fulfilment, which can disable the button after the last needed part.
        /// </summary>
        private void DonatedClickReaction()
        {
            donationClicks++;

            AddSoftCurrency_RemoveBikePartInCallback();
            MakeDonation();

            RefreshElementsView();
        }

        /// <summary>
        /// The reward is added first and the part is removed only in the callback; the analytics
        /// resource event is sent right after the call, not inside the callback.
        /// </summary>
        private void AddSoftCurrency_RemoveBikePartInCallback()
        {
            Singleton<PlayerInventory>.Instance.AddCurrencies(costOfSingleDonation, 0,
                                                              RemoveBikePartFromInventory);

            GameAnalyticsSDK.GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source,
                                                 "C_SOFT".Replace("_", string.Empty),
                                                 costOfSingleDonation, "Market", "Donation");
        }

        /// <summary>
        /// When proceed is true, refreshes the top bar, removes one item named after
        /// referencedBikePart and logs a design event with underscores stripped from the item name;
        /// otherwise does nothing.
        /// </summary>
        private void RemoveBikePartFromInventory(bool proceed)
        {
            if (proceed == true)
            {
                (ScreenManager.Instance as TDFScreenManager).topUI.refresh();

                Selrolor.Playlive.Entities.ItemsCollection items = new Selrolor.Playlive.Entities.ItemsCollection();
                items.Add(referencedBikePart.ItemName, 1);
                Singleton<PlayerInventory>.Instance.RemoveItems(items);

                GameAnalyticsSDK.GameAnalytics.NewDesignEvent("Club:MarketDonations:" + referencedBikePart.ItemName.Replace("_", ""), 1);
            }
        }

        /// <summary>
        /// Merges the donation records kept in the profile's six per-slot strings into one
        /// collection, appends a record for this request, then stores SaveToJSON with indices 1 to
        /// 5 into the fork, engine, transmission, wheels and nitro slots.
        /// </summary>
        private void MakeDonation()
        {
            string donationsLocal1 =
                Singleton<PlayerProfile>.Instance.GetBikePartDonations(BikePartProgressionExtensions.BikeSlot.frame);
            string donationsLocal2 =
                Singleton<PlayerProfile>.Instance.GetBikePartDonations(BikePartProgressionExtensions.BikeSlot.fork);
            string donationsLocal3 =
                Singleton<PlayerProfile>.Instance.GetBikePartDonations(BikePartProgressionExtensions.BikeSlot.engine);
            string donationsLocal4 =
                Singleton<PlayerProfile>.Instance.GetBikePartDonations(
                    BikePartProgressionExtensions.BikeSlot.transmission);
            string donationsLocal5 =
                Singleton<PlayerProfile>.Instance.GetBikePartDonations(BikePartProgressionExtensions.BikeSlot.wheels);
            string donationsLocal6 =
                Singleton<PlayerProfile>.Instance.GetBikePartDonations(BikePartProgressionExtensions.BikeSlot.nitro);

            // Each non-null stored string is loaded into this same collection, with true as the
            // second argument.
            ClanMembersBikePartDonations playersDonations = new ClanMembersBikePartDonations();
            playersDonations.donations = new List<BikePartDonation>();

            if (donationsLocal1 != null)
            {
                playersDonations.LoadFromJSON(donationsLocal1, true);
            }

            if (donationsLocal2 != null)
            {
                playersDonations.LoadFromJSON(donationsLocal2, true);
            }

            if (donationsLocal3 != null)
            {
                playersDonations.LoadFromJSON(donationsLocal3, true);
            }

            if (donationsLocal4 != null)
            {
                playersDonations.LoadFromJSON(donationsLocal4, true);
            }

            if (donationsLocal5 != null)
            {
                playersDonations.LoadFromJSON(donationsLocal5, true);
            }

            if (donationsLocal6 != null)
            {
                playersDonations.LoadFromJSON(donationsLocal6, true);
            }

            // Appends the requester Id, the requested part name and the current server ticks;
            // ClanMarketListController counts a donation only when its time falls inside the
            // request's active window. The other branches rebuild the collection or its list when
            // missing.
            if (playersDonations != null && playersDonations.donations != null)
            {
                playersDonations.donations.Add(new BikePartDonation(providedElementData.IdOfRequester,
                        providedElementData.NameOfBikePart, ServerTime.Now.Ticks));
            }
            else if (playersDonations == null)
            {
                playersDonations = new ClanMembersBikePartDonations();
                playersDonations.donations = new List<BikePartDonation>();
                playersDonations.donations.Add(new BikePartDonation(providedElementData.IdOfRequester,
                        providedElementData.NameOfBikePart, ServerTime.Now.Ticks));
            }
            else if (playersDonations.donations == null)
            {
                playersDonations.donations = new List<BikePartDonation>();
                playersDonations.donations.Add(new BikePartDonation(providedElementData.IdOfRequester,
                        providedElementData.NameOfBikePart, ServerTime.Now.Ticks));
            }


            Singleton<PlayerProfile>.Instance.SetBikePartDonations(playersDonations.SaveToJSON(1), BikePartProgressionExtensions.BikeSlot.fork);

            Singleton<PlayerProfile>.Instance.SetBikePartDonations(playersDonations.SaveToJSON(2), BikePartProgressionExtensions.BikeSlot.engine);

            Singleton<PlayerProfile>.Instance.SetBikePartDonations(playersDonations.SaveToJSON(3), BikePartProgressionExtensions.BikeSlot.transmission);

            Singleton<PlayerProfile>.Instance.SetBikePartDonations(playersDonations.SaveToJSON(4), BikePartProgressionExtensions.BikeSlot.wheels);

            Singleton<PlayerProfile>.Instance.SetBikePartDonations(playersDonations.SaveToJSON(5), BikePartProgressionExtensions.BikeSlot.nitro);
        }

        /// <summary>
        /// Re-runs SetData on the same data, so only donationClicks changes what is shown until new
        /// data arrives.
        /// </summary>
        private void RefreshElementsView()
        {
            SetData(providedElementData);
        }
    }
}
