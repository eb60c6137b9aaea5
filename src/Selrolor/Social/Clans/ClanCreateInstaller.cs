/*
 * Zenject wiring for clan creation. The service interface resolves to a single
 * ClanCreationPlaylive, and IUpdateCurrencyUI resolves to the serialized UpdateCurrencyUI. That
 * object's method forwards to a static action, so every subscriber hears each call.
 */
using System;
using Zenject;

namespace Selrolor.Social.Clans
{
    public class UpdateCurrencyUI : IUpdateCurrencyUI
    {
        public static Action RemoveCurrencyOnClanCreation;

        public void RemoveClanCostOnTheCurrencyUI()
        {
            if (RemoveCurrencyOnClanCreation != null)
            {
                RemoveCurrencyOnClanCreation();
            }
        }
    }   
    
    public class ClanCreateInstaller : MonoInstaller<ClanCreateInstaller>
    {
        [UnityEngine.SerializeField] private UpdateCurrencyUI currencyUI = new UpdateCurrencyUI();

        public override void InstallBindings()
        {
            Container.Bind<IClanCreateService>().To<ClanCreationPlaylive>().AsSingle();
            Container.BindInstance<IUpdateCurrencyUI>(currencyUI);
        }
    }
}
