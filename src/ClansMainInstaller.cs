/*
 * Zenject installer that binds the clan screen's service interfaces for this context. Most are
 * bound AsSingle, so the container builds one shared instance of each Playlive implementation. The
 * logo notifier, location and filter come from static managers through FromInstance, so objects
 * created outside the container are injected. The popup and chat service come from objects
 * assigned in the inspector.
 */
using UnityEngine;
using Zenject;

public class ClansMainInstaller : MonoInstaller<ClansMainInstaller>
{
	[SerializeField]
	private Selrolor.UI.PopupFadingAnimation popup;
	[SerializeField]
	private Selrolor.Social.Clans.ClanChatPlayliveAndPhoton clanChatServiceProvider;
	public override void InstallBindings()
	{
		Container.Bind<Selrolor.Social.Clans.IClanLogoGetter>().To<Selrolor.Social.Clans.ClanLogosFromPlaylive>().AsSingle();
		Container.BindInstance<Selrolor.UI.IPopup>(popup);
		// Binds the object exposed by ClanLogoManager.Notifier, the same source
		// ClanLogoSelectionInstaller uses.
		Container.Bind<Selrolor.Social.Clans.IClanLogoNotifier>().To<Selrolor.Social.Clans.ClanLogoNotifier>().FromInstance(Selrolor.Social.Clans.ClanLogoManager.Notifier);
		Container.Bind<Selrolor.Social.Clans.IClanListService>().To<Selrolor.Social.Clans.ClanListFromPlaylive>().AsSingle();
		Container.Bind<Selrolor.Social.Clans.IClanVsClanLeaderboardService>().To<Selrolor.Social.Clans.ClanVsClanLeaderboardFromPlaylive>().AsSingle();
		// Getter and setter both read TDF_ClanLocationManager.Location when bindings install.
		Container.Bind<Selrolor.Social.ILocationGetter>().To<TDF_ClanLocation>().FromInstance(TDF_ClanLocationManager.Location);
		Container.Bind<Selrolor.Social.ILocationSetter>().To<TDF_ClanLocation>().FromInstance(TDF_ClanLocationManager.Location);
		Container.Bind<Selrolor.Social.Clans.IClanFilter>().To<Selrolor.Social.Clans.ClanFilterHandler>().FromInstance(Selrolor.Social.Clans.ClanFilterManager.Filter);
		Container.Bind<Selrolor.Social.Clans.ICurrentPlayerInfoGetterAndSetter>().To<Selrolor.Social.Clans.ClanPlayerInfoPlaylive>().AsSingle();
		Container.Bind<Selrolor.Social.Clans.IClanInfoGetter>().To<Selrolor.Social.Clans.ClanInfoGetterPlaylive>().AsSingle();
		Container.Bind<Selrolor.Social.Clans.IClanMemberInfoGetter>().To<Selrolor.Social.Clans.ClanMemberInfoFromPlaylive>().AsSingle();
		Container.Bind<Selrolor.Social.ILocalizationService>().To<ClansLocalizer>().AsSingle();
		Container.BindInstance<Selrolor.Social.Clans.IClanChatService>(clanChatServiceProvider);
	}
}
