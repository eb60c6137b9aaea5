/*
 * Drives the clan advanced search screen. Once the player profile is ready, it asks for the
 * player's trophy count and clan ID through callbacks, fills the location, member-range and trophy
 * carousels, and wires the join switch and the search button. The member "from" and "to" handlers
 * keep from no greater than to, and turn the join switch off when both reach the maximum member
 * count. The switch handler does the reverse and pulls either bound back below that maximum. On
 * search, the widget values become a list of clan filters that go to the clan filter service, and
 * the clan list view loads once that service calls back.
 */
using System.Collections.Generic;
using UnityEngine;
using Zenject;
using UnityEngine.UI;
using Selrolor.UI;

namespace Selrolor.Social.Clans
{
    public class ClanAdvancedSearchController : MonoBehaviour
    {
        [Inject] private ILocalizationService LocalizationService { get; set; }
        [Inject] private IClanFilter ClanFilter { get; set; }
        /// <summary>
        /// Used both to check or load the profile and to read the trophy count and clan ID, each
        /// through a callback.
        /// </summary>
        [Inject] private ICurrentPlayerInfoGetterAndSetter PlayerInfoGetter { get; set; }
        [Inject] private ILocationGetter LocationGetter { get; set; }
        /// <summary>
        /// Gets a listener while setup runs and loses it in OnDisable; search also writes the
        /// chosen location through it.
        /// </summary>
        [Inject] private ILocationSetter LocationSetter { get; set; }

        [SerializeField] private InputField nameExtractInput = default;
        [SerializeField] private Button searchButton = default;
        [SerializeField] private Button clanLeaderboardButton = default;
        [SerializeField] private LocationCarousel locationCarousel = default;
        [SerializeField] private TwoButtonsRangeCarousel membersFromCarousel = default;
        [SerializeField] private TwoButtonsRangeCarousel membersToCarousel = default;
        [SerializeField] private TwoButtonsRangeCarousel requiredTrophiesCarousel = default;
        [SerializeField] private SwitchButton onlyClansICanJoinButton = default;

        /// <summary>
        /// Null until OnPlayerProfileLoaded runs, and every filter handler returns early while it
        /// is null, so nothing reacts before setup.
        /// </summary>
        private ClanCreationInfo clanCreationInfo;
        /// <summary>
        /// -1 means no count has been stored. A negative count from the callback leaves it
        /// unchanged, and search refuses to run with the join switch on while it is -1.
        /// </summary>
        private int playerTrophyCount = -1;
        /// <summary>
        /// Empty means the player has no clan; otherwise it is the ID passed to the leaderboard
        /// view.
        /// </summary>
        private string playerClanID = string.Empty;

        /// <summary>
        /// Setup runs on every enable, at once if the profile is already loaded, otherwise as the
        /// load callback.
        /// </summary>
        private void OnEnable()
        {
            if (PlayerInfoGetter.IsPlayerProfileReady())
            {
                OnPlayerProfileLoaded();
            }
            else
            {
                PlayerInfoGetter.LoadPlayerProfile(OnPlayerProfileLoaded);
            }
        }


        /// <summary>
        /// The trophy and clan ID requests may answer later, so the carousel and button setup below
        /// does not wait for them and never reads their results.
        /// </summary>
        private void OnPlayerProfileLoaded()
        {
            /// Store the player's current trophies
            PlayerInfoGetter.GetCurrentPlayerTrophyCount(_trophyCount =>
            {
                // A negative value is treated as a failed lookup, so the last stored count, -1 at
                // first, is kept.
                if (_trophyCount < 0)
                {
                    Debug.LogError("The player trophy couldn't be retrieved!!");
                    return;
                }
                
                playerTrophyCount = _trophyCount;
            });

            /// Check if the player has clan and can show the clan button.
            PlayerInfoGetter.GetCurrentPlayerClanID((_clanID, _isSuccessful) =>
            {
                if (!_isSuccessful)
                {
                    Debug.LogError("The ClanID couldn't be retrieved!!");
                    return;
                }

                if (clanLeaderboardButton != null)
                {
                    // The leaderboard button is shown only when the player has a clan, that is
                    // when the ID is not empty.
                    clanLeaderboardButton.gameObject.SetActive(_clanID != string.Empty);
                    playerClanID = _clanID;
                    
                    // Clearing first keeps a single click handler when setup runs again after a
                    // later enable.
                    clanLeaderboardButton.onClick.RemoveAllListeners();
                    clanLeaderboardButton.onClick.AddListener(OnClanLeaderboardTabClick);
                }
                else
                {
                    Debug.LogWarning("The clan leaderboard tab button is not assigned!!");
                }
                
            });

            /// Set the Clan requirements info
            clanCreationInfo = ClanCreationInfo.Default;

            /// Set the location carousel info
            locationCarousel.SetElements(LocationGetter.GetLocations());
            // Selects the carousel entry that matches the location currently stored.
            locationCarousel.SetCurrentElement(LocationGetter.GetCurrentLocationArrayIndex());
            // Keeps the carousel in step when the location changes elsewhere; OnDisable removes
            // this listener.
            LocationSetter.AddListener(OnLocationChanged);
            
            /// Set the members filter carousel
            membersFromCarousel.SetLimits(0, clanCreationInfo.MaxMemberCount, 1);
            // Both member carousels run from 0 to MaxMemberCount in steps of 1.
            membersFromCarousel.onElementChange += OnMemberFromFilterChanged;
            membersToCarousel.SetLimits(0, clanCreationInfo.MaxMemberCount, 1);
            // The upper bound starts at 20.
            membersToCarousel.CurrentElement = 20;
            membersToCarousel.onElementChange += OnMemberToFilterChanged;
            
            /// Set the trophy filter carousel
            requiredTrophiesCarousel.SetLimits(0, clanCreationInfo.MaxTrophies, clanCreationInfo.TrophiesIncrement);
            
            /// Set the clans you can join button
            onlyClansICanJoinButton.SetLabels(
                LocalizationService.GetTranslationByKey(35),
                LocalizationService.GetTranslationByKey(34));
            onlyClansICanJoinButton.onSwitch += OnOnlyClansICanJoinClick;

            /// Set the Advanced search button
            searchButton.onClick.RemoveAllListeners();
            // The listener is cleared and then added, and OnDisable removes it again.
            searchButton.onClick.AddListener(OnSearchClick);
        }


        private void OnClanLeaderboardTabClick()
        {
            // Opens the leaderboard for the clan ID stored by the clan ID callback.
            ClanSystem.LoadClanView(ClanView.VsClanLeaderboard, false, playerClanID);
        }
        
        /// <summary>
        /// Ignores the ID it is given and reads the current index from LocationGetter again.
        /// </summary>
        private void OnLocationChanged(string _locationID) => locationCarousel.SetCurrentElement(LocationGetter.GetCurrentLocationArrayIndex());

        /// <summary>
        /// Only the search listener and the location listener are removed here; the carousel and
        /// switch events stay subscribed.
        /// </summary>
        private void OnDisable()
        {
            searchButton.onClick.RemoveListener(OnSearchClick);

            LocationSetter.RemoveListener(OnLocationChanged);
        }

        /// <summary>
        /// Runs only when the switch turns on. Any bound sitting at the maximum drops by one; with
        /// MaxMemberCount 50, a "to" value of 50 becomes 49.
        /// </summary>
        private void OnOnlyClansICanJoinClick(bool isOn)
        {
            if (isOn && clanCreationInfo != null)
            {
                if (membersFromCarousel.CurrentElement == clanCreationInfo.MaxMemberCount)
                {
                    membersFromCarousel.CurrentElement = clanCreationInfo.MaxMemberCount - 1;
                }

                if (membersToCarousel.CurrentElement == clanCreationInfo.MaxMemberCount)
                {
                    membersToCarousel.CurrentElement = clanCreationInfo.MaxMemberCount - 1;
                }
            }
        }
        
        /// <summary>
        /// When "to" drops below "from", "from" follows it down: with from 10 and to moved to 8,
        /// from becomes 8.
        /// </summary>
        private void OnMemberToFilterChanged(int memberTo)
        {
            if (clanCreationInfo == null) return;
            
            if (memberTo < membersFromCarousel.CurrentElement)
            {
                membersFromCarousel.CurrentElement = memberTo;
            }

            // Both bounds at the maximum while the switch is on is a state the switch handler
            // avoids, so the switch is flipped.
            if (membersToCarousel.CurrentElement == clanCreationInfo.MaxMemberCount &&
                membersFromCarousel.CurrentElement == clanCreationInfo.MaxMemberCount &&
                onlyClansICanJoinButton.IsOn)
            {
                // IsOn was checked just above, so this toggle always turns the switch off.
                onlyClansICanJoinButton.Switch();
            }
        }

        /// <summary>
        /// Mirrors the "to" handler: raising "from" above "to" pushes "to" up to the same value,
        /// and the same both-at-maximum rule then applies.
        /// </summary>
        private void OnMemberFromFilterChanged(int memberFrom)
        {
            if (clanCreationInfo == null) return;
            
            if (memberFrom > membersToCarousel.CurrentElement)
            {
                membersToCarousel.CurrentElement = memberFrom;
            }
            
            if (membersToCarousel.CurrentElement == clanCreationInfo.MaxMemberCount &&
                membersFromCarousel.CurrentElement == clanCreationInfo.MaxMemberCount &&
                onlyClansICanJoinButton.IsOn)
            {
                onlyClansICanJoinButton.Switch();
            }
        }

        /// <summary>
        /// The location is stored before the checks below, so it is kept even when the search then
        /// stops.
        /// </summary>
        private void OnSearchClick()
        {
            /// The location filter is applied by default inside the clan list
            LocationSetter.SetLocation(locationCarousel.CurrentElement.id);

            if (clanCreationInfo == null)
            {
                Debug.LogError("The clan requirement info is not available when pressing OnSearch button");
                return;
            }

            // Only the join switch needs the player's trophies; with it off, a missing count does
            // not block the search.
            if (onlyClansICanJoinButton.IsOn && playerTrophyCount == -1)
            {
                Debug.LogError("The the player trophies is not available when pressing OnSearch button");
                return;
            }

            List<ClanFilter> filters = new List<ClanFilter>();

            /// Check the name typed.
            string nameTyped = nameExtractInput.text.Trim();
            
            // Whitespace-only input is trimmed to nothing, so no name filter is added.
            if (nameTyped.Length > 0)
            {
                // The typed name is uppercased and matched with Contains.
                string id = nameTyped.ToUpper();
                
                ClanFilter nameFilter = new ClanFilter(
                    FilterParameter.Name,
                    FilterComparer.Contains,
                    id);

                filters.Add(nameFilter);
            }

            // Every search has a location filter, which compares the carousel's current location
            // ID as a string.
            filters.Add(new ClanFilter(FilterParameter.Location, FilterComparer.Equal, locationCarousel.CurrentElement.id.ToString()));

            int memberFrom = membersFromCarousel.CurrentElement;

            // A lower bound of 0 is sent as 1, so carousels at 0 to 20 produce a Between filter of
            // "1" and "20".
            if (memberFrom < 1)
            {
                memberFrom = 1;
            }

            filters.Add(new ClanFilter(
                FilterParameter.MemberCount,
                FilterComparer.Between,
                memberFrom.ToString(),
                membersToCarousel.CurrentElement.ToString()));

            // With the switch on, clans are kept only if their trophy value is at most the
            // player's count.
            if (onlyClansICanJoinButton.IsOn)
            {
                filters.Add( new ClanFilter(
                    FilterParameter.TrophyCount,
                    FilterComparer.LessOrEqualThan,
                    playerTrophyCount.ToString()));
            }

            // A minimum above zero adds a second trophy filter, so with the switch on both bounds
            // apply: for example, at least 400 and at most the player's 1200.
            if (requiredTrophiesCarousel.CurrentElement > 0)
            {
                filters.Add(new ClanFilter(
                    FilterParameter.TrophyCount,
                    FilterComparer.MoreOrEqualThan,
                    requiredTrophiesCarousel.CurrentElement.ToString()));
            }

            // The list is wrapped in a ClanBriefFilter, and the list view opens only once the
            // filter service calls back.
            ClanFilter.SetCurrentFilter(new ClanBriefFilter(filters), OnFilterSetCallback);
        }

        private void OnFilterSetCallback()
        {
            ClanSystem.LoadView(ClanView.List, false);
        }
    }
}
