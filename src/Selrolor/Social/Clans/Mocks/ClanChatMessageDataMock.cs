/*
 * A chat message with public fields that can be edited or deserialized directly, and a Data
 * property that turns those fields into a ClanChatMessageData.
 */
using System;
using UnityEngine;

namespace Selrolor.Social.Clans.Mocks
{
    [Serializable]
    public class ClanChatMessageDataMock
    {
        public string memberID;
        public string member;
        public string message;
        public bool isShort;
        public bool isMine;
        /// <summary>
        /// Stores ticks instead of a DateTime so the time can be serialized, matching
        /// ClanChatMessageData.
        /// </summary>
        public long creationTimeTicks;
        public int number;

        public ClanChatMessageDataMock(string _memberId, 
                                       string _member, 
                                       string _message, 
                                       bool _isShort, 
                                       bool _isMine,
                                       DateTime _creationTime,
                                       int _number)
        {
            memberID = _memberId;
            member = _member;
            message = _message;
            isShort = _isShort;
            isMine = _isMine;
            creationTimeTicks = _creationTime.Ticks;
            number = _number;
        }

        /// <summary>
        /// Builds a new message on every read, with the IAP flag always false. Changes to the
        /// returned object do not flow back into these fields.
        /// </summary>
        public ClanChatMessageData Data => new ClanChatMessageData(
                                                memberID, 
                                                member, 
                                                message, 
                                                isShort, 
                                                isMine, 
                                                new DateTime(creationTimeTicks), 
                                                number, false);
    }
}
