using System;
using System.Collections.Generic;
using ExitGames.Client.Photon.Chat;
using Selrolor.Playlive.Entities;
using UnityEngine;
using Zenject;

namespace Selrolor.Social.Clans
{
    /// <summary>
    /// Clan chat: messages are stored as Playlive messages to the clan (the history), and a Photon
    /// chat channel named after the clan tells the members online that a new one arrived, so they
    /// read the history again and the list given to GetData is refreshed.
    /// </summary>
    public class ClanChatPlayliveAndPhoton : MonoBehaviour, IClanChatService, IChatClientListener
    {
        private const int SHORT_MESSAGE_LENGTH = 64;
        private const string NAME_PROPERTY = "message_name";
        private const string IAP_PROPERTY = "iap";

        [SerializeField] private string photonAppId = string.Empty;
        [SerializeField] private string photonAppVersion = "1.0";

        [Inject] private ICurrentPlayerInfoGetterAndSetter PlayerInfo { get; set; }

        private ChatClient chatClient;
        private string channelName;
        private string playerID;
        private Action onInitialized;
        private List<ClanChatMessageData> cachedMessages;
        private Action<List<ClanChatMessageData>> dataCallback;

        public bool IsReady
        {
            get { return chatClient != null && chatClient.CanChat && channelName != null && chatClient.PublicChannels.ContainsKey(channelName); }
        }

        private void Update()
        {
            if (chatClient != null)
            {
                chatClient.Service();
            }
        }

        private void OnDestroy()
        {
            Reset();
        }

        /// <summary>
        /// Connects to the chat and joins the channel of the player's clan; the callback runs once
        /// the channel is joined.
        /// </summary>
        public void InitChatService(Action _onChatServiceInitialized)
        {
            onInitialized = _onChatServiceInitialized;
            if (PlayerInfo.IsPlayerProfileReady())
            {
                Connect();
            }
            else
            {
                PlayerInfo.LoadPlayerProfile(Connect);
            }
        }

        private void Connect()
        {
            PlayerInfo.GetCurrentPlayerProfileID((_id, _isSuccessful) =>
            {
                if (!_isSuccessful || string.IsNullOrEmpty(ClanSystem.myClansID))
                {
                    Debug.LogError("ClanChatPlayliveAndPhoton: no player or no clan to chat in!");
                    return;
                }
                if (chatClient != null && playerID == _id && channelName == ClanSystem.myClansID && IsReady)
                {
                    OnChannelReady();
                    return;
                }
                Reset();
                playerID = _id;
                channelName = ClanSystem.myClansID;
                chatClient = new ChatClient(this);
                chatClient.Connect(photonAppId, photonAppVersion, new AuthenticationValues(playerID));
            });
        }

        /// <summary>
        /// Stores the message in the clan's history, then tells the members online.
        /// </summary>
        public void SetNewMessage(string _message, Action<bool> _onMessageStored, bool forIAPMade = false)
        {
            if (string.IsNullOrEmpty(playerID) || string.IsNullOrEmpty(channelName))
            {
                if (_onMessageStored != null) _onMessageStored(false);
                return;
            }
            string playerName = global::TdF.Player.PlayerProfile.Instance.UniqueTeamName;
            PlayliveCoroutineHandler.Instance.StartCoroutine(PlayliveCoroutineHandler.Instance.SetClanMessage(channelName, playerID, playerName, _message, forIAPMade, (_isSuccessful) =>
            {
                if (_isSuccessful && IsReady)
                {
                    chatClient.PublishMessage(channelName, _message);
                }
                if (_onMessageStored != null) _onMessageStored(_isSuccessful);
            }));
        }

        /// <summary>
        /// The clan's messages, oldest first. With useCache the last list read is given again when
        /// there is one. The callback is kept and called again whenever a member posts.
        /// </summary>
        public void GetData(bool useCache, Action<List<ClanChatMessageData>> callback)
        {
            dataCallback = callback;
            if (useCache && cachedMessages != null)
            {
                if (callback != null) callback(cachedMessages);
                return;
            }
            ReadHistory();
        }

        public void Reset()
        {
            if (chatClient != null)
            {
                chatClient.Disconnect();
                chatClient.Service();
            }
            chatClient = null;
            channelName = null;
            cachedMessages = null;
            dataCallback = null;
        }

        private void ReadHistory()
        {
            if (string.IsNullOrEmpty(channelName))
            {
                return;
            }
            PlayliveCoroutineHandler.Instance.StartCoroutine(PlayliveCoroutineHandler.Instance.GetClanChatHistory(channelName, 0, (_messages, _isSuccessful) =>
            {
                if (!_isSuccessful || _messages == null)
                {
                    return;
                }
                // The history comes newest first; the list shows the newest at the bottom.
                List<ClanChatMessageData> messages = new List<ClanChatMessageData>();
                for (int i = _messages.Count - 1; i >= 0; i--)
                {
                    messages.Add(ToMessageData(_messages[i], messages.Count));
                }
                cachedMessages = messages;
                if (dataCallback != null) dataCallback(messages);
            }));
        }

        private ClanChatMessageData ToMessageData(Message message, int number)
        {
            object name;
            message.Properties.TryGetValue(NAME_PROPERTY, out name);
            string body = message.Body ?? string.Empty;
            return new ClanChatMessageData(message.SenderProfileId, name != null ? name.ToString() : string.Empty, body,
                body.Length < SHORT_MESSAGE_LENGTH, message.SenderProfileId == playerID, message.Created, number, message.Properties.ContainsKey(IAP_PROPERTY));
        }

        private void OnChannelReady()
        {
            Action callback = onInitialized;
            onInitialized = null;
            if (callback != null) callback();
        }

        #region IChatClientListener

        public void OnConnected()
        {
            chatClient.Subscribe(new[] { channelName });
        }

        public void OnDisconnected()
        {
        }

        public void OnChatStateChange(ChatState state)
        {
        }

        public void OnGetMessages(string _channelName, string[] senders, object[] messages)
        {
            // Own posts are already in the list the poster read after storing them.
            if (_channelName != channelName || Array.TrueForAll(senders, s => s == playerID))
            {
                return;
            }
            ReadHistory();
        }

        public void OnSubscribed(string[] channels, bool[] results)
        {
            if (Array.IndexOf(channels, channelName) >= 0)
            {
                OnChannelReady();
            }
        }

        public void OnUnsubscribed(string[] channels)
        {
        }

        #endregion
    }
}
