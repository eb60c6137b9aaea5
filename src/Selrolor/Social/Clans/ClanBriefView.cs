/*
 * Shows one clan row from a ClanBriefData: the name, member count and trophy count, plus a logo
 * sprite fetched asynchronously once the logo getter reports that logos are ready. SetData must
 * run before the row is clicked, because it stores the data and the info provider and wires the
 * button. Clicking a clan with at least one member fetches its full info. On success it opens the
 * detail view for that clan ID.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

namespace Selrolor.Social.Clans
{
    public class ClanBriefView : MonoBehaviour
    {
        [SerializeField]
        private Button ClanInfo;
        [SerializeField]
        private Image ClanLogoView;
        [SerializeField]
        private TextMeshProUGUI ClanNameView;
        [SerializeField]
        private TextMeshProUGUI ClanMemberCountView;
        [SerializeField]
        private TextMeshProUGUI ClanTrophyCountView;
        [SerializeField]
        private TextMeshProUGUI ClanMemberCountLabel;

        private IClanInfoGetter clanInfoProvider;

        /// <summary>
        /// Set by SetData and read again inside the async info callback, so a later SetData before
        /// the callback returns changes which clan ID the detail view opens.
        /// </summary>
        private ClanBriefData clanData;

        private void OnClanListElementClick()
        {
            if (clanData != null && clanData.MemberCount > 0 && clanInfoProvider != null)
            {
                // The listener is removed before the request so repeated clicks don't start extra
                // requests. It is added back only on success, so after a null result the row
                // ignores clicks until SetData runs again.
                ClanInfo.onClick.RemoveListener(OnClanListElementClick);
                clanInfoProvider.GetClanInfo(clanData.ClanID, (ClanInfo  _clanInfo) =>
                {
                    if (_clanInfo == null)
                    {
                        Debug.LogError("Clan info couldn't be retrieved!");
                        return;
                    }

                    ClanSystem.LoadClanView(ClanView.Detail, true, clanData.ClanID);
                    ClanInfo.onClick.RemoveAllListeners();
                    ClanInfo.onClick.AddListener(OnClanListElementClick);
                });
            }
        }

        private void OnDisable()
        {
            ClanInfo.onClick.RemoveListener(OnClanListElementClick);
        }

        public void SetData(ClanBriefData _data, IClanLogoGetter logoGetter, IClanInfoGetter _clanInfoProvider)
        {
            // Without a logo getter the row is left untouched: no data, text or click listener is
            // set.
            if (logoGetter == null)
            {
                Debug.LogError("There is no data to write on the element of the scroll!... Did you defined ZENJECT precompilation define symbol in order to get the logoGetter injected?");
                return;
            }

            clanInfoProvider = _clanInfoProvider;
            clanData = _data;

            // When logos aren't ready, no logo is requested and the Image keeps whatever sprite it
            // already had.
            if (logoGetter.AreLogosReady())
            {
                logoGetter.GetLogo(clanData.LogoId, (Sprite _logoSprite) =>
                {
                    if (_logoSprite == null)
                    {
                        Debug.LogError("The sprite logo couldn't be loaded!");
                        return;
                    }
                    
                    if (ClanLogoView != null)
                    {
                        ClanLogoView.sprite = _logoSprite;
                    }
                });
            }
            
            ClanNameView.text = clanData.ClanName;
            ClanMemberCountView.text = clanData.MemberCount.ToString();
            ClanTrophyCountView.text =clanData.TrophyCount.ToString();

            // Clearing first keeps exactly one click listener even when a pooled row gets SetData
            // many times.
            ClanInfo.onClick.RemoveAllListeners();
            ClanInfo.onClick.AddListener(OnClanListElementClick);
        }
    }
}
