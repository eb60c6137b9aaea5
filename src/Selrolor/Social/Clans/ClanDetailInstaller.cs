/*
 * Zenject installer for the clan detail context; it registers no bindings.
 */
using UnityEngine;
using Zenject;

namespace Selrolor.Social.Clans
{
    public class ClanDetailInstaller : MonoInstaller<ClanDetailInstaller>
    {        
        public override void InstallBindings()
        {
        }
    }

}
