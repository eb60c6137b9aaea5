/*
 * Shows the contributors panel for a clan event with the event name, the clan name, a localized
 * heading, the contributor list and the clan logo in two images. Setup stores the clan info that
 * OnLogosReady reads later, so Setup must run first. The logo is requested at once when the
 * injected getter reports logos ready; otherwise OnLogosReady waits for the LoadLogos callback.
 * Closing passes control back to the controller.
 */
namespace Selrolor.TdF{

using Selrolor;
using Selrolor.Playlive.Entities;
using Selrolor.Social.Clans;
using System.Collections.Generic;
using global::TdF.ResourcesManagement.Loading;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class ClanEventContributorsView : MonoBehaviour{
    [SerializeField] private ClanEventController controller;
    [SerializeField] private ClanEventContributorsList list;
    [SerializeField] private TextMeshProUGUI eventNameLabel;
    [SerializeField] private TextMeshProUGUI contributorsLabel;
    [SerializeField] private Image clanLogo;
    [SerializeField] private Image clanLogo2;
    [SerializeField] private TextMeshProUGUI clanName;

    [Inject]
    private IClanLogoGetter logoGetter;

    private ClanInfo currentClanInfo;

    public void Setup(ClanEventData currentEventData, ClanInfo clanInfo, List<Profile> members){
        currentClanInfo = clanInfo;

        eventNameLabel.text = currentEventData.StaticDataReference.EventNameLocalized;
        clanName.text = currentClanInfo.Info.ClanName;
        // The heading's "{1}" placeholder is replaced by the clan name, which also fills its own
        // label.
        contributorsLabel.text = Singleton<global::TdF.Localization.LocalizationManager>.Instance.GetLocalizedString("ID_CLAN_EVENT_CONTRIBUTORS").Replace("{1}", clanInfo.Info.ClanName);
        list.Setup(currentEventData, members);

        // When logos are already loaded, the handler runs directly with success and LoadLogos is
        // skipped.
        if(logoGetter.AreLogosReady()){
            OnLogosReady(true);
            return;
        }
        logoGetter.LoadLogos(new System.Action<bool>(OnLogosReady));
    }

    private void OnLogosReady( bool _isSuccessful ) {
        // On failure it logs and leaves both logo images unchanged.
        if ( !_isSuccessful ) {
            Debug.LogError( "The logos couldn't be loaded from the server!!" );
            return;
        }
        // Both images get the same sprite, and each is null-checked on its own, so a missing one
        // does not block the other.
        logoGetter.GetLogo( currentClanInfo.Info.LogoID, delegate ( Sprite _logoSprite ) {
            if ( _logoSprite == null ) {
                Debug.LogError( "The sprite logo couldn't be loaded!" );
                return;
            }
            if ( clanLogo != null ) {
                clanLogo.sprite = _logoSprite;
            }
            if ( clanLogo2 != null ) {
                clanLogo2.sprite = _logoSprite;
            }
            return;
        } );
    }

    /// <summary>
    /// Closing is handed to the controller's ShowDefaultView.
    /// </summary>
    public void CloseButtonTapped(){
        controller.ShowDefaultView();
    }

}
}
