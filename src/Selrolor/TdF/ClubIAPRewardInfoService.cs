/*
 * Coordinates club IAP promotion messages between clubmates. ShouldClubIAPPromotionBeShown limits
 * how often the promotion appears, using per-instance counters. SendInfoToClubmates posts one
 * message per other member. Refresh downloads incoming messages of that type and converts them
 * into a queue of ClanIAPData. GetNext peeks at its head, and ConfirmClaim removes an item locally
 * and then deletes its server message. All network work runs in coroutines started through
 * Coroutiner. Each one reports to its optional callback on both success and failure, so callers
 * always get control back.
 */
using Selrolor.Playlive.Entities;
using Selrolor.Playlive.Services;
using Selrolor.Playlive;
using Selrolor.Social.Clans;
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using TdF.Player;
using UnityEngine;
using Selrolor.CrossPromo.CrossPromoInternal;

namespace Selrolor.TdF
{
    public class ClubIAPRewardInfoService : IClubIAPRewardInfoService
    {
        /// <summary>
        /// Used for the Expires time of each sent message, which is seven days after the server
        /// time at sending.
        /// </summary>
        public const int CLUB_IAP_MESSAGE_EXPIRATION_TIME_IN_DAYS = 7;
        
        List<Playlive.Entities.Message> messages = new List<Playlive.Entities.Message>();
        List<ClanIAPData> clanIAPDataFromMessages = new List<ClanIAPData>();

        bool clubPromotionShownOnLaunch = false;
        /// <summary>
        /// Starts far in the past, so the time-gap check passes on the first interval-based call.
        /// </summary>
        DateTime lastAppearTime = new DateTime(2000, 1, 1);
        int appearCount = 0;

        public bool ShouldClubIAPPromotionBeShown(ClanIAPPromotionStaticData staticData)
        {
            // Example with AppearOnEntry true, 3 per session and 10 minutes: the first call shows
            // (count 1), a call 5 minutes later does not, and one at 12 minutes shows (count 2).
            // The launch appearance counts toward the limit.
            bool result = false;
            result = result || (staticData.AppearOnEntry == true && clubPromotionShownOnLaunch == false); //on game launch
            result = result || (appearCount < staticData.AppearCountPerSession 
                && lastAppearTime < (ServerTime.Now - new TimeSpan(0, staticData.AppearOnceEachXMinutes, 0))  //appear on each open
            );

            if(result)
            {
                // Any appearance, whichever rule allowed it, counts as the launch appearance, so
                // the entry rule can fire at most once per instance.
                clubPromotionShownOnLaunch = true;
                lastAppearTime = ServerTime.Now;
                ++appearCount;
                return true;
            }
            return false;
        }
        
        public void SendInfoToClubmates(List<Playlive.Entities.Profile> members, int promotionId)
        {
            if (members != null)
            {
                // One payload object is built and shared by every message. It carries the
                // promotion, the send time, the sender profile and the sender's clan.
                ClanIAPData data = new ClanIAPData(promotionId, ServerTime.Now, PlayerProfile.Instance.GetProfile().Id, ClanSystem.myClansID);
                for (int i = 0; i < members.Count; i++)
                {
                    var member = members[i];
                    // The sender is skipped, so a club of 5 including the player sends 4 messages.
                    // Each message is its own coroutine, with no callback and no ordering between
                    // them.
                    bool isMe = member.Id.Equals(PlayerProfile.Instance.GetProfile().Id);
                    if (member != null && !isMe)
                    {
                        Coroutiner.StartCoroutine(SendMessage(member, data, null));
                    }
                }
            }
        }

        public void Refresh(Action callback)
        {
            Coroutiner.StartCoroutine(FetchClubIAPMessages(callback));
        }

        public bool AnyInfoPending()
        {
            return clanIAPDataFromMessages != null && clanIAPDataFromMessages.Count > 0;
        }
        
        public ClanIAPData GetNext()
        {
            if(clanIAPDataFromMessages != null && clanIAPDataFromMessages.Count > 0)
            {
                return clanIAPDataFromMessages[0];
            }
            return null;
        }

        public void ConfirmClaim(ClanIAPData data, Action callback)
        {
            // The item leaves the local queue before the delete request finishes, so GetNext moves
            // on right away even if the server delete fails.
            if (clanIAPDataFromMessages != null && clanIAPDataFromMessages.Contains(data))
            {
                clanIAPDataFromMessages.Remove(data);
                Coroutiner.StartCoroutine(RemoveMessage(data.MessageId, callback));
            }
            else
            {
                // Unknown or already-claimed data still gets its callback, so a repeated claim
                // does not stall the caller.
                if (callback != null)
                    callback();
            }
        }

        public void Clear(bool removeMessages = true)
        {
            if(removeMessages)
            {
                // The delete coroutines receive their message IDs now, before the lists are
                // cleared below. With removeMessages false, only local state is dropped.
                for (int i = 0; i < clanIAPDataFromMessages.Count; i++)
                {
                    Coroutiner.StartCoroutine(RemoveMessage(clanIAPDataFromMessages[i].MessageId, null));
                }
            }

            messages.Clear();
            clanIAPDataFromMessages.Clear();
        }
    
        IEnumerator SendMessage(Playlive.Entities.Profile receiver, ClanIAPData data, Action callback)
        {
            Dictionary<string, object> prop = new Dictionary<string, object>();
            prop.Add("me_type", "club_iap");
            var message = new MessageCreation();
            message.SenderProfileId = PlayerProfile.Instance.GetProfile().Id;
            message.Destination = receiver.Id;
            message.Body = data.GetJson();
            message.DeliveryMode = Playlive.Entities.MessageDeliveryModes.Message;
            message.Properties = prop;
            message.Expires = ServerTime.Now + new System.TimeSpan(CLUB_IAP_MESSAGE_EXPIRATION_TIME_IN_DAYS, 0, 0, 0);

            IRequest<Playlive.Entities.Message> request = null;
            // A failure while preparing the request is logged and handled. The request then stays
            // null, so nothing is sent and the callback has already run.
            try {
                request = Playlive.Services.Registry.MessageRequestFactory.PrepareSendMessageRequest(message);
            } catch(Exception e) {
                Debug.LogError("ClubIAPRewardInfoService::SendMessage - error: " + (request != null && request.Error != null ? request.Error.ToString() : "NULL"));
                PlayliveManager.Instance.HandleErrors(e);

                if (callback != null)
                    callback();
            }

            if (request != null)
            {
                yield return request.Send();

                if (request.IsSuccessful)
                {
                    if (callback != null)
                        callback();
                }
                else {
                    Debug.LogError("ClubIAPRewardInfoService::SendMessage - error: " + (request.Error != null ? request.Error.ToString() : "NULL"));
                    if (callback != null)
                        callback();
                }
            }
        }

        IEnumerator FetchClubIAPMessages(Action callback)
        {
            var criteria = new Playlive.Criteria();
            criteria.SetFieldFilter(MessageFields.Destination, PlayerProfile.Instance.GetProfile().Id);
            // Only messages tagged with the same "me_type" property that SendMessage sets are
            // fetched.
            criteria.SetPropertyFilter("me_type", "club_iap");
            criteria.OrderBy = new Playlive.OrderBy(MessageFields.Created, SortOrders.Descending);
            // Newest first, capped at 100, so GetNext returns the most recent of the fetched
            // messages.
            criteria.Limit = 100;

            var request = Playlive.Services.Registry.MessageRequestFactory.PrepareGetIncomingMessagesRequest(criteria);
            yield return request.Send();

            if (request.IsSuccessful)
            {
                if(request.Result != null && request.Result.Count > 0)
                {
                    // The lists are replaced and not merged, so items claimed locally but still on
                    // the server come back after a refresh.
                    messages = request.Result.ToList();
                    clanIAPDataFromMessages = new List<ClanIAPData>();
                    if (messages != null)
                    {
                        for (int i = 0; i < messages.Count; i++)
                        {
                            clanIAPDataFromMessages.Add(new ClanIAPData(messages[i]));
                        }
                    }
                }
                else{
                    // An empty result also resets both lists, so stale data from an earlier fetch
                    // does not linger.
                    messages = new List<Playlive.Entities.Message>();
                    clanIAPDataFromMessages = new List<ClanIAPData>();
                }
                
                if (callback != null)
                    callback();
            }
            else {
                Debug.LogError("ClubIAPRewardInfoService::FetchClubIAPMessages - NOT SUCCESSFUL, error: " + (request.Error != null ? request.Error.ToString() : "NULL"));
                // A failed fetch empties the queue rather than keeping older data, and the
                // callback still runs.
                messages = new List<Playlive.Entities.Message>();
                clanIAPDataFromMessages = new List<ClanIAPData>();
                if (callback != null)
                    callback();
            }
        }

        /// <summary>
        /// As in SendMessage, the callback runs exactly once on every path: preparation failure,
        /// successful delete or failed delete.
        /// </summary>
        IEnumerator RemoveMessage(string id, Action callback)
        {
            IRequest<bool?> request = null;
            try {
                request = Playlive.Services.Registry.MessageRequestFactory.PrepareDeleteMessageRequest(id);
            }catch(Exception e) {
                PlayliveManager.Instance.HandleErrors(e);
                if (callback != null)
                    callback();
            }

            if (request != null) {
                yield return request.Send();

                if (request.IsSuccessful) {
                    if (callback != null)
                        callback();
                }
                else {
                    Debug.LogError("ClubIAPRewardInfoService::RemoveMessage - error: " + (request.Error != null ? request.Error.ToString() : "NULL"));
                    if (callback != null)
                        callback();
                }
            }
        }
    }
}
