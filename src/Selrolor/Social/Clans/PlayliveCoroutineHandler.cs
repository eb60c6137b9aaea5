/*
 * Wraps the Playlive backend's clan, chat, leaderboard, file, profile and inventory requests as
 * Unity coroutines that report their results through callbacks. Most public methods follow one
 * pattern: build criteria or a creation object, get a request from a factory on Registry, yield on
 * Send, then on failure log the error under "tdf2017_playlive" and call the callback with a false
 * flag plus a null, empty or -1 value. The member-loading coroutine is private. GetClanInfo, the
 * public GetClanMembers and GetPlayerClanMembersInfoFromPlaylive run it through StartCoroutine. It
 * fills lists the caller owns and signals failure by putting the member list into a shared set,
 * which the caller checks and then clears. Clan paging IDs, the currency-removal idempotency id
 * and the local player's ownership flag in ClanSystem are state that lasts beyond a single call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Selrolor.Playlive;
using Selrolor.Playlive.Services;
using Selrolor.Playlive.Entities;
using Selrolor.Authentication;
using Selrolor.Resources;
using UnityEngine;

namespace Selrolor.Social.Clans
{
    /// <summary>
    /// Being a MonoBehaviour lets the public coroutines start the private member loader with
    /// StartCoroutine. A yield on that call makes the outer coroutine wait until the loader has
    /// fully finished.
    /// </summary>
    public class PlayliveCoroutineHandler : MonobehaviourSingleton<PlayliveCoroutineHandler>
    {
        /// <summary>
        /// Generated by RemovePlayerClanCostCurrency only while empty. Because this class never
        /// reassigns it after that, every later removal from the same instance sends the same
        /// idempotency id.
        /// </summary>
        private string idempotencyUniqueID = string.Empty;
        /// <summary>
        /// Collects the IDs of clans returned by GetSomeClansFromPlaylive. It is replaced with a
        /// new empty list whenever a page is requested with _first equal to 0.
        /// </summary>
        private List<string> filterOutIDs = new List<string>();
        /// <summary>
        /// Member lists whose GetClanMembers run failed. The caller that owns the list removes it.
        /// </summary>
        private readonly HashSet<List<ClanMemberInfo>> failedMemberLists = new HashSet<List<ClanMemberInfo>>();
        #region members handling

        /// <summary>
        /// Builds the member list in two stages. First, clan leaderboard scores give every ranked
        /// member, in result order. Second, paged profile lookups over the clan's member list set
        /// owner flags on those entries and append members who have no score. On success nothing is
        /// returned, because both lists are filled in place. On failure the _members list is added
        /// to failedMemberLists, so the caller must check that set with Remove after the coroutine
        /// ends.
        /// </summary>
        private IEnumerator GetClanMembers(string _clanID, List<ClanMemberInfo> _members, List<Profile> _membersProfiles, List<string> additionalProfileFields, bool clearMembersListBeforeFillingWithData = false)
        {
            ScoreFilteringParameters _scoreFilteringParameters = new ScoreFilteringParameters();
            _scoreFilteringParameters.LeaderboardId = _clanID;
            // The clan ID is the leaderboard ID. At most the configured maximum member count of
            // scores is read, starting at offset 0, so there is a single page.
            _scoreFilteringParameters.Limit = Convert.ToUInt32(ClanCreationInfo.Default.MaxMemberCount);
            _scoreFilteringParameters.Offset = 0;
            // The caller's list is changed in place. Name and Id are appended to it on every call,
            // so a list reused across calls keeps growing with repeated entries.
            if (additionalProfileFields != null)
            {
                additionalProfileFields.Add(ProfileFields.Name.Value);
                additionalProfileFields.Add(ProfileFields.Id.Value);

                _scoreFilteringParameters.WithProfileData = additionalProfileFields.ToArray();
            }
            else
            {
                _scoreFilteringParameters.WithProfileData = new string[] { ProfileFields.Name.Value, ProfileFields.Id.Value };
            }
           
            // Scores come first and carry the requested profile fields. Each score supplies the
            // member's ID, name, points and profile.
            IRequest<IList<Score>> getClanMembers = Registry.ScoreRequestFactory.PrepareGetScoresRequest(_scoreFilteringParameters);
            yield return getClanMembers.Send();

            // The second request lists the clan's members with their roles. Owner status and
            // members without a score come only from this list.
            IRequest<IList<ClanMember>> getClanMembersProfileID = Registry.ClanRequestFactory.PrepareGetClanMembersRequest(_clanID);       
            yield return getClanMembersProfileID.Send();

            // Both requests must succeed. If either fails, nothing is added and the failed
            // request's error is logged.
            if (getClanMembers.IsSuccessful && getClanMembersProfileID.IsSuccessful)
            {
                // Gives each added member a position. Score entries take 0, 1, 2 and so on in the
                // order the server returns them, and unscored members found later continue from
                // the same counter.
                int memberCursor = 0;
                List<Score> _scores = getClanMembers.Result as List<Score>;
                List<ClanMember> _playerClanMember = getClanMembersProfileID.Result as List<ClanMember>;
                // Only the profile list is cleared here. _members is never cleared, so it must
                // arrive empty if duplicates are unwanted.
                if (clearMembersListBeforeFillingWithData)
                    _membersProfiles.Clear();
                for (int i = 0; i < _scores.Count; i++)
                {
                    bool _isOwner = false;
                    // Every score entry starts as a non-owner. The profile pass below corrects the
                    // flag for entries it matches by name.
                    _members.Add(new ClanMemberInfo(_scores[i].ProfileId, _scores[i].Profile.Name, memberCursor, Convert.ToInt32(_scores[i].Value), _clanID, _isOwner));
                    
                    memberCursor++;

                    _membersProfiles.Add(_scores[i].Profile);
                }


                // Profiles are requested in pages of 20 clan members. j starts at 0 and moves up by
                // 20 on each pass until every clan member has been covered.
                int HARCODED_PROFILES_PER_REQUEST = 20;
                int j = 0;
                while (j < _playerClanMember.Count)
                {
                    // The offset stays 0 on every pass because paging is done by the ID filter
                    // below, not by the offset.
                    ProfileCriteria pcv = new ProfileCriteria();
                    pcv.IncludeInventories = false;
                    pcv.Limit = Convert.ToUInt32(HARCODED_PROFILES_PER_REQUEST);
                    pcv.Offset = 0;
                    j += HARCODED_PROFILES_PER_REQUEST;
                    List<string> clanMembersProfileIDs = new List<string>();
                    // Each pass filters on the next 20 clan member IDs. A clan of 25 sends 20 IDs,
                    // then 5.
                    for (int k = 0; k < _playerClanMember.Count; k++)
                        if (k >= j - HARCODED_PROFILES_PER_REQUEST && k < j)
                        {
                            clanMembersProfileIDs.Add(_playerClanMember[k].ProfileId);
                        }
                    // With the loop condition j < Count, there is always at least one ID here, so
                    // the filter is always applied.
                    if (clanMembersProfileIDs != null && clanMembersProfileIDs.Count > 0)
                    {
                        pcv.SetFieldFilter(ProfileFields.Id, clanMembersProfileIDs);
                    }
                    
                    IRequest<IList<Profile>> getProfilesRequest = Registry.ProfileRequestFactory.PrepareGetProfilesRequest(pcv);
                    yield return getProfilesRequest.Send();
                    

                    if (getProfilesRequest.IsSuccessful)
                    {    
                        // Each returned profile is matched to an existing entry by display name. A
                        // match updates only its owner flag, and an unmatched profile becomes a
                        // new entry.
                        List<Profile> profiles = getProfilesRequest.Result as List<Profile>;
                        for (int n = 0; n < profiles.Count; n++)
                        {
                            bool _isExisting = false;
                           
                            for (int o = 0; o < _members.Count; o++)
                            {
                                // The match compares names, not IDs. Two members who share a
                                // display name both resolve to the first such entry.
                                if (_members[o].MemberName.Equals(profiles[n].Name))
                                {
                                    // A member is the owner only when its role value is exactly
                                    // "owner". A missing member record, or an empty role, leaves
                                    // it as a non-owner.
                                    ClanMember clanMemberFromServer = _playerClanMember.Find(c => c.ProfileId.Equals(_members[o].MemberID));
                                    bool _isOwner = false;
                                    if (clanMemberFromServer != null && !string.IsNullOrEmpty(clanMemberFromServer.Role.Value) && clanMemberFromServer.Role.Value.Equals("owner"))
                                        _isOwner = true;
                                    // When the entry is the local player, the shared
                                    // ClanSystem.clanOwner flag is overwritten with that player's
                                    // owner status.
                                    if (_members[o].MemberID.Equals(ClanSystem.myID))
                                        ClanSystem.clanOwner = _isOwner;
                                    _members[o].IsOwner = _isOwner;
                                    _isExisting = true;
                                    break;
                                }
                            }

                            // This profile had no score entry. It is added with a score of 0 and
                            // the next cursor position, and its profile is appended to the profile
                            // list as well.
                            if (!_isExisting)
                            {
                                ClanMember clanMemberFromServer = _playerClanMember.Find(c => c.ProfileId.Equals(profiles[n].Id));
                                bool _isOwner = false;
                                if (clanMemberFromServer != null && !string.IsNullOrEmpty(clanMemberFromServer.Role.Value) && clanMemberFromServer.Role.Value.Equals("owner"))
                                    _isOwner = true;
                                if (profiles[n].Id.Equals(ClanSystem.myID))
                                    ClanSystem.clanOwner = _isOwner;
                                _members.Add(new ClanMemberInfo(profiles[n].Id, profiles[n].Name, memberCursor, 0, _clanID, _isOwner));
                                _membersProfiles.Add(profiles[n]);
                                memberCursor++;
                            }
                        }
                    }
                    else
                    {
                        Registry.Log.Log("tdf2017_playlive", Selrolor.Playlive.Logging.LogSeverity.Error, getProfilesRequest.Error.Message);
                    }

                    // A short page ends the loop early. For a clan of 40, both passes return 20,
                    // so j reaches 40 and the while condition stops it. A pass that returns 12
                    // stops at once.
                    if (getProfilesRequest.Result.Count < HARCODED_PROFILES_PER_REQUEST)
                        break;
                }
            }
            else
            {
                Registry.Log.Log("tdf2017_playlive", Selrolor.Playlive.Logging.LogSeverity.Error, getClanMembers.IsSuccessful ? getClanMembersProfileID.Error.Message : getClanMembers.Error.Message);

                // Callers detect failure by calling failedMemberLists.Remove with their own list
                // reference. HashSet matches List by reference, so only that exact list matches.
                // The null assignments below change only this coroutine's copies of the
                // parameters.
                failedMemberLists.Add(_members);
                _members = null;
                _membersProfiles = null;
            }
        }
        #endregion

        #region clan chat
        /// <summary>
        /// Fetches one page of up to 100 chat messages sent to the clan, newest first. The callback
        /// gets the list and true, or null and false.
        /// </summary>
        public IEnumerator GetClanChatHistory(string _clanID, int _firstElement, Action<List<Message>, bool> _onPlayliveClansHistory)
        {
            Criteria mc = new Criteria();
            mc.SetFieldFilter(MessageFields.Destination, _clanID);
            // Ordering by creation time descending puts offset 0 at the latest message. With
            // _firstElement = 100, the page holds the 101st to the 200th newest messages.
            mc.OrderBy = new OrderBy(MessageFields.Created, SortOrders.Descending);
            mc.Limit = Convert.ToUInt32(100);
            mc.Offset = Convert.ToUInt32(_firstElement);
            IRequest<IList<Message>> getChatHistory = Registry.MessageRequestFactory.PrepareGetIncomingMessagesRequest(mc);
            yield return getChatHistory.Send();
            if (getChatHistory.IsSuccessful)
            {
                if (_onPlayliveClansHistory != null)
                    _onPlayliveClansHistory(getChatHistory.Result as List<Message>, true);

            }
            else
            {
                Registry.Log.Log("tdf2017_playlive", Selrolor.Playlive.Logging.LogSeverity.Error, getChatHistory.Error.Message);
                if (_onPlayliveClansHistory != null)
                    _onPlayliveClansHistory(null, false);
            }
        }
        /// <summary>
        /// Posts a chat message to the clan with the sender's name attached as a property. The
        /// callback reports true only after the server accepts it.
        /// </summary>
        public IEnumerator SetClanMessage(string _clanID, string _playerID, string _playerName, string _message, bool forIAPMade, Action<bool> _onMessageStored)
        {

            MessageCreation mc = new MessageCreation();
            mc.SenderProfileId = _playerID;
            mc.Properties = new Dictionary<string, object>();
            // The sender's display name travels in the "message_name" property. "iap" is set to
            // "1" only when forIAPMade is true, and is omitted otherwise.
            mc.Properties.Add("message_name", _playerName);
            if (forIAPMade)
                mc.Properties.Add("iap", "1");
            mc.Destination = _clanID;
            mc.Body = _message;
            mc.DeliveryMode = MessageDeliveryModes.Message;
            // Preparing the request can throw. The catch reports false, the request stays null,
            // and the send block below is skipped.
            IRequest<Message> getStoreMessage = null;
            try
            {
                getStoreMessage = Registry.MessageRequestFactory.PrepareSendMessageRequest(mc);
            }
            catch (Exception e)
            {
                if (_onMessageStored != null)
                    _onMessageStored(false);
            }
            if (getStoreMessage != null)
            {
                yield return getStoreMessage.Send();
                if (getStoreMessage.IsSuccessful)
                {
                    if (_onMessageStored != null)
                        _onMessageStored(true);
                }
                else
                {
                    Registry.Log.Log("tdf2017_playlive", Selrolor.Playlive.Logging.LogSeverity.Error, getStoreMessage.Error.Message);

                    if (_onMessageStored != null)
                        _onMessageStored(false);
                    yield break;
                }
            }
        }
        #endregion

        #region clan creation / get
        /// <summary>
        /// Creates a clan owned by _profileID and returns the new clan's ID. The callback gets
        /// (clan ID, true, null) on success, or (empty string, false, error message) when preparing
        /// or sending fails.
        /// </summary>
        public IEnumerator CreateClan(string _profileID, ClanBasicInfo _clanBasicInfo, Action<string, bool, string> _onClanCreationReceived)
        {
            // The third argument is a new 12-character random string for each creation. Logo,
            // location and required trophies are stored as custom clan properties, and GetClanInfo
            // reads them back by the same keys.
            ClanCreation clanCreationCriteria = new ClanCreation(_profileID, _clanBasicInfo.ClanName, RandomStrings.RandomText(12, false), _clanBasicInfo.Description, true)
            {
                Properties = new Dictionary<string, object>()
                {
                    { "logo_id", _clanBasicInfo.LogoID },
                    { "CountryLocale", _clanBasicInfo.LocationID },
                    { "RequiredTrophies", _clanBasicInfo.RequiredTrophies }
                }
            };
            IRequest<Clan> getClanCreation = null;
            try
            {
                getClanCreation = Registry.ClanRequestFactory.PrepareCreateClanRequest(clanCreationCriteria);
            }
            catch (Exception e)
            {
                if (_onClanCreationReceived != null)
                    _onClanCreationReceived(string.Empty, false, e.Message);
            }
            // Null only when preparation threw, and in that case the catch has already reported
            // the failure.
            if (getClanCreation != null)
            {
                yield return getClanCreation.Send();
                if (getClanCreation.IsSuccessful)
                {
                    if (_onClanCreationReceived != null)
                        _onClanCreationReceived(getClanCreation.Result.Id, true, null);
                }
                else
                {
                    Registry.Log.Log("tdf2017_playlive", Selrolor.Playlive.Logging.LogSeverity.Error, getClanCreation.Error.Message);
                    if (_onClanCreationReceived != null)
                        _onClanCreationReceived(string.Empty, false, getClanCreation.Error.Message);
                }
            }
        }

        /// <summary>
        /// Loads one clan by ID, then its members through the private loader, and passes the
        /// caller's profile list and field list straight through. The callback gets a ClanInfo with
        /// trophy count and rank set to 0, or null and false if the clan, the members or a needed
        /// configuration request fails.
        /// </summary>
        public IEnumerator GetClanInfo(string _clanID, Action<ClanInfo, bool> _onClanInfoReceived, List<Profile> _membersProfiles, List<string> additionalProfileFields, ResourcesInitializer resourcesInitializer, bool clearMembersListBeforeFillingWithData = false)
        {
            Criteria clanCriteria = new Criteria();
            // Filters on the Id field with a limit of 1, then reads Result[0]. The call assumes
            // the ID exists, since an empty result has no first element.
            clanCriteria.SetFieldFilter(ProfileFields.Id, _clanID);
            clanCriteria.Limit = 1;
            IRequest<IList<Clan>> getClan = Registry.ClanRequestFactory.PrepareGetClansRequest(clanCriteria);
            yield return getClan.Send();

            if (getClan.IsSuccessful)
            {
                // The properties are read with the same keys CreateClan writes: logo_id,
                // RequiredTrophies and CountryLocale. Each must be present, and the two numbers
                // must convert to int.
                Clan clan = getClan.Result[0];
                ClanBasicInfo clanBasicInfo = new ClanBasicInfo(
                    clan.Name,
                    Convert.ToInt32(clan.Properties["logo_id"]),
                    clan.Description,
                    Convert.ToInt32(clan.Properties["RequiredTrophies"]),
                    clan.Properties["CountryLocale"].ToString()
                    );

                List<ClanMemberInfo> clanMembers = new List<ClanMemberInfo>();
                // A new list is passed so that, after the loader finishes, its reference can be
                // looked up in failedMemberLists.
                yield return StartCoroutine(GetClanMembers(clan.Id, clanMembers, _membersProfiles, additionalProfileFields, clearMembersListBeforeFillingWithData));

                // Remove both tests for failure and clears the marker, so the shared set does not
                // keep the list after this call.
                if (clanMembers == null || failedMemberLists.Remove(clanMembers))
                {
                    if (_onClanInfoReceived != null)
                        _onClanInfoReceived(null, false);
                    yield break;
                }

                int clanTrophyCount = 0;
                int clanRank = 0; 
                ClanLeaderboardsConfiguration clanConfig = null;
                // Loaded settings are searched for CLAN_LEADERBOARDS_CONFIGURATION. The server is
                // asked only when no settings are available. If settings exist but that label is
                // absent, the configuration stays null and the call still succeeds.
                if (resourcesInitializer != null && resourcesInitializer.Settings != null && resourcesInitializer.Settings.Count > 0)
                {
                    Selrolor.Playlive.Entities.Setting clanConfigSetting = resourcesInitializer.Settings.Find(s => s.Label.Equals("CLAN_LEADERBOARDS_CONFIGURATION"));
                    if (clanConfigSetting != null)
                    {
                        clanConfig = ClanLeaderboardsConfiguration.FromSetting(clanConfigSetting);
                    }
                }
                else
                {
                    // In this path, a failed configuration request fails the whole call even
                    // though the clan and its members already loaded.
                    IRequest<ClanLeaderboardsConfiguration> getClanConfiguration = Registry.ClanLeaderboardRequestFactory.PrepareGetClanLeaderboardsConfigurationRequest();
                    yield return getClanConfiguration.Send();

                    if (!getClanConfiguration.IsSuccessful)
                    {
                        Registry.Log.Log("tdf2017_playlive", Selrolor.Playlive.Logging.LogSeverity.Error, getClanConfiguration.Error.Message);
                        if (_onClanInfoReceived != null)
                            _onClanInfoReceived(null, false);
                        yield break;
                    }
                    clanConfig = getClanConfiguration.Result;
                }

                // The trophy count and rank are passed as the zeros set above, and the last
                // argument is null.
                ClanInfo clanInfo = new ClanInfo(clanBasicInfo, clan.Id, clanTrophyCount, clanRank, clanMembers, null);

                if (_onClanInfoReceived != null)
                    _onClanInfoReceived(clanInfo, true);
            }
            else
            {
                Registry.Log.Log("tdf2017_playlive", Selrolor.Playlive.Logging.LogSeverity.Error, getClan.Error.Message);
                if (_onClanInfoReceived != null)
                    _onClanInfoReceived(null, false);
            }
        }

        /// <summary>
        /// Same clan lookup and property parsing as GetClanInfo, but with no member or
        /// configuration requests. The ClanInfo is built with null for its member list.
        /// </summary>
        public IEnumerator GetClanInfo_NoMembers(string _clanID, Action<ClanInfo, bool> _onClanInfoReceived, ResourcesInitializer resourcesInitializer)
        {
            Criteria clanCriteria = new Criteria();
            clanCriteria.SetFieldFilter(ProfileFields.Id, _clanID);
            clanCriteria.Limit = 1;
            IRequest<IList<Clan>> getClan = Registry.ClanRequestFactory.PrepareGetClansRequest(clanCriteria);
            yield return getClan.Send();

            if (getClan.IsSuccessful)
            {
                Clan clan = getClan.Result[0];
                ClanBasicInfo clanBasicInfo = new ClanBasicInfo(
                    clan.Name,
                    Convert.ToInt32(clan.Properties["logo_id"]),
                    clan.Description,
                    Convert.ToInt32(clan.Properties["RequiredTrophies"]),
                    clan.Properties["CountryLocale"].ToString()
                    );
                int clanTrophyCount = 0;
                int clanRank = 0;

                ClanInfo clanInfo = new ClanInfo(clanBasicInfo, clan.Id, clanTrophyCount, clanRank, null, null);

                if (_onClanInfoReceived != null)
                    _onClanInfoReceived(clanInfo, true);
            }
            else
            {
                Registry.Log.Log("tdf2017_playlive", Selrolor.Playlive.Logging.LogSeverity.Error, getClan.Error.Message);
                if (_onClanInfoReceived != null)
                    _onClanInfoReceived(null, false);
            }
        }

        /// <summary>
        /// Public entry point for loading members on their own. It runs the private loader into a
        /// new list and reports that list with true, or null with false.
        /// </summary>
        public IEnumerator GetClanMembers(string _clanID, Action<List<ClanMemberInfo>, bool> _onMembersReceived, List<Profile> _membersProfiles, List<string> additionalProfileFields)
        {
            
            List<ClanMemberInfo> clanMembers = new List<ClanMemberInfo>();
            yield return StartCoroutine(GetClanMembers(_clanID, clanMembers, _membersProfiles, additionalProfileFields));

            // The same failure check as in GetClanInfo: a list found in failedMemberLists means
            // the loader failed.
            if (clanMembers == null || failedMemberLists.Remove(clanMembers))
            {
                if (_onMembersReceived != null)
                    _onMembersReceived(null, false);
                yield break;
            }
            _onMembersReceived(clanMembers, true);
        }
        #endregion

        #region clans filtered

        /// <summary>
        /// Asks for the top 100 clan scores from offset 0. _first does not change the request; it
        /// is handed back to the callback unchanged so the caller can tell which page this answers.
        /// </summary>
        public IEnumerator GetSomeClansScoresFromPlaylive(int _first, Action<List<Score>, int, bool> _onPlayliveScoresReceived)
        {
            IRequest<IList<ClanScore>> getClansScores = Registry.ClanLeaderboardRequestFactory.PrepareGetClanScoresRequest(
                100u, 0,
                null
                );
            yield return getClansScores.Send();
            if (getClansScores.IsSuccessful)
            {
                if (_onPlayliveScoresReceived != null)
                    _onPlayliveScoresReceived(new List<Score>(getClansScores.Result), _first, true);
            }
            else
            {
                Registry.Log.Log("tdf2017_playlive", Selrolor.Playlive.Logging.LogSeverity.Error, getClansScores.Error.Message);
                if (_onPlayliveScoresReceived != null)
                    _onPlayliveScoresReceived(null, _first, false);
            }
        }

        /// <summary>
        /// Runs the caller's clan criteria and reports the clans along with _first. Every returned
        /// clan ID is also appended to filterOutIDs.
        /// </summary>
        public IEnumerator GetSomeClansFromPlaylive(int _first, Criteria _clanCriteria, Action<List<Clan>, int, bool> _onPlayliveClansReceived)
        {
            // A first page (_first == 0) starts a new filterOutIDs list, so IDs build up only
            // across later pages of the same search.
            if (_first == 0)
            {
                filterOutIDs = new List<string>();
            }

            IRequest<IList<Clan>> getClans = Registry.ClanRequestFactory.PrepareGetClansRequest(_clanCriteria);
            yield return getClans.Send();
            if (getClans.IsSuccessful)
            {
                for (int i = 0; i < getClans.Result.Count; i++)
                {
                    filterOutIDs.Add(getClans.Result[i].Id);
                }

                if (_onPlayliveClansReceived != null)
                    _onPlayliveClansReceived(getClans.Result as List<Clan>, _first, true);
            }
            else
            {
                Registry.Log.Log("tdf2017_playlive", Selrolor.Playlive.Logging.LogSeverity.Error, getClans.Error.Message);
                if (_onPlayliveClansReceived != null)
                    _onPlayliveClansReceived(null, _first, false);
                yield break;
            }
        }
        #endregion

        #region image resources
        /// <summary>
        /// Finds PNG resources whose label matches a search for "ClanLogosAtlas" and downloads each
        /// one's bytes. The callback receives the images paired with their handlers.
        /// </summary>
        public IEnumerator GetImageResourcesFromPlaylive(Action<List<PlayliveImageResource>, bool> _onImagesReceived)
        {
            ResourceCriteria criteria = new ResourceCriteria();
            criteria.SetFieldFilter(ResourceFields.Mimetype, "image/png");
            criteria.SetFieldSearch(ResourceFields.Label, "ClanLogosAtlas");
            IRequest<IList<FileHandler>> getRequest = Registry.FileResourceRequestFactory.PrepareGetResourcesRequest(criteria);
            yield return getRequest.Send();
            if (getRequest.IsSuccessful)
            {
                List<PlayliveImageResource> ImageResources = new List<PlayliveImageResource>();
                // Downloads run one after another, each waiting on the previous one.
                foreach (FileHandler handler in getRequest.Result)
                {
                    IBinaryDownloadRequest getContentRequest = Registry.ExternalDownloadRequestFactory.PrepareDownloadBinaryRequest(handler.Path);
                    yield return getContentRequest.Send();
                    if (getContentRequest.IsSuccessful)
                    {
                        ImageResources.Add(new PlayliveImageResource(handler, getContentRequest.Result));
                    }
                    else
                    {
                        Registry.Log.Log("tdf2017_playlive", Selrolor.Playlive.Logging.LogSeverity.Error, getContentRequest.Error.Message);
                        // The first failed download ends the coroutine. The images downloaded so
                        // far are still passed, with false, and later resources are not tried.
                        if (_onImagesReceived != null)
                            _onImagesReceived(ImageResources, false);
                        yield break;
                    }
                }
                if (_onImagesReceived != null)
                    _onImagesReceived(ImageResources, true);
            }
            else
            {
                Registry.Log.Log("tdf2017_playlive", Selrolor.Playlive.Logging.LogSeverity.Error, getRequest.Error.Message);
                if (_onImagesReceived != null)
                    _onImagesReceived(null, false);
            }
        }
        #endregion

        #region profile
        /// <summary>
        /// Reads the player's "LeagueLevel" profile property as the trophy count. If the property
        /// is missing, it writes 0 to the profile first and then reports 0. Failures report -1 and
        /// false.
        /// </summary>
        public IEnumerator GetPlayerTrophyCount(string _profileID, Action<int, bool> _onPlayerTrophyCountReceived)
        {
            IRequest<Profile> getProfile = Registry.ProfileRequestFactory.PrepareGetProfileRequest(_profileID);
            yield return getProfile.Send();
            if (getProfile.IsSuccessful)
            {
                // Only the key's presence is checked. An existing value is converted to int with
                // Convert.ToInt32.
                if (getProfile.Result.Properties.ContainsKey("LeagueLevel"))
                {
                    if (_onPlayerTrophyCountReceived != null)
                        _onPlayerTrophyCountReceived(Convert.ToInt32(getProfile.Result.Properties["LeagueLevel"]), true);
                }
                else
                {
                    Profile profile = getProfile.Result;
                    // The Properties dictionary is replaced, not added to, so the profile sent in
                    // the update holds LeagueLevel as its only property.
                    profile.Properties = new Dictionary<string, object>() { { "LeagueLevel", 0 } };
                    IRequest<bool?> getUpdateProfile = null;
                    try
                    {
                        getUpdateProfile = Registry.ProfileRequestFactory.PrepareUpdateProfileRequest(_profileID, profile);
                    }
                    catch (Exception e)
                    {
                        if (_onPlayerTrophyCountReceived != null)
                            _onPlayerTrophyCountReceived(-1, false);
                    }
                    if (getUpdateProfile != null)
                    {
                        yield return getUpdateProfile.Send();
                        if (getUpdateProfile.IsSuccessful)
                        {
                            _onPlayerTrophyCountReceived(0, true);
                        }
                        else
                        {
                            Registry.Log.Log("tdf2017_playlive", Selrolor.Playlive.Logging.LogSeverity.Error, getUpdateProfile.Error.Message);
                            if (_onPlayerTrophyCountReceived != null)
                                _onPlayerTrophyCountReceived(-1, false);
                        }
                    }
                }
            }
            else
            {
                Registry.Log.Log("tdf2017_playlive", Selrolor.Playlive.Logging.LogSeverity.Error, getProfile.Error.Message);
                if (_onPlayerTrophyCountReceived != null)
                    _onPlayerTrophyCountReceived(-1, false);
            }
        }

        /// <summary>
        /// Reports the amount of the "C_SOFT" item in the player's inventory, or -1 and false when
        /// the request fails.
        /// </summary>
        public IEnumerator GetPlayerCurrency(string _profileID, Action<int, bool> _onPlayerCurrencyReceived)
        {

            IRequest<Inventory> getInventory = Registry.InventoryRequestFactory.PrepareGetInventoryRequest(_profileID);
            yield return getInventory.Send();
            if (getInventory.IsSuccessful)
            {
                // The indexer expects "C_SOFT" to be present in the inventory's items.
                if (_onPlayerCurrencyReceived != null)
                    _onPlayerCurrencyReceived(Convert.ToInt32(getInventory.Result.Items["C_SOFT"]), true);
            }
            else
            {
                Registry.Log.Log("tdf2017_playlive", Selrolor.Playlive.Logging.LogSeverity.Error, getInventory.Error.Message);
                if (_onPlayerCurrencyReceived != null)
                    _onPlayerCurrencyReceived(-1, false);
            }
        }

        /// <summary>
        /// Looks up the profiles of the current session's account and reports the first one's ID.
        /// That account must have at least one profile.
        /// </summary>
        public IEnumerator GetPlayerProfile(Action<string, bool> _onPlayerProfileReceived)
        {
            IRequest<IList<Profile>> getProfile = Registry.ProfileRequestFactory.PrepareGetProfilesRequest(Registry.SessionProvider.Session.AccountId);
            yield return getProfile.Send();
            if (getProfile.IsSuccessful)
            {
                if (_onPlayerProfileReceived != null)
                    _onPlayerProfileReceived(getProfile.Result[0].Id, true);
            }
            else
            {
                Registry.Log.Log("tdf2017_playlive", Selrolor.Playlive.Logging.LogSeverity.Error, getProfile.Error.Message);
                if (_onPlayerProfileReceived != null)
                    _onPlayerProfileReceived(string.Empty, false);
            }
        }

        /// <summary>
        /// Finds the clans a profile belongs to and loads the members of the first clan listed.
        /// </summary>
        public IEnumerator GetPlayerClanMembersInfoFromPlaylive(string _profileID, Action<string, List<ClanMemberInfo>, bool> _onClanMembersInfoReceived, List<Profile> _membersProfiles, List<string> additionalProfileFields)
        {
            IRequest<IList<Clan>> getClanInfo = Registry.ClanRequestFactory.PrepareGetProfileClansRequest(_profileID);
            yield return getClanInfo.Send();
            if (getClanInfo.IsSuccessful)
            {

                // Belonging to no clan counts as success, with a null list. Callers tell it apart
                // from failure by the true flag.
                if (getClanInfo.Result.Count == 0)
                {
                    if (_onClanMembersInfoReceived != null)
                        _onClanMembersInfoReceived(_profileID, null, true);

                }
                else
                {
                    string currentClanID = getClanInfo.Result[0].Id;
                    List<ClanMemberInfo> clanMembers = new List<ClanMemberInfo>();
                    yield return StartCoroutine(GetClanMembers(currentClanID, clanMembers, _membersProfiles, additionalProfileFields));

                    // The inverse of the failure check used elsewhere: success needs a list that
                    // is not in failedMemberLists, and Remove clears any marker that was left.
                    if (clanMembers != null && !failedMemberLists.Remove(clanMembers))
                    {
                        if (_onClanMembersInfoReceived != null)
                            _onClanMembersInfoReceived(_profileID, clanMembers, true);
                    }
                    else
                    {
                        if (_onClanMembersInfoReceived != null)
                            _onClanMembersInfoReceived(_profileID, null, false);
                    }
                }
            }
            else
            {
                Registry.Log.Log("tdf2017_playlive", Selrolor.Playlive.Logging.LogSeverity.Error, getClanInfo.Error.Message);
                if (_onClanMembersInfoReceived != null)
                    _onClanMembersInfoReceived(_profileID, null, false);
            }
        }

        /// <summary>
        /// Removes _profileIDToKick from the clan and reports the outcome as a bool. The log line
        /// falls back to "message NULL" when the failed request carries no error.
        /// </summary>
        public IEnumerator KickClanMember(string _clanID, string _profileIDToKick, Action<bool> _kickedCallback)
        {
            IRequest<bool?> kickRequest = null;
            try { kickRequest = Registry.ClanRequestFactory.PrepareRemoveClanMemberRequest(_clanID, _profileIDToKick); } catch (Exception e)
            {
                if (_kickedCallback != null)
                    _kickedCallback(false);
            }
            if (kickRequest != null)
            {
                yield return kickRequest.Send();

                if (kickRequest.IsSuccessful)
                {
                    if (_kickedCallback != null)
                        _kickedCallback(true);
                }
                else
                {
                    Registry.Log.Log("tdf2017_playlive", Selrolor.Playlive.Logging.LogSeverity.Error, kickRequest != null && kickRequest.Error != null ? kickRequest.Error.Message : "message NULL");
                    if (_kickedCallback != null)
                        _kickedCallback(false);

                }
            }
            else
                if (_kickedCallback != null)
                _kickedCallback(false);
        }

        /// <summary>
        /// Asks the server to pass clan ownership from _profileID to _newOwnerProfileId. It follows
        /// the same prepare, send and report steps as KickClanMember, including the "message NULL"
        /// fallback.
        /// </summary>
        public IEnumerator ChangeClanOwnership(string _clanID, string _profileID, string _newOwnerProfileId, Action<bool> _onOwnerChanged)
        {
            IRequest<bool?> changeOwnerRequest = null;
            try { changeOwnerRequest = Registry.ClanRequestFactory.PrepareChangeOwnerRequest(_clanID, _profileID, _newOwnerProfileId); } catch (Exception e)
            {
                if (_onOwnerChanged != null)
                    _onOwnerChanged(false);
            }
            if (changeOwnerRequest != null)
            {
                yield return changeOwnerRequest.Send();

                if (changeOwnerRequest.IsSuccessful)
                {
                    if (_onOwnerChanged != null)
                        _onOwnerChanged(true);
                }
                else
                {
                    Registry.Log.Log("tdf2017_playlive", Selrolor.Playlive.Logging.LogSeverity.Error, changeOwnerRequest != null && changeOwnerRequest.Error != null ? changeOwnerRequest.Error.Message : "message NULL");
                    if (_onOwnerChanged != null)
                        _onOwnerChanged(false);

                }
            }
            else
                if (_onOwnerChanged != null)
                _onOwnerChanged(false);
        }
        #endregion

        #region new profile tagging


        /// <summary>
        /// Adds the profile to the clan through a join request and reports true only when the
        /// server accepts it.
        /// </summary>
        public IEnumerator SetPlayerClanID(string _profileID, string _clanID, Action<bool> _onSetPlayerOnClan)
        {
            IRequest<bool?> getPlayerJoinClan = null;
            try { getPlayerJoinClan = Registry.ClanRequestFactory.PrepareJoinClanRequest(_clanID, _profileID); } catch (Exception e)
            {
                if (_onSetPlayerOnClan != null)
                    _onSetPlayerOnClan(false);
            }
            if (getPlayerJoinClan != null)
            {
                yield return getPlayerJoinClan.Send();
                if (getPlayerJoinClan.IsSuccessful)
                {
                    if (_onSetPlayerOnClan != null)
                        _onSetPlayerOnClan(true);
                }
                else
                {
                    Registry.Log.Log("tdf2017_playlive", Selrolor.Playlive.Logging.LogSeverity.Error, getPlayerJoinClan.Error.Message);
                    if (_onSetPlayerOnClan != null)
                        _onSetPlayerOnClan(false);
                }
            }
        }

        /// <summary>
        /// Removes the profile from the clan through a leave request. A preparation exception or a
        /// failed send reports false.
        /// </summary>
        public IEnumerator PlayerLeavesClan(string _profileID, string _clanID, Action<bool> _onRemovePlayerFromClan)
        {
            IRequest<bool?> getPlayerLeavingClan = null;
            try { getPlayerLeavingClan = Registry.ClanRequestFactory.PrepareLeaveClanRequest(_clanID, _profileID); } catch (Exception e)
            {
                if (_onRemovePlayerFromClan != null)
                    _onRemovePlayerFromClan(false);
            }
            if (getPlayerLeavingClan != null)
            {
                yield return getPlayerLeavingClan.Send();
                if (getPlayerLeavingClan.IsSuccessful)
                {
                    if (_onRemovePlayerFromClan != null)
                        _onRemovePlayerFromClan(true);
                }
                else
                {
                    Registry.Log.Log("tdf2017_playlive", Selrolor.Playlive.Logging.LogSeverity.Error, getPlayerLeavingClan.Error.Message);
                    if (_onRemovePlayerFromClan != null)
                        _onRemovePlayerFromClan(false);
                }
            }
        }

        /// <summary>
        /// Charges the clan creation price in "C_SOFT" from the profile's inventory. The amount is
        /// always ClanCreationInfo.Default.ClanPrice, not _amount.
        /// </summary>
        public IEnumerator RemovePlayerClanCostCurrency(string _profileID, int _amount, Action<bool> _onRemovedCurrencyReceived)
        {

            // The id is a random int from 0 up to, but not including, Int32.MaxValue, plus the
            // current DateTime ticks, written as a decimal string. For example, 5 + 1000 gives
            // "1005".
            if (string.IsNullOrEmpty(idempotencyUniqueID))
                idempotencyUniqueID = (Convert.ToInt64(UnityEngine.Random.Range(0, Int32.MaxValue)) + DateTime.Now.Ticks).ToString();

            IRequest<Inventory> getRemoveFromInventoryRequest = null;
            try
            {
                // ToRemove names only the soft currency, converted to UInt32. Convert.ToUInt32
                // throws on a negative price, and that exception is caught below and reported as
                // false.
                ModificationOrder isco = new ModificationOrder()
                {
                    ProfileId = _profileID,
                    IdempotencyId = idempotencyUniqueID,
                    ToRemove = new ItemsCollection()
                        {
                            {"C_SOFT", Convert.ToUInt32(ClanCreationInfo.Default.ClanPrice)}
                        }
                };

                // The request carries the idempotency id, so a resent order with the same id can
                // be told apart by the server from a new charge.
                getRemoveFromInventoryRequest = Registry.InventoryRequestFactory.PrepareModifyInventoryRequest(isco);
            }
            catch (Exception e)
            {
                if (_onRemovedCurrencyReceived != null)
                    _onRemovedCurrencyReceived(false);
            }

            if (getRemoveFromInventoryRequest != null)
            {
                yield return getRemoveFromInventoryRequest.Send();
                if (getRemoveFromInventoryRequest.IsSuccessful)
                {
                    if (_onRemovedCurrencyReceived != null)
                        _onRemovedCurrencyReceived(true);
                }
                else
                {
                    Registry.Log.Log("tdf2017_playlive", Selrolor.Playlive.Logging.LogSeverity.Error, getRemoveFromInventoryRequest.Error.Message);
                    if (_onRemovedCurrencyReceived != null)
                        _onRemovedCurrencyReceived(false);
                }
            }
        }


        #endregion

    }
}
