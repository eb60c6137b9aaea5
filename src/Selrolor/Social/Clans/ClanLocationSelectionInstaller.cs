/*
 * Zenject installer for the location selection view; InstallBindings adds no bindings.
 */
using UnityEngine;
using Zenject;
namespace Selrolor.Social.Clans
{
    public class ClanLocationSelectionInstaller : MonoInstaller<ClanLocationSelectionInstaller>
    {
        public override void InstallBindings()
        {
        }
    }
}
