/*
 * Holds one clan chat message: sender ID and name, text, short, mine and IAP flags, a sequence
 * number and the creation time. Private SerializeField fields let Unity serialize the data, while
 * code reads it through properties, and only the mine flag and the number can change after
 * construction. The time is stored as ticks because Unity does not serialize DateTime, and it is
 * rebuilt on each read.
 */
using System;
using UnityEngine;
using Selrolor.UI;

namespace Selrolor.Social.Clans
{
    [Serializable]
    public class ClanChatMessageData : IGetNumber
    {
        [SerializeField] private string memberID;
        [SerializeField] private string member;
        [SerializeField] private string message;
        [SerializeField] private bool isShort;
        [SerializeField] private bool isMine;
        [SerializeField] private int number;
        [SerializeField] private bool isIAP;
        [SerializeField] private long creationTimeInTicks;

        public ClanChatMessageData(string _memberId,
                                   string _member,
                                   string _message,
                                   bool _isShort,
                                   bool _isMine,
                                   DateTime _creationTime,
                                   int _number,
                                   bool _isIAP)
        {
            memberID = _memberId;
            member = _member;
            message = _message;
            isShort = _isShort;
            isMine = _isMine;
            creationTimeInTicks = _creationTime.Ticks;
            number = _number;
            isIAP = _isIAP;
        }

        /// <summary>
        /// For messages whose number and ownership are not known yet: isMine starts false and
        /// number starts at -1 until SetMine and SetNumber set them.
        /// </summary>
        public ClanChatMessageData(string _memberId,
                                   string _member,
                                   string _message,
                                   bool _isShort,
                                   DateTime _creationTime,
                                   bool _isIAP)
        {
            memberID = _memberId;
            member = _member;
            message = _message;
            isShort = _isShort;
            creationTimeInTicks = _creationTime.Ticks;

            isMine = false;
            number = -1;
            isIAP = _isIAP;
        }

        public string MemberID => memberID;

        public string Member => member;

        public string Message => message;

        public bool IsShort => isShort;

        public bool IsMine => isMine;

        public bool IsIAP => isIAP;

        /// <summary>
        /// Only ticks are stored, so the DateTimeKind is lost, and every read returns a new value
        /// of kind Unspecified.
        /// </summary>
        public DateTime CreationTime => new DateTime(creationTimeInTicks);

        public int Number => number;
       
        public void SetMine(bool _isMine)
        {
            isMine = _isMine;
        }

        public void SetNumber(int _number)
        {
            number = _number;
        }

        /// <summary>
        /// Satisfies IGetNumber by returning the same value as Number.
        /// </summary>
        public int GetNumber()
        {
            return Number;
        }
    }
}
