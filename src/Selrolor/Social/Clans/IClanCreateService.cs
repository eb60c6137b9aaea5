/*
 * Requests creation of a clan; the outcome arrives through a string callback.
 */
using System;

namespace Selrolor.Social.Clans
{
    public interface IClanCreateService
    {
        void TryToCreateAClan(ClanBasicInfo _clanInfo, Action<string> _onCreationRequestCallback);
    }
}
