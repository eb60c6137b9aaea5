/*
 * Profile panel for one clan member, filled by a chain of callbacks started on enable. The panel
 * first requests the clan for ClanSystem.CurrentClanID, then makes sure logos are loaded, then
 * sets the logo and clan name. It finishes by requesting the member for ClanSystem.CurrentMemberID
 * to fill the name and trophies. Both ids must be set in ClanSystem before the object is enabled,
 * for example through LoadMemberAndClanView.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Selrolor.Social.Clans
{
    public class ClanMemberProfileController : MonoBehaviour
    {
        [SerializeField] private Image clanLogo;
        [SerializeField] private TextMeshProUGUI memberName;
        [SerializeField] private TextMeshProUGUI clanName;
        [SerializeField] private TextMeshProUGUI trophyCount;

        private ClanInfo clanInfo;

        [Inject] private IClanInfoGetter ClanInfoGetter { get; set; }

        [Inject] private IClanLogoGetter ClanLogoGetter { get; set; }

        [Inject] private IClanMemberInfoGetter OtherPlayerInfoGetter { get; set; }

        private void OnEnable()
        {
            ClanInfoGetter.GetClanInfo(ClanSystem.CurrentClanID, OnClanInfoReceived);
        }

        private void OnClanInfoReceived(ClanInfo _clanInfo)
        {
            if (_clanInfo == null)
            {
                Debug.LogError("Clan info couldn't be retrieved!");
                return;
            }

            // Stored before the logo step, because OnLogosReady reads LogoID from this field and
            // not from a parameter.
            clanInfo = _clanInfo;

            if (ClanLogoGetter.AreLogosReady())
            {
                OnLogosReady(true);
            }
            else
            {
                ClanLogoGetter.LoadLogos(OnLogosReady);
            }
        }

        private void OnLogosReady(bool _isSuccessful)
        {
            // A failure returns before the clan name and member info are written, so those texts
            // keep their old values.
            if (!_isSuccessful)
            {
                Debug.LogError("The logos couldn't be loaded from the server!!");
                return;
            }

            ClanLogoGetter.GetLogo(clanInfo.Info.LogoID, _logoSprite =>
            {
                if (_logoSprite == null)
                {
                    Debug.LogError("The sprite logo couldn't be loaded!");
                    return;
                }

                clanLogo.sprite = _logoSprite;
            });

            // Set right after the logo request without waiting for its callback, so the name can
            // appear before the sprite.
            clanName.text = clanInfo.Info.ClanName;

            // The member id comes from ClanSystem, separately from the clan id used above.
            OtherPlayerInfoGetter.GetMemberInfo(ClanSystem.CurrentMemberID, (ClanMemberInfo _otherPlayerInfo) =>
            {
                if (_otherPlayerInfo == null)
                {
                    Debug.LogError("The clan member info couldn't be loaded!");
                    return;
                }

                memberName.text = _otherPlayerInfo.MemberName;
                trophyCount.text = _otherPlayerInfo.TrophyCount.ToString();
            });
        }
    }
}
