/*
 * Zenject installer for the clan list whose InstallBindings adds no bindings.
 */
using Zenject;

namespace Selrolor.Social.Clans
{
    public class ClanListInstaller : MonoInstaller<ClanListInstaller>
    {
        public override void InstallBindings()
        {
        }
    }
}
