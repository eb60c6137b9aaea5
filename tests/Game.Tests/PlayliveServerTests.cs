using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Selrolor.Playlive;
using Selrolor.Playlive.Entities;
using Selrolor.Playlive.Services;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    [Collection("Engine")]
    public class PlayliveServerTests : IDisposable
    {
        class CoroutineHost : MonoBehaviour { }

        readonly string home;
        readonly string previousHome;
        readonly CoroutineHost host;

        public PlayliveServerTests()
        {
            previousHome = Environment.GetEnvironmentVariable("GAME_STANDIN_HOME");
            home = Path.Combine(Path.GetTempPath(), "playlive-test-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("GAME_STANDIN_HOME", home);
            EngineLoop.Reset();
            // The SDK is configured by the game's own PlayliveSDK, as the start scene does.
            new GameObject("PlayliveSDK").AddComponent<PlayliveSDK>();
            host = new GameObject("Host").AddComponent<CoroutineHost>();
        }

        public void Dispose()
        {
            EngineLoop.Reset();
            Environment.SetEnvironmentVariable("GAME_STANDIN_HOME", previousHome);
            try { Directory.Delete(home, true); } catch (IOException) { }
        }

        // Runs a routine as a coroutine of the engine stand-in until it ends.
        void Run(IEnumerator routine)
        {
            bool done = false;
            host.StartCoroutine(Wrap(routine, () => done = true));
            Assert.True(EngineLoop.RunUntil(() => done, 100));
        }

        static IEnumerator Wrap(IEnumerator routine, Action onDone)
        {
            yield return routine;
            onDone();
        }

        LoginFlow DeviceLogin()
        {
            var flow = new LoginFlow(new PlayerPrefsEmailPasswordCredentialSource(Registry.ApplicationId), Registry.SessionProvider,
                Registry.ApplicationId, new TemporaryAccountCreator(Registry.AccountRequestFactory));
            Run(flow.Login());
            Assert.Null(flow.LoginError);
            Assert.NotNull(Registry.SessionProvider.Session);
            return flow;
        }

        // What PlayliveProfileRequests.CreateProfileCoroutine and GetProfileCoroutine send.
        Profile CreateProfile()
        {
            var profile = new Profile { AccountId = Registry.SessionProvider.Session.AccountId, Name = "None", TemplateLabel = "default_profile" };
            profile.Properties["UniqueTeamName"] = "Team Test";
            IRequest<Profile> request = Registry.ProfileRequestFactory.PrepareCreateProfileRequest(profile);
            Run(request.Send());
            Assert.True(request.IsSuccessful, request.Error?.ToString());
            return request.Result;
        }

        Profile GetProfile()
        {
            IRequest<IList<Profile>> request = Registry.ProfileRequestFactory.PrepareGetProfilesRequest(Registry.SessionProvider.Session.AccountId);
            Run(request.Send());
            Assert.True(request.IsSuccessful, request.Error?.ToString());
            return request.Result.Count > 0 ? request.Result[0] : null;
        }

        [Fact]
        public void DeviceAccountProfileRoundTripSurvivesARestart()
        {
            Assert.Equal(new Uri("https://game-server.example"), Registry.PlatformURL);
            DeviceLogin();
            string accountId = Registry.SessionProvider.Session.AccountId;
            Assert.Null(GetProfile());

            Profile created = CreateProfile();
            Assert.Equal(accountId, created.AccountId);
            Profile read = GetProfile();
            Assert.Equal(created.Id, read.Id);
            Assert.Equal("None", read.Name);
            Assert.Equal("Team Test", read.Properties["UniqueTeamName"]);

            // An update merges properties; the team-name lookup then finds the profile.
            var update = new Profile { Id = read.Id, Properties = new Dictionary<string, object> { { "LeagueLevel", 3 } } };
            IRequest<bool?> updating = Registry.ProfileRequestFactory.PrepareUpdateProfileRequest(read.Id, update, null);
            IEnumerator manual = updating.Send();
            while (manual.MoveNext()) { }
            Assert.True(updating.IsSuccessful && updating.Result == true);
            var byName = new ProfileCriteria();
            byName.Filters.Add("UniqueTeamName", new Filter { Value = "Team Test", Operator = new FilterOperator("equals") });
            IRequest<IList<Profile>> lookup = Registry.ProfileRequestFactory.PrepareGetProfilesRequest(byName);
            Run(lookup.Send());
            Assert.Single(lookup.Result);
            Assert.Equal(3L, lookup.Result[0].Properties["LeagueLevel"]);

            // Forgetting the stored credentials: the same device logs in to the same account.
            PlayerPrefs.DeleteAll();
            DeviceLogin();
            Assert.Equal(accountId, Registry.SessionProvider.Session.AccountId);

            // A restart (the server reloads its saved state) finds the same account and profile.
            string elsewhere = Path.Combine(home, "elsewhere");
            Environment.SetEnvironmentVariable("GAME_STANDIN_HOME", elsewhere);
            AssertSessionUnknown();
            Environment.SetEnvironmentVariable("GAME_STANDIN_HOME", home);
            DeviceLogin();
            Assert.Equal(accountId, Registry.SessionProvider.Session.AccountId);
            Assert.Equal(created.Id, GetProfile().Id);
        }

        // Another server (another home folder) knows nothing of the session.
        void AssertSessionUnknown()
        {
            IRequest<IList<Profile>> request = Registry.ProfileRequestFactory.PrepareGetProfilesRequest(Registry.SessionProvider.Session.AccountId);
            Run(request.Send());
            Assert.IsType<IllegalAccessException>(request.Error);
        }

        [Fact]
        public void ExchangeTakesThePriceAndRefusesWithoutCurrency()
        {
            DeviceLogin();
            Profile profile = CreateProfile();
            // An item of the served catalogue (data/Playlive/items.json) sold for coins only.
            IRequest<IList<Item>> catalog = Registry.ItemResourceRequestFactory.PrepareGetResourcesRequest(new ResourceCriteria());
            IEnumerator manual = catalog.Send();
            while (manual.MoveNext()) { }
            Item item = catalog.Result.First(i => i.Content.Prices.Count > 0 && i.Content.Prices[0].Keys.SequenceEqual(new[] { "C_SOFT" }));
            Price price = item.Content.Prices[0];

            var grant = new ModificationOrder { ProfileId = profile.Id, ToAdd = new ItemsCollection { { "C_SOFT", price["C_SOFT"] + 50 } } };
            IRequest<Inventory> granting = Registry.InventoryRequestFactory.PrepareModifyInventoryRequest(grant);
            Run(granting.Send());
            Assert.Equal(price["C_SOFT"] + 50, granting.Result.Items["C_SOFT"]);

            BuyOrder order = BuyOrder.CreateItemBuyOrder();
            order.ProfileId = profile.Id;
            order.PurchasableLabel = item.Label;
            order.RequestedPrice = price;
            IRequest<BuyTransaction> buy = Registry.ExchangeRequestFactory.PrepareBuyRequest(order, Guid.NewGuid().ToString());
            Run(buy.Send());
            Assert.True(buy.IsSuccessful, buy.Error?.ToString());

            IRequest<Inventory> after = Registry.InventoryRequestFactory.PrepareGetInventoryRequest(profile.Id);
            Run(after.Send());
            Assert.Equal(50u, after.Result.Items["C_SOFT"]);
            Assert.Equal(1u, after.Result.Items[item.Label]);

            IRequest<BuyTransaction> again = Registry.ExchangeRequestFactory.PrepareBuyRequest(order, Guid.NewGuid().ToString());
            Run(again.Send());
            Assert.False(again.IsSuccessful);
            Assert.IsType<Selrolor.Playlive.InvalidOperationException>(again.Error);
        }
    }
}
