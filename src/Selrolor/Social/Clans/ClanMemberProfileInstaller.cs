/*
 * Binds the clan info, logo and member info services as Playlive singletons for the member profile
 * context. The popup and the localization service come from objects assigned in the inspector.
 */
using UnityEngine;
using Zenject;

namespace Selrolor.Social.Clans
{
    public class ClanMemberProfileInstaller : MonoInstaller<ClanMemberProfileInstaller>
    {
        [SerializeField] private Selrolor.UI.PopupFadingAnimation popup;
        [SerializeField] private LocalizationServiceMock localizationServiceMock;
        public override void InstallBindings()
        {
            Container.Bind<IClanInfoGetter>().To<ClanInfoGetterPlaylive>().AsSingle();
            Container.Bind<IClanLogoGetter>().To<ClanLogosFromPlaylive>().AsSingle();
            Container.Bind<IClanMemberInfoGetter>().To<ClanMemberInfoFromPlaylive>().AsSingle();
            Container.BindInstance<Selrolor.UI.IPopup>(popup);
            // This context gets the serialized LocalizationServiceMock, whereas ClansMainInstaller
            // binds ClansLocalizer.
            Container.BindInstance<ILocalizationService>(localizationServiceMock);
        }
    }
}
