using System;
using System.Linq;
using Selrolor.Playlive;
using Selrolor.Playlive.Entities;
using Selrolor.Playlive.Services;
using TdF.Account;
using UnityEngine;
using Xunit;
using static Game.Tests.Scene;

namespace Game.Tests
{
    [Collection("Engine")]
    public class PlayliveServerTests : IDisposable
    {
        readonly string previousHome = Fresh("playlive");

        public PlayliveServerTests()
        {
            // The SDK is configured by the game's own PlayliveSDK, as the start scene does.
            new GameObject("PlayliveSDK").AddComponent<PlayliveSDK>();
        }

        public void Dispose()
        {
            End(previousHome);
        }

        static T Wait<T>(Func<T> result) where T : class
        {
            Assert.True(EngineLoop.RunUntil(() => result() != null, 300));
            return result();
        }

        // The game's device login: AccountFlowManager logs in, then AccountManager gets the profile
        // through PlayliveManager (PlayliveProfileRequests) and, finding none, creates it there.
        static void DeviceLogin()
        {
            string outcome = null;
            AccountFlowManager.Instance.TryToLogin(method => outcome = method.ToString(), ex => outcome = "failed: " + ex);
            Assert.Equal(LoginMethodType.Device.ToString(), Wait(() => outcome));
        }

        static Profile GetProfile()
        {
            Profile profile = null;
            PlayliveManager.Instance.GetProfile(p => profile = p, ex => Assert.Fail(ex.ToString()));
            return Wait(() => profile);
        }

        [Fact]
        public void PlayliveProfileRequestsCreateThenGetRoundTrip()
        {
            DeviceLogin();
            string accountId = Registry.SessionProvider.Session.AccountId;
            Profile read = GetProfile();
            Assert.Equal(accountId, read.AccountId);
            Assert.Equal("None", read.Name);
            Assert.False(string.IsNullOrEmpty(read.Id));
        }

        [Fact]
        public void ExchangeTakesThePriceAndRefusesWithoutCurrency()
        {
            DeviceLogin();
            Profile profile = GetProfile();
            // An item of the served catalogue (data/Playlive/items.json) sold for coins only.
            var catalog = Send(Registry.ItemResourceRequestFactory.PrepareGetResourcesRequest(new ResourceCriteria()));
            Item item = catalog.Result.First(i => i.Content.Prices.Count > 0 && i.Content.Prices[0].Keys.SequenceEqual(new[] { "C_SOFT" }));
            Price price = item.Content.Prices[0];

            var grant = new ModificationOrder { ProfileId = profile.Id, ToAdd = new ItemsCollection { { "C_SOFT", price["C_SOFT"] + 50 } } };
            Send(Registry.InventoryRequestFactory.PrepareModifyInventoryRequest(grant));

            BuyOrder order = BuyOrder.CreateItemBuyOrder();
            order.ProfileId = profile.Id;
            order.PurchasableLabel = item.Label;
            order.RequestedPrice = price;
            Assert.True(Send(Registry.ExchangeRequestFactory.PrepareBuyRequest(order, Guid.NewGuid().ToString())).IsSuccessful);
            Inventory after = Send(Registry.InventoryRequestFactory.PrepareGetInventoryRequest(profile.Id)).Result;
            Assert.Equal(50u, after.Items["C_SOFT"]);
            Assert.Equal(1u, after.Items[item.Label]);

            IRequest<BuyTransaction> again = Send(Registry.ExchangeRequestFactory.PrepareBuyRequest(order, Guid.NewGuid().ToString()));
            Assert.False(again.IsSuccessful);
            Assert.IsType<Selrolor.Playlive.InvalidOperationException>(again.Error);
        }

        static IRequest<T> Send<T>(IRequest<T> request)
        {
            var routine = request.Send();
            while (routine.MoveNext()) { }
            return request;
        }
    }
}
