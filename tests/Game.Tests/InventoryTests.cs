using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Selrolor.Playlive;
using Selrolor.Playlive.Entities;
using Selrolor.Playlive.Services;
using Selrolor.TdF;
using TdF.ResourcesManagement;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Items the stand-in server grants to a player come back in the player's inventory and read,
    /// through the game's item classes over the server's catalogue, as a rider, bike parts, a bike
    /// upgrade and boosters.
    /// </summary>
    [Collection("Engine")]
    public class InventoryTests : IDisposable
    {
        class CoroutineHost : MonoBehaviour { }

        const string Catalogue = @"[
 {""Label"":""C_SOFT"",""Content"":{""Name"":""Coins""}},
 {""Label"":""I_Cyclist_7"",""Content"":{""Name"":""Rider 7""}},
 {""Label"":""I_BikePart_Frame_2"",""Content"":{""Name"":""Carbon frame""},""Properties"":{""item_type"":""BikePart"",""Type"":""FRAME"",""Level"":2,""Image"":""frame_2""}},
 {""Label"":""I_BikeUpgrade_Frame_2"",""Content"":{""Name"":""Frame upgrade"",""Prices"":[{""C_SOFT"":300,""I_BikePart_Frame_2"":4}]},""Properties"":{""item_type"":""BikeUpgrade"",""Type"":""FRAME"",""Level"":2,""UpgradeTime"":3600,""FlatEffect"":3}},
 {""Label"":""Booster_3"",""Content"":{""Name"":""Team trial""}}
]";

        readonly string home;
        readonly string previousHome;
        readonly string catalogueFile;
        readonly string savedCatalogue;
        readonly CoroutineHost host;

        public InventoryTests()
        {
            previousHome = Environment.GetEnvironmentVariable("GAME_STANDIN_HOME");
            home = Path.Combine(Path.GetTempPath(), "inventory-test-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("GAME_STANDIN_HOME", home);
            catalogueFile = Path.Combine(AppContext.BaseDirectory, "data", "Playlive", "items.json");
            savedCatalogue = File.Exists(catalogueFile) ? File.ReadAllText(catalogueFile) : null;
            Directory.CreateDirectory(Path.GetDirectoryName(catalogueFile));
            File.WriteAllText(catalogueFile, Catalogue);
            EngineLoop.Reset();
            new GameObject("PlayliveSDK").AddComponent<PlayliveSDK>();
            host = new GameObject("Host").AddComponent<CoroutineHost>();
        }

        public void Dispose()
        {
            EngineLoop.Reset();
            if (savedCatalogue == null) File.Delete(catalogueFile);
            else File.WriteAllText(catalogueFile, savedCatalogue);
            Environment.SetEnvironmentVariable("GAME_STANDIN_HOME", previousHome);
            try { Directory.Delete(home, true); } catch (IOException) { }
        }

        T Send<T>(IRequest<T> request)
        {
            bool done = false;
            host.StartCoroutine(Wrap(request.Send(), () => done = true));
            Assert.True(EngineLoop.RunUntil(() => done, 100));
            Assert.True(request.IsSuccessful, request.Error?.ToString());
            return request.Result;
        }

        static IEnumerator Wrap(IEnumerator routine, Action onDone)
        {
            yield return routine;
            onDone();
        }

        Profile LoggedInPlayer()
        {
            var flow = new LoginFlow(new PlayerPrefsEmailPasswordCredentialSource(Registry.ApplicationId), Registry.SessionProvider,
                Registry.ApplicationId, new TemporaryAccountCreator(Registry.AccountRequestFactory));
            bool done = false;
            host.StartCoroutine(Wrap(flow.Login(), () => done = true));
            Assert.True(EngineLoop.RunUntil(() => done, 100));
            Assert.Null(flow.LoginError);
            var profile = new Profile { AccountId = Registry.SessionProvider.Session.AccountId, Name = "None", TemplateLabel = "default_profile" };
            return Send(Registry.ProfileRequestFactory.PrepareCreateProfileRequest(profile));
        }

        [Fact]
        public void GrantedItemsReadAsRiderBikePartsUpgradeAndBoosters()
        {
            Profile player = LoggedInPlayer();
            var grant = new ModificationOrder
            {
                ProfileId = player.Id,
                IdempotencyId = Guid.NewGuid().ToString(),
                ToAdd = new ItemsCollection { { "I_Cyclist_7", 1 }, { "I_BikePart_Frame_2", 3 }, { "Booster_3", 2 }, { "C_SOFT", 500 } }
            };
            Send(Registry.InventoryRequestFactory.PrepareModifyInventoryRequest(grant));

            ItemsCollection inventory = Send(Registry.InventoryRequestFactory.PrepareGetInventoryRequest(player.Id)).Items;
            Dictionary<string, Item> catalogue = Send(Registry.ItemResourceRequestFactory.PrepareGetResourcesRequest(new ResourceCriteria())).ToDictionary(i => i.Label);

            var rider = new CyclistItem(catalogue["I_Cyclist_7"]);
            Assert.Equal(7, rider.CyclistId);
            Assert.Equal(1u, inventory[rider.label]);

            var frame = new BikePartItem(catalogue["I_BikePart_Frame_2"]);
            Assert.Equal(BikePartType.FRAME, frame.Type);
            Assert.Equal(2, frame.GetItemLevel());
            Assert.Equal("frame_2", frame.ImageName);
            Assert.Equal("Carbon frame", frame.Name);
            Assert.Equal(3u, inventory[frame.ItemName]);

            var upgrade = new BikeUpgradeItem(catalogue["I_BikeUpgrade_Frame_2"]);
            Assert.Equal(BikePartType.FRAME, upgrade.Type);
            Assert.Equal(2, upgrade.Level);
            Assert.Equal(300, upgrade.UpgradeStartPriceSoftCurrency);
            Assert.Equal(4, upgrade.UpgradeStartPriceBikePartCount);
            Assert.Equal(3600, upgrade.UpgradeTime);
            Assert.Equal(3, upgrade.FlatEffectInfluence);
            Assert.False(inventory.ContainsKey(upgrade.label));

            var booster = new BoosterItem(catalogue["Booster_3"]);
            Assert.Equal(BoosterType.BOOSTER_TYPE_3_TEAM_TRIAL, booster.BoosterType);
            Assert.Equal(2u, inventory[booster.label]);

            var coins = new InventoryItem(catalogue["C_SOFT"]);
            Assert.Equal(500u, inventory[coins.label]);
            Assert.Empty(coins.Prices);
        }
    }
}
