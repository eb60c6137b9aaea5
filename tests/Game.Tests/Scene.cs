using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Selrolor.Playlive;
using Selrolor.Playlive.Entities;
using Selrolor.Social.Clans;
using Selrolor.TdF;
using TdF.Player;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static StartScene;

namespace Game.Tests
{
    /// <summary>
    /// Builds for the tests what a scene would hold: its objects and their children, the fields it
    /// sets, its modals; and the fresh home, start and server grants the tests begin with.
    /// </summary>
    static class Scene
    {
        const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        // A fresh home for the stand-ins' files and a fresh engine, nothing downloaded yet, as in
        // a new process; returns the home it replaces.
        public static string Fresh(string name)
        {
            string previousHome = Environment.GetEnvironmentVariable("GAME_STANDIN_HOME");
            Environment.SetEnvironmentVariable("GAME_STANDIN_HOME", Path.Combine(Path.GetTempPath(), name + "-" + Guid.NewGuid().ToString("N")));
            EngineLoop.Reset();
            TdF.ResourcesManagement.DownloadedSpreadsheetData.Clear();
            return previousHome;
        }

        // The engine stopped and the home Fresh replaced given back.
        public static void End(string previousHome)
        {
            EngineLoop.Reset();
            Environment.SetEnvironmentVariable("GAME_STANDIN_HOME", previousHome);
        }

        // A fresh player started to the main menu, as the start scene does; returns the home replaced.
        public static string Started(string name)
        {
            string previousHome = Fresh(name);
            Assert.True(StartScene.Run(StartScene.Build(), () => { }));
            return previousHome;
        }

        // The program started again: no session, no store yet.
        public static void Restart()
        {
            EngineLoop.Reset();
            NoStore();
            typeof(Selrolor.Playlive.Services.SessionProvider).GetProperty("Session").SetValue(Selrolor.Playlive.Registry.SessionProvider, null);
            Assert.True(StartScene.Run(StartScene.Build(), () => { }));
        }

        // Another device: its own device id and preferences, the same server.
        public static void NewDevice()
        {
            File.Delete(Path.Combine(Application.HomeFolder, "device-id"));
            PlayerPrefs.DeleteAll();
            PlayerPrefs.Save();
            Restart();
        }

        // A service as the scene's clan-creation screen has it injected.
        public static T Service<T>(GameObject clans)
        {
            CreateClan screen = clans.GetComponentInChildren<CreateClan>(true);
            return (T)typeof(CreateClan).GetProperties(BindingFlags.Instance | BindingFlags.NonPublic).First(p => p.PropertyType == typeof(T)).GetValue(screen);
        }

        // A clan the player creates through the scene's creation service; returns its id.
        public static string NewClan(GameObject clans, string name)
        {
            string clanId = null;
            Service<IClanCreateService>(clans).TryToCreateAClan(new ClanBasicInfo(name, 1, "Riders", 0, "FR"), id => clanId = id);
            Assert.True(EngineLoop.RunUntil(() => clanId != null, 300));
            return clanId;
        }

        // A launch finds no store connection (IAPManager keeps it in statics across starts).
        public static void NoStore()
        {
            foreach (string name in new[] { "m_StoreController", "m_StoreExtensionProvider" })
                typeof(TdF.Shop.IAPManager).GetField(name, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        }

        // Grants items on the server, as a reward would, and reloads the player's inventory.
        public static void Grant(ItemsCollection items)
        {
            var grant = new ModificationOrder { ProfileId = PlayerProfile.Instance.GetProfile().Id, IdempotencyId = Guid.NewGuid().ToString(), ToAdd = items };
            IRequest<Inventory> granting = Registry.InventoryRequestFactory.PrepareModifyInventoryRequest(grant);
            PlayerInventory.Instance.StartCoroutine(granting.Send());
            Assert.True(EngineLoop.RunUntil(() => granting.IsFinished, 300));
            Assert.True(granting.IsSuccessful, granting.Error?.ToString());
            LoadInventory();
        }

        // The player's inventory loaded again from the server.
        public static void LoadInventory()
        {
            string outcome = null;
            PlayerInventory.Instance.LoadPlayerInventory(() => outcome = "loaded", ex => outcome = ex.ToString());
            Assert.True(EngineLoop.RunUntil(() => outcome != null, 300));
            Assert.Equal("loaded", outcome);
        }

        // A scene object as it is before the scene is switched on.
        public static GameObject Inactive(string name)
        {
            GameObject go = new GameObject(name);
            go.SetActive(false);
            return go;
        }

        public static T Child<T>(GameObject parent, string name) where T : Component
        {
            GameObject child = new GameObject(name);
            child.transform.SetParent(parent.transform, false);
            return child.AddComponent<T>();
        }

        public static GameObject Child(GameObject parent, string name)
        {
            return Child<RectTransform>(parent, name).gameObject;
        }

        // A screen or panel as the scene holds it: on its own canvas, with its animator.
        public static T Screen<T>(GameObject parent, string name) where T : Component
        {
            GameObject screen = Child(parent, name);
            screen.AddComponent<Canvas>();
            screen.AddComponent<Animator>();
            return screen.AddComponent<T>();
        }

        // The menu scene's screen manager (its own start is the menu's, not the tests') on the
        // main screen, and the modal manager holding the modals made so far.
        public static TDFScreenManager Menu()
        {
            TDFScreenManager screens = Fill(Child<TDFScreenManager>(Inactive("TDFScreenManager"), "Screens"));
            ScreenManager.Instance = screens;
            screens.currentScreen = Screen<AbstractScreen>(new GameObject("Canvas"), "MainScreen");
            screens.currentScreen.Build();
            Modals();
            return screens;
        }

        // The menu scene's screen manager on its main screen (inactive until the caller has added
        // the rest), with the wheel of fortune, the loading screen and the fade its start reads.
        public static TDFScreenManager MenuScreens(GameObject menu)
        {
            var manager = menu.AddComponent<TDFScreenManager>();
            manager.screenList = new AbstractScreen[0];
            manager.currentScreen = manager.MainScreen = Screen<AbstractScreen>(menu, "MainScreen");
            GameObject wheel = Child(menu, "WheelOfFortuneScreen");
            wheel.AddComponent<Selrolor.WheelOfFortune.WheelOfFortune>();
            Fill(manager.WheelOfFortuneScreen = wheel.AddComponent<WheelOfFortuneScreen>());
            manager.LoadingScreen = new GameObject("Loading");
            manager.AnimatorFade = menu.AddComponent<Animator>();
            return manager;
        }

        // The main screen's daily rewards (not yet set up) and their claim modal, each listing the
        // seven days, and the screens and popups a claim reaches.
        public static DailyRewardsContainer DailyRewards()
        {
            ClaimDailyRewardModal modal = Modal<ClaimDailyRewardModal>("ClaimDailyRewardModal");
            GameObject[] slots = Enumerable.Range(1, 3).Select(i => Child(modal.gameObject, "Slot" + i)).ToArray();
            SetField(modal, "extraParents", slots.Select(g => g.transform).ToList());
            SetField(modal, "extraQuantities", slots.Select(g => Child<TextMeshProUGUI>(g, "Quantity")).ToList());
            SetField(modal, "extraBikePartLevels", slots.Select(g => Child<TextMeshProUGUI>(Child(g, "Level"), "Label")).ToList());
            SetField(modal, "extraIcons", slots.Select(g => Child<Image>(g, "Icon")).ToList());
            SetField(modal, "selectedStates", slots.Select(g => Child(g, "Selected")).ToList());
            Modal<BikePartsReceivedInfoPopup>("BikePartsReceivedInfoPopupModal");
            TDFScreenManager screens = Menu();
            screens.DailyTasksScreen = Screen<DailyTasksScreen>(new GameObject("DailyTasksCanvas"), "DailyTasksScreen");
            GameObject hub = Inactive("MainScreen");
            DailyRewardsContainer rewards = Fill(Child<DailyRewardsContainer>(hub, "DailyRewards"));
            // The hub's and the modal's containers each list the seven days.
            Func<Component, List<DailyRewardEntry>> week = c => Enumerable.Range(1, 7).Select(d => Fill(Child<DailyRewardEntry>(c.gameObject, "Day" + d))).ToList();
            SetField(rewards, "dailyRewardEntries", week(rewards));
            Component modalRewards = (Component)Get(modal, "rewardsContainer");
            SetField(modalRewards, "dailyRewardEntries", week(modalRewards));
            hub.SetActive(true);
            return rewards;
        }

        // The scene's ModalManager.
        public static ModalManager Modals()
        {
            if (ModalManager.Instance == null) new GameObject("Modals").AddComponent<ModalManager>();
            return ModalManager.Instance;
        }

        // A modal of the scene, filled, under its ModalManager and inactive until opened.
        public static T Modal<T>(string name) where T : AbstractModalController
        {
            GameObject modal = Inactive(name);
            modal.transform.SetParent(Modals().transform);
            T controller = Fill(modal.AddComponent<T>());
            ModalManager.Instance.modals.Add(controller);
            return controller;
        }

        // Gives each unset serialized field of a component that holds scene objects (lists and arrays
        // too) fresh ones, as the scene would, and fills the components made so, depth levels down.
        public static T Fill<T>(T component, int depth = 3) where T : Component
        {
            // The fields of the component's own classes, not those its bases hold for the screen manager.
            for (Type t = component.GetType(); t.Assembly == typeof(AbstractScreen).Assembly && t != typeof(AbstractScreen) && t != typeof(InteractiveElement); t = t.BaseType)
            {
                foreach (FieldInfo field in t.GetFields(Declared))
                {
                    object value = field.GetValue(component);
                    bool list = field.FieldType.IsArray || field.FieldType.IsGenericType && field.FieldType.GetGenericTypeDefinition() == typeof(List<>);
                    Type type = field.FieldType.IsArray ? field.FieldType.GetElementType() : list ? field.FieldType.GetGenericArguments()[0] : field.FieldType;
                    bool scene = typeof(UnityEngine.Object).IsAssignableFrom(type) && !type.IsAbstract;
                    if (!field.IsPublic && field.GetCustomAttribute<SerializeField>() == null || !(scene || list && value == null)
                        || (list ? value != null && ((IList)value).Count > 0 : !(value == null || value is UnityEngine.Object o && o == null))) continue;
                    var made = Enumerable.Range(0, !list ? 1 : scene || type.IsValueType ? 10 : 0).Select(i => scene ? Made(component, field.Name, type, depth) : Activator.CreateInstance(type)).ToArray();
                    if (!list) field.SetValue(component, made[0]);
                    else
                    {
                        var items = (IList)Activator.CreateInstance(field.FieldType.IsArray ? type.MakeArrayType() : field.FieldType, field.FieldType.IsArray ? new object[] { made.Length } : new object[0]);
                        for (int i = 0; i < made.Length; i++) if (field.FieldType.IsArray) items[i] = made[i]; else items.Add(made[i]);
                        field.SetValue(component, items);
                    }
                }
            }
            return component;
        }

        static object Made(Component parent, string name, Type type, int depth)
        {
            if (!typeof(Component).IsAssignableFrom(type) && type != typeof(GameObject))
                return type == typeof(Material) ? new Material((Shader)null) : Activator.CreateInstance(type, true);
            // Each in a holder of its own, as a prefab nests its parts; under a UI object, UI objects.
            Type[] ui = parent.transform is RectTransform ? new[] { typeof(RectTransform) } : new Type[0];
            var holder = new GameObject(name, ui);
            holder.transform.SetParent(parent.transform);
            var child = new GameObject(name, ui);
            child.transform.SetParent(holder.transform);
            if (type == typeof(GameObject)) return child;
            if (typeof(UnityEngine.UI.Selectable).IsAssignableFrom(type)) child.AddComponent<UnityEngine.UI.Image>();
            Component made = child.GetComponent(type) ?? child.AddComponent(type);
            if (depth > 0) Fill(made, depth - 1);
            return made;
        }

        // The clan scene: its context with the two installers, the bridge to the player's profile
        // and the creation form (inactive until opened); the scene's other views go in with
        // views before the context runs.
        public static Selrolor.Social.Clans.CreateClan ClanCreation(Action<GameObject> views = null)
        {
            GameObject scene = Inactive("ClanScene");
            var context = scene.AddComponent<Zenject.SceneContext>();
            context.autoRun = false;
            context.Installers.Add(Fill(Child<ClansMainInstaller>(scene, "ClansMainInstaller")));
            context.Installers.Add(Child<Selrolor.Social.Clans.ClanCreateInstaller>(scene, "ClanCreateInstaller"));
            Child<ClanDataBrigde>(scene, "ClanDataBridge");
            var form = Fill(Child<Selrolor.Social.Clans.CreateClan>(scene, "CreateClan"));
            form.gameObject.SetActive(false);
            views?.Invoke(scene);
            scene.SetActive(true);
            context.Run();
            EngineLoop.RunFrames(1);
            return form;
        }

        // One of the game's services (its service locator is internal to the game).
        public static T Locator<T>(string service)
        {
            Type locator = typeof(GameDataManager).Assembly.GetType("Selrolor.TdF.ServiceLocator");
            return (T)locator.GetProperty(service).GetValue(locator.BaseType.GetProperty("Instance").GetValue(null));
        }

        // A prefab of the scene: a filled component on an object of its own, kept out of the scene.
        public static GameObject Prefab<T>(string name) where T : Component
        {
            return Fill(Child<T>(Inactive(name + "Prefab"), name)).gameObject;
        }

        // A rider card as its prefab holds it.
        public static GameObject Card()
        {
            return Prefab<CyclistCardView>("CyclistCard");
        }

        // The player's team named, as when he created it.
        public static void NameTeam(string team)
        {
            bool named = false;
            PlayerProfile.Instance.SetUniqueTeamName(false, team, ok => named = true);
            Assert.True(EngineLoop.RunUntil(() => named, 300));
        }

        // A request sent and answered with success.
        public static IRequest<T> Send<T>(IRequest<T> request)
        {
            PlayliveCoroutineHandler.Instance.StartCoroutine(request.Send());
            Assert.True(EngineLoop.RunUntil(() => request.IsFinished, 300));
            Assert.True(request.IsSuccessful, request.Error?.ToString());
            return request;
        }

        // The team panel's team controller.
        public static TeamController TeamOf(TDFScreenManager menu)
        {
            return (TeamController)Get(menu.TeamWidget, "teamController");
        }

        // A label the scene set, and its text.
        public static TextMeshProUGUI Label(object owner, string field)
        {
            return (TextMeshProUGUI)Get(owner, field);
        }

        public static string Text(object view, string field)
        {
            return Label(view, field).text;
        }

        // The value of a field the scene set, private or not.
        public static object Get(object target, string name)
        {
            Type type = target.GetType();
            while (type.GetField(name, Declared) == null)
                type = type.BaseType;
            return type.GetField(name, Declared).GetValue(target);
        }
    }
}
