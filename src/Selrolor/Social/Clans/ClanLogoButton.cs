/*
 * A logo choice button. Init shows the logo sprite and stores the logo with a callback, and a
 * click passes the whole ClanLogoInfo back to that callback.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Selrolor.Social.Clans
{
    public class ClanLogoButton : MonoBehaviour
    {
        [SerializeField]
        private Button button;

        [SerializeField]
        private Image image;

        private ClanLogoInfo logoInfo;

        private Action<ClanLogoInfo> onLogoSelected;

        public void Init(ClanLogoInfo _logoInfo, Action<ClanLogoInfo> _onLogoSelected)
        {
            logoInfo = _logoInfo;
            image.sprite = _logoInfo.Logo;
            onLogoSelected = _onLogoSelected;
        }

        private void OnEnable()
        {
            // Clearing before adding leaves one listener per enable. A click before Init does
            // nothing, since the callback is still null.
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(OnLogoSelected);
        }

        private void OnLogoSelected()
        {
            if (onLogoSelected != null)
            {
                onLogoSelected(logoInfo);
            }
        }
    }
}
