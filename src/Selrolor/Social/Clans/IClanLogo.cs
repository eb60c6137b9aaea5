/*
 * Three logo contracts. The getter loads logos, reports readiness synchronously through
 * AreLogosReady, and returns logos, one sprite by ID, the default logo or the count through
 * callbacks. The notifier takes change notifications and registers or removes Action listeners.
 * The listener interface receives a changed logo.
 */
using System;
using UnityEngine;

namespace Selrolor.Social.Clans
{
    public interface IClanLogoGetter
    {
        void LoadLogos(Action<bool> _onLogosLoaded);

        bool AreLogosReady();

        void GetLogos(Action<ClanLogoInfo[]> _onLogosReceived);

        void GetLogo(int _logoID, Action<Sprite> _onLogoReceived);

        void GetDefaultLogo(Action<ClanLogoInfo> _onDefaultLogoReceived);

        void GetLogoCount(Action<int> _onLogoCountReceived);
    }

    public interface IClanLogoListener
    {
        void OnClanLogoChanged(ClanLogoInfo _logoInfo);
    }

    public interface IClanLogoNotifier
    {
        void NotifyClanLogoChange(ClanLogoInfo _logoInfo);

        void AddListener(Action<ClanLogoInfo> _onClanLogoChanged);

        void RemoveListener(Action<ClanLogoInfo> _onClanLogoChanged);
    }
}
