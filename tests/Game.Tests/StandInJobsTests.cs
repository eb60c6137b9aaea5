using System;
using System.IO;
using System.Reflection;
using TdF.Player;
using TdF.ResourcesManagement;
using TdF.Shop;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

namespace Game.Tests
{
    // Jobs that stopped on the stand-ins rather than on the game's code.
    [Collection("Engine")]
    public class StandInJobsTests
    {
        // A fresh player started to the main menu, as the start scene does.
        static void StartFresh()
        {
            Environment.SetEnvironmentVariable("GAME_STANDIN_HOME", Path.Combine(Path.GetTempPath(), "standin-jobs-" + Guid.NewGuid().ToString("N")));
            Restart();
        }

        // The program started again: no session, no store yet.
        static void Restart()
        {
            EngineLoop.Reset();
            typeof(IAPManager).GetField("m_StoreController", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
            typeof(Selrolor.Playlive.Services.SessionProvider).GetProperty("Session").SetValue(Selrolor.Playlive.Registry.SessionProvider, null);
            Assert.True(StartScene.Run(StartScene.Build(), () => { }));
        }

        static void SetField(object target, string name, object value)
        {
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo field = t.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (field != null) { field.SetValue(target, value); return; }
            }
            throw new MissingFieldException(target.GetType().Name, name);
        }

        static int ServerAmount(string label)
        {
            string outcome = null;
            PlayerInventory.Instance.LoadPlayerInventory(() => outcome = "loaded", ex => outcome = ex.ToString());
            Assert.True(EngineLoop.RunUntil(() => outcome != null, 300));
            Assert.Equal("loaded", outcome);
            return PlayerInventory.Instance.GetAmountOfItemsPlayerHas(label);
        }

        // A modal of the scene, under its ModalManager and inactive until opened.
        static T Modal<T>(string name) where T : AbstractModalController
        {
            if (ModalManager.Instance == null) new GameObject("Modals").AddComponent<ModalManager>();
            var modal = new GameObject(name);
            modal.transform.SetParent(ModalManager.Instance.transform);
            modal.SetActive(false);
            T controller = modal.AddComponent<T>();
            ModalManager.Instance.modals.Add(controller);
            return controller;
        }

        static void Await(Action<Action, Action<Exception>> call)
        {
            string outcome = null;
            call(() => outcome = "done", ex => outcome = ex == null ? "failed" : ex.ToString());
            Assert.True(EngineLoop.RunUntil(() => outcome != null, 600));
            Assert.Equal("done", outcome);
        }

        [Fact]
        public void FacebookSignInOnASecondDeviceKeepingTheOnlineProgressOpensTheFirstDevicesProfile()
        {
            StartFresh();
            string online = PlayerProfile.Instance.GetProfile().Id;
            Facebook.Unity.FB.SetStandInUser("fb-ann", "Ann");
            var loading = new GameObject("Loading");
            Await((ok, fail) => TdF.Account.AccountFlowManager.Instance.AttachFacebook(loading, ok, fail));

            // The second device: its own device id and preferences, the same server.
            Facebook.Unity.FB.SetStandInUser(null, null);
            File.Delete(Path.Combine(Application.HomeFolder, "device-id"));
            PlayerPrefs.DeleteAll();
            PlayerPrefs.Save();
            Restart();
            Assert.NotEqual(online, PlayerProfile.Instance.GetProfile().Id);

            var merge = Modal<AbstractModalController>("MergeModal");
            Facebook.Unity.FB.SetStandInUser("fb-ann", "Ann");
            string outcome = null;
            TdF.Account.AccountFlowManager.Instance.AttachFacebook(loading, () => outcome = "done", ex => outcome = ex.ToString());
            Assert.True(EngineLoop.RunUntil(() => merge.gameObject.activeSelf, 300));
            merge.onConfirm();
            Assert.True(EngineLoop.RunUntil(() => outcome != null, 600));
            Assert.Equal("done", outcome);

            // The game reloads: the online profile opens, and the sign-in is recorded as Facebook's.
            Restart();
            Assert.Equal(online, PlayerProfile.Instance.GetProfile().Id);
            Assert.Equal((int)TdF.Account.LoginMethodType.Facebook, PlayerPrefs.GetInt("USER_LOGIN_METHOD_KEY"));
            Facebook.Unity.FB.SetStandInUser(null, null);
        }

        [Fact]
        public void ARealMoneyPackIsGrantedOnlyWhenTheStorePaidForIt()
        {
            StartFresh();
            var package = ItemDatabase.Instance.GetIAP("IAP_Bolts_1");
            int bolts = ServerAmount("C_HARD");

            string outcome = null;
            ShopManager.Instance.BuyIAPPackage(package, () => outcome = "paid", ex => outcome = "refused");
            Assert.True(EngineLoop.RunUntil(() => outcome != null, 300));
            Assert.Equal("refused", outcome);
            Assert.Equal(bolts, ServerAmount("C_HARD"));

            outcome = null;
            StandInStore.NextPurchaseSucceeds = true;
            ShopManager.Instance.BuyIAPPackage(package, () => outcome = "paid", ex => outcome = "refused");
            Assert.True(EngineLoop.RunUntil(() => outcome != null, 300));
            Assert.Equal("paid", outcome);
            Assert.Equal(bolts + 100, ServerAmount("C_HARD"));
        }
    }
}
