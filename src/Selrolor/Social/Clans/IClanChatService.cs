/*
 * Clan chat contract: setup with a completion callback, posting a message with a bool callback,
 * fetching messages optionally from cache, and reset.
 */
using System;
using System.Collections.Generic;

namespace Selrolor.Social.Clans
{
    public interface IClanChatService
    {
        void InitChatService(Action _onChatServiceInitialized);

        void SetNewMessage(string _message, Action<bool> _onMessageStored, bool forIAPMade = false);

        void GetData(bool useCache, Action<List<ClanChatMessageData>> callback);
        void Reset();
    }
}
