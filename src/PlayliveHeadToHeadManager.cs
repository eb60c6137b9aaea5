/*
 * Rebuilds the player's head-to-head matches from the player's incoming server messages whose
 * me_type property is "head_to_head", and shows the result popups for them. Setup starts a chain
 * of steps. It fetches the newest messages, prunes duplicate, finished and old ones (deleting them
 * on the server), turns each remaining message into a rival entry (a fetched profile or a fake
 * player), closes any gameplay that was left unfinished, and queues the results to show. Match
 * state is saved by sending the match JSON as a message to the player's own profile and, in
 * PlayRivalFinished, to the rival. Counters of pending async work gate Update, which calls Setup
 * again once all work is idle and AllInitialized is false, so the whole fetch repeats after every
 * state change.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Selrolor.Playlive;
using Selrolor.Playlive.Entities;
using Selrolor.Playlive.Logging;
using Selrolor.Playlive.Services;
using TdF.Localization;
using TdF.Player;
using Selrolor.Resources;
using UnityEngine;
using Selrolor.CrossPromo.CrossPromoInternal;


public class PlayliveHeadToHeadManager
{
    /// <summary>
    /// Starts with an empty rival list, so methods that read HeadToHeadRivals before the first
    /// fetch finishes see an empty list rather than null.
    /// </summary>
    public PlayliveHeadToHeadManager()
    {
        CurrentHeadToHeadRival = null;
        HeadToHeadRivals = new List<HeadToHeadRivalData>();
    }

    /// <summary>
    /// Working list of head-to-head messages, replaced on every fetch and then pruned by
    /// RemoveOldMessages.
    /// </summary>
    private List<Message> messages = new List<Message>();
    /// <summary>
    /// Delete requests still in flight; RemoveMessage increments it only after a request was
    /// prepared, and decrements it on both success and failure.
    /// </summary>
    private int messagesStillToRemove = 0;
    /// <summary>
    /// Messages whose rival data is not yet resolved; when it reaches zero or below, the match
    /// state check runs.
    /// </summary>
    private int messagesStillToHandle = 0;
    /// <summary>
    /// Interrupted matches still being recorded as finished by
    /// CheckIfAnythingToDoWithCurrentStateOfMatches; it is reset there on every run.
    /// </summary>
    private int matchStateUpdatesStillToHandle = 0;

    /// <summary>
    /// True once the fetch chain reaches CheckIfAnyResultPopupToShow. Every state change sets it
    /// back to false, which makes Update start a new fetch once all counters are idle.
    /// </summary>
    public bool AllInitialized { get; private set; }
    
    public HeadToHeadRivalData CurrentHeadToHeadRival { get; private set; }

    /// <summary>
    /// Results waiting to be shown; showingResultsForMatch holds the ones on the popup now, which
    /// are marked claimed once the popup is hidden again.
    /// </summary>
    private List<HeadToHeadRivalData> matchesToShowResultsFor = new List<HeadToHeadRivalData>();
    private List<HeadToHeadRivalData> showingResultsForMatch = new List<HeadToHeadRivalData>();
    private bool resultsHandlingInProgress = false;
    /// <summary>
    /// Self-addressed state messages not yet answered; each send increments it, and its callback
    /// decrements it whether the send succeeded or failed.
    /// </summary>
    private int messagesSentToYourselfAwaitingCallback = 0;

    public List<HeadToHeadRivalData> HeadToHeadRivals { get; private set; }

    /// <summary>
    /// Seconds counted down by frame time in SetupResultPopupIfNeeded; while nothing is queued,
    /// CheckIfAnyResultPopupToShow is rerun each time it reaches zero.
    /// </summary>
    private float showExpiredMatchesResultsTimer = 2f;

    /// <summary>
    /// When at least this many results are queued, they are combined into one summary popup instead
    /// of being shown one by one; it is overwritten from game data on every Setup call.
    /// </summary>
    private int MIN_AMOUNT_OF_RESULTS_TO_FIT_IN_ONE_POPUP = 4;

    public void Setup()
    {
        AllInitialized = false;
        // Read on every call, even when no new fetch is started below.
        MIN_AMOUNT_OF_RESULTS_TO_FIT_IN_ONE_POPUP = GameDataManager.Instance.GetSimpleDataInt("one_on_one_results_to_fit_in_single_popup", 4);
        // A new fetch chain begins only when none is running and no async work is pending;
        // otherwise the call just clears AllInitialized, and Update tries again on a later frame.
        if (!initializationProcessInitialized && messagesStillToHandle == 0 && messagesStillToRemove == 0 && matchStateUpdatesStillToHandle == 0 && !resultsHandlingInProgress && messagesSentToYourselfAwaitingCallback == 0) 
        {
            initializationProcessInitialized = true;
            Coroutiner.StartCoroutine(FetchAllHeadToHeadMessages());
        }
    }

#region FETCH_DATA_FROM_MESSAGES_METHODS

    /// <summary>
    /// True from the start of a fetch chain until it reaches CheckIfAnyResultPopupToShow, or until
    /// an interrupted match is being recorded as finished; this keeps Setup from starting a second
    /// chain.
    /// </summary>
    private bool initializationProcessInitialized = false;

    /// <summary>
    /// Page size for both the message fetch and the rival profile search;
    /// ShouldBlockNewHeadToHeadRivals also uses it as the cap on rivals.
    /// </summary>
    private const int MATCHMAKING_PLAYERS_FETCHED_AT_ONE_TIME = 100;
    private const int MATCHMAKING_PLAYERS_FETCHING_MAX_TRIES = 3;

    /// <summary>
    /// Asks for messages addressed to the current profile with me_type "head_to_head", newest
    /// first, at most one page. A failed or empty result leaves an empty list, and processing
    /// continues either way, so the chain still reaches the state check.
    /// </summary>
    private IEnumerator FetchAllHeadToHeadMessages()
    {
        Criteria messagesCriteria = new Criteria();
        messagesCriteria.SetFieldFilter(MessageFields.Destination, Singleton<PlayerProfile>.Instance.GetProfile().Id);
        messagesCriteria.SetPropertyFilter("me_type", "head_to_head");
        messagesCriteria.OrderBy = new OrderBy(MessageFields.Created, SortOrders.Descending);
        messagesCriteria.Limit = MATCHMAKING_PLAYERS_FETCHED_AT_ONE_TIME;
        var request = Registry.MessageRequestFactory.PrepareGetIncomingMessagesRequest(messagesCriteria);
        yield return request.Send();

        if (request.IsSuccessful == true) 
        {
            if (request.Result != null && request.Result.Count > 0) 
            {
                messages = request.Result.ToList();
            } 
            else 
            {
                messages = new List<Message>();
            }
        }
        else 
        {
            Debug.LogError("PlayliveHeadToHeadManager::FetchAllHeadToHeadMessages - NOT SUCCESSFUL, error: " + (request.Error != null ? request.Error.ToString() : "NULL"));
            messages = new List<Message>();
        }
        FetchAllRivalsDataUsingMessages();
    }

    /// <summary>
    /// Rebuilds HeadToHeadRivals from scratch. The counter is set to the full message count before
    /// any rival is resolved, because fake rivals are resolved synchronously inside the loop and
    /// would otherwise drive the counter to zero before the profile fetches finish.
    /// </summary>
    private void FetchAllRivalsDataUsingMessages()
    {
        HeadToHeadRivals = new List<HeadToHeadRivalData>();
        messages = RemoveOldMessages(messages);
        messagesStillToHandle = messages.Count;
        for (int i = 0; i < messages.Count; i++) 
        {
            HeadToHeadMatchData newMatch = new HeadToHeadMatchData(messages[i]);
            // The rival is whichever of the two ids in the match is not the current player.
            string rivalProfileId = newMatch.PlayerIdThatStarted.Equals(Singleton<PlayerProfile>.Instance.GetProfile().Id) ? newMatch.PlayerIdThatWasChallenged : newMatch.PlayerIdThatStarted;
            // Ids shorter than 15 characters are treated as fake players and resolved without a
            // server request; SendMessageWithUpdatedMatchState applies the same test.
            if(rivalProfileId.Length < 15) 
            {
                RivalDataFetched(null, newMatch);
            }
            else 
            {   
                Coroutiner.StartCoroutine(FetchRivalProfile(rivalProfileId, newMatch));
            }
        }
        // With no messages, no callback will ever decrement the counter, so the state check has to
        // be run directly.
        if (messages.Count == 0) 
        {
            CheckIfAnythingToDoWithCurrentStateOfMatches();
        }
    }

    /// <summary>
    /// A profile found on success goes to RivalDataFetched. A null profile or a failed request goes
    /// to RivalDataFetchError, which leaves that match out of HeadToHeadRivals for this round but
    /// still counts it as handled.
    /// </summary>
    private IEnumerator FetchRivalProfile(string rivalProfileId, HeadToHeadMatchData matchData) 
    {
        var request = Registry.ProfileRequestFactory.PrepareGetProfileRequest(rivalProfileId);
        yield return request.Send();

        if (request.IsSuccessful == true)
        {
            if (request.Result != null) 
            {
                RivalDataFetched(request.Result, matchData);
            }
            else 
            {
                RivalDataFetchError(new Exception("Player profile is null"));
            }
        } 
        else 
        {
            RivalDataFetchError(request.Error);
        }
    }

    /// <summary>
    /// A null profile means a fake rival. The index is the number before the first '_' in
    /// PlayerIdThatWasChallenged, so "3_x" selects entry 3 of TournamentsFakePlayerList. Text that
    /// does not parse, or an index outside the list, falls back to entry 0.
    /// </summary>
    private void RivalDataFetched(Profile profile, HeadToHeadMatchData matchData) 
    {
        if (profile != null)
        {    
            HeadToHeadRivals.Add(new HeadToHeadRivalData(profile, matchData));
        }
        else 
        {
            int indexOfFakePlayer = 0;
            string [] fakePlayerIdParts = matchData.PlayerIdThatWasChallenged.Split('_');
            if (fakePlayerIdParts != null && fakePlayerIdParts.Length > 0) 
            {
                int.TryParse(fakePlayerIdParts[0], out indexOfFakePlayer);
            }
            indexOfFakePlayer = indexOfFakePlayer >= 0 && indexOfFakePlayer < GameDataManager.Instance.TournamentsFakePlayerList.Count ? indexOfFakePlayer : 0;
            HeadToHeadRivals.Add(new HeadToHeadRivalData(GameDataManager.Instance.TournamentsFakePlayerList[indexOfFakePlayer], matchData));            
        }
        // Once the last message is resolved, the state check runs; the <= test still fires if the
        // count overshoots zero.
        messagesStillToHandle--;
        if (messagesStillToHandle <= 0) 
        {
            CheckIfAnythingToDoWithCurrentStateOfMatches();
        }
    }

    /// <summary>
    /// Logs the error and counts the message as handled, so one failed profile fetch does not stall
    /// the chain.
    /// </summary>
    private void RivalDataFetchError(Exception ex)
    {
        Debug.LogError("PlayliveHeadToHeadManager::RivalDataFetchError - exception: " + ex.ToString());
        messagesStillToHandle--;
        if (messagesStillToHandle <= 0) 
        {
            CheckIfAnythingToDoWithCurrentStateOfMatches();
        }
    }

    /// <summary>
    /// Any match whose gameplay was started but never finished is recorded as finished with
    /// playerWon false. This clears both initialization flags, so the chain restarts through Update
    /// once those saves complete. The popup check runs here only when no such match was found.
    /// </summary>
    private void CheckIfAnythingToDoWithCurrentStateOfMatches() 
    {
        matchStateUpdatesStillToHandle = 0;
        for (int i = 0; i < HeadToHeadRivals.Count; i++) 
        {
            HeadToHeadRivalData rivalData = HeadToHeadRivals[i];
            if (rivalData.MatchData.DidPlayerStartedButNotFinishedGameplay()) 
            {
                matchStateUpdatesStillToHandle++;
                AllInitialized = false;
                initializationProcessInitialized = false;
                PlayRivalFinished(rivalData, false, () => 
                {
                    matchStateUpdatesStillToHandle--;
                }, false);
            }
        }
        if (matchStateUpdatesStillToHandle == 0) 
        {
            CheckIfAnyResultPopupToShow();
        }
    }

    /// <summary>
    /// Marks initialization done and rebuilds the result queue. Expired matches that have no popup
    /// to show are marked seen, claimed and expiration shown, then saved back to the player's own
    /// profile.
    /// </summary>
    private void CheckIfAnyResultPopupToShow() 
    {
        AllInitialized = true;
        initializationProcessInitialized = false;
        matchesToShowResultsFor = HeadToHeadRivals.FindAll(r => r.MatchData.IsResultPopupToShow());
        List<HeadToHeadRivalData> expiredtMatches = HeadToHeadRivals.FindAll(r => r.MatchData.IsExpired() && !r.MatchData.IsResultPopupToShow());
        if (expiredtMatches != null) 
        {
            for (int i = 0; i < expiredtMatches.Count; i++) 
            {
                expiredtMatches[i].MatchData.SeenAndClaimedByPlayer = true;
                if (expiredtMatches[i].MatchData.IsExpired()) 
                {
                    expiredtMatches[i].MatchData.ExpirationShown = true;
                }
                messagesSentToYourselfAwaitingCallback++;
                // With nothing to show, AllInitialized goes false, so Update refetches after these
                // saves complete; with results queued it stays true, so the popup flow can start.
                if (matchesToShowResultsFor == null || matchesToShowResultsFor.Count <= 0) 
                {
                    AllInitialized = false;
                }
                SendMessageWithUpdatedMatchState(expiredtMatches[i], () => 
                {
                    messagesSentToYourselfAwaitingCallback--;
                }, true);
            }
        }
    }

#endregion

    /// <summary>
    /// Works only while the result popup is hidden. It first marks the matches from the popup just
    /// closed as claimed and saves them, then starts handling queued results, or counts down the
    /// timer when none are queued. Results are shown grouped or one at a time, and when the queue
    /// is empty the leagues are set up again. Update is called on every call, even while the popup
    /// is open.
    /// </summary>
    public void SetupResultPopupIfNeeded() 
    {
        if (!ScreenManager.Instance.ResultPopup.gameObject.activeSelf) 
        {
            if (showingResultsForMatch != null && showingResultsForMatch.Count > 0) 
            {
                for (int i = 0; i < showingResultsForMatch.Count; i++) 
                {
                    showingResultsForMatch[i].MatchData.SeenAndClaimedByPlayer = true;
                    if (showingResultsForMatch[i].MatchData.IsExpired()) 
                    {
                        showingResultsForMatch[i].MatchData.ExpirationShown = true;
                    }
                    messagesSentToYourselfAwaitingCallback++;
                    AllInitialized = false;
                    SendMessageWithUpdatedMatchState(showingResultsForMatch[i], () => 
                    {
                        messagesSentToYourselfAwaitingCallback--;
                    }, true);
                }
                // Cleared after saving, so each match is claimed and saved once.
                showingResultsForMatch.Clear();
            }
            if (!resultsHandlingInProgress && AllInitialized) 
            {
                if (matchesToShowResultsFor.Count > 0) 
                {
                    resultsHandlingInProgress = true;
                }
                else 
                {
                    showExpiredMatchesResultsTimer -= Time.deltaTime;
                    if (showExpiredMatchesResultsTimer <= 0) 
                    {
                        showExpiredMatchesResultsTimer = 2f;
                        CheckIfAnyResultPopupToShow();
                    }
                }
            }
            if (resultsHandlingInProgress) 
            {                
                if (matchesToShowResultsFor.Count > 0) 
                {
                    // With the threshold at 4 and 5 results queued, one popup shows all 5: rewards
                    // are summed because reset is false, and the description gets 5 in {1} and the
                    // win count in {2}. With 3 queued, each one is shown alone, the next after the
                    // popup closes.
                    if (matchesToShowResultsFor.Count >= MIN_AMOUNT_OF_RESULTS_TO_FIT_IN_ONE_POPUP) 
                    {
                        HeadToHeadMatchResultsData resultsData = new HeadToHeadMatchResultsData();
                        int playerWins = 0;
                        for (int i = 0; i < matchesToShowResultsFor.Count; i++) 
                        {
                            resultsData = AddProperRewardsToResultsData(resultsData, matchesToShowResultsFor[i], false);
                            if (matchesToShowResultsFor[i].MatchData.GetResultsOfLastMatch().PlayerWon) 
                            {
                                playerWins++;
                            }
                        }
                        resultsData.Title = LocalizationManager.Instance.GetLocalizedString("ID_HEAD_TO_HEAD_RESULT_POPUP_TITLE");
                        resultsData.Description = LocalizationManager.Instance.GetLocalizedString("ID_ONE_ON_ONE_MANY_RESULTS_POPUP").Replace("{1}", matchesToShowResultsFor.Count.ToString()).Replace("{2}", playerWins.ToString());
                        showingResultsForMatch.AddRange(matchesToShowResultsFor);
                        matchesToShowResultsFor.Clear();
                        ScreenManager.Instance.ResultPopup.Setup(resultsData);
                    }
                    else
                    {
                        // showingResultsForMatch was emptied above, so index 0 is the match just
                        // moved here from the queue.
                        showingResultsForMatch.Add(matchesToShowResultsFor[0]);
                        matchesToShowResultsFor.Remove(showingResultsForMatch[0]);
                        SetupResultsPopup();
                    }
                }
                else
                {
                    // Queue drained: clearing AllInitialized lets Update refetch once the claim
                    // saves are done.
                    resultsHandlingInProgress = false;
                    AllInitialized = false;
                    PlayliveManager.Instance.SetupLeagues();
                }
            } 
        }
        Update();
    }

    /// <summary>
    /// Restarts the fetch chain when it is not initialized and nothing is pending; Setup checks the
    /// same counters plus initializationProcessInitialized.
    /// </summary>
    public void Update() 
    {
        if (!AllInitialized && messagesStillToHandle == 0 && messagesStillToRemove == 0 && matchStateUpdatesStillToHandle == 0 && !resultsHandlingInProgress && messagesSentToYourselfAwaitingCallback == 0) 
        {
            Setup();
        }
    }

#region RESULT_POPUP_METHODS

    /// <summary>
    /// Builds the single-match popup for showingResultsForMatch[0], picking the player's and
    /// rival's match counts by who started. An expired match is handled first. Otherwise the match
    /// is finished when both sides' played counts add up to RemachesCount: with RemachesCount 3,
    /// counts of 2 and 1 give the finished title. Each case picks one of two descriptions by
    /// AreResultsFromPlayerGame and puts the rival name in {1}.
    /// </summary>
    private void SetupResultsPopup() 
    {
        if (showingResultsForMatch == null || showingResultsForMatch.Count <= 0)
        {
            return;
        }
        HeadToHeadRivalData rivalData = showingResultsForMatch[0];
        HeadToHeadMatchResultsData resultsData = new HeadToHeadMatchResultsData();
        resultsData.RivalReference = rivalData;
        resultsData.MatchResults = rivalData.MatchData.GetResultsOfLastMatch();
        bool playerStarted = rivalData.MatchData.PlayerIdThatStarted.Equals(Singleton<PlayerProfile>.Instance.GetProfile().Id);
        resultsData.PlayerMatchNumber = playerStarted ? rivalData.MatchData.MatchesPlayedByPlayerThatStarted : rivalData.MatchData.MatchesPlayedByPlayerThatWasChallenged;
        resultsData.RivalMatchNumber = !playerStarted ? rivalData.MatchData.MatchesPlayedByPlayerThatStarted : rivalData.MatchData.MatchesPlayedByPlayerThatWasChallenged;
        resultsData.IsExpired = rivalData.MatchData.IsExpired();
        bool playerHasAlsoFinished = (rivalData.MatchData.MatchesPlayedByPlayerThatStarted + rivalData.MatchData.MatchesPlayedByPlayerThatWasChallenged) == GameDataManager.Instance.HeadToHeadStaticData.RemachesCount;
        bool areResultsFromPlayerGame = rivalData.MatchData.AreResultsFromPlayerGame();
        if (resultsData.IsExpired) 
        {
            resultsData.Title = LocalizationManager.Instance.GetLocalizedString("ID_HEAD_TO_HEAD_RESULT_POPUP_TITLE_EXPIRED");
            if (!areResultsFromPlayerGame) 
            {
                resultsData.Description = LocalizationManager.Instance.GetLocalizedString("ID_HEAD_TO_HEAD_RESULT_POPUP_DESCRIPTION_5").Replace("{1}", rivalData.Name);
            }
            else 
            {
                resultsData.Description = LocalizationManager.Instance.GetLocalizedString("ID_HEAD_TO_HEAD_RESULT_POPUP_DESCRIPTION_6").Replace("{1}", rivalData.Name);
            }
        }
        else if (playerHasAlsoFinished) 
        {
            resultsData.Title = LocalizationManager.Instance.GetLocalizedString("ID_HEAD_TO_HEAD_RESULT_POPUP_TITLE_FINISHED");
            if (areResultsFromPlayerGame) 
            {
                resultsData.Description = LocalizationManager.Instance.GetLocalizedString("ID_HEAD_TO_HEAD_RESULT_POPUP_DESCRIPTION_3").Replace("{1}", rivalData.Name);
            }
            else 
            {
                resultsData.Description = LocalizationManager.Instance.GetLocalizedString("ID_HEAD_TO_HEAD_RESULT_POPUP_DESCRIPTION_4").Replace("{1}", rivalData.Name);
            }
        }
        else 
        {
            resultsData.Title = LocalizationManager.Instance.GetLocalizedString("ID_HEAD_TO_HEAD_RESULT_POPUP_TITLE");
            if (areResultsFromPlayerGame) 
            {
                resultsData.Description = LocalizationManager.Instance.GetLocalizedString("ID_HEAD_TO_HEAD_RESULT_POPUP_DESCRIPTION_1").Replace("{1}", rivalData.Name);
            }
            else 
            {
                resultsData.Description = LocalizationManager.Instance.GetLocalizedString("ID_HEAD_TO_HEAD_RESULT_POPUP_DESCRIPTION_2").Replace("{1}", rivalData.Name);
            }
        }
        resultsData = AddProperRewardsToResultsData(resultsData, rivalData);
        ScreenManager.Instance.ResultPopup.Setup(resultsData);
    }

    /// <summary>
    /// Takes the rewards from the player's league data; nothing is added if that data or the match
    /// is missing, or if the match is already claimed. A win adds fans, soft currency and XP; a
    /// loss only subtracts fans.
    /// </summary>
    private HeadToHeadMatchResultsData AddProperRewardsToResultsData(HeadToHeadMatchResultsData resultsData, HeadToHeadRivalData rivalData, bool reset = true)
    {
        PlayliveLeagueStaticData playerLeagueData = HeadToHeadLeaguesScreen.GetPlayerLeagueStaticData();
        if (reset) 
        {
            resultsData.RewardFans = 0;
            resultsData.RewardSoftCurrency = 0;
            resultsData.RewardXp = 0;
        }
        if (playerLeagueData != null && rivalData != null && rivalData.MatchData != null && !rivalData.MatchData.SeenAndClaimedByPlayer)
        {
            if (rivalData.MatchData.GetResultsOfLastMatch().PlayerWon) 
            {
                resultsData.RewardFans += playerLeagueData.HeadToHeadMatchFansReward;
                resultsData.RewardSoftCurrency += playerLeagueData.HeadToHeadMatchSoftReward;
                resultsData.RewardXp += playerLeagueData.HeadToHeadMatchXpReward;
            }
            else 
            {
                resultsData.RewardFans += -playerLeagueData.HeadToHeadMatchFansReward;
                // under 200 player should not lose more
                if ((Singleton<PlayerProfile>.Instance.GetLeagueScore() - playerLeagueData.HeadToHeadMatchFansReward) < Globals.MIN_FANS) 
                {
                    // Caps a loss at the current league score minus MIN_FANS. With a reward of 30,
                    // a score of 210 and MIN_FANS 200: 210-30 is below 200, so 30-10 is added
                    // back, a net loss of 10. With a score of 190, all 30 is added back, a net
                    // loss of 0.
                    resultsData.RewardFans += playerLeagueData.HeadToHeadMatchFansReward - Mathf.Max(Singleton<PlayerProfile>.Instance.GetLeagueScore() - Globals.MIN_FANS, 0);
                }
            }
        }
        return resultsData;
    }

    /// <summary>
    /// An unknown league name falls back to the first entry of LeagueStaticDataList.
    /// </summary>
    public static int GetFansAtStakeInHeadToHeadMatchInLeague(string leagueInternalName) 
    {
        PlayliveLeagueStaticData leagueData = GameDataManager.Instance.LeagueStaticDataList.Find(l => l.LeagueInternalName.Equals(leagueInternalName));
        if (leagueData == null) 
        {
            leagueData = GameDataManager.Instance.LeagueStaticDataList[0];
        }
        return leagueData.HeadToHeadMatchFansReward;
    }

#endregion

    /// <summary>
    /// True once the rival list reaches the same 100 used as the message fetch limit.
    /// </summary>
    public bool ShouldBlockNewHeadToHeadRivals() 
    {
        return HeadToHeadRivals.Count >= MATCHMAKING_PLAYERS_FETCHED_AT_ONE_TIME;
    }

    /// <summary>
    /// Records the current match count on the player's profile, then asks for one page of profiles
    /// at the given offset that were updated within the last minute, filtered by league when a name
    /// is given. A failed request passes null on, so the fake-player fallback can apply.
    /// </summary>
    public IEnumerator SelectNewRival(System.Action<HeadToHeadRivalData> callback, string playerLeagueInternalName, int offset, bool shouldSelectFakePlayerAndMoreSideOpponents = false, bool shouldSelectShortStage = false) 
    { 
        if (HeadToHeadRivals != null) 
        {
            Singleton<PlayerProfile>.Instance.SetCurrentHeadToHeadMatches(HeadToHeadRivals.Count);
        }

        var criteria = new ProfileCriteria();
        if (playerLeagueInternalName != null)
        {
            criteria.Filters.SetPropertyFilter("LeagueInternalName", playerLeagueInternalName);
        }
        //need to sprecify limit of time to fetch only online players
        criteria.Filters.SetFieldFilter(ProfileFields.Updated, ServerTime.UtcNow - new TimeSpan(0, 1, 0), FilterOperators.Greater);
        criteria.Offset = (uint)offset;
        criteria.Limit = MATCHMAKING_PLAYERS_FETCHED_AT_ONE_TIME;

        var request = Registry.ProfileRequestFactory.PrepareGetProfilesRequest(criteria);
        yield return request.Send();

        if (request.IsSuccessful == true) 
        {
            SelectNewRivalCallback(request.Result.ToList(), callback, playerLeagueInternalName, offset, shouldSelectFakePlayerAndMoreSideOpponents, shouldSelectShortStage);
        } 
        else 
        {
            SelectNewRivalCallback(null, callback, playerLeagueInternalName, offset, shouldSelectFakePlayerAndMoreSideOpponents, shouldSelectShortStage);
        }
    }

    /// <summary>
    /// Picks the first profile that is not the player, has no "Matches" property or fewer than 20
    /// matches, and is not already a rival, then calls the callback once. If none is found, the
    /// next page is requested without the league filter.
    /// </summary>
    private void SelectNewRivalCallback(List<Profile> profiles, System.Action<HeadToHeadRivalData> callback, string playerLeagueInternalName, int offset, bool shouldSelectFakePlayerAndMoreSideOpponents = false, bool shouldSelectShortStage = false) 
    {
        bool foundProperRival = false;
        if (!shouldSelectFakePlayerAndMoreSideOpponents && profiles != null) 
        {
            for (int i = 0; i < profiles.Count; i++) 
            {
                if (!profiles[i].Id.Equals(Singleton<PlayerProfile>.Instance.GetProfile().Id)) 
                {
                    if (!profiles[i].Properties.ContainsKey("Matches") || Convert.ToInt32(profiles[i].Properties["Matches"]) < 20) 
                    {
                        if (HeadToHeadRivals.Find(r => r.ProfileId.Equals(profiles[i].Id)) == null) 
                        {
                            callback(new HeadToHeadRivalData(profiles[i], null, shouldSelectFakePlayerAndMoreSideOpponents, shouldSelectShortStage));
                            foundProperRival = true;
                            break;
                        }
                    }
                }
            }
        }
        if (!foundProperRival) 
        {
            // Starting at offset 0, pages are requested at 0, 100, 200, 300 and 400; only after
            // the page at 400 fails is a fake player used. The same fallback applies at once when
            // fake players were requested.
            if (offset <= 300 && !shouldSelectFakePlayerAndMoreSideOpponents)
            {
                Coroutiner.StartCoroutine(SelectNewRival(callback, null, offset + MATCHMAKING_PLAYERS_FETCHED_AT_ONE_TIME, false, false));
            }
            else 
            {
                // Candidates are fake players whose names do not match any current rival. If there
                // are no current rivals, or at most one candidate is left, the whole fake list is
                // used.
                List<MultiplayerPlayerStaticData> tournamentPlayers = new List<MultiplayerPlayerStaticData>();
                List<HeadToHeadRivalData> activeMatches = Singleton<PlayliveManager>.Instance.GetCurrentRivalsData();
                if (activeMatches != null && activeMatches.Count > 0) 
                {
                    for (int i = 0; i < GameDataManager.Instance.TournamentsFakePlayerList.Count; i++) 
                    {	
                        MultiplayerPlayerStaticData fakePlayer = GameDataManager.Instance.TournamentsFakePlayerList[i];
                        if (activeMatches.Find(r => r.Name != null && r.Name.Equals(fakePlayer.Name)) == null) 
                        {
                            tournamentPlayers.Add(fakePlayer);
                        }
                    }
                }
                if (tournamentPlayers == null || tournamentPlayers.Count <= 1)
                {
                    tournamentPlayers = GameDataManager.Instance.TournamentsFakePlayerList.ToList();
                }
				// Random.Range with int bounds excludes the upper bound, so the index stays within
				// the list.
				callback(new HeadToHeadRivalData(tournamentPlayers[UnityEngine.Random.Range(0, tournamentPlayers.Count)], null, shouldSelectFakePlayerAndMoreSideOpponents, shouldSelectShortStage));
            }
        }
    }

    /// <summary>
    /// Saves the started-but-not-finished flag to the player's own profile, so a session that ends
    /// before PlayRivalFinished is found on the next fetch and recorded as a loss.
    /// </summary>
    public void PlayRivalStarted(HeadToHeadRivalData rival)
    {
        rival.MatchData.GameplayStartedButNotFinished = true;
        if (!HeadToHeadRivals.Contains(rival))
        {
            HeadToHeadRivals.Add(rival);
        }
        messagesSentToYourselfAwaitingCallback++;
        AllInitialized = false;
        SendMessageWithUpdatedMatchState(rival, () =>
        {
            messagesSentToYourselfAwaitingCallback--;
        }, true);
    }

    public void HeadToHeadSimulateRivalPlaying(HeadToHeadRivalData rival) 
    {
    }

    /// <summary>
    /// simulateRivalPlaying is overwritten with false, so AfterMatchHandling always receives false;
    /// the match number passed on is the last result's number plus one.
    /// </summary>
    public void PlayRivalFinished(HeadToHeadRivalData rival, bool playerWon, Action callback = null, bool simulateRivalPlaying = false)
    {
        simulateRivalPlaying = false;

        rival.MatchData.AfterMatchHandling(rival.MatchData.GetResultsOfLastMatch().MatchNumber + 1, playerWon, rival, simulateRivalPlaying);
        if(!HeadToHeadRivals.Contains(rival)) 
        {
            HeadToHeadRivals.Add(rival);
        }

        // The state goes to the rival only while the match has not expired, and that send is
        // neither counted nor awaited.
        if(rival.MatchData.ExpirationDate > ServerTime.Now)
        {
            SendMessageWithUpdatedMatchState(rival, null, false);
        }

        // The save to the player's own profile is always counted, and the caller's callback runs
        // only after it succeeds or fails.
        messagesSentToYourselfAwaitingCallback++;
        AllInitialized = false;
        SendMessageWithUpdatedMatchState(rival, () => 
        {
            messagesSentToYourselfAwaitingCallback--;
            if (callback != null) 
            {
                callback();
            }
        }, true);
    }

    /// <summary>
    /// Matches where the two sides together have played fewer games than RemachesCount.
    /// </summary>
    public List<HeadToHeadRivalData> GetCurrentRivalsData()
    {
        return HeadToHeadRivals.FindAll(r => !(r.MatchData.MatchesPlayedByPlayerThatStarted + r.MatchData.MatchesPlayedByPlayerThatWasChallenged >= GameDataManager.Instance.HeadToHeadStaticData.RemachesCount));
    }

    /// <summary>
    /// Counts matches where it is the player's turn; returns 0 before a rival list exists.
    /// </summary>
    public int GetHeadToHeadMatchesAwaiting() 
    {
        if (HeadToHeadRivals != null)
        {
            List<HeadToHeadRivalData> awaitingMatches = HeadToHeadRivals.FindAll(r => r.MatchData.IsPlayerTurn());
            if (awaitingMatches != null) 
            {
                return awaitingMatches.Count;
            }
        }
        return 0;
    }

    public void SetCurrentHeadToHeadRival(HeadToHeadRivalData rival)
    {
        CurrentHeadToHeadRival = rival;
    }

    /// <summary>
    /// A destination id shorter than 15 characters (a fake player) gets no message, and the
    /// callback runs synchronously. Otherwise the match JSON is sent from the current player with
    /// me_type "head_to_head", which the fetch filter picks up later.
    /// </summary>
    private void SendMessageWithUpdatedMatchState(HeadToHeadRivalData rival, Action callback, bool toPlayerHimself = false) 
    {
        string sendMessageTo = toPlayerHimself ? Singleton<PlayerProfile>.Instance.GetProfile().Id : rival.ProfileId;
        if (sendMessageTo.Length < 15)
        {
            if (callback != null)
            {
                callback();
            }
        }
        else 
        {
            Dictionary<string, object> properties = new Dictionary<string, object>();
            properties.Add("me_type", "head_to_head");
            MessageCreation message = new MessageCreation();
            message.SenderProfileId = Singleton<PlayerProfile>.Instance.GetProfile().Id;
            message.Destination = sendMessageTo;
            message.Body = rival.MatchData.GetJson();
            message.DeliveryMode = MessageDeliveryModes.Message;
            message.Properties = properties;

            Coroutiner.StartCoroutine(SendMessage(message, () => 
            {
                if (callback != null)
                {
                    callback();
                }
            }, (Exception error) => 
            { 
                // On failure, the callback is still called, so any counter it decrements is
                // released.
                Debug.LogError("PlayliveHeadToHeadManager::SendMessageWithUpdatedMatchState - error: " + (error != null ? error.ToString() : "NULL"));
                if (callback != null)
                {
                    callback();
                }
            }));
        }
    }

    /// <summary>
    /// If preparing the request throws, the error callback and HandleErrors run and nothing is
    /// sent. Otherwise the request is sent, and either the success callback or the error callback
    /// with request.Error runs.
    /// </summary>
    private IEnumerator SendMessage(MessageCreation message, Action callback, Action<Exception> errorCallback) 
    {
        IRequest<Message> request = null;
        try
        {
            request = Registry.MessageRequestFactory.PrepareSendMessageRequest(message);
        }
        catch (Exception ex)
        {
            if (errorCallback != null)
            {
                errorCallback(ex);
            }
            Singleton<PlayliveManager>.Instance.HandleErrors(ex);
        }
        if (request != null)
        {
            yield return request.Send();

            if (request.IsSuccessful == true)
            {
                if (callback != null)
                {
                    callback();
                }
            }
            else if (errorCallback != null)
            {
                errorCallback(request.Error);
            }
        }
    }

    /// <summary>
    /// Sorts messages newest first and keeps one message per match. It drops those that the JSON
    /// reports as ended and claimed or as expired and shown, and those that expired more than 120
    /// hours before now. Dropped messages are left out of the returned list and deleted on the
    /// server in the background; messages with a null body are kept.
    /// </summary>
    private List<Message> RemoveOldMessages(List<Message> _messages) 
    {
        List<Message> orderedMessages = _messages.OrderByDescending(m => m.Created).ToList();
        List<Message> messagesToRemove = new List<Message>();
        List<string> removedMessages = new List<string>();
        DateTime timeLimitToCountMatchAsExpired = ServerTime.Now - new TimeSpan(120, 0, 0);
        for (int i = 0; i < orderedMessages.Count; i++) 
        {
            string jsonString = orderedMessages[i].Body;
            if (jsonString != null) 
            {
                bool removed = false;
                int matchId = HeadToHeadMatchData.GetMatchIdFromJson(jsonString);
                string toPlayerId = HeadToHeadMatchData.GetOtherPlayerProfileIdFromJson(jsonString);
                if (toPlayerId != null) 
                {
                    // The key is the match id (left out when 0 or less) followed by the other
                    // player's id. Because the list is newest first, the first message with a key
                    // is the newest, and older ones with the same key are dropped.
                    string uniqueMatchInProgress = (matchId > 0 ? matchId.ToString() : string.Empty) + toPlayerId;
                    if (removedMessages.Contains(uniqueMatchInProgress))
                    {
                        messagesToRemove.Add(orderedMessages[i]);
                        removed = true;
                    }
                    else
                    {
                        removedMessages.Add(uniqueMatchInProgress);
                    }
                }
                if (!removed) 
                {
                    if (HeadToHeadMatchData.IsMatchEndedAndClaimedFromJson(jsonString)) 
                    {
                        messagesToRemove.Add(orderedMessages[i]);
                        removed = true;
                    }
                    if (HeadToHeadMatchData.IsMatchExpiredAndShownFromJson(jsonString)) 
                    {
                        messagesToRemove.Add(orderedMessages[i]);
                        removed = true;
                    }
                }
                if (!removed && HeadToHeadMatchData.GetExpirationTimeFromJson(jsonString) < timeLimitToCountMatchAsExpired) 
                {
                    messagesToRemove.Add(orderedMessages[i]);
                    removed = true;
                }
            }
        }
        // Deletions are started without waiting; messagesStillToRemove holds back Setup until they
        // finish.
        for (int i = 0; i < messagesToRemove.Count; i++) 
        {
            orderedMessages.Remove(messagesToRemove[i]);
            Coroutiner.StartCoroutine(RemoveMessage(messagesToRemove[i].Id));
        }
        return orderedMessages;
    }

    /// <summary>
    /// The counter is raised only when a request exists, and lowered after either outcome, so a
    /// failed delete does not block Update for good.
    /// </summary>
    private IEnumerator RemoveMessage(string id) 
    {
        IRequest<bool?> request = null;
        try
        {
            request = Registry.MessageRequestFactory.PrepareDeleteMessageRequest(id);
        }
        catch (Exception ex)
        {
            Singleton<PlayliveManager>.Instance.HandleErrors(ex);
        }
        if (request != null)
        {
            messagesStillToRemove++;

            yield return request.Send();

            if (request.IsSuccessful == true)
            {
                messagesStillToRemove -= 1;
            }
            else
            {
                Debug.LogError("PlayliveHeadtoHeadManager::RemoveMessage - error: " + (request.Error != null ? request.Error.ToString() : "NULL"));
                messagesStillToRemove -= 1;
            }
        }
    }
}
