using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Selrolor.CrossPromo;
using Selrolor.CrossPromo.CrossPromoInternal;
using Selrolor.Playlive;
using Selrolor.Playlive.Entities;
using Selrolor.Social.Clans;
using Selrolor.TdF;
using Selrolor.WheelOfFortune;
using TdF.Player;
using TdF.ResourcesManagement;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Zenject;

namespace Game.Tests
{
    /// <summary>
    /// Jobs that rest on the server's catalogue and the files it serves (data/Playlive, data/Resources,
    /// data/CrossPromo): bike part upgrades, shop packs, clan creation and its logo, the cross promo.
    /// </summary>
    [Collection("Engine")]
    public class ItemsDataTests : IDisposable
    {
        readonly string previousHome;

        public ItemsDataTests()
        {
            previousHome = Environment.GetEnvironmentVariable("GAME_STANDIN_HOME");
            Environment.SetEnvironmentVariable("GAME_STANDIN_HOME", Path.Combine(Path.GetTempPath(), "itemsdata-" + Guid.NewGuid().ToString("N")));
            EngineLoop.Reset();
            // The start logs in and loads the item database and the player.
            Assert.True(StartScene.Run(StartScene.Build(), () => { }));
        }

        public void Dispose()
        {
            EngineLoop.Reset();
            Environment.SetEnvironmentVariable("GAME_STANDIN_HOME", previousHome);
        }

        // Gives every unset scene reference of a component (a public or [SerializeField] field of a
        // GameObject or component type) a new child object and every unset list an empty one, as the
        // saved scene holds them; the children's references are filled the same way, depth levels down.
        // A reference of the screen manager's type is the scene's one.
        static T Fill<T>(T component, int depth = 2) where T : Component
        {
            for (Type type = component.GetType(); type != typeof(MonoBehaviour) && type != null; type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    Type fieldType = field.FieldType;
                    if (fieldType.IsGenericType && fieldType.GetGenericTypeDefinition() == typeof(List<>) && field.GetValue(component) == null)
                    {
                        field.SetValue(component, Activator.CreateInstance(fieldType));
                        continue;
                    }
                    bool reference = fieldType == typeof(GameObject) || (typeof(Component).IsAssignableFrom(fieldType) && !fieldType.IsAbstract);
                    if (!reference || (!field.IsPublic && field.GetCustomAttribute<SerializeField>() == null) || field.GetValue(component) as UnityEngine.Object != null)
                    {
                        continue;
                    }
                    if (fieldType.IsInstanceOfType(ScreenManager.Instance))
                    {
                        field.SetValue(component, ScreenManager.Instance);
                        continue;
                    }
                    var child = new GameObject(field.Name);
                    child.transform.SetParent(component.transform, false);
                    if (fieldType == typeof(GameObject))
                    {
                        field.SetValue(component, child);
                        continue;
                    }
                    Component value = child.GetComponent(fieldType) ?? child.AddComponent(fieldType);
                    field.SetValue(component, value);
                    if (depth > 1 && value is MonoBehaviour)
                    {
                        Fill(value, depth - 1);
                    }
                }
            }
            return component;
        }

        // Grants items on the server, as a reward would, and reloads the player's inventory.
        static void Grant(ItemsCollection items)
        {
            var grant = new ModificationOrder { ProfileId = PlayerProfile.Instance.GetProfile().Id, IdempotencyId = Guid.NewGuid().ToString(), ToAdd = items };
            IRequest<Inventory> granting = Registry.InventoryRequestFactory.PrepareModifyInventoryRequest(grant);
            PlayerInventory.Instance.StartCoroutine(granting.Send());
            Assert.True(EngineLoop.RunUntil(() => granting.IsFinished, 300));
            Assert.True(granting.IsSuccessful, granting.Error?.ToString());
            string outcome = null;
            PlayerInventory.Instance.LoadPlayerInventory(() => outcome = "loaded", ex => outcome = ex.ToString());
            Assert.True(EngineLoop.RunUntil(() => outcome != null, 300));
            Assert.Equal("loaded", outcome);
        }

        // The menu scene's screen manager with its top bar and shop screen, left inactive so that
        // only what the test calls runs, and the shop's modals.
        static TDFScreenManager MenuScene()
        {
            var screens = new GameObject("ScreenManager");
            screens.SetActive(false);
            var screenManager = screens.AddComponent<TDFScreenManager>();
            ScreenManager.Instance = screenManager;
            var shopObject = new GameObject("ShopScreen");
            shopObject.transform.SetParent(screens.transform);
            screenManager.ShopScreen = Fill(shopObject.AddComponent<ShopScreen>());
            Fill(screenManager, 3);

            var modals = new GameObject("Modals");
            modals.SetActive(false);
            Fill(Child<BuyShopPackModalController>(modals, "BuyShopPackModal"));
            Fill(Child<PackOpenModalController>(modals, "PackOpenModal"));
            modals.AddComponent<ModalManager>();
            modals.SetActive(true);
            return screenManager;
        }

        static T Child<T>(GameObject parent, string name) where T : Component
        {
            var child = new GameObject(name);
            child.transform.SetParent(parent.transform);
            return child.AddComponent<T>();
        }

        // The upgrade popup's part choice for the bike, its upgrade button handing the part on.
        static Button BikeManagement(BikeData bike, Action<BikePartItem> partSelected)
        {
            var controller = new GameObject("BikeManagement").AddComponent<BikeManagementController>();
            var upgradeButton = new GameObject("Upgrade").AddComponent<Button>();
            typeof(BikeManagementController).GetField("upgradeButton", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(controller, upgradeButton);
            controller.Reset(partSelected, () => bike, () => 2, (type, none) => { }, () => true, () => { });
            controller.SelectPartType(BikePartType.FRAME);
            return upgradeButton;
        }

        [Fact]
        public void BikePartUpgradeFromLevelOneStartsForTheNextLevelsPriceAndParts()
        {
            Grant(new ItemsCollection { { "C_SOFT", 300 }, { "I_BikePart_Frame_2", 4 } });
            MenuScene();
            BikeData bike = BikeManager.Instance.GetCurrentBikeForCyclist(2);
            Assert.Equal(1, bike.GetCurrentLevel(BikePartType.FRAME));

            // The frame tab, then the upgrade button.
            BikePartItem chosen = null;
            Button upgradeButton = BikeManagement(bike, part => chosen = part);
            Assert.True(upgradeButton.interactable);
            upgradeButton.onClick.Invoke();
            Assert.Equal("I_BikePart_Frame_1", chosen.label);

            // What TeamManagmentScreen.BikeUpgradeSelectedCallback does with the chosen part.
            Assert.True(BikeManager.Instance.IsUpgradePurchasable(bike, chosen));
            bool started = false;
            BikeManager.Instance.UpgradeBikeForCyclist("I_Cyclist_2", chosen, () => started = true);
            Assert.True(EngineLoop.RunUntil(() => started, 300));

            Assert.Equal("I_BikePart_Frame_2", BikeManager.Instance.GetCyclistBikeUpgradeData("I_Cyclist_2").PartToBeGranted);
            Assert.Equal(0, PlayerInventory.Instance.SoftCurrencyAmount);
            Assert.Equal(0, PlayerInventory.Instance.GetAmountOfBikeParts(BikePartType.FRAME, 2));
        }

        [Fact]
        public void TheBikeUpgradeButtonStaysOffAtTheMaximumLevel()
        {
            var bike = new BikeData(null, true);
            bike.AssignDifferentLevels(GameDataManager.Instance.BikeStaticData.GetMaximumLevel(BikePartType.FRAME));
            Assert.False(BikeManagement(bike, part => { }).interactable);
        }

        [Fact]
        public void ThePackCardsAreBuiltAndAPackBoughtWithCoinsLandsInTheInventory()
        {
            Grant(new ItemsCollection { { "C_SOFT", 1000 } });
            var shop = (ShopScreen)MenuScene().ShopScreen;
            var packsObject = new GameObject("Packs");
            packsObject.SetActive(false);
            var packs = packsObject.AddComponent<PacksController>();
            packs.cardPrefab = Fill(Child<ShopPackCardView>(packsObject, "PackCard"), 3);
            packs.cardsContainer = Child<RectTransform>(packsObject, "Cards");
            packs.cardsList = new List<ShopPackCardView>();
            packs.shopScreen = shop;
            shop.packsController = packs;
            packsObject.SetActive(true);
            EngineLoop.RunFrames(2);

            // The four packs shown in the shop, each with its coin reward.
            Assert.Equal(4, packs.cardsList.Count);
            ShopPackCardView bronze = packs.cardsList.Find(c => c.ShopPackItem.NameLocId == "I_ShopPack_Bronze");
            Assert.Equal("200", bronze.CoinsReward.text);

            bronze.onConfirm();
            ScreenManager.Instance.BuyShopPackModal.onConfirm();
            Assert.True(EngineLoop.RunUntil(() => PlayerInventory.Instance.BoughtCyclistsIds.Count == 6, 300));
            Assert.True(EngineLoop.RunUntil(() => PlayerInventory.Instance.SoftCurrencyAmount >= 100 && PlayerInventory.Instance.SoftCurrencyAmount <= 400, 300));
        }

        [Fact]
        public void TheWheelsPackSliceGivesThePack()
        {
            MenuScene();
            WoFConfiguration wheel = GameDataManager.Instance.WheelOfFortuneConfigs[0];
            WoFRewardTdF packSlice = wheel.RewardsList.OfType<WoFRewardTdF>().First(r => r.IsPack);
            Assert.Equal("I_ShopPack_Bronze", packSlice.Name);

            string outcome = null;
            new WoFRewardSolver().GiveRewardToPlayer(packSlice, wheel, () => outcome = "given", () => outcome = "failed");
            Assert.True(EngineLoop.RunUntil(() => outcome != null, 300));
            Assert.Equal("given", outcome);
            // The pack's rider is the player's.
            Assert.Equal(6, PlayerInventory.Instance.BoughtCyclistsIds.Count);
        }

        [Fact]
        public void TheCrossPromoFetchesItsConfigAndShowsItsPopupOnLaunch()
        {
            // The menu scene's cross-promo config with its handler and popup prefabs.
            var configObject = new GameObject("SelrolorCrossPromoConfig");
            configObject.SetActive(false);
            var config = configObject.AddComponent<SelrolorCrossPromoConfig>();
            var handler = Child<SelrolorCrossPromo>(configObject, "Handler").gameObject;
            var popupPrefab = Fill(Child<SelrolorCrossPromoPopup>(configObject, "Popup"));
            typeof(SelrolorCrossPromoConfig).GetField("handlerPrefab", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(config, handler);
            typeof(SelrolorCrossPromoConfig).GetField("popupPrefab", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(config, popupPrefab.gameObject);
            configObject.SetActive(true);

            // What TDFScreenManager.HandleCrossPromo does on the first entry to the menu.
            SelrolorCrossPromo.Instance.SetSafetyBlockageEnd();
            SelrolorCrossPromo.Instance.GameLaunched();
            Func<SelrolorCrossPromoPopup> shown = () => UnityEngine.Object.FindObjectsOfType<SelrolorCrossPromoPopup>().FirstOrDefault(p => p != popupPrefab);
            Assert.True(EngineLoop.RunUntil(() => shown() != null, 300));
            // The promo's image, downloaded from the config's link.
            Assert.Equal(256, shown().GetComponentInChildren<Image>().sprite.rect.width);
        }

        [Fact]
        public void AClanIsCreatedWithItsDefaultLogo()
        {
            // The clan scene: its context with the two installers, the bridge to the player's profile
            // and the creation form.
            var scene = new GameObject("ClanScene");
            scene.SetActive(false);
            var context = scene.AddComponent<SceneContext>();
            context.autoRun = false;
            context.Installers.Add(Fill(Child<ClansMainInstaller>(scene, "ClansMainInstaller")));
            context.Installers.Add(Child<ClanCreateInstaller>(scene, "ClanCreateInstaller"));
            Child<ClanDataBrigde>(scene, "ClanDataBridge");
            var form = Fill(Child<CreateClan>(scene, "CreateClan"));
            form.gameObject.SetActive(false);
            scene.SetActive(true);
            context.Run();
            EngineLoop.RunFrames(1);

            // A new player's form is ready once the coins and the logos are in, with the default logo.
            form.gameObject.SetActive(true);
            FieldInfo coins = typeof(CreateClan).GetField("playerCurrencyAmount", BindingFlags.Instance | BindingFlags.NonPublic);
            Assert.True(EngineLoop.RunUntil(() => (float)coins.GetValue(form) == 0, 300));
            Image logo = (Image)typeof(CreateClan).GetField("clanLogoImage", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
            Assert.True(EngineLoop.RunUntil(() => logo.sprite != null, 300));

            // With the clan's price in coins, the form opened again creates the clan.
            Grant(new ItemsCollection { { "C_SOFT", (uint)ClanCreationInfo.Default.ClanPrice } });
            form.gameObject.SetActive(false);
            form.gameObject.SetActive(true);
            Assert.True(EngineLoop.RunUntil(() => (float)coins.GetValue(form) == ClanCreationInfo.Default.ClanPrice, 300));
            form.GetComponentsInChildren<InputField>()[0].text = "Riders";
            form.GetComponentsInChildren<InputField>()[1].text = "A clan";
            ((Button)typeof(CreateClan).GetField("clanCreationButton", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form)).onClick.Invoke();
            FieldInfo created = typeof(CreateClan).GetField("createdClanID", BindingFlags.Instance | BindingFlags.NonPublic);
            Assert.True(EngineLoop.RunUntil(() => !string.IsNullOrEmpty((string)created.GetValue(form)), 300));
        }
    }
}
