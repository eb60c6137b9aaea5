/*
 * Holds a clan member's ID and display name, assigned in the constructor and read-only outside the
 * class.
 */
using System;
using UnityEngine;

namespace Selrolor.Social.Clans
{
    [Serializable]
    public class ClanMemberData : MonoBehaviour
    {
        public string ID { get; private set; }
        public string MemberName { get; private set; }

        public ClanMemberData(string _id, string _memberName)
        {
            ID = _id;
            MemberName = _memberName;
        }
    }
}
