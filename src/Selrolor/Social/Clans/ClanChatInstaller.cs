/*
 * Zenject installer for the clan chat; it binds nothing.
 */
using UnityEngine;
using Zenject;

namespace Selrolor.Social.Clans
{
    public class ClanChatInstaller : MonoInstaller<ClanListInstaller>
    {
        public override void InstallBindings()
        {
        }
    }
}
