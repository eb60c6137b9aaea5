/*
 * Serves clan logo sprites from an editable list and simulates a remote service: until a full list
 * fetch has finished, each request waits one second in a MovementEffects coroutine before
 * answering. GetLogos, and GetLogo through it, set init after that delay. The default-logo and
 * count requests also wait but leave init false, so they keep waiting until a list fetch has run.
 * NotifyClanLogoChange records the logo's ID and forwards the info to all subscribers.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using MovementEffects;


namespace Selrolor.Social.Clans.Mocks
{
    public class LogoMock : ScriptableObject, IClanLogoGetter, IClanLogoNotifier
    {
        public List<Sprite> logos = new List<Sprite>();
        public int defaultId = 0;
        public int currentId;
        Action<ClanLogoInfo> onLogoChanged = null;
        /// <summary>
        /// Set by the delayed list fetch and never reset. Once true, every getter answers
        /// synchronously.
        /// </summary>
        bool init = false;

        public void NotifyClanLogoChange(ClanLogoInfo _logoInfo)
        {
            currentId = _logoInfo.ID;
            if (onLogoChanged != null)
            {
                onLogoChanged(_logoInfo);
            }
        }

        public void AddListener(Action<ClanLogoInfo> _onClanLogoChanged)
        {
            onLogoChanged += _onClanLogoChanged;
        }

        public void RemoveListener(Action<ClanLogoInfo> _onClanLogoChanged)
        {
            onLogoChanged -= _onClanLogoChanged;
        }

        public void GetLogos(Action<ClanLogoInfo[]> _onLogosReceived)
        {
            if (init)
            {
                // Each logo's ID is its index in logos, so GetLogo(i) and the ClanLogoInfo with ID
                // i refer to the same sprite; for example, three sprites get IDs 0, 1 and 2.
                ClanLogoInfo[] logosInfo = new ClanLogoInfo[logos.Count];
                for (int i = 0; i < logos.Count; i++)
                {
                    logosInfo[i] = new ClanLogoInfo(i, logos[i]);
                }
                _onLogosReceived(logosInfo);
            }
            else
            {
                // Each call made before init starts its own coroutine, so several early callers
                // each wait one second independently.
                Timing.RunCoroutine(GetLogosFromService(_onLogosReceived));
            }
        }

        IEnumerator<float> GetLogosFromService(Action<ClanLogoInfo[]> _onLogosReceived)
        {
            yield return Timing.WaitForSeconds(1);
            init = true;
            // Calls GetLogos again now that init is true, so the answer takes the synchronous
            // path.
            GetLogos(_onLogosReceived);
            yield return 0;
        }

        public void GetLogo(int _logoID, Action<Sprite> _onLogoReceived)
        {
            if (init)
            {
                _onLogoReceived(logos[_logoID]);
            }
            else
            {
                // Goes through GetLogos so that the first request also sets init. An out-of-range
                // ID throws inside the callback once the delay is over.
                GetLogos(_logosInfo =>
                {
                    _onLogoReceived(_logosInfo[_logoID].Logo);
                });
            }
        }

        public void GetDefaultLogo(Action<ClanLogoInfo> _onDefaultLogoReceived)
        {
            if (init)
            {
                // defaultId must be a valid index into logos, or this throws.
                _onDefaultLogoReceived(new ClanLogoInfo(defaultId, logos[defaultId]));
            }
            else
            {
                Timing.RunCoroutine(GetDefaultLogoIDFromService(_onDefaultLogoReceived));
            }
        }

        IEnumerator<float> GetDefaultLogoIDFromService(Action<ClanLogoInfo> _onDefaultLogoReceived)
        {
            yield return Timing.WaitForSeconds(1);
            _onDefaultLogoReceived(new ClanLogoInfo(defaultId, logos[defaultId]));
            yield return 0;
        }

        public void GetLogoCount(Action<int> _onLogoCountReceived)
        {
            if (init)
            {
                _onLogoCountReceived(logos.Count);
            }
            else
            {
                Timing.RunCoroutine(GetLogoCountFromService(_onLogoCountReceived));
            }
        }


        IEnumerator<float> GetLogoCountFromService(Action<int> _onLogoCountReceived)
        {
            yield return Timing.WaitForSeconds(1);
            _onLogoCountReceived(logos.Count);
            yield return 0;
        }

        public void LoadLogos(Action<bool> _onLogosLoaded)
        {
            // Reports success immediately, without loading anything or changing init.
            if (_onLogosLoaded != null)
                _onLogosLoaded(true);
        }

        public bool AreLogosReady()
        {
            return init;
        }
    }
}
