/*
 * Zenject installer for the advanced search; it binds nothing.
 */
using Zenject;

namespace Selrolor.Social.Clans
{
    public class ClanAdvancedSearchInstaller : MonoInstaller<ClanAdvancedSearchInstaller>
    {
        public override void InstallBindings()
        {
        }
    }
}
