/*
 * Keeps a client-side copy of the player's server inventory as label-to-count pairs, and from it
 * derives currency balances, owned cyclists, bike parts split by type, boosters, upgrade slots and
 * the highest training and team slot items. Every change, whether adding, removing or buying a
 * slot, is sent as a coroutine request. On success it is followed by LoadPlayerInventory, whose
 * NewInventoryReceived rebuilds the derived lists before the caller is called back. Affordability
 * checks compare an item's alternative prices with the loaded counts, and purchases use the first
 * price that passes. Most readers assume at least one load has completed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Selrolor.Playlive;
using Selrolor.Playlive.Entities;
using Selrolor.Playlive.Services;
using Selrolor.Social.Clans;
using Selrolor.TdF;
using TdF.Shop;
using TdF.ResourcesManagement;
using UnityEngine;
using Selrolor.CrossPromo.CrossPromoInternal;

namespace TdF.Player
{
	public class PlayerInventory : Singleton<PlayerInventory>
	{		
		/// <summary>
		/// Raw label-to-count collection from the last successful load; replaced wholesale by
		/// NewInventoryReceived and null until then.
		/// </summary>
		private Selrolor.Playlive.Entities.ItemsCollection playerInventory;
		
		private List<CyclistItem> ownedCyclists = new List<CyclistItem>();
		
		/// <summary>
		/// Per-type part lists rebuilt on every load; each entry is a distinct part item (type plus
		/// level) present in the inventory, while the counts stay in playerInventory.
		/// </summary>
		public List<BikePartItem> PlayerBikePartsFrames = new List<BikePartItem>();
		public List<BikePartItem> PlayerBikePartsHandlebars = new List<BikePartItem>();
		public List<BikePartItem> PlayerBikePartsPedals = new List<BikePartItem>();
		public List<BikePartItem> PlayerBikePartsShifters = new List<BikePartItem>();
		public List<BikePartItem> PlayerBikePartsWheels = new List<BikePartItem>();
		
		private List<UpgradeSlotStaticData> ownedUpgradeSlots = new List<UpgradeSlotStaticData>();
		
		public List<BoosterItem> OwnedBoosters = new List<BoosterItem>();
		
		/// <summary>
		/// Builds a new list on each access, so callers may modify it freely.
		/// </summary>
		public List<int> BoughtCyclistsIds => ownedCyclists.Select(x => x.CyclistId).ToList();
		
		/// <summary>
		/// Training slot item with the highest "slots" property seen so far; it is not cleared on
		/// reload and is only replaced by an item offering more slots.
		/// </summary>
		private InventoryItem currentTrainingSlots;
		
		/// <summary>
		/// Same rule as currentTrainingSlots, but for team slots; Reset is the only place that
		/// clears it.
		/// </summary>
		private InventoryItem currentTeamSlot;
		
		/// <summary>
		/// Set when a load meets the C_SOFT label and kept across later loads.
		/// </summary>
		private InventoryItem softCurrency;

		private InventoryItem hardCurrency;

		/// <summary>
		/// Reads 0 until a load has seen the currency item, or when its label is absent from the
		/// current collection.
		/// </summary>
		public int SoftCurrencyAmount => (this.softCurrency != null && this.playerInventory.ContainsKey(this.softCurrency.label)) ? Convert.ToInt32(this.playerInventory[this.softCurrency.label]) : 0;
		public int HardCurrencyAmount => (this.hardCurrency != null && this.playerInventory.ContainsKey(this.hardCurrency.label)) ? Convert.ToInt32(this.playerInventory[this.hardCurrency.label]) : 0;

		/// <summary>
		/// Loads for the current profile; on success the derived state is rebuilt before onSuccess
		/// runs, while failures are logged and passed to onFail.
		/// </summary>
		public void LoadPlayerInventory(Action onSuccess, Action<Exception> onFail)
		{			
			Coroutiner.StartCoroutine(GetPlayerInventoryInternal(Singleton<PlayerProfile>.Instance.GetProfile().Id,	
				inventory => {
					NewInventoryReceived(inventory, onSuccess);
				},				
				ex => {
					InventoryReceiveFailed(ex, onFail);
				}));
		}

		/// <summary>
		/// Sends the get request and waits for it, then reports exactly one outcome: the error
		/// handler, errorCallback, or the item collection.
		/// </summary>
		private System.Collections.IEnumerator GetPlayerInventoryInternal(string profileId, Action<ItemsCollection> callback, Action<Exception> errorCallback)
		{
			var request = Registry.InventoryRequestFactory.PrepareGetInventoryRequest(profileId);
			yield return request.Send();

			if (!request.IsSuccessful)
			{
				Singleton<PlayliveManager>.Instance.HandleErrors(request.Error, errorCallback);
				yield break;
			}

			// A successful request with no result is still treated as a failure.
			if (request.Result == null)
			{
				if (errorCallback != null)
				{
					errorCallback(new Exception("Get inventory problem"));
				}
				yield break;
			}

			callback(request.Result.Items);
		}

		public ItemsCollection GetInventory()
		{
			// The assertion only reports the problem; null is still returned before the first
			// load.
			Helpers.AssertError(this.playerInventory != null, "PlayerInventory::GetInventory - Inventory not loaded, returning null!");
			return this.playerInventory;
		}

		/// <summary>
		/// Silently does nothing, calling neither callback, when no higher tier exists.
		/// </summary>
		public void UpgradeTrainingSlots(Action onSuccess, Action<Exception> onFail)
		{
			if (IsTrainingSlotUpgradeAvailable())
			{
				var trainingSlotsList = ItemDatabase.Instance.GetTrainingSlotsList(); //from 1
				// The list starts at one slot, so the current slot count indexes the next tier:
				// owning 2 slots picks index 2, the 3-slot item.
				var item = trainingSlotsList[GetTrainingSlotsNumber()]; //we get next
				var price = GetFirstAffordablePrice(item);
				// The reload picks up the new slot item, which NewInventoryReceived then promotes
				// to currentTrainingSlots.
				ShopManager.Instance.BuyItem(item, price, () => {
					PlayerInventory.Instance.LoadPlayerInventory(onSuccess, onFail);
				}, onFail, 1);
			}
		}
		
		/// <summary>
		/// These static helpers read required levels from level static data; the availability
		/// checks below compare them to the player's level.
		/// </summary>
		public static int RequiredXPLevelForClubs()
		{
			return GameDataManager.Instance.LevelStaticData.LevelRequiredForClubs; 
		}

		public static int RequiredXPLevelForOneOnOne()
		{
			return GameDataManager.Instance.LevelStaticData.LevelRequiredForOneOnOne;
		}

		public static int RequiredXPLevelForStaff()
		{
			return GameDataManager.Instance.LevelStaticData.LevelRequiredForStaff;
		}

		public static int RequiredXPLevelForWeather()
		{
			return GameDataManager.Instance.LevelStaticData.LevelRequiredForWeather;
		}

		public static bool AreClubsAvailable()
		{
			// Inclusive comparison: required level 5 with player level 5 yields true.
			return RequiredXPLevelForClubs() <= GameDataManager.Instance.PlayerStateData.Level;
		}
		
		public static bool IsOneOneOneAvailable()
		{
			return RequiredXPLevelForOneOnOne() <= GameDataManager.Instance.PlayerStateData.Level;
		}

		public static bool IsStaffAvailable()
		{
			return RequiredXPLevelForStaff() <= GameDataManager.Instance.PlayerStateData.Level;
		}

		public static bool IsWeatherAvailable()
		{
			return RequiredXPLevelForWeather() <= GameDataManager.Instance.PlayerStateData.Level;
		}
		
		/// <summary>
		/// LastUnlockedTeamSlot returns a slot count that doubles as the next index: with 3
		/// unlocked and 5 listed, index 3 is checked; with 5 unlocked, 5 &gt; 5 fails and false is
		/// returned.
		/// </summary>
		public bool IsNextTeamSlotAffordable()
		{
			var teamSlotsList = ItemDatabase.Instance.GetTeamSlotsList(); //from 1
			var lastUnlockedItem = LastUnlockedTeamSlot();
			if (teamSlotsList.Count > lastUnlockedItem)
			{
				var item = teamSlotsList[lastUnlockedItem]; //from 0
				var price = GetFirstAffordablePrice(item);
				if(price != null)
				{
					return true;
				}
			}

			return false;
		}

		public void BuyNextTeamSlot(Action onSuccess, Action<Exception> onFail)
		{
			BuyTeamSlot(LastUnlockedTeamSlot(), onSuccess, onFail);
		}

		/// <summary>
		/// Analytics events are sent right after the purchase starts, not after it succeeds.
		/// </summary>
		public void BuyTeamSlot(int index, Action onSuccess, Action<Exception> onFail)
		{
			var teamSlotsList = ItemDatabase.Instance.GetTeamSlotsList(); //from 1
			var item = teamSlotsList[index]; //from 0
			var price = GetFirstAffordablePrice(item);
			ShopManager.Instance.BuyItem(item, price, () => {
				PlayerInventory.Instance.LoadPlayerInventory(onSuccess, onFail);
			}, onFail, 1);

			// Event names are one-based: index 0 is reported as "Teamset_1".
			GameAnalyticsSDK.GameAnalytics.NewDesignEvent("TeamSets:Teamset_" + (index + 1) + "_Bought");
			// Only the first price entry is reported, with underscores stripped from its key, so
			// "C_SOFT" becomes "CSOFT"; an empty price gives "UNDEFINED" and 0.
			GameAnalyticsSDK.GameAnalytics.NewResourceEvent(
					GameAnalyticsSDK.GAResourceFlowType.Sink,
					price.Keys.Count > 0 ? price.Keys.First().Replace("_", string.Empty) : "UNDEFINED",
					price.Values.Count > 0 ? (int)price.Values.First() : 0,
					"TeamSlot", "TeamSlotUnlock");
			// A second sink event, tagged "AfterIAP", is sent when the IAP manager reports a
			// recent in-game purchase.
			if(Singleton<IAPManager>.Instance.LastIAPMade30MinsAgoIngame())
			{
				GameAnalyticsSDK.GameAnalytics.NewResourceEvent(
					GameAnalyticsSDK.GAResourceFlowType.Sink,
					price.Keys.Count > 0 ? price.Keys.First().Replace("_", string.Empty) : "UNDEFINED",
					price.Values.Count > 0 ? (int)price.Values.First() : 0,
					"AfterIAP", "TeamSlot");
			}
		}
		
		public int GetAmountOfUnlockedUpgradeSlots()
		{
			// Counts upgrade slot items found by the last load.
			return ownedUpgradeSlots != null ? ownedUpgradeSlots.Count : 1;
		}
		
		public bool HasEnoughtBikePartsForUpgrade(BikeUpgradeItem upgrade)
		{
			// Looks up the part matching the upgrade's type and level and compares how many the
			// player holds with the count the upgrade requires.
			int bikePartsAmount = GetAmountOfBikeParts(upgrade.Type, upgrade.Level);
			return bikePartsAmount >= upgrade.UpgradeStartPriceBikePartCount;
		}

		public int GetAmountOfBikeParts(BikePartType type, int level)
		{
			// Lists hold only parts present at the last load, so a missing match returns 0.
			var bikePart = GetBikePartsList(type).Find(i => i.Level == level);
			if(bikePart != null)
			{
				return GetAmountOfItemsPlayerHas(bikePart.playliveItem);
			}
			return 0;
		}
		
		/// <summary>
		/// Checks only the lists built by the last load, so it is true for any part of that type
		/// and level present then, whatever its count.
		/// </summary>
		public bool EverHadBikePartOfTypeAndLevel(BikePartType type, int level)
		{
			var bikePart = GetBikePartsList(type).Find(i => i.Level == level);
			if(bikePart != null)
			{
				return true;
			}
			return false;
		}
		
		public List<BikePartItem> GetBikePartsList(BikePartType type)
		{
			switch (type)
			{
				case BikePartType.PEDAL:
					return PlayerBikePartsPedals;
				case BikePartType.WHEEL:
					return PlayerBikePartsWheels;
				case BikePartType.HANDLEBAR:
					return PlayerBikePartsHandlebars;
				case BikePartType.FRAME:
					return PlayerBikePartsFrames;
				case BikePartType.SHIFTER:
					return PlayerBikePartsShifters;
			}

			// Unmatched types give null, which callers that call Find on the result do not guard
			// against.
			return null;
		}

		/// <summary>
		/// When no idempotency id is supplied, a fresh one is generated per call, so only callers
		/// that pass the same id again share one server operation.
		/// </summary>
		public void RemoveItems(ItemsCollection items,
			Action<bool> callback = null,
			Action<Exception> errorCallback = null,
			string idempotencyId = null)
		{
			if (idempotencyId == null)
			{
				idempotencyId = Helpers.GenerateIdempotencyId();//this is to prevent double taking out of the inventory
			}

			// Strips zero entries from the caller's own collection in place.
			items = RemoveZeroQuantityElements(items);
			
			// With nothing left to remove, no request is sent and the callback gets true at once.
			if (items != null && items.Count > 0)
			{
				Coroutiner.StartCoroutine(RemoveItemsFromInventoryInternal(
					items,
					Singleton<PlayerProfile>.Instance.GetProfile().Id,
					idempotencyId,
					success => {
						// The reload runs before the callback, so the callback sees refreshed
						// counts.
						LoadPlayerInventory(() => {
							if (callback != null)
							{
								callback.Invoke(success);
							}
						}, errorCallback);
					},
					errorCallback
				));
			}
			else
			{
				if (callback != null)
				{
					callback(true);
				}
			}
		}

		/// <summary>
		/// Keys are gathered first and removed in a second pass, so the collection is not changed
		/// while it is being enumerated.
		/// </summary>
		private ItemsCollection RemoveZeroQuantityElements(ItemsCollection items)
		{
			List<string> zeroKey = new List<string>();
			foreach (var key in items)
			{
				if (key.Value == 0)
					zeroKey.Add(key.Key);
			}
			for (int i = 0; i < zeroKey.Count; i++)
			{
				items.Remove(zeroKey[i]);
			}
			return items;
		}

		private System.Collections.IEnumerator RemoveItemsFromInventoryInternal(ItemsCollection itemsCollection,
			string profileId, string idempotencyId, Action<bool> callback, Action<Exception> errorCallback)
		{
			IRequest<Inventory> request = null;
			// C# forbids yield return inside a try block that has a catch, so only request
			// preparation is guarded; on failure both errorCallback and the error handler run,
			// request stays null and the coroutine ends.
			try
			{
				var order = new ModificationOrder()
				{
					ProfileId = profileId,
					IdempotencyId = idempotencyId,
					ToRemove = itemsCollection
				};
				request = Registry.InventoryRequestFactory.PrepareModifyInventoryRequest(order);
			}
			catch (Exception ex)
			{
				if (errorCallback != null)
				{
					errorCallback(ex);
				}
				Singleton<PlayliveManager>.Instance.HandleErrors(ex);
			}

			if (request != null)
			{
				yield return request.Send();

				if (!request.IsSuccessful)
				{
					Singleton<PlayliveManager>.Instance.HandleErrors(request.Error, errorCallback);
					yield break;
				}

				if (request.Result == null)
				{
					if (errorCallback != null)
					{
						errorCallback(new Exception("Remove from inventory problem"));
					}
					yield break;
				}

				callback(true);
			}
		}

		/// <summary>
		/// Casts to uint before delegating to the unsigned overload.
		/// </summary>
		public void RemoveCurrencies(int softCurrencyAmount, int hardCurrencyAmount, Action<bool> callback)
		{
			RemoveCurrencies((uint)softCurrencyAmount, (uint)hardCurrencyAmount, callback);
		}
		
		public void RemoveCurrencies(uint softCurrencyAmount, uint hardCurrencyAmount, Action<bool> callback)
		{
			// When both amounts are zero, nothing is sent and the callback is never called.
			if(softCurrencyAmount > 0 || hardCurrencyAmount > 0)
			{
				ItemsCollection itemsToRemove = new ItemsCollection();
				if (softCurrencyAmount > 0)
				{
					// Falls back to fixed labels when the currency item has not yet been seen by a
					// load.
					itemsToRemove.Add(softCurrency != null ? softCurrency.label : "C_SOFT", softCurrencyAmount);
				}
				if (hardCurrencyAmount > 0)
				{
					itemsToRemove.Add(hardCurrency != null ? hardCurrency.label : "C_HARD", hardCurrencyAmount);
				}

				// RemoveItems already reloads on success, and this handler reloads once more
				// before calling back with true; no error callback is passed, so a failure never
				// reaches callback.
				RemoveItems(itemsToRemove,
					success =>
					{
						PlayerInventory.Instance.LoadPlayerInventory(() => {
							if (callback != null)
							{
								callback(true);
							}
						}, null);
					}
				);
			}
		}

		public void AddCurrencies(int softCurrencyAmount, int hardCurrencyAmount, Action<bool> callback, Action<Exception> errorCallback = null, string idempotencyId = null)
		{
			var itemsToAdd = new ItemsCollection();

			// Both entries are added even when zero; AddItems strips them, and if both are zero it
			// calls back with true without a request.
			itemsToAdd.Add(softCurrency != null ? softCurrency.label : "C_SOFT", (uint)softCurrencyAmount);
			itemsToAdd.Add(hardCurrency != null ? hardCurrency.label : "C_HARD", (uint)hardCurrencyAmount);
			
			AddItems(itemsToAdd, callback, errorCallback, idempotencyId);
		}

		public void AddItems(ItemsCollection items, Action<bool> callback, Action<Exception> errorCallback = null, string idempotencyId = null)
		{
			if (idempotencyId == null)
			{
				idempotencyId = Helpers.GenerateIdempotencyId();
			}

			items = RemoveZeroQuantityElements(items);
			
			if (items != null && items.Count > 0)
			{
				Coroutiner.StartCoroutine(AddItemsToInventoryInternal(
					items,
					Singleton<PlayerProfile>.Instance.GetProfile().Id,
					idempotencyId,
					success => {
						if (success)
						{
							LoadPlayerInventory(() => {
								if (callback != null)
								{
									callback(success);
								}
							}, errorCallback);
						}
						else
						{
							Debug.LogError("[PlayerInventory] Unknown reason of failing adding items for player");
							Singleton<PlayliveManager>.Instance.HandleErrors(new Exception("[PlayerInventory] Unknown reason of failing adding items for player"), errorCallback);
						}
					},
					ex => {
						Debug.LogError("[PlayerInventory] Fail to add items: " + ex.Message);
						// A precondition failure is handled like success: the inventory is
						// reloaded and the callback gets true.
						if (ex is PreconditionFailedException)
						{
							LoadPlayerInventory(() => {
								if (callback != null)
								{
									callback(true);
								}
							}, errorCallback);
						}
						else
						{	
							Singleton<PlayliveManager>.Instance.HandleErrors(ex, errorCallback);
							return;
						}
					}
				)); 
				// Runs as soon as the request is started, before the server confirms it, using the
				// collection with zero entries already stripped.
				GameDataManager.Instance.DailyTasksOfPlayer.CheckItemsGivenForSoftAndBikePartsTasks(items);
            }
            else
			{
				if (callback != null)
				{
					callback(true);
				}
			}
		}

		/// <summary>
		/// Mirrors RemoveItemsFromInventoryInternal, but fills ToAdd instead of ToRemove.
		/// </summary>
		private System.Collections.IEnumerator AddItemsToInventoryInternal(ItemsCollection itemsCollection,
			string profileId, string idempotencyId, Action<bool> callback, Action<Exception> errorCallback)
		{
			IRequest<Inventory> request = null;

			try
			{
				var order = new ModificationOrder()
				{
					ProfileId = profileId,
					IdempotencyId = idempotencyId,
					ToAdd = itemsCollection
				};
				request = Registry.InventoryRequestFactory.PrepareModifyInventoryRequest(order);
			}
			catch (Exception ex)
			{
				if (errorCallback != null)
				{
					errorCallback(ex);
				}
				Singleton<PlayliveManager>.Instance.HandleErrors(ex);
			}

			if (request != null)
			{
				yield return request.Send();

				if (!request.IsSuccessful)
				{
					Singleton<PlayliveManager>.Instance.HandleErrors(request.Error, errorCallback);
					yield break;
				}

				if (request.Result == null)
				{
					if (errorCallback != null)
					{
						errorCallback(new Exception("Add to inventory problem"));
					}
					yield break;
				}
				callback(true);
			}
		}

		private void NewInventoryReceived(ItemsCollection inventory, Action onSuccess)
		{
			// The derived lists are cleared here, but the currency and highest-slot fields carry
			// over from earlier loads.
			playerInventory = inventory;
			ownedCyclists.Clear();
			ownedUpgradeSlots.Clear();
			OwnedBoosters.Clear();
			PlayerBikePartsFrames.Clear();
			PlayerBikePartsHandlebars.Clear();
			PlayerBikePartsPedals.Clear();
			PlayerBikePartsShifters.Clear();
			PlayerBikePartsWheels.Clear();
			// Tracks training slot labels found in this load so that every one except the current
			// tier can be removed afterwards.
			ItemsCollection cureemcyBalansers = new ItemsCollection();
			Helpers.AssertError(playerInventory != null, "PlayerInventory::NewInventoryReceived - playerInventory in NULL!");
			// Labels are tested in order and the first match wins; the currency labels must match
			// exactly, the later rules use substrings, and bike parts are caught last by type.
			foreach (var key in playerInventory)
			{
				InventoryItem item = ItemDatabase.Instance.GetItem(key.Key);
				if (item != null)
				{
					if (item.label.Equals("C_SOFT"))
					{
						softCurrency = item;
					}
					else if (item.label.Equals("C_HARD"))
					{
						hardCurrency = item;
					}
					else if (item.label.Contains("I_Cyclist_"))
					{
						ownedCyclists.Add(item as CyclistItem);
					}
					else if (item.label.Contains("TrainingSlots_"))
					{
						int newSlots = Convert.ToInt32(item.playliveItem.Properties["slots"]);
						int curSlots = currentTrainingSlots != null ? Convert.ToInt32(currentTrainingSlots.playliveItem.Properties["slots"]) : 0;

						// A tier with fewer or equal slots never replaces the held one; with 3
						// held, a 2-slot item is only counted for removal.
						if (curSlots < newSlots)
						{
							currentTrainingSlots = item;
						}
						// Each inventory key is visited once, so every label here ends up with the
						// count 1.
						if (!cureemcyBalansers.ContainsKey(item.label))
						{
							cureemcyBalansers.Add(item.label, 1);
						}
						else
						{
							cureemcyBalansers[item.label] = cureemcyBalansers[item.label] + 1;
						}
					}
					else if (item.label.Contains("TeamSlot_"))
					{
						int newSlots = Convert.ToInt32(item.playliveItem.Properties["slots"]);
						int curSlots = currentTeamSlot != null ? Convert.ToInt32(currentTeamSlot.playliveItem.Properties["slots"]) : 0;

						if (curSlots < newSlots)
						{
							currentTeamSlot = item;
						}
					}
					else if (item.label.Contains("C_TrainConfig"))
					{
					}
					else if (item.label.Contains("UpgradeSlot_"))
					{
						ownedUpgradeSlots.Add(new UpgradeSlotStaticData(item.playliveItem));
					}
					else if (item.label.Contains("Booster_"))
					{
						OwnedBoosters.Add(new BoosterItem(item.playliveItem));
					}
					else if (item is BikePartItem part)
					{
						BikePartType type = part.Type;
						// Passes one above the part's level, e.g. a level 3 part sends 4, once for
						// each part in iteration order.
						Singleton<PlayerProfile>.Instance.SetClubMarketMaxBikePartLevel(type, part.Level+1);
						switch (type)
						{
							case BikePartType.FRAME:
								PlayerBikePartsFrames.Add(part);
								break;
							case BikePartType.HANDLEBAR:
								PlayerBikePartsHandlebars.Add(part);
								break;
							case BikePartType.PEDAL:
								PlayerBikePartsPedals.Add(part);
								break;
							case BikePartType.SHIFTER:
								PlayerBikePartsShifters.Add(part);
								break;
							case BikePartType.WHEEL:
								PlayerBikePartsWheels.Add(part);
								break;
						}
					}
				}
				else if (key.Key != null && key.Key != string.Empty)
				{
					Debug.LogError("[PlayerInventory] Fail to load item: " + key.Key + ", value: " + key.Value.ToString());
				}
			}
			// The snapshot lets entries be removed from cureemcyBalansers while looping over the
			// array instead.
			var cureemyCluvvs = cureemcyBalansers.ToArray();
			for (int i = 0; i < cureemyCluvvs.Length; i++)
			{
				if (cureemyCluvvs[i].Key == currentTrainingSlots.label)
				{
					cureemcyBalansers.Remove(cureemyCluvvs[i].Key);
				}
			}
			if (cureemcyBalansers.Count > 0)
			{
				// The leftover lower tiers are removed from the server. On success RemoveItems
				// reloads first, so onSuccess runs after that second rebuild; on failure onSuccess
				// still runs.
				RemoveItems(cureemcyBalansers, (res) =>
				{
					if (onSuccess != null)
					{
						onSuccess();
					}
				}, (ex) =>
				{
					if (onSuccess != null)
					{
						onSuccess();
					}
				});
			}
			else
			{
				if (onSuccess != null)
				{
					onSuccess();
				}
			}
			
			//delegate only once:
			if (CreateClan.RemoveClanCreationCostFromTheCurrentPlayer == null)
			{
				CreateClan.RemoveClanCreationCostFromTheCurrentPlayer += RemoveCurrencies;
			}
			if (CreateClan.ClanCreationCallback == null)
			{
				CreateClan.ClanCreationCallback += this.ResetClanData;
			}	
		}
		
		public void ResetClanData()
		{
			// Records the join date before clearing clan state as a creation.
			Singleton<PlayerProfile>.Instance.SetClanJoinDate(ServerTime.Now);
			this.ResetClanDataInternal(true);
		}
		
		public void ResetClanDataInternal(bool clanCreation)
		{
			ClanSystem.clanOwner = clanCreation;
			
			// The waiting popup stays up until the goal-history save and then the event-history
			// save complete; the last callback hides it and refreshes the top UI.
			Helpers.ShowWaitingPopup(true);
			// Chat is reset only when the screen manager, clan screen and chat controller all
			// exist.
			if(ScreenManager.Instance != null && ((TDFScreenManager)ScreenManager.Instance).ClanScreen != null && ((ClanScreenController)((TDFScreenManager)ScreenManager.Instance).ClanScreen).GetClanChatController() != null)
			{
				((ClanScreenController)((TDFScreenManager)ScreenManager.Instance).ClanScreen).GetClanChatController().ResetClanChat();
			}
			
			Singleton<ServiceLocator>.Instance.ClubIAPInfo.Clear();
			Singleton<PlayerProfile>.Instance.ClanGoalHistory.Reset();
			Singleton<PlayerProfile>.Instance.ClanGoalHistory.Save(() => {
				Singleton<PlayerProfile>.Instance.CurrentClanEventPlayerData.Reset();
				
				Singleton<PlayerProfile>.Instance.ClanEventHistory.Reset();
				Singleton<PlayerProfile>.Instance.ClanEventHistory.Save(() => {
					Helpers.ShowWaitingPopup(false);
					((TDFScreenManager)ScreenManager.Instance).topUI.RefreshClan();
				});
			});
			
			// Analytics events are sent only for creation, not for other resets.
			if (clanCreation)
			{
				GameAnalyticsSDK.GameAnalytics.NewDesignEvent("Club:Created");
				Singleton<FacebookManager>.Instance.LogFacebookEvent("ClubCreated");
			}
		}

		private void InventoryReceiveFailed(Exception ex, Action<Exception> onFail)
		{
			Debug.LogError("[PlayerInventory] InventoryReceiveFailed. ex:" + ex.Message);
			if (onFail != null)
			{
				onFail(ex);
			}
		}
		
		/// <summary>
		/// Returns 0 until a load has seen any training slot item.
		/// </summary>
		public int GetTrainingSlotsNumber()
		{
			if (currentTrainingSlots == null)
			{
				return 0;
			}
			return Convert.ToInt32(currentTrainingSlots.playliveItem.Properties["slots"]);
		}

		public List<CyclistItem> GetOwnedCyclists()
		{
			return ownedCyclists;
		}

		public CyclistItem GetOwnedCyclist(int id)
		{
			return ownedCyclists.Find(x => x.CyclistId == id);
		}
		
		/// <summary>
		/// Linear scan that resolves each key through the database and compares item references.
		/// </summary>
		public bool ContainsItem(InventoryItem _item)
		{
			foreach (var key in playerInventory)
			{
				InventoryItem item = ItemDatabase.Instance.GetItem(key.Key);
				if (item == _item)
				{
					return true;
				}
			}
			return false;
		}

		public bool IsTrainingSlotUpgradeAvailable()
		{
			var trainingSlotsList = ItemDatabase.Instance.GetTrainingSlotsList(); //from 1

			int slots = GetTrainingSlotsNumber();
			// True when any listed tier offers more slots than the current count, not only the
			// next one.
			bool upgradeAvailable = trainingSlotsList.Any(e => Convert.ToInt32(e.playliveItem.Properties["slots"]) > slots);
			if (upgradeAvailable)
			{
				return true;
			}
			return false;
		}

		public int LastUnlockedTeamSlot()
		{
			// Returns the slot count of the best team slot, or 0 when none is held;
			// BuyNextTeamSlot uses it as an index.
			return currentTeamSlot != null ? Convert.ToInt32(currentTeamSlot.playliveItem.Properties["slots"]) : 0;
		}

		/// <summary>
		/// Every entry of the price must be present and meet its amount; an empty price passes,
		/// e.g. needing 50 while holding 40 fails.
		/// </summary>
		public bool HasEnoughResourcesForPrice(Price price)
		{
			foreach (var reward in price)
			{
				if (!playerInventory.ContainsKey(reward.Key))
				{
					return false;
				}
				
				if (playerInventory.ContainsKey(reward.Key) && Convert.ToInt32(playerInventory[reward.Key]) < Convert.ToInt32(reward.Value))
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// An item may list alternative prices; meeting any single one is enough.
		/// </summary>
		public bool CanPlayerAffordItem(InventoryItem item)
		{
			foreach (var price in item.Prices)
			{
				if (this.HasEnoughResourcesForPrice(price))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Respects the order of item.Prices and returns null when none is affordable.
		/// </summary>
		public Price GetFirstAffordablePrice(InventoryItem item)
		{
			foreach (var price in item.Prices)
			{
				if (PlayerInventory.Instance.HasEnoughResourcesForPrice(price))
				{
					return price;
				}
			}
			return null;
		}

		/// <summary>
		/// Returns 0 for a null item or a label absent from the loaded inventory.
		/// </summary>
		public int GetAmountOfItemsPlayerHas(Item item)
		{
			if (item != null && this.playerInventory.ContainsKey(item.Label))
			{
				return Convert.ToInt32(playerInventory[item.Label]);
			}
			return 0;
		}
		
		public int GetAmountOfItemsPlayerHas(string itemLabel)
		{
			if (!string.IsNullOrEmpty(itemLabel) && this.playerInventory.ContainsKey(itemLabel))
			{
				return Convert.ToInt32(playerInventory[itemLabel]);
			}
			return 0;
		}

		/// <summary>
		/// Clears only the team slot item; everything else keeps its value until the next load
		/// rebuilds it.
		/// </summary>
		public void Reset()
		{
			currentTeamSlot = null;
		}
	}
}
