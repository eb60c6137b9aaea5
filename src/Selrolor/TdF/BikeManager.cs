/*
 * Keeps each cyclist's bike upgrade state in step with a per-player server relation and drives the
 * upgrade flow around it. LoadData fetches the "CyclistsBikes" relation element, parses each
 * property into a BikeUpgradeData keyed by cyclist label, and keeps the element so later writes
 * and deletions can address it. Writes send "Bike_"-prefixed property dictionaries back, in
 * batches when the whole cache is pushed. Starting an upgrade records it and buys the upgrade
 * item. Claiming or speeding it up spends hard currency, pushes all records and bumps profile
 * counters used for analytics. A per-cyclist-id BikeData cache is built on demand, and static
 * helpers turn the best team's upgrade needs into bike-part reward lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Selrolor.Playlive.Entities;
using Selrolor.Playlive;
using Random = UnityEngine.Random;
using TdF.Player;
using TdF.ResourcesManagement;
using TdF.Shop;
using Selrolor.FenvaLin;

namespace Selrolor.TdF
{
	/// <summary>
	/// Reached through the singleton Instance. State lives in two dictionaries: upgrade records
	/// keyed by cyclist item label, read from and written to the server relation, and computed
	/// BikeData keyed by cyclist id, held only in memory.
	/// </summary>
	public class BikeManager : Singleton<BikeManager>
	{
		#region Definitions

		/// <summary>
		/// Reset to zero by LoadData and reported in an analytics event at the first claim after
		/// each load; nothing in this class raises it.
		/// </summary>
		public int numberOfGameplaysBeforeClaim { get; set; }

		/// <summary>
		/// Prefix of each server property key: the record for cyclist label L is stored under
		/// "Bike_" + L, which is also the key DeleteBikeUpgradeData removes. Parsing does not rely
		/// on the key, since the label is read from inside the property value.
		/// </summary>
		private const string PROPERTY_PREFIX_VALUE = "Bike_";
		/// <summary>
		/// The loaded relation element; null until LoadData's request succeeds, and every write or
		/// delete needs its RelationId and ElementId.
		/// </summary>
		private Relation relationElementReference = null;
		/// <summary>
		/// Upgrade records by cyclist item label, filled from the server and also by lookups of
		/// unknown labels, which add default records in memory.
		/// </summary>
		private Dictionary<string, BikeUpgradeData> cyclistsBikesUpgrades = new Dictionary<string, BikeUpgradeData>();
		/// <summary>
		/// Lazily built bike stats by cyclist id; an entry is added on the first request for an
		/// owned cyclist and kept until the next LoadData.
		/// </summary>
		private Dictionary<int, BikeData> cyclistsBikesData = new Dictionary<int, BikeData>();
		/// <summary>
		/// Makes the time-to-first-claim analytics event fire once per LoadData.
		/// </summary>
		private bool firstBikeUpgradeClaimOccured = false;

		/// <summary>
		/// Soft-currency part of the price of the most recent upgrade purchase, set once that
		/// purchase succeeds.
		/// </summary>
		public int LastUpgradeCost { get; private set; }
		/// <summary>
		/// Hard-currency price cached for the most recent claim; it is set for plain finishes as
		/// well as speed-ups, zero included.
		/// </summary>
		public int LastSpeedupCost { get; private set; }
		
		#endregion

		#region CyclistsBikes relation

		/// <summary>
		/// Clears both caches, the stored relation and the claim analytics state before refetching,
		/// so data from an earlier load never mixes with the new one. The daily analytics check
		/// runs synchronously first. The callback runs only after the relation is parsed; on a load
		/// error the exception is only logged and the callback is not invoked.
		/// </summary>
		public void LoadData(Action callback = null)
		{
			this.cyclistsBikesUpgrades = new Dictionary<string, BikeUpgradeData>();
			this.cyclistsBikesData = new Dictionary<int, BikeData>();
			this.relationElementReference = null;
			this.firstBikeUpgradeClaimOccured = false;

			numberOfGameplaysBeforeClaim = 0;

			this.firstBikeUpgradeClaimOccured = false;
			SendAnalyticsEventsOncePerDay();

			PlayliveManager.Instance.GetSingleElementRelation(
				"CyclistsBikes",
				(element) => {
					this.RelationFound(element);
					if (callback != null) {
						callback();
					}
				},
                (ex) => {
					Debug.LogError(string.Format("BikeManager::LoadData - relation load exception: {0}", ex));
				},
				false
			);
		}

		/// <summary>
		/// Parses every relation property whose value is a dictionary holding "CyclistItemLabel";
		/// other properties are skipped. Records are keyed by that inner label, so when two
		/// properties name the same label the later one stays in the cache. Local notifications are
		/// rescheduled once all records are in place.
		/// </summary>
		private void RelationFound(Relation element)
		{
			this.relationElementReference = element;

			foreach (KeyValuePair<string, object> pair in this.relationElementReference.Properties)
			{
				// The as cast yields null for values that are not string-keyed dictionaries, and
				// CreateCyclistBikeObject then returns null for them.
				Dictionary<string, object> insideProperties = pair.Value as Dictionary<string, object>;

				BikeUpgradeData data = this.CreateCyclistBikeObject(insideProperties);

				if (data != null)
				{
					if (this.cyclistsBikesUpgrades.ContainsKey(data.CyclistItemLabel)) {
						this.cyclistsBikesUpgrades[data.CyclistItemLabel] = data;
					} else {
						this.cyclistsBikesUpgrades.Add(data.CyclistItemLabel, data);
					}
				}
			}

			NotificationScheduler.RescheduleLocalNotification();
		}

        /// <summary>
        /// Rebuilds the upgrade records from the properties of the element kept by the last
        /// successful load, replacing any in-memory records; it makes no server request, so a load
        /// must have succeeded first.
        /// </summary>
        public void ReloadBikeUpgrades () {

            this.cyclistsBikesUpgrades.Clear();
            this.RelationFound(this.relationElementReference);
        }

		/// <summary>
		/// Runs the bike analytics at most once per 24 hours of server time, measured from the
		/// stored tick count of the last run rather than by calendar day. On the very first run,
		/// with nothing stored, only the totals are sent; later runs also report and reset the day,
		/// week and month counters. Profile setters pass false, and the single UpdateProfile at the
		/// end saves them.
		/// </summary>
		private void SendAnalyticsEventsOncePerDay() {
			string lastEventSentDuringProfileCreationValue = PlayerProfile.Instance.GetLastTimeOfDailyBikeAnalytics();
			int activeDaysOfPlaying = 0;
			
			if (!string.IsNullOrEmpty(lastEventSentDuringProfileCreationValue)) {

				DateTime lastEventSentDuringProfileCreation = new DateTime(Convert.ToInt64(lastEventSentDuringProfileCreationValue));
				TimeSpan whenLastEventHappen = ServerTime.Now - lastEventSentDuringProfileCreation;
				// Example: a stored time 20 hours ago returns here with nothing sent and the
				// stored time untouched, so the window stays anchored to the last run; 30 hours
				// ago proceeds and counts one more active day.
				if (whenLastEventHappen.TotalHours < 24) return;
				
				activeDaysOfPlaying = PlayerProfile.Instance.GetActiveDaysOfPlaying()+1;
				PlayerProfile.Instance.SetActiveDaysOfPlaying(activeDaysOfPlaying, false); //ServerSaveProfile will be done later
			}
			// Stored as the DateTime tick count in text form, matching how it is parsed above.
			PlayerProfile.Instance.SetLastTimeOfDailyBikeAnalytics (ServerTime.Now.Ticks.ToString(), false);

			GameAnalyticsSDK.GameAnalytics.NewDesignEvent("BikeUpgrade:Upgrades:TotalUpgrades", PlayerProfile.Instance.GetBikeUpgradesTotal());
			GameAnalyticsSDK.GameAnalytics.NewDesignEvent("BikeUpgrade:SpeedUp:TotalSpeedUps", PlayerProfile.Instance.GetBikeSpeedupsTotal());

			// Skipped on the very first run, where activeDaysOfPlaying stays 0.
			if (activeDaysOfPlaying > 0) {
				GameAnalyticsSDK.GameAnalytics.NewDesignEvent("BikeUpgrade:SpeedUp:FromLastDay", PlayerProfile.Instance.GetBikeSpeedupsFromLastDay());// <-- tylko raz na dzień
				PlayerProfile.Instance.SetBikeSpeedupsFromLastDay(0, false); //ServerSaveProfile will be done later

				int upgradesFromLastDay = PlayerProfile.Instance.GetBikeUpgradesFromLastDay();

				GameAnalyticsSDK.GameAnalytics.NewDesignEvent("BikeUpgrade:Upgrades:FromLastDay", upgradesFromLastDay);// <-- tylko raz na dzień
				// The active-day number is appended to the event name, so the fifth counted day
				// yields "BikeUpgrade:Upgrades:ActiveDay5".
				GameAnalyticsSDK.GameAnalytics.NewDesignEvent("BikeUpgrade:Upgrades:ActiveDay" + activeDaysOfPlaying, upgradesFromLastDay);
				PlayerProfile.Instance.SetBikeUpgradesFromLastDay(0, false); //ServerSaveProfile will be done later

				// Week and month buckets close on multiples of 7 and 30 active days: day 14
				// reports "ActiveWeek2" and resets the week counter, day 30 reports
				// "ActiveMonth1", and day 210 closes both.
				if (activeDaysOfPlaying % 7 == 0) {
					int upgradesFromLastWeek = PlayerProfile.Instance.GetBikeUpgradesFromLastWeek();

					GameAnalyticsSDK.GameAnalytics.NewDesignEvent("BikeUpgrade:Upgrades:ActiveWeek" + (activeDaysOfPlaying / 7), upgradesFromLastWeek);
					PlayerProfile.Instance.SetBikeUpgradesFromLastWeek(0, false); //ServerSaveProfile will be done later
				}
				if (activeDaysOfPlaying % 30 == 0) {
					int upgradesFromLastMonth = PlayerProfile.Instance.GetBikeUpgradesFromLastMonth();
					GameAnalyticsSDK.GameAnalytics.NewDesignEvent("BikeUpgrade:Upgrades:ActiveMonth" + (activeDaysOfPlaying / 30), upgradesFromLastMonth);
					PlayerProfile.Instance.SetBikeUpgradesFromLastMonth(0, false); //ServerSaveProfile will be done later
				}
			}
			PlayerProfile.Instance.UpdateProfile (null);
		}

		/// <summary>
		/// Pushes every cached upgrade record, default ones created by lookups included. A batch is
		/// flushed whenever the remaining count reaches a multiple of 20, so each request holds at
		/// most 20 properties: with 45 records the batches carry 5, 20 and 20. Only the last batch
		/// carries the success callback, which fires when that request succeeds without waiting for
		/// earlier batches; errorCallback is attached to every batch and can fire more than once.
		/// With no records an error is logged and the callback still runs.
		/// </summary>
		public void SendAllToServer(Action callback = null, Action<Exception> errorCallback = null)
		{
			if (this.cyclistsBikesUpgrades != null && this.cyclistsBikesUpgrades.Count > 0)
			{
				int notSendedElementsLeft = this.cyclistsBikesUpgrades.Count;
				Dictionary<string, object> properties = new Dictionary<string, object>();

				foreach (KeyValuePair<string, BikeUpgradeData> pair in this.cyclistsBikesUpgrades)
				{
					BikeUpgradeData bikeUpgradeData = pair.Value;

					Dictionary<string, object> insideProperties = this.CreateInsideProperties(bikeUpgradeData);

					properties.Add(PROPERTY_PREFIX_VALUE + bikeUpgradeData.CyclistItemLabel, insideProperties);

					notSendedElementsLeft--;

					if (notSendedElementsLeft % 20 == 0 || notSendedElementsLeft == 0) { //I dont know inner workings of unity, but i assume it believes it should not exceed size of queue it sends. It was not exact number and we need to send by partitions to avoid connection timeout.

						// A copy is sent so the request keeps its own dictionary while the working
						// one is emptied for the next batch.
						this.SendRelationUpdate(new Dictionary<string, object>(properties), notSendedElementsLeft == 0 ? callback : null, errorCallback);

						properties.Clear();
						properties = new Dictionary<string, object>();
					}
				}
			}
            else
            {
                Debug.LogError("BikeManager::UpdateDataOnServer - nothing to send");

                if (callback != null)
                {
                    callback();
                }
            }
		}

		/// <summary>
		/// Sends one property update for the stored relation element. Without a stored element the
		/// error goes to the global handler and neither callback runs.
		/// </summary>
		private void SendRelationUpdate(Dictionary<string, object> properties, Action callback = null, Action<Exception> errorCallback = null)
		{
            if (this.relationElementReference != null)
            {
                PlayliveRelationRequests.UpdateRelationElement(
                    this.relationElementReference.RelationId,
                    this.relationElementReference.ElementId,
                    properties,
                    (success) =>
                    {
                        if (callback != null)
                        {
                            callback();
                        }
                    },
                    (ex) => {

                        Debug.LogError(string.Format("BikeManager::SendRelationUpdate - exception: {0}", ex));

                        if (errorCallback != null) {
                            errorCallback(ex);
                        }
                    }
                );
            }
            else {
                Debug.LogError("BikeManager::SendRelationUpdate - relationElementReference is null!");
                
                PlayliveManager.Instance.HandleErrors(new Exception("Bike upgrades relation is null!"));
            }
		}
		#endregion

		#region BikeUpgradeData

		/// <summary>
		/// A null label returns null. An unknown label gets a default record built with mechanic
		/// index -1, speed-up factor 1, no pending part and null part labels, kept in memory until
		/// SendAllToServer pushes the whole cache. Repeated calls return the same object, so
		/// changes to it act on the cache directly.
		/// </summary>
		public BikeUpgradeData GetCyclistBikeUpgradeData(string cyclistLabel)
		{
			if (cyclistLabel != null)
			{
				if (!this.cyclistsBikesUpgrades.ContainsKey(cyclistLabel))
				{
					//I let myself modify database in memory for default values for NEXT cyclists from arena (Arena meaning game mode - GameMode.ARENA and teams from Arena opponents was generated)
					this.cyclistsBikesUpgrades.Add(cyclistLabel, new BikeUpgradeData(cyclistLabel,-1,ServerTime.Now,1,null,null,null,null,null,null));
				}

				return this.cyclistsBikesUpgrades[cyclistLabel];
			}

			return null;
		}

		/// <summary>
		/// Inserts or replaces the record under its label. With save, only this record is sent as
		/// one property and the callbacks follow that request; without save, the callback runs at
		/// once and the record reaches the server only with a later push.
		/// </summary>
		public void UpdateCyclistBikesData(BikeUpgradeData data, Action callback, Action<Exception> errorCallback, bool save = true)
		{
			if (this.cyclistsBikesUpgrades.ContainsKey(data.CyclistItemLabel))
			{
				this.cyclistsBikesUpgrades[data.CyclistItemLabel] = data;
			}
			else
			{
				this.cyclistsBikesUpgrades.Add(data.CyclistItemLabel, data);
			}

			if (save)
			{
				Dictionary<string, object> properties = new Dictionary<string, object>();
				Dictionary<string, object> insideProperties = this.CreateInsideProperties(data);

				properties.Add(PROPERTY_PREFIX_VALUE + data.CyclistItemLabel, insideProperties);

				this.SendRelationUpdate(properties, callback, errorCallback);
			}
			else if (callback != null)
			{
				callback();
			}
		}

		/// <summary>
		/// Builds a record from one relation property, filling gaps with defaults: mechanic index
		/// -1, grant date of server now, no pending part and speed-up factor 1. Returns null unless
		/// the dictionary exists and holds "CyclistItemLabel". Numbers are read through ToString
		/// because CreateInsideProperties writes them as strings.
		/// </summary>
		private BikeUpgradeData CreateCyclistBikeObject(Dictionary<string, object> insideProperties)
		{
			if (insideProperties != null && insideProperties.ContainsKey("CyclistItemLabel"))
			{
				string cyclistItemLabel = insideProperties ["CyclistItemLabel"].ToString();

				int mechanicIndex = insideProperties.ContainsKey("MechanicIndex") ? int.Parse(insideProperties ["MechanicIndex"].ToString()) : -1;

				DateTime dateOfGrantingUpgrade = insideProperties.ContainsKey ("DateOfGrantingUpgrade") ? 
					Helpers.StringToDateTime(insideProperties ["DateOfGrantingUpgrade"].ToString()) : 
					ServerTime.Now;

				string partToBeGranted = insideProperties.ContainsKey ("PartToBeGranted") ? insideProperties ["PartToBeGranted"].ToString () : null;

				// A key present with a null value also falls back to the first item of that part's
				// database list, whereas a missing "PartToBeGranted" simply gives null.
				string frameLabel = insideProperties.ContainsKey("FrameLabel") && insideProperties ["FrameLabel"] != null ? 
					insideProperties ["FrameLabel"].ToString () : ItemDatabase.Instance.I_Frames [0].label;

				string handlebarLabel = insideProperties.ContainsKey("HandlebarLabel") && insideProperties ["HandlebarLabel"] != null ? 
					insideProperties ["HandlebarLabel"].ToString () : ItemDatabase.Instance.I_Handlebars [0].label;

				string pedalLabel = insideProperties.ContainsKey("PedalLabel") && insideProperties ["PedalLabel"] != null ? 
					insideProperties ["PedalLabel"].ToString () : ItemDatabase.Instance.I_Pedals [0].label;

				string shifterLabel = insideProperties.ContainsKey("ShifterLabel") && insideProperties ["ShifterLabel"] != null ? 
					insideProperties ["ShifterLabel"].ToString () : ItemDatabase.Instance.I_Shifters [0].label;

				string wheelLabel = insideProperties.ContainsKey("WheelLabel") && insideProperties ["WheelLabel"] != null ?
					insideProperties ["WheelLabel"].ToString () : ItemDatabase.Instance.I_Wheels [0].label;

				// The "SpeedupBasePrice" key feeds the record's speed-up price factor;
				// CreateInsideProperties writes SpeedUpPriceFactor back under the same key.
				float upgradeSpeedupBasePrice = insideProperties.ContainsKey("SpeedupBasePrice") ? 
					Convert.ToSingle (insideProperties["SpeedupBasePrice"]) : 
					1f;
				
				BikeUpgradeData data = new BikeUpgradeData(cyclistItemLabel,
					mechanicIndex,
					dateOfGrantingUpgrade,
                    upgradeSpeedupBasePrice,
					partToBeGranted,
					frameLabel,
					handlebarLabel,
					pedalLabel,
					shifterLabel,
					wheelLabel);

				return data;
			}

			return null;
		}

		/// <summary>
		/// Inverse of CreateCyclistBikeObject. Mechanic index, grant date and pending part are
		/// written only while a part is pending; when they are absent, parsing falls back to -1,
		/// server now and no pending part.
		/// </summary>
		private Dictionary<string, object> CreateInsideProperties(BikeUpgradeData bikeUpgradeData)
		{
			Dictionary<string, object> insideProperties = new Dictionary<string, object>();

			insideProperties.Add("CyclistItemLabel", bikeUpgradeData.CyclistItemLabel);
            insideProperties.Add("SpeedupBasePrice", bikeUpgradeData.SpeedUpPriceFactor.ToString());

            if (bikeUpgradeData.PartToBeGranted != null)
			{
				insideProperties.Add("MechanicIndex", bikeUpgradeData.MechanicIndex.ToString());
				insideProperties.Add("DateOfGrantingUpgrade", Helpers.DateTimeToString(bikeUpgradeData.DateOfGrantingUpgrade));

				insideProperties.Add("PartToBeGranted", bikeUpgradeData.PartToBeGranted);
			}

			insideProperties.Add("FrameLabel", bikeUpgradeData.FrameLabel);
			insideProperties.Add("HandlebarLabel", bikeUpgradeData.HandlebarLabel);
			insideProperties.Add("PedalLabel", bikeUpgradeData.PedalLabel);
			insideProperties.Add("ShifterLabel", bikeUpgradeData.ShifterLabel);
			insideProperties.Add("WheelLabel", bikeUpgradeData.WheelLabel);

			return insideProperties;
		}

		/// <summary>
		/// Removes this cyclist's "Bike_" property from the server relation, then on success runs a
		/// full LoadData, which resets both caches, reruns the daily analytics check and calls the
		/// callback once the relation is reparsed. The label comes from ItemDatabase by cyclist id,
		/// not from owned cyclists. A reply with success false reaches errorCallback as a generic
		/// exception.
		/// </summary>
		public void DeleteBikeUpgradeData(int cyclistId, Action callback = null, Action<Exception> errorCallback = null)
		{
            if (this.relationElementReference != null)
            {
                CyclistItem item = ItemDatabase.Instance.GetCyclistItemByID(cyclistId);
                PlayliveRelationRequests.RemoveRelationElementProperties(this.relationElementReference.RelationId, this.relationElementReference.ElementId,
                    new string[] { PROPERTY_PREFIX_VALUE + item.label },
                    (success) =>
                    {
                        if (success)
                        {
                            this.LoadData(callback);
                        }
                        else if (errorCallback != null)
                        {
                            errorCallback.Invoke(new Exception("BikeManager::DeleteBikeUpgradeData - unidentified error"));
                        }
                    },

                    (ex) => {

                        Debug.LogError(string.Format("BikeManager::DeleteBikeUpgradeData - exception: {0}", ex));

                        if (errorCallback != null) {
                            errorCallback(ex);
                        }
                    } 
                );
            }
            else {
                Debug.LogError("BikeManager::DeleteBikeUpgradeData - relationElementReference is null!");

                Exception ex = new Exception("Bike relation is null!");
                PlayliveManager.Instance.HandleErrors(ex);

                if (errorCallback != null) {
                    errorCallback(ex);
                }
            }
		}
		#endregion



		#region Bike and Parts Upgrade

		/// <summary>
		/// Starts the next-level upgrade of the given part for a cyclist. During the mandatory
		/// tutorial it only invokes the callback unless forced. If the upgrade isn't purchasable it
		/// returns without invoking the callback. Otherwise it records the pending upgrade through
		/// SetNewBikeUpgrade, buys the upgrade item in that call's success handler, reloads the
		/// inventory, and only then invokes the callback, recalculates the bike and sends
		/// analytics. If recording fails, the purchase never starts and the callback is not
		/// invoked.
		/// </summary>
		public void UpgradeBikeForCyclist(string cyclistLabel, BikePartItem item, Action callback, bool forceForTutorial = false)
		{
			if (TutorialController.IsMandatoryTutorialInProgress () && !forceForTutorial) {
				if (callback != null) {
					callback();
				}
				return;
			}

			BikePartType partType = item.Type;
			// nextItem is the part granted when the upgrade completes; its upgrade item supplies
			// the duration, speed-up price factor and cost.
			BikePartItem nextItem = GameDataManager.Instance.BikeStaticData.GetNextPart(partType, item.GetItemLevel());
			BikeUpgradeItem bikeUpgradeToDo = this.FindBikeUpgradeFromBikePart(nextItem);

			if (this.IsUpgradePurchasable(cyclistLabel, bikeUpgradeToDo))
			{
				// The price is chosen before the upgrade is recorded, and the same price object
				// serves the purchase and the analytics below.
				Price price = PlayerInventory.Instance.GetFirstAffordablePrice(bikeUpgradeToDo);
				BikeUpgradeData data = this.GetCyclistBikeUpgradeData(cyclistLabel);
				TimeSpan upgradeTime = Helpers.TimeSpanFromSeconds(bikeUpgradeToDo.UpgradeTime);
				// The finish date is server now plus the upgrade item's duration, so an
				// UpgradeTime of 3600 seconds ends an hour from now.
				DateTime finishDate = ServerTime.Now + upgradeTime;

                data.SetNewBikeUpgrade(
                    partType, 
                    0, 
                    nextItem.label, 
                    bikeUpgradeToDo.SpeedUpPriceFactor,
                    finishDate, 
                    () =>
                    {
                        // The cyclist id is looked up among owned cyclists before the purchase and
                        // reused for the bike recalculation; it is -1, with an error logged, when
                        // the label is not owned.
                        int cyclistIdCache = BikeManager.GetCyclistIdFromCyclistItemLabel(cyclistLabel);
                        ShopManager.Instance.BuyItem(
                            bikeUpgradeToDo, 
                            price, 
                            () =>
                            {
                                // Keeps the soft-currency entry of the chosen price, cast from its
                                // unsigned value to int.
                                LastUpgradeCost = (int)price ["C_SOFT"];

                                PlayerInventory.Instance.LoadPlayerInventory(
                                    () => {

                                        if (callback != null)
                                        {
                                            callback();
                                        }

                                        // Only an already cached bike is recalculated; none is
                                        // created here.
                                        BikeData bikeData = GetCurrentBikeForCyclistAllowNull(cyclistIdCache);
                                        if (bikeData != null) {
                                            bikeData.RecalculateParams();
                                        }

                                        (ScreenManager.Instance as TDFScreenManager).topUI.refresh();

                                        // Each soft or hard currency spent is reported as a sink
                                        // with underscores removed from the key, so "C_SOFT" goes
                                        // out as "CSOFT"; a second copy tagged "AfterIAP" is sent
                                        // when LastIAPMade30MinsAgoIngame returns true.
                                        foreach (KeyValuePair<string, uint> priceEntry in price)
                                        {
                                            // GameAnalytics hack... to make it look nicer I removed one _
                                            if (priceEntry.Key.Contains("C_SOFT") || priceEntry.Key.Contains("C_HARD"))
                                            {
                                                GameAnalyticsSDK.GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Sink, priceEntry.Key.Replace("_", string.Empty), priceEntry.Value, "BikeUpgrade", "BikeUpgrade");
                                                if (IAPManager.Instance.LastIAPMade30MinsAgoIngame())
                                                {
                                                    GameAnalyticsSDK.GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Sink, priceEntry.Key.Replace("_", string.Empty), priceEntry.Value, "AfterIAP", "BikeUpgrade");
                                                }
                                            }
                                        }

                                        int partLevel = nextItem.Level;
                                        int amountUpgraded = PlayerInventory.Instance.GetAmountOfBikeParts(nextItem.Type, partLevel);
                                        // Reports how many parts of the granted type and level the
                                        // player holds after the reload, under a name such as
                                        // "BikeParts:Quantity:FRAME3".
                                        GameAnalyticsSDK.GameAnalytics.NewDesignEvent("BikeParts:Quantity:" + nextItem.Type.ToString() + partLevel, amountUpgraded);
                                    },
                                    (ex) => {

                                        // An inventory reload failure still completes the flow for
                                        // the caller before the error goes to the global handler.
                                        if (callback != null)
                                        {
                                            callback();
                                        }

                                        BikeData bikeData = GetCurrentBikeForCyclistAllowNull(cyclistIdCache);
                                        if (bikeData != null) {
                                            bikeData.RecalculateParams();
                                        }

                                        (ScreenManager.Instance as TDFScreenManager).topUI.refresh();

                                        PlayliveManager.Instance.HandleErrors(ex);
                                    }
                                );
                            }, 
                            (ex) =>
                            {
                                Debug.LogError(string.Format("BikeManager::UpgradeBikeForCyclist - exception: {0}", ex));

                                PlayliveManager.Instance.HandleErrors(ex);

                                if (callback != null)
                                {
                                    callback();
                                }
                            },
                            1);

                        // Rescheduled right after the purchase request is issued, without waiting
                        // for it to finish.
                        NotificationScheduler.RescheduleLocalNotification();
                    },
                    (ex) => {

                        Debug.LogError(string.Format("UpgradeBikeForCyclist - relation update exception: {0}", ex));

                        PlayliveManager.Instance.HandleErrors(ex);
                    });
			}
		}

		/// <summary>
		/// Claims a finished upgrade through the same path as a speed-up; fromSpeedUp false changes
		/// only which analytics and speed-up counters are recorded, and any hard-currency charge
		/// still follows the record's SpeedUpPrice.
		/// </summary>
		public void FinishBikeUpgrade(BikeUpgradeData bikeUpgradeData, Action callback)
		{
            SpeedUpBikeUpgrade(bikeUpgradeData, callback, false);
		}

		/// <summary>
		/// Claims a pending upgrade, charging its current speed-up price in hard currency. The
		/// tutorial gate invokes the callback and stops; a null record does nothing, and a
		/// shortfall opens the not-enough-cash modal, in both cases without invoking the callback.
		/// The waiting overlay is shown before the claim and hidden after the full push or on an
		/// error.
		/// </summary>
		public void SpeedUpBikeUpgrade(BikeUpgradeData bikeUpgradeData, Action callback, bool fromSpeedUp = true, bool forceForTutorial = false)
		{
			if (TutorialController.IsMandatoryTutorialInProgress () && !forceForTutorial) {
				if (callback != null) {
					callback();
				}
				return;
			}


			if (bikeUpgradeData != null)
			{
				if (PlayerInventory.Instance.HardCurrencyAmount >= bikeUpgradeData.SpeedUpPrice)
				{
					int speedupPrice = bikeUpgradeData.SpeedUpPrice; //CachedValue to not lose it and get wrong on server response

					// Read before ClaimUpgrade so the analytics below name the part this claim was
					// for.
					BikePartType partToBeGranted = bikeUpgradeData.BikePartToBeGranted;

					if (ScreenManager.Instance != null && (ScreenManager.Instance as TDFScreenManager).TeamManagment != null) {
						((ScreenManager.Instance as TDFScreenManager).TeamManagment as TeamManagmentScreen).ShowWaitingForServer(true);
					}

					// ClaimUpgrade's success handler charges currency and then runs
					// onSoftPurchaseComplete; its error handler hides the overlay and reports the
					// exception without invoking the callback.
					bikeUpgradeData.ClaimUpgrade(
                        () =>
                        {
							// Runs the same steps whatever the success flag: pushes all upgrade
							// records, then sends analytics and bumps the profile counters. The
							// push is asynchronous, so counters and analytics are recorded before
							// the server has confirmed it.
							Action<bool> onSoftPurchaseComplete = (success) => {

								// Set from the cached price, zero included.
								LastSpeedupCost = speedupPrice;
								
								// The whole cache is sent, not only this record, so default
								// records added by lookups reach the server here too.
								this.SendAllToServer(() => {
									if (callback != null)
									{
										callback();
									}

									if (ScreenManager.Instance != null && (ScreenManager.Instance as TDFScreenManager).TeamManagment != null) {
										((ScreenManager.Instance as TDFScreenManager).TeamManagment as TeamManagmentScreen).ShowWaitingForServer(false);
										(ScreenManager.Instance as TDFScreenManager).topUI.refresh();
									}
								},
								(ex) => {
									Debug.LogError("Bike upgrade speedup error when reassigning to different mechanics");

									if (ScreenManager.Instance != null && (ScreenManager.Instance as TDFScreenManager).TeamManagment != null) {
										((ScreenManager.Instance as TDFScreenManager).TeamManagment as TeamManagmentScreen).ShowWaitingForServer(false);
									}

									PlayliveManager.Instance.HandleErrors(ex);
								}

								);

								// Sent once per LoadData, at the first claim after loading, with
								// the gameplay count.
								if (!this.firstBikeUpgradeClaimOccured)
								{
									GameAnalyticsSDK.GameAnalytics.NewDesignEvent("BikeUpgrade:TimeSinceStartup:Claiming", numberOfGameplaysBeforeClaim);
									this.firstBikeUpgradeClaimOccured = true;
								}

								// Only a speed-up adds to the speed-up counters and the
								// hard-currency sink events; both kinds count as a finished
								// upgrade.
								if (fromSpeedUp)
								{
									GameAnalyticsSDK.GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Sink, "CHARD", speedupPrice, "BikeUpgrade", "SpeedUpBikeUpgrade");

									//I need "Done" - PLMOB-1856
									GameAnalyticsSDK.GameAnalytics.NewDesignEvent("BikeUpgrade:SpeedUp:SingleDone");
									GameAnalyticsSDK.GameAnalytics.NewDesignEvent("BikeUpgrade:Upgrades:SingleDone");
									GameAnalyticsSDK.GameAnalytics.NewDesignEvent("BikeUpgrade:Upgrades:" + partToBeGranted.ToString());


									PlayerProfile.Instance.SetBikeSpeedupsFromLastDay(PlayerProfile.Instance.GetBikeSpeedupsFromLastDay() + 1, false);
									PlayerProfile.Instance.SetBikeSpeedupsTotal(PlayerProfile.Instance.GetBikeSpeedupsTotal() + 1, false);

									if (speedupPrice > 0 && IAPManager.Instance.LastIAPMade30MinsAgoIngame()) {
										GameAnalyticsSDK.GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Sink, "CHARD", speedupPrice, "AfterIAP", "SpeedUpBikeUpgrade");
									}
								} else
								{
									GameAnalyticsSDK.GameAnalytics.NewDesignEvent("BikeUpgrade:Upgrades:SingleDone");
									GameAnalyticsSDK.GameAnalytics.NewDesignEvent("BikeUpgrade:Upgrades:" + partToBeGranted.ToString());
								}

								// Counters are set without saving and persisted by the single
								// UpdateProfile call; SendAnalyticsEventsOncePerDay later reports
								// and resets the day, week and month ones.
								PlayerProfile.Instance.SetBikeUpgradesFromLastDay(PlayerProfile.Instance.GetBikeUpgradesFromLastDay() + 1, false);
								PlayerProfile.Instance.SetBikeUpgradesFromLastWeek(PlayerProfile.Instance.GetBikeUpgradesFromLastWeek() + 1, false);
								PlayerProfile.Instance.SetBikeUpgradesFromLastMonth(PlayerProfile.Instance.GetBikeUpgradesFromLastMonth() + 1, false);
								PlayerProfile.Instance.SetBikeUpgradesTotal(PlayerProfile.Instance.GetBikeUpgradesTotal() + 1, false);
								PlayerProfile.Instance.UpdateProfile(null);

								NotificationScheduler.RescheduleLocalNotification();

							};

							// No currency is taken for a zero price or while the mandatory
							// tutorial runs, so forced tutorial claims finish for free.
							if (speedupPrice > 0 && !TutorialController.IsMandatoryTutorialInProgress()) {
								PlayerInventory.Instance.RemoveCurrencies(0, speedupPrice, onSoftPurchaseComplete);
							} else {
								onSoftPurchaseComplete(true);
							}
                        },
                        (ex) => {

                            Debug.LogError("Bike upgrade speed up error");

                            if (ScreenManager.Instance != null && (ScreenManager.Instance as TDFScreenManager).TeamManagment != null) {
                                ((ScreenManager.Instance as TDFScreenManager).TeamManagment as TeamManagmentScreen).ShowWaitingForServer(false);
                            }

                            PlayliveManager.Instance.HandleErrors(ex);
                        }
					);
				}
				else {
					ScreenManager.Instance.NotEnoughCashModal.SetModalType(NotEnoughCashModalController.CashModalType.CASH, true);
					ScreenManager.Instance.OpenInteractiveElement(ScreenManager.Instance.NotEnoughCashModal);
				}


			}
		}
		#endregion

		#region BikeUpgradeItem

		/// <summary>
		/// Maps a part to its upgrade item by position: the part's index in its type's part list,
		/// found by level, indexes that type's upgrade list, so both lists must be in the same
		/// order and the part's level must be present. A null part gives null.
		/// </summary>
		public BikeUpgradeItem FindBikeUpgradeFromBikePart(BikePartItem partItem)
		{
			if (partItem != null)
			{
				int index = ItemDatabase.Instance.GetBikePartList(partItem.Type).FindIndex(p => { return p.Level == partItem.Level; });

				return ItemDatabase.Instance.GetBikeUpgradeList(partItem.Type)[index];
			}

			return null;
		}

		/// <summary>
		/// Looks up the cyclist's record, creating a default one for an unknown label. Only a
		/// current level above the type's static maximum blocks the purchase here; otherwise
		/// whether the player can afford the item decides. Null arguments return false.
		/// </summary>
		public bool IsUpgradePurchasable(string cyclistLabel, BikeUpgradeItem upgradeItem)
		{
			if (cyclistLabel != null && upgradeItem != null)
			{
				BikeUpgradeData bud = this.GetCyclistBikeUpgradeData(cyclistLabel);

				int levelToCheck = bud.GetLevelOfBikePart(upgradeItem.Type);
				if (levelToCheck > GameDataManager.Instance.BikeStaticData.GetMaximumLevel(upgradeItem.Type)) {
					return false;
				}

				return PlayerInventory.Instance.CanPlayerAffordItem(upgradeItem);
			}

			return false;
		}

        /// <summary>
        /// Returns 0 when any part type's next upgrade is covered by parts the player holds, or
        /// when no type has a next upgrade; otherwise the lowest level among the missing parts.
        /// Example: next frame level 3 needing 5 with 2 held, next wheel level 2 needing 3 with
        /// none held, other types maxed: result 2. Had 3 wheels been held, the result would be 0.
        /// Only part counts are checked, not currency.
        /// </summary>
        public int CantAffordUpgradeBecauseOfBikeParts(CyclistData cyclistData) {

            if (cyclistData != null) {

                string cyclistLabel = cyclistData.BikeData.GetCyclistLabelThatHasThisBike();

                if (cyclistLabel != null) {

                    BikeUpgradeData bud = this.GetCyclistBikeUpgradeData(cyclistLabel);

                    if (bud != null) {

                        // int.MaxValue marks that no missing part has been found; it survives the
                        // loop only when no type had a next upgrade.
                        int lowestMissingPartBikeLevel = int.MaxValue;

                        foreach (var type in Enum.GetValues(typeof(BikePartType))) {

                            BikePartType bikePartType = (BikePartType) type;

                            BikeUpgradeItem nextItem = this.FindNextBikeUpgradeItem(bud, bikePartType);

                            if (nextItem != null) {

                                int bikePartLevel = nextItem.Level;
                                int neededAmountOfBikeParts = nextItem.UpgradeStartPriceBikePartCount;
                                int playerHasAmountOfBikeParts = PlayerInventory.Instance.GetAmountOfBikeParts(bikePartType, bikePartLevel);
                                
                                if (playerHasAmountOfBikeParts >= neededAmountOfBikeParts) {
                                    return 0; //If any missing part is fine, then there is no missing part
                                }
                                else {
                                    if (bikePartLevel < lowestMissingPartBikeLevel) {
                                        lowestMissingPartBikeLevel = bikePartLevel;
                                    }
                                }
                            }
                        }

                        if (lowestMissingPartBikeLevel < int.MaxValue) { //At least one part not fine, so return
                            return lowestMissingPartBikeLevel;
                        }
                    }
                }
            }

            return 0;
        }

        /// <summary>
        /// True only when every part type's current level has reached the static maximum for that
        /// type.
        /// </summary>
        public bool DoesBikeHaveMaxLevel(BikeData bikeData) {

            foreach (var type in Enum.GetValues(typeof(BikePartType))) {

                BikePartType bikePartType = (BikePartType) type;

                if (bikeData.GetCurrentLevel(bikePartType) < GameDataManager.Instance.BikeStaticData.GetMaximumLevel(bikePartType)) {
                    return false;
                }
            }

            return true;
        }

        public int BikeMaxLevel() {
            int defaultLevel = 0;

            foreach (var type in Enum.GetValues(typeof(BikePartType))) {
                defaultLevel += GameDataManager.Instance.BikeStaticData.GetMaximumLevel((BikePartType) type);
            }

            return defaultLevel - 4;
        }

        /// <summary>
        /// Checks the upgrade to the part one step above currentPartItem for the cyclist whose bike
        /// this is, found through the bike's own label lookup.
        /// </summary>
        public bool IsUpgradePurchasable(BikeData bikeData, BikePartItem currentPartItem)
        {
            BikePartItem nextPartItem = GameDataManager.Instance.BikeStaticData.GetNextPart(currentPartItem.Type, currentPartItem.Level);
			return this.IsUpgradePurchasable(bikeData.GetCyclistLabelThatHasThisBike(), this.FindBikeUpgradeFromBikePart(nextPartItem));
        }
		#endregion

		#region BikeData
        /**
         * Attempts to get cached bike data, or null if not cached.
         */
        public BikeData GetCurrentBikeForCyclistAllowNull(int cyclistId)
        {
            if (!this.cyclistsBikesData.ContainsKey(cyclistId))
            {
                return null;
            }

            return cyclistsBikesData[cyclistId];
        }
		/// <summary>
		/// For a cyclist the player doesn't own, a new BikeData with a null label and a true flag
		/// is returned on every call and never cached; owned cyclists go through the cache below.
		/// </summary>
		public BikeData GetCurrentBikeForCyclist(int cyclistId)
		{
			CyclistItem item = PlayerInventory.Instance.GetOwnedCyclist(cyclistId);
			if (item == null) {
				return new BikeData(null, true);
			}

			return this.GetCurrentBikeForCyclist(cyclistId, item);
		}

		/// <summary>
		/// Creates and caches the bike on first request and recalculates its parameters only then;
		/// later calls return the cached object as it is. A null item returns null without caching.
		/// </summary>
		private BikeData GetCurrentBikeForCyclist(int cyclistId, CyclistItem item)
		{
			if (item != null)
			{
				if (!this.cyclistsBikesData.ContainsKey(cyclistId))
				{
					BikeData newBikeData = new BikeData(item.label, false);
					this.cyclistsBikesData.Add(cyclistId, newBikeData);

					newBikeData.RecalculateParams();
				}

				return this.cyclistsBikesData[cyclistId];
			}

			return null;
		}

		/// <summary>
		/// Makes sure every owned cyclist has a cached bike; existing entries are not recalculated.
		/// </summary>
		public void RefreshUpgradesList()
		{
			List<CyclistItem> ownedCyclists = PlayerInventory.Instance.GetOwnedCyclists();

			for (int i = 0; i < ownedCyclists.Count; i++)
			{
				this.GetCurrentBikeForCyclist(ownedCyclists[i].CyclistId, ownedCyclists[i]);
			}
		}

		/// <summary>
		/// Counts pending upgrades whose grant date has already passed in server time, that is,
		/// finished but not yet claimed. Example: two pending upgrades ending a minute ago and in
		/// an hour give 1.
		/// </summary>
		public int HowManyPlayerRidersBikesUpgradesFinishedAwaitingClaim() {
			List<BikeUpgradeData> ongoingUpgrades = this.GetOngoingUpgrades();

			int upgradesFinishedAwaitingClaim = 0;
			for(int i = 0; i < ongoingUpgrades.Count; i++) {
				if (ongoingUpgrades[i].PartToBeGranted != null && ongoingUpgrades[i].DateOfGrantingUpgrade < ServerTime.Now) {
					upgradesFinishedAwaitingClaim++;
				}
			}

			return upgradesFinishedAwaitingClaim;
		}
			
		/// <summary>
		/// Counts all pending upgrades, including those finished and waiting for a claim.
		/// </summary>
		public int HowManyPlayerRidersBikesUpgrading() {
			return this.GetOngoingUpgrades().Count;
		}
		/// <summary>
		/// Part levels start at 1 and upgrade lists are indexed from 0, so the current level used
		/// as an index selects the upgrade to the next level: a level 3 part gives list[3], the
		/// upgrade to level 4. Past the end of the list, when the type is maxed, it returns null.
		/// </summary>
		private BikeUpgradeItem FindNextBikeUpgradeItem(BikeUpgradeData bikeUpgradeData, BikePartType type)
		{
			int levelToFind = bikeUpgradeData.GetLevelOfBikePart(type) - 1 + 1; //-1 for indexing+1 for selecting next one
			List<BikeUpgradeItem> list = ItemDatabase.Instance.GetBikeUpgradeList(type); 
			if (levelToFind >= 0 && levelToFind < list.Count)
			{
				return list[levelToFind];
			}

			return null;
		}

		/// <summary>
		/// Part levels start at 1, so any recorded level above 1 means some part was upgraded; only
		/// records in the upgrade cache are checked.
		/// </summary>
		public bool PlayerDidAnyBikeUpgrade() {
			foreach (KeyValuePair<string, BikeUpgradeData> pair in this.cyclistsBikesUpgrades) {
				if (pair.Value.FrameLevel > 1 || pair.Value.HandlebarLevel > 1 || pair.Value.PedalLevel > 1 || pair.Value.ShifterLevel > 1 || pair.Value.WheelLevel > 1) {
					return true;
				}
			}

			return false;
		}



		/// <summary>
		/// Replaces the record of the cyclist shown in the upgrade popup with a pending upgrade to
		/// the second pedal in the database, finishing 30 seconds from now, with every part at its
		/// first database item and mechanic index 0. The change stays in memory until the next
		/// push. Returns the popup's cyclist id; an id of 0 or less changes nothing.
		/// </summary>
		public int AddFakeUpgrade()
		{
			int cyclistId = ScreenManager.Instance.UpgradePopup.CyclistId;

			if (cyclistId > 0)
			{
				string cyclistItemLabel = this.GetCurrentBikeForCyclist(cyclistId).GetCyclistLabelThatHasThisBike();
				BikeUpgradeData data = new BikeUpgradeData(cyclistItemLabel, 0, ServerTime.Now + new System.TimeSpan(0, 0, 30),1, 
					ItemDatabase.Instance.GetBikePartList(BikePartType.PEDAL)[1].label, 
					ItemDatabase.Instance.GetBikePartList(BikePartType.FRAME)[0].label, 
					ItemDatabase.Instance.GetBikePartList(BikePartType.HANDLEBAR)[0].label, 
					ItemDatabase.Instance.GetBikePartList(BikePartType.PEDAL)[0].label, 
					ItemDatabase.Instance.GetBikePartList(BikePartType.SHIFTER)[0].label, 
					ItemDatabase.Instance.GetBikePartList(BikePartType.WHEEL)[0].label);

				if (this.cyclistsBikesUpgrades.ContainsKey(cyclistItemLabel)) {
					this.cyclistsBikesUpgrades[cyclistItemLabel] = data;
				} else {
					this.cyclistsBikesUpgrades.Add(cyclistItemLabel, data);
				}
			}

			return cyclistId;
		}
		#endregion

		/// <summary>
		/// Pending means a part to grant is set, whether or not its grant date has passed.
		/// </summary>
		public List<BikeUpgradeData> GetOngoingUpgrades()
		{
			List<BikeUpgradeData> list = new List<BikeUpgradeData>();

			foreach (KeyValuePair<string, BikeUpgradeData> pair in this.cyclistsBikesUpgrades) {
				if (pair.Value.PartToBeGranted != null) {
					list.Add(pair.Value);
				}
			}

			return list;
		}

		/// <summary>
		/// True only when the player has bought exactly one sprinter, its frame is still level 1,
		/// and the upgrade to the next frame is purchasable for it; I_Frames[frameLevel - 1] is the
		/// frame entry at the current level, from which IsUpgradePurchasable takes the next one.
		/// </summary>
		public bool PossibleToMakeTutorialBikeUpgrade()
		{
			List<CyclistStaticData> bought = GameDataManager.Instance.CyclistsStaticDataList.FindAll((CyclistStaticData c) => { return PlayerInventory.Instance.BoughtCyclistsIds.Contains(c.CyclistId); });
			List<CyclistStaticData> sprinters = bought != null? bought.FindAll((CyclistStaticData c) => { return c.Type == CyclistType.SPRINTER; }) : null;

			//With only one sprinter it is possible to make first upgrade
			if (sprinters != null && sprinters.Count == 1) { 
				BikeData bd = this.GetCurrentBikeForCyclist(sprinters[0].CyclistId);

				int frameLevel = bd.GetCurrentLevel(BikePartType.FRAME);

				return frameLevel == 1 && this.IsUpgradePurchasable(bd, ItemDatabase.Instance.I_Frames[frameLevel -1]);
			}

			return false;
		}

		/// <summary>
		/// Finds the upgrade item for a record's pending part by label and type; a record with no
		/// pending part returns null, and a label missing from the database is logged and also
		/// returns null.
		/// </summary>
		public BikeUpgradeItem GetBikeUpgradeItemFromUpgradeData(BikeUpgradeData upgradeData) {

			if (upgradeData.PartToBeGranted != null) {

				BikeUpgradeItem upgradeItem = this.FindBikeUpgradeItemByLabelAndType(upgradeData.PartToBeGranted, upgradeData.BikePartToBeGranted);

				if (upgradeItem == null) {
					Debug.LogError(string.Format("BikeManager::GetUpgradeTimeOf - upgradeItem not found! (label: {0}, type: {1})", upgradeData.PartToBeGranted, upgradeData.BikePartToBeGranted));
				}

				return upgradeItem;
			}

			return null;
		}

		/// <summary>
		/// Like FindBikeUpgradeFromBikePart, relies on a type's part and upgrade lists being in the
		/// same order; a label not found gives index -1 and so null.
		/// </summary>
		private BikeUpgradeItem FindBikeUpgradeItemByLabelAndType(string label, BikePartType type) {

			int index = ItemDatabase.Instance.GetBikePartList(type).FindIndex(b => { return b.label.Equals(label); });

			List<BikeUpgradeItem> list = ItemDatabase.Instance.GetBikeUpgradeList(type); 

			if (index >= 0 && index < list.Count)
			{
				return list[index];
			}

			return null;
		}


		/// <summary>
		/// Starts at 1, so with no cached bikes, or only level-1 bikes, the result is 1. Only bikes
		/// already cached are considered.
		/// </summary>
		public int FindHighestBikeLevel() {
			
			int maxLevel = 1;

			foreach (var pair in this.cyclistsBikesData) {

				int overallUpgradesValue = pair.Value.GetOverallUpgradesLevel();

				if (overallUpgradesValue > maxLevel) {
					maxLevel = overallUpgradesValue;
				}
			}

			return maxLevel;
		}

		/// <summary>
		/// Counts cached bikes only; bikes not yet requested through GetCurrentBikeForCyclist or
		/// RefreshUpgradesList are not seen.
		/// </summary>
		public int FindAmountOfBikesWithLevelOrHigher(int targetLevel) {

			int count = 0;

			foreach (var pair in this.cyclistsBikesData) {

				int overallUpgradesValue = pair.Value.GetOverallUpgradesLevel();

				if (overallUpgradesValue >= targetLevel) {
					count++;
				}
			}

			return count;
		}

		#region Statics


		/// <summary>
		/// Searches owned cyclists only; a label that isn't owned logs an error and gives -1.
		/// </summary>
		public static int GetCyclistIdFromCyclistItemLabel(string label)
		{
			CyclistItem item = PlayerInventory.Instance.GetOwnedCyclists().Find( c => { return c.label.Equals(label);});

			if (item != null) {
				return item.CyclistId;
			}

            UnityEngine.Debug.LogError("GetCyclistIdFromCyclistItemLabel - not found for label: " + label);
			return -1;
		}

        /// <summary>
        /// Null for a cyclist the player doesn't own.
        /// </summary>
        public static string GetCyclistItemLabelFromCyclistId(int cyclistId) {
            CyclistItem item = PlayerInventory.Instance.GetOwnedCyclist(cyclistId);

            if (item != null) {
                return item.label;
            }

            return null;
        }

		/// <summary>
		/// Integer average of the team's overall bike levels, truncated: levels 5, 6 and 6 give 17
		/// / 3 = 5. An empty team divides by 1 and gives 0.
		/// </summary>
		public static int GetAverageBikeLevelOfTeam(TeamData teamData)
		{
			int levelSum = 0;

			for (int i = 0; i < teamData.Cyclists.Count; i++) {
				levelSum += teamData.Cyclists[i].BikeData.GetOverallUpgradesLevel();
			}

			return levelSum / (teamData.Cyclists.Count > 0? teamData.Cyclists.Count : 1);
		}

		/// <summary>
		/// Falls back to FRAME for an unknown label, so callers can't tell an unknown label from a
		/// real frame.
		/// </summary>
		public static BikePartType FindBikePartTypeFromLabel(string label)
		{
			BikePartItem item = FindBikePartItemFromLabel(label);

			if (item != null) {
				return item.Type;
			}

			return BikePartType.FRAME;
		}

		/// <summary>
		/// Checks each part type's list in enum order and returns the first item with that label,
		/// or null.
		/// </summary>
		public static BikePartItem FindBikePartItemFromLabel(string label)
		{
			foreach (var type in Enum.GetValues(typeof(BikePartType))) {

				BikePartItem item = ItemDatabase.Instance.GetBikePartList((BikePartType)type).Find(i => { return i.label.Equals(label);});

				if (item != null) {
					return item;
				}
			}

			return null;
		}

		/// <summary>
		/// The list holds at most one entry, count level-1 frames; zero or negative counts give an
		/// empty list.
		/// </summary>
		public static List<BikePartItemReward> GetAllPossibleRewards(int count)
		{
			List<BikePartItemReward> rList = new List<BikePartItemReward>();

			if (count > 0)
			{
				rList.Add(new BikePartItemReward(FindBikePartItemOfTypeAndLevel(BikePartType.FRAME, 1), count, true));
			}

			return rList;
		}

		/// <summary>
		/// Adds each reward under its item name without merging, so each name should appear once;
		/// the overload below sums repeats into a collection.
		/// </summary>
		public static ItemsCollection ParseBikeRewardsToItemsCollection(List<BikePartItemReward> rewards)
		{
			ItemsCollection collection = new ItemsCollection();

			for (int i = 0; i < rewards.Count; i++) {

				collection.Add(rewards[i].Item.ItemName, (uint)rewards[i].Quantity);
			}

			return collection;
		}

		/// <summary>
		/// Adds quantities onto an existing collection, creating one when null, so repeated item
		/// names are summed.
		/// </summary>
		public static ItemsCollection ParseBikeRewardsToItemsCollection(List<BikePartItemReward> rewards, ItemsCollection addToCollection)
		{
			if (addToCollection == null) {
				addToCollection = new ItemsCollection();
			}

			for (int i = 0; i < rewards.Count; i++) {

				if (addToCollection.ContainsKey(rewards[i].Item.ItemName)) {
					addToCollection[rewards[i].Item.ItemName] += (uint)rewards[i].Quantity;
				}
				else {
					addToCollection.Add(rewards[i].Item.ItemName, (uint)rewards[i].Quantity);
				}
			}

			return addToCollection;
		}

		/// <summary>
		/// Groups parts by sorting on type value × 1000 + level and counts repeats of each type and
		/// level pair. Example: a level 3 part whose type converts to 2 sorts under 2003; three
		/// parts where two share type and level give two rewards, one with quantity 2. Null or
		/// empty input gives an empty list.
		/// </summary>
		public static List<BikePartItemReward> GetUniqueBikeRewardsList(List<BikePartItem> rewardsNotUnique)
		{
			List<BikePartItemReward> list = new List<BikePartItemReward>();

			if (rewardsNotUnique != null && rewardsNotUnique.Count > 0) {

				rewardsNotUnique = rewardsNotUnique.OrderBy(b => { return (int)(b.Type) * 1000 + b.Level;}).ToList();

				list.Add(new BikePartItemReward(rewardsNotUnique[0], 1));

				for (int i = 1; i < rewardsNotUnique.Count; i++) {

					BikePartItemReward bpir = list.Find(b => { return b.Item.Type == rewardsNotUnique[i].Type && b.Item.Level == rewardsNotUnique[i].Level; });
					if (bpir != null) {
						bpir.Quantity++;
					}
					else {
						list.Add(new BikePartItemReward(rewardsNotUnique[i], 1));
					}
				}
			}

			return list;
		}

		#region Randomize parts algorithms

		/// <summary>
		/// Copies the cyclists of the player's best team into a new list, so changes to the result
		/// don't touch the team's own list.
		/// </summary>
		private static List<CyclistData> GetCycistsListToConsiderWhenGivingParts()
		{
			List<CyclistData> list = new List<CyclistData>();

			TeamData team = GameDataManager.Instance.PlayerStateData.GetBestPlayerTeam();

			for (int i = 0; i < team.Cyclists.Count; i++) {
				list.Add(team.Cyclists[i]);
			}

			return list;
		}

		/// <summary>
		/// Randomize rewards based on bike simulation
		/// </summary>
		/// <returns>The bike part rewards.</returns>
		public static List<BikePartItemReward> RandomizeBikePartRewards(
			int totalCountToGive, 
			int maximumAllowedAmountOfDifferentTypes, 
			bool onlyRequiredType = false, 
			BikePartType requiredType = BikePartType.FRAME, 
			int differentLevelsOfPartsAllowed = 1000, 
			int forcePartsLevel = -1,
			bool ignoreInventory = false)
		{
			// Works in three stages. Walking levels 2 to 10 and the part types in a random order,
			// it gives one part of each type and level the best team still needs beyond what the
			// player holds; it then fills any remaining count with random parts; finally it trims
			// the list with AllowMaximumNumberOfDifferentTypeAndLevelParts and spreads the
			// shortfall to totalCountToGive over the kept entries. A total of zero or less gives
			// an empty list and a warning.
			List<BikePartItemReward> rewardsList = new List<BikePartItemReward>();

			List<CyclistData> cyclistsConsideredList = GetCycistsListToConsiderWhenGivingParts();

			// The first level considered by both the needs pass and the random fill; level 1 parts
			// are never given here.
			int maxLevelLoop = 2;

			int countLeft = totalCountToGive; //it decrements

			List<BikePartType> partTypeToAddOrder = new List<BikePartType> {
				BikePartType.PEDAL
			};
			// Each remaining type is inserted at a random position, the end included, giving a
			// random order of the five types that decides which types get parts first when the
			// count runs short.
			partTypeToAddOrder.Insert(Random.Range(0, partTypeToAddOrder.Count + 1), BikePartType.WHEEL);
			partTypeToAddOrder.Insert(Random.Range(0, partTypeToAddOrder.Count + 1), BikePartType.HANDLEBAR);
			partTypeToAddOrder.Insert(Random.Range(0, partTypeToAddOrder.Count + 1), BikePartType.FRAME);
			partTypeToAddOrder.Insert(Random.Range(0, partTypeToAddOrder.Count + 1), BikePartType.SHIFTER);


			for (int level = maxLevelLoop; level <= 10; level++) 
			{
				// A positive forcePartsLevel restricts the needs pass to that one level.
				if (forcePartsLevel > 0 && forcePartsLevel != level) {
					continue;
				}

				if (countLeft <= 0) {
					break;
				}

				int levelToConsider = level;

				foreach (BikePartType partType in partTypeToAddOrder)
				{
					if (onlyRequiredType && partType != requiredType) {
						continue;
					}

					// With a limit of 5 or less, each part type is rewarded at most once in this
					// pass, at the lowest level it is needed; larger limits allow the same type at
					// several levels.
					if (maximumAllowedAmountOfDifferentTypes <= 5) {

						bool continueLabel = false;
						for (int i = 0; i < rewardsList.Count; i++) {
							if (partType == rewardsList[i].Item.Type) {
								continueLabel = true;
								break;
							}
						}

						if (continueLabel) {
							continue;
						}
					}

					BikePartItem itemToCheck = GameDataManager.Instance.BikeStaticData.GetPart(partType, level);

					if (itemToCheck != null)
					{
						int amountRequiredToBeUsed = 0;

						for (int j = 0; j < cyclistsConsideredList.Count; j++)
						{
							BikeData bikeData = cyclistsConsideredList[j].BikeData;

							// A cyclist counts toward this level's need when its current level is
							// below it, adding the part count of the upgrade to this level.
							// Example: level 3 frame, two team cyclists at frame levels 1 and 2,
							// each upgrade needing 4 parts: 8 required; holding 5 leaves 3, so one
							// part is given.
							if (bikeData.GetCurrentLevel(partType) + 1 <= levelToConsider)
							{
								// The upgrade to this level, the same for every counted cyclist
								// whatever its current level.
								BikeUpgradeItem nextBup = BikeManager.Instance.FindBikeUpgradeFromBikePart(itemToCheck);
								amountRequiredToBeUsed += nextBup.UpgradeStartPriceBikePartCount;
							}
						}

						//We dont need more than highestAmount - playerInvAmount
						int amountToGive = amountRequiredToBeUsed - PlayerInventory.Instance.GetAmountOfBikeParts(itemToCheck.Type, itemToCheck.Level);

						// ignoreInventory gives one part for every existing part at this level,
						// needed or not.
						if (ignoreInventory) {
							amountToGive = 1;
						}

						if (amountToGive >= 1) //If there is anything to give to player, then accept it
						{
							amountToGive = 1; //Only 1 - we must not give 2 with the same value because next is with different value
							rewardsList.Add(new BikePartItemReward(itemToCheck, amountToGive));
							countLeft -= amountToGive;
						}
					}

					if (countLeft <= 0) {
						break;
					}
				}
				
				if (countLeft <= 0) {
					break;
				}
			}

			// Fills whatever count remains with one random part each, at a random level from 2 to
			// 10 (the int overload of Random.Range excludes its upper bound 11) or at the forced
			// level, and a type from the integer range 0 to 4 cast to BikePartType.
			for(; countLeft > 0; countLeft--) {
				int level = Random.Range(maxLevelLoop, 11);
				
				if (forcePartsLevel > 0) {
					level = forcePartsLevel;
				}

				BikePartItem itemToCheck = GameDataManager.Instance.BikeStaticData.GetPart((BikePartType)Random.Range(0, 5), level);
				
				rewardsList.Add(new BikePartItemReward(itemToCheck, 1));
			}

			// Trimming happens before quantities are raised, so the count of dropped entries is
			// not lost: it is added back to the kept entries below.
			rewardsList = BikeManager.AllowMaximumNumberOfDifferentTypeAndLevelParts(rewardsList, maximumAllowedAmountOfDifferentTypes, differentLevelsOfPartsAllowed);

			if (rewardsList != null && rewardsList.Count > 0) {
				int rewardsNotDuplicated = 0;
				for(int i = 0; i < rewardsList.Count; i++) {
					rewardsNotDuplicated += rewardsList[i].Quantity;
				}

				int quantityLeft = totalCountToGive - rewardsNotDuplicated;

				// If some positions may contain more than one part, then add extra parts in the way that every position will then have same quantity.
				while (quantityLeft > 0) {
					// Example: a total of 7 with three kept entries of 1 each leaves 4, handed out
					// one per entry in list order, ending with quantities 3, 2 and 2.
					for(int i = 0; i < rewardsList.Count; i++) {
						rewardsList[i].Quantity++;
						quantityLeft--;

						if (quantityLeft <= 0) {
							break;
						}
					}
				}
			}
			else {
				Debug.LogWarning("BikeManager::RandomizeBikePartRewards - No bike parts to give!");
			}

			return rewardsList;
		}

		/// <summary>
		/// Keeps a prefix of the list in its order, stopping right after the entry that brings the
		/// number of distinct levels to differentLevelsAllowedCount or the number of entries to
		/// differentAmountAllowed; the entry reaching a limit is kept. Example: levels 2, 3, 3, 4
		/// with two levels allowed keep the first two entries. Any limit of 1 or less keeps only
		/// the first entry; null or empty input is returned unchanged.
		/// </summary>
		public static List<BikePartItemReward> AllowMaximumNumberOfDifferentTypeAndLevelParts(List<BikePartItemReward> list, int differentAmountAllowed, int differentLevelsAllowedCount)
		{
			if (list != null && list.Count > 0) {
				
				List<int> differenLevelsList = new List<int>();
				List<BikePartItemReward> allowedList = new List<BikePartItemReward>();

				for (int i = 0; i < list.Count; i++) {
					
					allowedList.Add(list[i]);

					if (!differenLevelsList.Contains(list[i].Item.Level)) {
						differenLevelsList.Add(list[i].Item.Level);
					}

					if (differenLevelsList.Count >= differentLevelsAllowedCount) {
						break;
					}

					if (allowedList.Count >= differentAmountAllowed) {
						break;
					}
				}

				return allowedList;
			}

			return list;
		}

		/// <summary>
		/// Same prefix rule with only the distinct-level limit, so the number of entries is not
		/// capped.
		/// </summary>
		public static List<BikePartItemReward> AllowMaximumNumberOfDifferentLevelParts(List<BikePartItemReward> list, int differentLevelsAllowedCount)
		{
			if (list != null && list.Count > 0) {

				List<int> differenLevelsList = new List<int>();
				List<BikePartItemReward> allowedList = new List<BikePartItemReward>();

				for (int i = 0; i < list.Count; i++) {

					allowedList.Add(list[i]);

					if (!differenLevelsList.Contains(list[i].Item.Level)) {
						differenLevelsList.Add(list[i].Item.Level);
					}

					if (differenLevelsList.Count >= differentLevelsAllowedCount) {
						break;
					}
				}

				return allowedList;
			}

			return list;
		}
		#endregion

		#region Small search
		/// <summary>
		/// Levels are 1-based, so level 1 is the first entry of the type's part list.
		/// </summary>
		private static BikePartItem FindBikePartItemOfTypeAndLevel(BikePartType type, int level) {
			return ItemDatabase.Instance.GetBikePartList(type)[level-1];
		}
		/// <summary>
		/// Below player level 10 the level is 2; from 10 on it is player level / 5 rounded up: 10
		/// gives 2, 11 gives 3, 23 gives 5.
		/// </summary>
		public static int GetDefaultBikePartsRewardLevel()
		{
			int level = GameDataManager.Instance.PlayerStateData.Level;
			return level < 10 ? 2 : Mathf.CeilToInt(level / 5f);
		}
		#endregion

		#region Lab Requirements
		/// <summary>
		/// The requirements list is indexed by the bike's overall upgrade level, so a bike at
		/// overall level 3 checks entry 3; a level outside the list has no requirements and passes.
		/// </summary>
		public bool AreUpgradeRequirementsMet(CyclistData cyclistData) {
			int bikeLevel = cyclistData.BikeData.GetOverallUpgradesLevel();

			UpgradeRequirementsListData reqs = bikeLevel >= 0 && bikeLevel < GameDataManager.Instance.BikeUpgradeRequirementsList.Count ? GameDataManager.Instance.BikeUpgradeRequirementsList[bikeLevel] : null;

			return reqs == null || reqs.AreAllRequirementsMet(cyclistData);
		}
		
		
		/// <summary>
		/// Checks cached bikes only; an overall level above 1 counts as an upgrade done.
		/// </summary>
		public bool AnyUpgradeDone()
		{
			foreach (KeyValuePair<int, BikeData> pair in this.cyclistsBikesData)
			{
				if (pair.Value.GetOverallUpgradesLevel() > 1) {
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Same test as GetOngoingUpgrades, without building the list.
		/// </summary>
		public bool AnyUpgradesInProgress()
		{
			foreach (KeyValuePair<string, BikeUpgradeData> pair in this.cyclistsBikesUpgrades)
			{
				if (pair.Value.PartToBeGranted != null) {
					
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Claims every pending upgrade as a forced speed-up with no callback, so it runs even
		/// during the mandatory tutorial, where no currency is removed. Each claim still checks the
		/// player's hard currency against its own price and pushes the whole upgrade cache on its
		/// own.
		/// </summary>
		public void SpeedUpAllExistingUpgrades()
		{
			//Get all upgrades that are waiting for claim
			List<BikeUpgradeData> list = new List<BikeUpgradeData>();

			foreach (KeyValuePair<string, BikeUpgradeData> pair in this.cyclistsBikesUpgrades)
			{
				if (pair.Value.PartToBeGranted != null) {
					list.Add(pair.Value);
				}
			}

			//Speed them up one by one - we dont know yet teams right after this happens here that is used in purchase
			for (int i = 0; i < list.Count; i++)
			{
				SpeedUpBikeUpgrade(list[i], null, true, true);
			}
		}
		#endregion

		#region Other math

		/// <summary>
		/// Sums the held amounts of every owned part label across the inventory's five part lists.
		/// </summary>
		public int GetTotalAmountOfBikeParts ()
		{
			int val = 0;
			for(int i = 0; i < PlayerInventory.Instance.PlayerBikePartsFrames.Count; i++) {
				val += PlayerInventory.Instance.GetAmountOfItemsPlayerHas (PlayerInventory.Instance.PlayerBikePartsFrames [i].label);
			}
			for(int i = 0; i < PlayerInventory.Instance.PlayerBikePartsHandlebars.Count; i++) {
				val += PlayerInventory.Instance.GetAmountOfItemsPlayerHas (PlayerInventory.Instance.PlayerBikePartsHandlebars [i].label);
			}
			for(int i = 0; i < PlayerInventory.Instance.PlayerBikePartsPedals.Count; i++) {
				val += PlayerInventory.Instance.GetAmountOfItemsPlayerHas (PlayerInventory.Instance.PlayerBikePartsPedals [i].label);
			}
			for(int i = 0; i < PlayerInventory.Instance.PlayerBikePartsShifters.Count; i++) {
				val += PlayerInventory.Instance.GetAmountOfItemsPlayerHas (PlayerInventory.Instance.PlayerBikePartsShifters [i].label);
			}
			for(int i = 0; i < PlayerInventory.Instance.PlayerBikePartsWheels.Count; i++) {
				val += PlayerInventory.Instance.GetAmountOfItemsPlayerHas (PlayerInventory.Instance.PlayerBikePartsWheels [i].label);
			}
			return val;
		}
		#endregion
	}
	#endregion
}
