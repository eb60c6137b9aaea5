// Stand-in for Photon Chat (ExitGames.Client.Photon.Chat): an in-process chat service. Connecting always succeeds;
// a message published on a channel reaches every client subscribed to it (the sender too) through its listener's
// OnGetMessages, delivered when that client's Service() runs, as with Photon. Channels keep their history.
using System.Collections.Generic;
using System.Linq;

namespace ExitGames.Client.Photon.Chat
{
    public enum ConnectionProtocol { Udp, Tcp }
    public enum ChatState { Uninitialized, ConnectingToFrontEnd, ConnectedToFrontEnd, Disconnecting, Disconnected }

    public class AuthenticationValues
    {
        public AuthenticationValues() { }
        public AuthenticationValues(string userId) { UserId = userId; }
        public string UserId { get; set; }
    }

    public interface IChatClientListener
    {
        void OnConnected();
        void OnDisconnected();
        void OnChatStateChange(ChatState state);
        void OnGetMessages(string channelName, string[] senders, object[] messages);
        void OnSubscribed(string[] channels, bool[] results);
        void OnUnsubscribed(string[] channels);
    }

    public class ChatChannel
    {
        public ChatChannel(string name) { Name = name; }
        public string Name { get; private set; }
        public readonly List<string> Senders = new List<string>();
        public readonly List<object> Messages = new List<object>();
        public int MessageCount { get { return Messages.Count; } }
    }

    public class ChatClient
    {
        // The in-process service: every channel's history and its subscribers.
        static readonly Dictionary<string, ChatChannel> history = new Dictionary<string, ChatChannel>();
        static readonly Dictionary<string, List<ChatClient>> subscribers = new Dictionary<string, List<ChatClient>>();

        readonly IChatClientListener listener;
        readonly List<System.Action> pending = new List<System.Action>();
        readonly Dictionary<string, ChatChannel> channels = new Dictionary<string, ChatChannel>();

        /// <summary>
        /// The protocol argument is ignored in this stub, because all traffic stays in-process;
        /// Photon would use it to pick the network transport.
        /// </summary>
        public ChatClient(IChatClientListener listener, ConnectionProtocol protocol = ConnectionProtocol.Udp)
        {
            this.listener = listener;
        }

        public ChatState State { get; private set; }
        public string UserId { get; private set; }
        public bool CanChat { get { return State == ChatState.ConnectedToFrontEnd; } }
        public Dictionary<string, ChatChannel> PublicChannels { get { return channels; } }

        /// <summary>
        /// In this stub appId and appVersion are ignored, so any value connects. Photon needs a
        /// valid application id to reach its servers.
        /// </summary>
        public bool Connect(string appId, string appVersion, AuthenticationValues authValues)
        {
            UserId = authValues == null ? null : authValues.UserId;
            SetState(ChatState.ConnectingToFrontEnd);
            SetState(ChatState.ConnectedToFrontEnd);
            pending.Add(listener.OnConnected);
            return true;
        }

        public void Disconnect()
        {
            if (State == ChatState.Disconnected || State == ChatState.Uninitialized) return;
            foreach (List<ChatClient> list in subscribers.Values) list.Remove(this);
            channels.Clear();
            SetState(ChatState.Disconnected);
            pending.Add(listener.OnDisconnected);
        }

        // Delivers what arrived since the last call to the listener; call it every frame.
        public void Service()
        {
            System.Action[] due = pending.ToArray();
            pending.Clear();
            foreach (System.Action a in due) a();
        }

        public bool Subscribe(string[] channelNames) { return Subscribe(channelNames, 0); }

        // Subscribes and, with messagesFromHistory > 0 (or -1 for all), receives that many earlier messages.
        public bool Subscribe(string[] channelNames, int messagesFromHistory)
        {
            if (!CanChat || channelNames == null) return false;
            foreach (string name in channelNames)
            {
                if (!subscribers.TryGetValue(name, out List<ChatClient> list)) subscribers[name] = list = new List<ChatClient>();
                if (!list.Contains(this)) list.Add(this);
                channels[name] = new ChatChannel(name);
            }
            // Every requested channel is reported as subscribed with a true result; this stub has
            // no path that reports a failed subscription.
            pending.Add(() => listener.OnSubscribed(channelNames, channelNames.Select(n => true).ToArray()));
            foreach (string name in channelNames)
            {
                if (!history.TryGetValue(name, out ChatChannel past) || past.MessageCount == 0 || messagesFromHistory == 0) continue;
                int skip = messagesFromHistory < 0 ? 0 : System.Math.Max(0, past.MessageCount - messagesFromHistory);
                Receive(name, past.Senders.Skip(skip).ToArray(), past.Messages.Skip(skip).ToArray());
            }
            return true;
        }

        public bool Unsubscribe(string[] channelNames)
        {
            if (!CanChat || channelNames == null) return false;
            foreach (string name in channelNames)
            {
                if (subscribers.TryGetValue(name, out List<ChatClient> list)) list.Remove(this);
                channels.Remove(name);
            }
            pending.Add(() => listener.OnUnsubscribed(channelNames));
            return true;
        }

        public bool PublishMessage(string channelName, object message)
        {
            if (!CanChat || !channels.ContainsKey(channelName)) return false;
            if (!history.TryGetValue(channelName, out ChatChannel past)) history[channelName] = past = new ChatChannel(channelName);
            past.Senders.Add(UserId);
            past.Messages.Add(message);
            foreach (ChatClient client in subscribers[channelName].ToArray())
                client.Receive(channelName, new[] { UserId }, new[] { message });
            return true;
        }

        public bool TryGetChannel(string channelName, out ChatChannel channel) { return channels.TryGetValue(channelName, out channel); }

        void Receive(string channelName, string[] senders, object[] messages)
        {
            if (channels.TryGetValue(channelName, out ChatChannel channel))
            {
                channel.Senders.AddRange(senders);
                channel.Messages.AddRange(messages);
            }
            pending.Add(() => listener.OnGetMessages(channelName, senders, messages));
        }

        void SetState(ChatState state)
        {
            State = state;
            pending.Add(() => listener.OnChatStateChange(state));
        }
    }
}
