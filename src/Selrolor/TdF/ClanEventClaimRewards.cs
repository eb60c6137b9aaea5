/*
 * Fills a clan event reward panel with the event name, a localized contributors heading, the icon
 * of the pack the event reached, the ranked contributor list and the clan logo. Setup stores the
 * clan info that OnLogosReady reads later, so Setup must run first. The logo is requested at once
 * when the getter reports logos ready; otherwise OnLogosReady waits for the LoadLogos callback.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Selrolor.Playlive.Entities;
using Selrolor.Social.Clans;
using TdF.Localization;
using TdF.ResourcesManagement;
using TdF.ResourcesManagement.Loading;
using Selrolor;
using Selrolor.TdF;
using Zenject;

namespace Selrolor.TdF{
public class ClanEventClaimRewards : MonoBehaviour{

    [SerializeField] private TextMeshProUGUI eventNameLabel;
    [SerializeField] private ClanEventContributorsList list;
    [SerializeField] private TextMeshProUGUI clanNameLabel;
    [SerializeField] private Image clanLogo;
    [SerializeField] private Image packIcon;

    [Inject]
    private IClanLogoGetter logoGetter;

    private ClanInfo currentClanInfo;
    private ClanEventData currentEventData;

    public void Setup(ClanInfo clanInfo, ClanEventData eventData, List<Profile> contributorsList){
        currentClanInfo = clanInfo;
        currentEventData = eventData;

        eventNameLabel.text = currentEventData.StaticDataReference.EventNameLocalized;

        // The localized heading has its "{1}" placeholder replaced by the clan name.
        clanNameLabel.text = Singleton<LocalizationManager>.Instance.GetLocalizedString("ID_CLAN_EVENT_CONTRIBUTORS").Replace("{1}", clanInfo.Info.ClanName);

        // The pack is found by comparing each shop pack's NameLocId with the name returned by
        // GetReachedPackName, and Find takes the first match.
        ShopPackItem pack = Singleton<ItemDatabase>.Instance.GetShopPacksList().Find(p => p.NameLocId.Equals(currentEventData.GetReachedPackName()));
        SpriteLoader.LoadSprite(packIcon, "iap-packs-gfx", pack.PackImageName, false, false);

        list.Setup(eventData, contributorsList);

        // When logos are already loaded, the handler is called directly with success and LoadLogos
        // is skipped.
        if(logoGetter.AreLogosReady()){
            OnLogosReady(true);
            return;
        }
        logoGetter.LoadLogos(new System.Action<bool>(OnLogosReady));
    }

    /// <summary>
    /// On failure it logs and leaves the logo image unchanged. On success it requests the sprite
    /// for the stored clan's LogoID.
    /// </summary>
    private void OnLogosReady( bool _isSuccessful ) {
        if ( !_isSuccessful ) {
            Debug.LogError( "The logos couldn't be loaded from the server!!" );
            return;
        }
        logoGetter.GetLogo( currentClanInfo.Info.LogoID, delegate ( Sprite _logoSprite ) {
            if ( _logoSprite == null ) {
                Debug.LogError( "The sprite logo couldn't be loaded!" );
                return;
            }
            // The sprite arrives through a callback, and Unity's null check also catches an Image
            // that was destroyed in the meantime.
            if ( clanLogo != null ) {
                clanLogo.sprite = _logoSprite;
            }
            return;
        } );
    }

}

}
