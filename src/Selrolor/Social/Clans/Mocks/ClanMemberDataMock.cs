/*
 * Public-field form of a clan member ID and name; Data builds a new ClanMemberData from them on
 * each read.
 */
using System;
using UnityEngine;

namespace Selrolor.Social.Clans.Mocks
{
    [Serializable]
    public class ClanMemberDataMock
    {
        public string id;
        public string memberName;

        public ClanMemberDataMock(string _id, string _memberName)
        {
            id = _id;
            memberName = _memberName;
        }

        public ClanMemberData Data => new ClanMemberData(id, memberName);
    }
}
