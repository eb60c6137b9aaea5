/*
 * Contract for sharing club purchase rewards. It decides whether a promotion is shown and sends
 * the info to clubmates. It also refreshes, checks for pending items, takes the next one and
 * confirms its claim, with asynchronous steps finishing through callbacks.
 */
using System;
using System.Collections.Generic;
using Selrolor.Playlive.Entities;

namespace Selrolor.TdF
{
    public interface IClubIAPRewardInfoService
    {
        bool ShouldClubIAPPromotionBeShown(ClanIAPPromotionStaticData staticData);
        void SendInfoToClubmates(List<Profile> members, int promotionId);
        void Refresh(Action callback);
        bool AnyInfoPending();
        ClanIAPData GetNext();
        void ConfirmClaim(ClanIAPData data, Action callback);
        void Clear(bool removeMessages = true);
    }
}
