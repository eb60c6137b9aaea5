/*
 * Simulates a clan chat backend as a Unity asset: member and message lists are built through
 * inspector context menus and served back after a one-second delay using MEC coroutines.
 * InitChatService marks the service ready, GetSomeElements and GetElementCount read pages and
 * counts from chatMessages, and SetNewMessage or the random-message trigger append to it and push
 * the new entry to the single messages listener. Disconnection clears the ready flag and calls the
 * single disconnect listener. Members must be generated before messages, because message
 * generation picks its senders from members.
 */
using System;
using System.Collections.Generic;
using MovementEffects;
using Selrolor.UI;
using UnityEngine;

namespace Selrolor.Social.Clans.Mocks {
    public class ClanChatServiceProviderMock : ScriptableObject, IClanChatService
    {
        /// <summary>
        /// Supplies the ID and name for member 0 and for every message sent through SetNewMessage.
        /// </summary>
        public CurrentPlayerInfoGetterMock currentPlayerInfo;
        /// <summary>
        /// Single slot: AddMessagesReceivedListener overwrites it and RemoveListeners clears it.
        /// </summary>
        public Action<List<ClanChatMessageData>> onMessagesReady;
        public Action onDisconnect;
        public bool isReady;

        [Header("Values to generate random chat messages")]
        public int chatMemberCount = 20;
        /// <summary>
        /// Number of messages GenerateRandomChatMessages produces; the random-message trigger
        /// resets it to the list size.
        /// </summary>
        public int chatMessagesCount = 500;

        public List<ClanMemberDataMock> members = new List<ClanMemberDataMock>();
        public List<ClanChatMessageDataMock> chatMessages = new List<ClanChatMessageDataMock>();

        [ContextMenu("Generate Random chat members")]
        private void GenerateRandomChatMembers()
        {
            // Messages are cleared together with members, so messages have to be generated again
            // afterwards.
            chatMessages.Clear();
            members.Clear();
            string id = String.Empty;
            // The current player is always member 0, so generated messages can come from them.
            members.Add(new ClanMemberDataMock(currentPlayerInfo.GetID(), currentPlayerInfo.GetName()));
            for (int i = 0; i < chatMemberCount; i++) {
                string memberName = RandomStrings.RandomText(UnityEngine.Random.Range(6, 12));
                // IDs accumulate: each member's id is the previous one with another random number
                // 0–99 appended, e.g. "42" then "4217", so each id is longer than every earlier
                // one.
                id += UnityEngine.Random.Range(0, 100);
                // Only the accumulated value is compared with the current player's ID; on a match
                // one more number is appended.
                if (id == currentPlayerInfo.GetID())
                {
                    id += UnityEngine.Random.Range(0, 100);
                }
                members.Add(new ClanMemberDataMock(id, memberName));
            }
        }

        [ContextMenu("Generate Random chat messages")]
        private void GenerateRandomChatMessages()
        {
            chatMessages.Clear();
            DateTime currentTime = DateTime.Now;
            for (int i = 0; i < chatMessagesCount; i++)
            {
                // Integer Random.Range excludes its upper bound, so any member can be picked; with
                // an empty member list this indexes members[0] and throws.
                ClanMemberDataMock randomMember = members[UnityEngine.Random.Range(0, members.Count)];
                string messageText = RandomStrings.RandomText(UnityEngine.Random.Range(6, 115));
                // Texts under 64 characters count as single-line: 63 characters gives true, 64
                // gives false.
                bool isSingleLine = messageText.Length < 64;
                // Moves the clock back 0–119 minutes per message, so messages generated earlier
                // carry newer times.
                currentTime = currentTime.AddMinutes(-UnityEngine.Random.Range(0, 120));
                // Each message is inserted at the front, which reverses the order, so this index
                // equals the final position: with 500 messages the first one generated gets 499
                // and ends up last, and the list runs from oldest to newest.
                int index = chatMessagesCount - 1 - i;
                // About one message in ten gets an empty sender ID and name.
                if (UnityEngine.Random.value < 0.1f)
                {
                    chatMessages.Insert(0, new ClanChatMessageDataMock(string.Empty, string.Empty, messageText, isSingleLine, false, currentTime, index));
                }
                else
                {
                    chatMessages.Insert(0, new ClanChatMessageDataMock(randomMember.id, randomMember.memberName, messageText, isSingleLine, string.IsNullOrEmpty(randomMember.id), currentTime, index));
                }
            }
        }

        public void GetSomeElements(int clanChatMessageCount, int clanChatMessageFirst, OnReceivedListCallback listResultCallback)
        {
            Timing.RunCoroutine(_RetrieveSomeClanBriefs(clanChatMessageCount, clanChatMessageFirst, listResultCallback));
        }

        private IEnumerator<float> _RetrieveSomeClanBriefs(int clanChatMessageCount, int clanChatMessageFirst, OnReceivedListCallback resultCallback)
        {
            // The reply comes only after a one-second wait, and the slice is taken after it, so
            // messages added meanwhile are included.
            yield return Timing.WaitForSeconds(1);
            var chatMessagesToReturn = new List<IGetNumber>();
            // Returns the half-open range [first, first + count) clipped to the end of the list:
            // first 490 and count 20 over 500 messages yields indices 490–499, ten items. A first
            // at or past the end yields an empty list, while a negative first makes the indexer
            // throw.
            for (int i = clanChatMessageFirst; i < chatMessages.Count && i < clanChatMessageFirst + clanChatMessageCount; i++) {
                chatMessagesToReturn.Add(chatMessages [i].Data);
            }
            resultCallback(chatMessagesToReturn);
            
            yield return 0.0f;
        }

        public void SetNewMessage(string message, Action<bool> _onMessageStored, bool isIAP)
        {
            Timing.RunCoroutine(_SetNewMessage(message, _onMessageStored));
        }

        public void GetData(bool useCache, Action<List<ClanChatMessageData>> callback)
        {
            throw new NotImplementedException();
        }

        public void Reset()
        {
            throw new NotImplementedException();
        }

        private IEnumerator<float> _SetNewMessage(string message, Action<bool> _onMessageStored)
        {
            yield return Timing.WaitForSeconds(1);
            // Index equals the current count, so it matches the position the message takes when
            // appended; the sender is the current player.
            var messageMock = new ClanChatMessageDataMock(currentPlayerInfo.GetID(), currentPlayerInfo.GetName(), message, message.Length < 64, true, DateTime.Now, chatMessages.Count);
            chatMessages.Add(messageMock);
            // Storage is reported as successful before the listener receives the message.
            _onMessageStored(true);
            if (onMessagesReady != null)
            {
                onMessagesReady(new List<ClanChatMessageData>() { messageMock.Data });
            }
            yield return 0.0f;
        }

        public void GetElementCount(Action<int> _onElementCountReceived)
        {
            Timing.RunCoroutine(GetCurrentElementCount(_onElementCountReceived));
        }

        private IEnumerator<float> GetCurrentElementCount(Action<int> _onElementCountReceived)
        {
            // The count is read after the wait, so it includes messages added during that second.
            yield return Timing.WaitForSeconds(1);
            if(_onElementCountReceived != null)
            {
                _onElementCountReceived(chatMessages.Count);
            }
        }
        #region IClanChatService implementation

		public void AddOnDisconnectedListener (Action _onDisconnect)
		{
			// Replaces any earlier listener instead of adding to it.
			this.onDisconnect = _onDisconnect;
		}

		public void InitChatService (Action _onChatServiceInitialized)
		{
			Timing.RunCoroutine(InitCurrentChatService(_onChatServiceInitialized));
		}
		private IEnumerator<float> InitCurrentChatService(Action _onChatServiceInitialized)
		{
			yield return Timing.WaitForSeconds(1);
			// Set only after the delay, so IsChatServiceReady stays false for that second.
			isReady = true;
			if (_onChatServiceInitialized != null) 
			{
				_onChatServiceInitialized ();
			}
		}

		public bool IsChatServiceReady ()
		{
			return isReady;
		}

		public void AddMessagesReceivedListener (Action<List<ClanChatMessageData>> _onMessagesReady)
		{
			this.onMessagesReady = _onMessagesReady;
		}

		public void RemoveListeners ()
		{
			this.onMessagesReady = null;
			this.onDisconnect = null;
		}

		[ContextMenu ("Trigger service disconnection")]
		private void TriggerServiceDisconnection()
		{
			isReady = false;
			if (onDisconnect != null) {
				onDisconnect ();
			}
		}
        [ContextMenu("Trigger new random message received")]
        private void TriggerNewRandomMessageReceived()
        {
            // Uses the same rules as GenerateRandomChatMessages but appends at the end with the
            // next index; it needs a non-empty member list.
            ClanMemberDataMock randomMember = members[UnityEngine.Random.Range(0, members.Count)];

            DateTime currentTime = DateTime.Now;
            string messageText = RandomStrings.RandomText(UnityEngine.Random.Range(6, 115));
            bool isSingleLine = messageText.Length < 64;
            currentTime = currentTime.AddMinutes(-UnityEngine.Random.Range(0, 120));
            int index = chatMessages.Count;
            ClanChatMessageDataMock message = null;
            if (UnityEngine.Random.value < 0.1f)
            {
                message = new ClanChatMessageDataMock(string.Empty, string.Empty, messageText, isSingleLine, false, currentTime, index);
            }
            else
            {
                message = new ClanChatMessageDataMock(randomMember.id, randomMember.memberName, messageText, isSingleLine, string.IsNullOrEmpty(randomMember.id), currentTime, index);
            }
            chatMessages.Add(message);
            // Keeps the configured count in step, so a later regeneration produces as many
            // messages as the list now holds.
            chatMessagesCount = chatMessages.Count;
            if (onMessagesReady != null) {
                onMessagesReady(new List<ClanChatMessageData>() { message.Data });
            }
        }

		#endregion

        public void Disconnect()
        {
            // Unlike TriggerServiceDisconnection, the listener runs before isReady is cleared, so
            // it still sees the service as ready.
            if (onDisconnect != null)
            {
                onDisconnect();
            }
            isReady = false;
        }

        public void CloseChatService()
        {
            throw new NotImplementedException();
        }

        public void UnSubscribe()
        {
        }

        public void GetSomeElements(int _count, int offset, int _first, OnReceivedListCallback _listResultCallback)
        {
            throw new NotImplementedException();
        }
    }
}
