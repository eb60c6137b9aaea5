/*
 * Shows queued custom messages one after another in a single modal, at most once per app launch
 * and not during the mandatory tutorial. Start loads the per-message display counts from the
 * player profile and the message list from game data. It drops count records for ids no longer in
 * the list, then filters the list by the ServerTime.Now window, display count and country. Each
 * message's confirm callback is ShowNextMessagePopupOrClose itself, so closing one message shows
 * the next. When the list runs out, the display counts of the shown ids each go up by one and are
 * saved back to the profile.
 */
using System;
using System.Collections.Generic;
using TdF.Player;
using UnityEngine;
using static ServerTime;

namespace Selrolor.TdF
{
    public class CustomMessageController : MonoBehaviour
    {
        [SerializeField]
        private CustomMessageModal customMessageModal;

        private List<CustomMessageData> messages;
        /// <summary>
        /// Maps a message id to how many times it has been shown across sessions, as loaded from
        /// and saved to the player profile.
        /// </summary>
        private Dictionary<int, int> idsOfDisplayedMessages;
        /// <summary>
        /// Ids shown in this chain, which are turned into count increments once the chain ends.
        /// </summary>
        private List<int> idsOfMessagesOpenedInCurrentProcess = new List<int>();
        private int messageIndexToShow;
        private bool modalOpened = false;

        /// <summary>
        /// Static, so it survives scene reloads for the whole process. It is set before the
        /// tutorial check, so a launch that skips because of the tutorial also never shows messages
        /// later.
        /// </summary>
        private static bool doneThisGameLaunch = false;

        private void Start()
        {
            if (doneThisGameLaunch)
            {
                return;
            }

            doneThisGameLaunch = true;

            if (TutorialController.IsMandatoryTutorialInProgress())
            {
                return;
            }

            idsOfDisplayedMessages = PlayerProfile.Instance.GetSeenCustomMessages();
            messages = GameDataManager.Instance.CustomMessagesData;

            // This runs on the unfiltered list so that messages that exist but are outside their
            // date window keep their counts. Filtering first would wipe those records.
            idsOfDisplayedMessages = RemoveRecordsOfMessagesNoPresentInSpreadsheet(idsOfDisplayedMessages, messages);
            messages = FilterMessagesValidToShow(messages);

            if ((messages).Count > 0)
            {
                ShowNextMessagePopupOrClose();
            }
        }

        /// <summary>
        /// Ids are collected first and removed afterwards, because removing keys from a Dictionary
        /// while enumerating it throws.
        /// </summary>
        private Dictionary<int, int> RemoveRecordsOfMessagesNoPresentInSpreadsheet(Dictionary<int, int> idsOfDisplayedMessages, List<CustomMessageData> messages)
        {
            List<int> idsToRemove = new List<int>();
            foreach (KeyValuePair<int, int> data in idsOfDisplayedMessages)
            {
                CustomMessageData messageData = (messages).Find(m => m.ID == data.Key);
                if (messageData == null)
                {
                    idsToRemove.Add(data.Key);
                }
            }

            for (int i = 0; i < idsToRemove.Count; i++)
            {
                idsOfDisplayedMessages.Remove(idsToRemove[i]);
            }

            return idsOfDisplayedMessages;
        }

        /// <summary>
        /// The filters remove entries from the list they are given, in place, and return that same
        /// list.
        /// </summary>
        private List<CustomMessageData> FilterMessagesValidToShow(List<CustomMessageData> _messages)
        {
            _messages = FilterOutNotStarted(_messages);
            _messages = FilterOutPastEnd(_messages);
            _messages = FilterOutSeenMessages(_messages, idsOfDisplayedMessages);
            _messages = FilterOutMessagesForCountry(_messages, LocationGetter.GetLocale());

            return _messages;
        }

        private List<CustomMessageData> FilterOutNotStarted(List<CustomMessageData> _messages)
        {
            int count = _messages.Count - 1;
            // Walks backwards so that RemoveAt does not shift entries that are still to be
            // checked.
            for (int i = count; i >= 0; i--)
            {
                if (_messages[i].dateStart > Now)
                {
                    _messages.RemoveAt(i);
                }
            }

            return _messages;
        }

        private List<CustomMessageData> FilterOutPastEnd(List<CustomMessageData> _messages)
        {
            int count = _messages.Count - 1;
            for (int i = count; i >= 0; i--)
            {
                if (_messages[i].dateEnd < Now)
                {
                    _messages.RemoveAt(i);
                }
            }

            return _messages;
        }

        private List<CustomMessageData> FilterOutMessagesForCountry(List<CustomMessageData> _messages, string currentCountryLocale)
        {
            List<CustomMessageData> messagesToRemove = new List<CustomMessageData>();
            for (int i = 0; i < _messages.Count; i++)
            {
                // A null countryCodes means the message is for every country. Otherwise the
                // current locale string must appear in the list exactly.
                if ((_messages[i].countryCodes != null) && !((_messages[i].countryCodes.Contains(currentCountryLocale))))
                {
                    messagesToRemove.Add(_messages[i]);
                }
            }

            for (int i = 0; i < messagesToRemove.Count; i++)
            {
                (_messages).Remove(messagesToRemove[i]);
            }

            return _messages;
        }

        private List<CustomMessageData> FilterOutSeenMessages(List<CustomMessageData> _messages, Dictionary<int, int> idsOfDisplayedMessages)
        {
            List<CustomMessageData> messagesToRemove = new List<CustomMessageData>();
            for (int i = 0; i < _messages.Count; i++)
            {
                // For example, with countOfDisplays 2, a message seen once stays and one seen
                // twice is removed. A countOfDisplays of 0 or less removes the message even if it
                // was never seen.
                var displayCount = idsOfDisplayedMessages.ContainsKey(_messages[i].ID) ? idsOfDisplayedMessages[_messages[i].ID] : 0;
                if (displayCount >= _messages[i].countOfDisplays)
                {
                    messagesToRemove.Add(_messages[i]);
                }
            }

            for (int i = 0; i < messagesToRemove.Count; i++)
            {
                _messages.Remove(messagesToRemove[i]);
            }

            return _messages;
        }

        private void ShowNextMessagePopupOrClose()
        {
            // This is the same as index < Count. With 3 messages, index 3 ends the chain.
            if (messages.Count >= (messageIndexToShow + 1))
            {
                // The id is recorded when the message is shown, not when it is confirmed.
                idsOfMessagesOpenedInCurrentProcess.Add((messages)[messageIndexToShow].ID);
                // Passing this method as the confirm callback makes each confirm advance the
                // chain.
                SetupModalAndShow((messages)[messageIndexToShow], ShowNextMessagePopupOrClose);
                messageIndexToShow++;
            }
            else
            {
                AddMessagesIdToListOfDisplayed(idsOfMessagesOpenedInCurrentProcess);
                // The flag is reset so that a later chain would open the modal through
                // ScreenManager again.
                modalOpened = false;
                customMessageModal.onConfirm();
            }
        }

        private void SetupModalAndShow(CustomMessageData messageData, Action onMessageClosedCallback)
        {
            customMessageModal.Setup(messageData, onMessageClosedCallback, true);
            // The modal is opened only for the first message. Later messages are set up again into
            // the modal that is already open.
            if (!modalOpened)
            {
                ScreenManager.Instance.OpenInteractiveElement(customMessageModal);
                modalOpened = true;
            }
        }

        private void AddMessagesIdToListOfDisplayed(List<int> ids)
        {
            if (ids != null)
            {
                for (int i = 0; i < ids.Count; i++)
                {
                    if (idsOfDisplayedMessages.ContainsKey(ids[i]))
                    {
                        // Each id shown in this chain adds 1 to its stored count, for example 1
                        // becomes 2, and a new id starts at 1.
                        idsOfDisplayedMessages[ids[i]] += 1;
                    }
                    else
                    {
                        idsOfDisplayedMessages.Add(ids[i], 1);
                    }
                }
            }

            ids.Clear();
            PlayerProfile.Instance.SetCustomMessagesSeen(idsOfDisplayedMessages);
        }
    }
}
