/*
 * Binds only IClanLogoNotifier, to the object from ClanLogoManager.Notifier, the same source
 * ClansMainInstaller uses.
 */
using Zenject;

namespace Selrolor.Social.Clans
{
    public class ClanLogoSelectionInstaller : MonoInstaller<ClanLogoSelectionInstaller>
    {
        public override void InstallBindings()
        {
            Container.Bind<IClanLogoNotifier>().To<ClanLogoNotifier>().FromInstance(ClanLogoManager.Notifier);
        }
    }
}
