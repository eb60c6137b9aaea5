/*
 * Builds an in-memory catalog of game items and in-app purchase packages, keyed by label, and
 * groups them into typed lists for the rest of the game to look up. LoadItemDatabase resets every
 * collection. It then either uses the items already held by PlayliveManager.ResourcesInitializer
 * or fetches them from the server in pages of 100 through a coroutine. The item handler sorts each
 * item into a category by label substring or by its "item_type" and "Type" properties, then sorts
 * the lists and requests the IAP packages. The package handler fills the IAP dictionary and the
 * shop lists, and only then calls onSuccess. The dictionaries and private lists stay null until
 * LoadItemDatabase runs, so most getters cannot be used before it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Selrolor.Playlive;
using Selrolor.Playlive.Entities;
using Selrolor.Playlive.Services;
using UnityEngine;
using Selrolor.FenvaLin;
using Selrolor.CrossPromo.CrossPromoInternal;

namespace TdF.ResourcesManagement {
	public class ItemDatabase : Singleton<ItemDatabase> {
		/// <summary>
		/// Bike part lists, one per part type. LoadItemDatabase replaces them, and the item handler
		/// reassigns them with sorted copies, so a reference taken before a load no longer matches
		/// the field.
		/// </summary>
		public List<BikePartItem> I_Frames;
		public List<BikePartItem> I_Handlebars;
		public List<BikePartItem> I_Pedals;
		public List<BikePartItem> I_Shifters;
		public List<BikePartItem> I_Wheels;

		/// <summary>
		/// Upgrade items grouped by part type, with the same replace-and-resort lifecycle as the
		/// part lists.
		/// </summary>
		public List<BikeUpgradeItem> I_Frames_UpgradesDone;
		public List<BikeUpgradeItem> I_Handlebars_UpgradesDone;
		public List<BikeUpgradeItem> I_Pedals_UpgradesDone;
		public List<BikeUpgradeItem> I_Shifters_UpgradesDone;
		public List<BikeUpgradeItem> I_Wheels_UpgradesDone;

		private List<CyclistItem> I_Cyclists;
		private List<InventoryItem> I_TrainingSlots;
		private List<InventoryItem> I_TeamSlots;
		private List<InventoryItem> I_IAPs;
		private List<IAPPackage> IAPs_Features;
		private List<IAPPackage> IAPs_SoftCurrency;
		private List<IAPPackage> IAPs_HardCurrency;
		private List<IAPPackage> IAPs_Packs;
		private List<ShopPackItem> ShopPacksList;
		private List<InventoryItem> I_MoraleItems;
		private List<BoosterItem> I_BoosterItems;

		/// <summary>
		/// Every accepted item keyed by its label; a later item with the same label overwrites the
		/// earlier entry.
		/// </summary>
		private Dictionary<string, InventoryItem> itemDatabase;
		/// <summary>
		/// Google store packages keyed by their label after "_GOOGLESTORE" is removed.
		/// </summary>
		private Dictionary<string, IAPPackage> iapDatabase;


		/// <summary>
		/// Calling again discards everything loaded before. onSuccess fires only after both the
		/// item phase and the IAP phase finish; onFail receives the exception when either fetch
		/// fails.
		/// </summary>
		public void LoadItemDatabase(Action onSuccess, Action<Exception> onFail) {
			itemDatabase = new Dictionary<string, InventoryItem>();
			iapDatabase = new Dictionary<string, IAPPackage>();
			I_Frames = new List<BikePartItem>();
			I_Handlebars = new List<BikePartItem>();
			I_Pedals = new List<BikePartItem>();
			I_Shifters = new List<BikePartItem>();
			I_Wheels = new List<BikePartItem>();

			I_Frames_UpgradesDone = new List<BikeUpgradeItem>();
			I_Handlebars_UpgradesDone = new List<BikeUpgradeItem>();
			I_Pedals_UpgradesDone = new List<BikeUpgradeItem>();
			I_Shifters_UpgradesDone = new List<BikeUpgradeItem>();
			I_Wheels_UpgradesDone = new List<BikeUpgradeItem>();

			I_Cyclists = new List<CyclistItem>();
			I_TrainingSlots = new List<InventoryItem>();
			I_TeamSlots = new List<InventoryItem>();
			I_IAPs = new List<InventoryItem>();
			IAPs_Features = new List<IAPPackage>();
			IAPs_SoftCurrency = new List<IAPPackage>();
			IAPs_HardCurrency = new List<IAPPackage>();
			IAPs_Packs = new List<IAPPackage>();
			ShopPacksList = new List<ShopPackItem>();
			I_MoraleItems = new List<InventoryItem>();
			I_BoosterItems = new List<BoosterItem>();

			// Items cached by the resources initializer skip the network paging entirely.
			if ((PlayliveManager.ResourcesInitializer != null) && (PlayliveManager.ResourcesInitializer.Items != null)) {
				OnReceiveItems(PlayliveManager.ResourcesInitializer.Items, onSuccess, onFail);
			} else {
				Coroutiner.StartCoroutine(GetItemsInternal(onSuccess, onFail));
			}
		}

		/// <summary>
		/// Fetches one page at Offset and accumulates it into alreadyFetched. A full page starts a
		/// new coroutine for the next offset. Example: 230 items are fetched at offsets 0, 100 and
		/// 200, and the third page returns 30, which is under 100, so all 230 are processed. When
		/// the total is an exact multiple of 100, one extra request returns an empty page and ends
		/// the chain.
		/// </summary>
		private IEnumerator GetItemsInternal(Action onSuccess, Action<Exception> onFail, int offset = 0, List<Item> alreadyFetched = null) {
			ResourceCriteria criteria = new ResourceCriteria();
			criteria.Offset = (uint)offset;
			var request = Registry.ItemResourceRequestFactory.PrepareGetResourcesRequest(criteria);
			yield return request.Send();
			if (request.IsSuccessful) {
				if(alreadyFetched == null) {
					alreadyFetched = new List<Item>();
				}
				alreadyFetched.AddRange(request.Result.ToList());
				if(request.Result.Count >= 100) {
					Coroutiner.StartCoroutine(GetItemsInternal(onSuccess, onFail, offset+100, alreadyFetched));
				} else {
					OnReceiveItems(alreadyFetched, onSuccess, onFail);	
				}
				
			} else {
				// Errors go through PlayliveManager.HandleErrors, whose callback reports the
				// failure to onFail.
				PlayliveManager.Instance.HandleErrors(request.Error,
					ex => {
						OnReceiveItemsFail(ex, onFail);
				});
			}
		}

		public bool IsItemExists(string itemName)
		{
			return itemDatabase.ContainsKey(itemName);
		}

	    /// <summary>
	    /// Returns null for a null or unknown name, but logs an error only when the unknown name is
	    /// non-empty.
	    /// </summary>
	    public InventoryItem GetItem(string itemName)
		{
			// Checking for null first keeps a null key away from Dictionary.ContainsKey, which
			// would throw.
			if(itemName != null && IsItemExists(itemName))
			{
				return itemDatabase[itemName];
			}
			else
			{
				if (itemName != null && itemName != string.Empty) {
					Debug.LogError("[ItemDatabase] GetItem. Item " + itemName + " does not exist in our database");
				}
				return null;
			}
		}

		/// <summary>
		/// List.Find returns the first cyclist with that id, or null if none matches.
		/// </summary>
		public CyclistItem GetCyclistItemByID(int cyclistId)
		{
			return I_Cyclists.Find(c => (c.CyclistId == cyclistId));
		}

		public CyclistItem GetCyclistItemByItemName(string name)
		{
			return I_Cyclists.Find(c => (c.label == name));
		}

		/// <summary>
		/// Returns the live list instance, not a copy; any type without a case here gets null.
		/// </summary>
		public List<BikePartItem> GetBikePartList(BikePartType type)
		{
			switch (type)
			{
				case BikePartType.PEDAL:
					return I_Pedals;
				case BikePartType.WHEEL:
					return I_Wheels;
				case BikePartType.HANDLEBAR:
					return I_Handlebars;
				case BikePartType.FRAME:
					return I_Frames;
				case BikePartType.SHIFTER:
					return I_Shifters;
				default:
					return null;
			}
		}

		public List<BikeUpgradeItem> GetBikeUpgradeList(BikePartType type)
		{
			switch (type)
			{
				case BikePartType.PEDAL:
					return I_Pedals_UpgradesDone;
				case BikePartType.WHEEL:
					return I_Wheels_UpgradesDone;
				case BikePartType.HANDLEBAR:
					return I_Handlebars_UpgradesDone;
				case BikePartType.FRAME:
					return I_Frames_UpgradesDone;
				case BikePartType.SHIFTER:
					return I_Shifters_UpgradesDone;
				default:
					return null;
			}
		}

		public List<CyclistItem> GetCyclistsList()
		{
			return I_Cyclists;
		}

		public List<InventoryItem> GetTrainingSlotsList()
		{
			return I_TrainingSlots;
		}

		public List<InventoryItem> GetTeamSlotsList()
		{
			return I_TeamSlots;
		}

		public bool IsIAPExists(string IAPName)
		{
			return iapDatabase.ContainsKey(IAPName);
		}

		/// <summary>
		/// Unlike GetItem, this logs an error for every unknown name, including an empty one.
		/// </summary>
		public IAPPackage GetIAP(string IAPName)
		{
			if(IsIAPExists(IAPName))
			{
				return iapDatabase[IAPName];
			}
			else
			{
				Debug.LogError("[ItemDatabase] GetIAP. IAP " + IAPName + " does not exist in our database");
				return null;
			}
		}

		/// <summary>
		/// Scans all packages linearly and returns the first whose Content.StoreId matches; returns
		/// null before any load.
		/// </summary>
		public IAPPackage GetIAPByStoreId(string storeId)
		{
			if(iapDatabase != null) {
				return iapDatabase.Values.ToList().Find(p => p.Content.StoreId.Equals(storeId));
			}
			return null;
		}

		public List<ShopPackItem> GetShopPacksList()
		{
			return ShopPacksList;
		}

		public List<BoosterItem> GetBoosterItemsList() {
			return I_BoosterItems;
		}
		/// <summary>
		/// Returns the first shop pack whose IAPLabel is exactly "IAP_Starter-Pack", or null when
		/// none matches.
		/// </summary>
		public ShopPackItem GetStarterPackShopItem() {

			List<ShopPackItem> packlist = GetShopPacksList ();
			for (int i = 0; i < packlist.Count; i++) {
				if ((packlist [i].IAPLabel != null) && (packlist [i].IAPLabel == "IAP_Starter-Pack")) {
					return packlist [i];
				}
			}
			return null;
		}

		public List<IAPPackage> GetIAPShopList(IAPShopViewEnum view)
		{
			switch (view)
			{
			case IAPShopViewEnum.Feature:
				return IAPs_Features;
			case IAPShopViewEnum.SoftCurrency:
				return IAPs_SoftCurrency;
			case IAPShopViewEnum.HardCurrency:
				return IAPs_HardCurrency;
			case IAPShopViewEnum.Packs:
				return IAPs_Packs;
			default:
				return null;
			}
		}

		/// <summary>
		/// The label checks run in a fixed order, and each match ends with continue, so the first
		/// match wins. Apart from the exact currency labels, they use Contains, so a prefix
		/// anywhere in the label counts: a label containing both "IAP_" and "Booster_" is treated
		/// as an IAP item.
		/// </summary>
		private void OnReceiveItems(List<Item> items, Action onSuccess, Action<Exception> onFail)
		{
			foreach (var item in items)
			{
				// Each item has its own try, so an item that throws is logged and skipped while
				// the rest still load.
				try {
					if (item.Label.Equals("C_HARD") || item.Label.Equals("C_SOFT") || item.Label.Equals("SPIN_TOKEN") || item.Label.Equals("SPIN_TOKEN_BLUE"))
					{
						itemDatabase[item.Label] = new InventoryItem(item);
						continue;
					}

					if (item.Label.Contains("I_Cyclist_"))
					{
						CyclistItem cyclistItem = new CyclistItem(item);
						itemDatabase[item.Label] = cyclistItem;
						I_Cyclists.Add(cyclistItem);
						continue;
					}

					if (item.Label.Contains("IAP_"))
					{
						InventoryItem IAPInventory = new InventoryItem(item);
						itemDatabase[item.Label] = IAPInventory;
						I_IAPs.Add(IAPInventory);
						continue;
					}

					if (item.Label.Contains("TrainingSlots_"))
					{
						InventoryItem invItem = new InventoryItem(item);
						itemDatabase[item.Label] = invItem;
						I_TrainingSlots.Add(invItem);
						continue;
					}

					if (item.Label.Contains("TeamSlot_"))
					{
						InventoryItem invItem = new InventoryItem(item);
						itemDatabase[item.Label] = invItem;
						I_TeamSlots.Add(invItem);
						continue;
					}

					if (item.Label.Contains("Morale_"))
					{
						InventoryItem invItem = new InventoryItem(item);
						itemDatabase[item.Label] = invItem;
						I_MoraleItems.Add(invItem);
						continue;
					}

					if (item.Label.Contains("Booster_"))
					{
						BoosterItem boosterItem = new BoosterItem(item);
						itemDatabase[item.Label] = boosterItem;
						I_BoosterItems.Add(boosterItem);
						continue;
					}

					// Training config and upgrade slot items are stored only in the dictionary and
					// added to no list.
					if (item.Label.Contains("C_TrainConfig"))
					{
						InventoryItem invItem = new InventoryItem(item);
						itemDatabase[item.Label] = invItem;
						continue;
					}

					if (item.Label.Contains("UpgradeSlot_"))
					{
						InventoryItem invItem = new InventoryItem(item);
						itemDatabase[item.Label] = invItem;
						continue;
					}

					if (item.Label.Contains("I_ShopPack"))
					{
						ShopPackItem shopPackItem = new ShopPackItem(item);
						itemDatabase[item.Label] = shopPackItem;
						ShopPacksList.Add(shopPackItem);
						continue;
					}

					// "Type" holds the BikePartType name. Enum.Parse throws on a null or unknown
					// name, and the catch below takes that exception. Because the part was already
					// added to the dictionary, such an item stays in the dictionary but appears in
					// no list.
					string type = null;
					if (item.Properties.ContainsKey("Type")) {
						type = (string)item.Properties["Type"];
					}
					string itemType = null;
					if (item.Properties.ContainsKey("item_type")) {
						itemType = (string)item.Properties["item_type"];
					}

					// Items whose "item_type" is set but is neither "BikePart" nor "BikeUpgrade"
					// are dropped without a log.
					if (itemType != null) {
						if (itemType.Equals("BikePart"))
						{
							BikePartItem bikePart = new BikePartItem(item);
							itemDatabase[item.Label] = bikePart;

							switch ((BikePartType)Enum.Parse(typeof(BikePartType), type))
							{
								case BikePartType.FRAME:
									I_Frames.Add(bikePart);
									break;
								case BikePartType.HANDLEBAR:
									I_Handlebars.Add(bikePart);
									break;
								case BikePartType.PEDAL:
									I_Pedals.Add(bikePart);
									break;
								case BikePartType.SHIFTER:
									I_Shifters.Add(bikePart);
									break;
								case BikePartType.WHEEL:
									I_Wheels.Add(bikePart);
									break;
							}
						}
						else if (itemType.Equals("BikeUpgrade"))
						{
							BikeUpgradeItem bikeUpgrade = new BikeUpgradeItem(item);
							itemDatabase[item.Label] = bikeUpgrade;

							switch ((BikePartType)Enum.Parse(typeof(BikePartType), type))
							{
								case BikePartType.FRAME:
									I_Frames_UpgradesDone.Add(bikeUpgrade);
									break;
								case BikePartType.HANDLEBAR:
									I_Handlebars_UpgradesDone.Add(bikeUpgrade);
									break;
								case BikePartType.PEDAL:
									I_Pedals_UpgradesDone.Add(bikeUpgrade);
									break;
								case BikePartType.SHIFTER:
									I_Shifters_UpgradesDone.Add(bikeUpgrade);
									break;
								case BikePartType.WHEEL:
									I_Wheels_UpgradesDone.Add(bikeUpgrade);
									break;
							}
						}
					} else {
						string itemSubType = null;
						if (item.Properties.ContainsKey("item_type")) {
							itemSubType = (string)item.Properties["item_type"];
						}
						if (itemSubType == "CHANCE_LV_T" || itemSubType == "CHANCE_LV_S" || itemSubType == "CHANCE_LV_M" ) {
							itemDatabase[item.Label] = new InventoryItem(item);
						}
					}
				} catch (Exception e) {
					Debug.LogError("[ItemDatabase] Failed to process: " + item.Label + ", exception: " + e);
				}
			}

			//Sort lists by level or slot count
			I_Frames = I_Frames.OrderBy(e => Convert.ToInt32(e.GetItemLevel())).ToList();
			// OrderBy is a stable sort, so parts with the same level keep the order the server
			// returned them in.
			I_Handlebars = I_Handlebars.OrderBy(e => Convert.ToInt32(e.GetItemLevel())).ToList();
			I_Pedals = I_Pedals.OrderBy(e => Convert.ToInt32(e.GetItemLevel())).ToList();
			I_Shifters = I_Shifters.OrderBy(e => Convert.ToInt32(e.GetItemLevel())).ToList();
			I_Wheels = I_Wheels.OrderBy(e => Convert.ToInt32(e.GetItemLevel())).ToList();

			I_Frames_UpgradesDone = I_Frames_UpgradesDone.OrderBy(e => Convert.ToInt32(e.GetItemLevel())).ToList();
			I_Handlebars_UpgradesDone = I_Handlebars_UpgradesDone.OrderBy(e => Convert.ToInt32(e.GetItemLevel())).ToList();
			I_Pedals_UpgradesDone = I_Pedals_UpgradesDone.OrderBy(e => Convert.ToInt32(e.GetItemLevel())).ToList();
			I_Shifters_UpgradesDone = I_Shifters_UpgradesDone.OrderBy(e => Convert.ToInt32(e.GetItemLevel())).ToList();
			I_Wheels_UpgradesDone = I_Wheels_UpgradesDone.OrderBy(e => Convert.ToInt32(e.GetItemLevel())).ToList();

			// Slot items are ordered by their numeric "slots" property, with the smallest slot
			// count first.
			I_TrainingSlots = I_TrainingSlots.OrderBy(e => Convert.ToInt32(e.playliveItem.Properties["slots"])).ToList();
			I_TeamSlots = I_TeamSlots.OrderBy(e => Convert.ToInt32(e.playliveItem.Properties["slots"])).ToList();

	        // The IAP packages are requested only after the items are sorted. onSuccess is passed
	        // along so the caller's success waits for this phase too.
	        Singleton<PlayliveManager>.Instance.GetIAPPackages(iapPackages => OnReceiveItems(iapPackages, onSuccess),
				ex => {
					OnReceiveItemsFail(ex, onFail);
				});
		}

		/// <summary>
		/// Only packages whose Content.Store is "google" are kept. Each one's Label is rewritten in
		/// place without "_GOOGLESTORE", so "X_GOOGLESTORE" is stored and looked up as "X". The
		/// "Shop_View" property is parsed by name to choose the shop list.
		/// </summary>
		private void OnReceiveItems(IList<IAPPackage> iapPackages, Action onSuccess)
		{
			foreach (var iap in iapPackages) {
				if (iap.Content.Store == "google") {
					iap.Label = iap.Label.Replace ("_GOOGLESTORE", string.Empty);
					iapDatabase [iap.Label] = iap;
					switch ((IAPShopViewEnum)Enum.Parse (typeof(IAPShopViewEnum), (string)iap.Properties ["Shop_View"])) {
					case IAPShopViewEnum.Feature:
						IAPs_Features.Add (iap);
						break;
					case IAPShopViewEnum.SoftCurrency:
						IAPs_SoftCurrency.Add (iap);
						break;
					case IAPShopViewEnum.HardCurrency:
						IAPs_HardCurrency.Add (iap);
						break;
					case IAPShopViewEnum.Packs:
						IAPs_Packs.Add (iap);
						break;
					default:
						break;
					}
				}
			}

			//Sort lists by order
			IAPs_Features = IAPs_Features.OrderBy(e => Convert.ToInt32(e.Properties["Order"])).ToList();
			// Packages are ordered by their numeric "Order" property; the stable sort keeps ties
			// in arrival order.
			IAPs_SoftCurrency = IAPs_SoftCurrency.OrderBy(e => Convert.ToInt32(e.Properties["Order"])).ToList();
			IAPs_HardCurrency = IAPs_HardCurrency.OrderBy(e => Convert.ToInt32(e.Properties["Order"])).ToList();
			IAPs_Packs = IAPs_Packs.OrderBy(e => Convert.ToInt32(e.Properties["Order"])).ToList();

			// Reached only after both phases, so callers see a fully filled item dictionary and
			// IAP dictionary.
			if (onSuccess != null) onSuccess();
		}

		/// <summary>
		/// Logs the message and forwards the exception; a null onFail is tolerated.
		/// </summary>
		private void OnReceiveItemsFail(Exception ex, Action<Exception> onFail)
		{
			Debug.LogError("[ItemDatabase] OnReceiveItemsFail. ex:" + ex.Message);
			if (onFail != null) onFail(ex);
		}
	}
}
