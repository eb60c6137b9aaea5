/*
 * Grants a won wheel reward to the player. GiveRewardToPlayer first rebuilds an analytics table
 * from the configuration, then dispatches on the reward kind: bike parts, stamina, a cyclist pack,
 * or a currency item. Currency and bike parts go through PlayerInventory.AddItems, stamina through
 * a tour-ticket refill, and packs through PacksController. After a grant succeeds,
 * SendRewardsAnalytics records the granted quantity under its name and sends one design event for
 * every possible reward. The generated bike parts persist between calls until a successful grant
 * clears them.
 */
using Selrolor.Authentication;
using GameAnalyticsSDK;
using System;
using System.Collections.Generic;
using TdF.Player;
using TdF.ResourcesManagement;
using UnityEngine;
using Selrolor.WheelOfFortune;
using Selrolor.Playlive.Entities;

namespace Selrolor.TdF
{
	public class WoFRewardSolver
	{
		/// <summary>
		/// Set by GenerateBikePartsIfNeeded and consumed by GiveBikeParts. It survives a failed
		/// grant, so a retry gives the same set of parts.
		/// </summary>
		public List<BikePartItemReward> bikeParts { get; private set;}
		private string prefixAnalytics;
		private Dictionary<string, int> possibleRewards;

		public WoFRewardSolver() {
		}
		
		public void GenerateBikePartsIfNeeded(WoFRewardTdF reward){
			if(bikeParts == null && reward.IsBikeParts){
				// Parts are generated only when none are held, so repeated calls before the grant
				// keep the same set.
				bikeParts = BikeManager.RandomizeBikePartRewards(reward.Quantity, 1, false, BikePartType.FRAME, 1000, -1, false);
			}
		}
		
		public void GiveRewardToPlayer(WoFRewardTdF reward, WoFConfiguration config, Action onSuccessCallback, Action onFailCallback)
		{
			// This must run before any grant because SendRewardsAnalytics reads possibleRewards
			// and prefixAnalytics.
			CreateRewardsDictionary(config);
			if (reward.IsBikeParts) {
				GenerateBikePartsIfNeeded(reward);
				GiveBikeParts(() => {
					onSuccessCallback();
				}, () => {
					onFailCallback();
				});
			}else if(reward.IsStamina){
				GiveStamina(reward.Quantity, () =>{
					onSuccessCallback();
				}, () =>{
					onFailCallback();
				});
			}else if(reward.IsPack){
				GiveCyclistPacks(reward.Name, () =>{
					onSuccessCallback();
				}, () =>{
					onFailCallback();
				});
			}else{
				// The type flags leave only hard currency, soft currency or a spin token for this
				// branch. A spin token is granted as the "SPIN_TOKEN" item.
				var currency = reward.IsSoftCurrency ? "C_SOFT" : (reward.IsHardCurrency ? "C_HARD" : "SPIN_TOKEN");
				GiveCurrency(currency, reward.Quantity, () =>{
					onSuccessCallback();
				}, () =>{
					onFailCallback();
				});
				// This is called right after the grant is started, without waiting for its result.
				if(reward.IsHardCurrency){
					RateAppHelper.Instance.HandleWheelOfFortune(true);
				}
			}
		}
		private void GiveCurrency(string currencyName, int quantity, Action onSuccessCallback, Action onFailCallback)
		{
            var itemsCollection = new ItemsCollection();
            itemsCollection.Add(currencyName, (uint)quantity);
			PlayerInventory.Instance.AddItems(itemsCollection, (success) => {
			if (success) {
				onSuccessCallback();
				// The resource name has its underscores removed, for example "C_SOFT" becomes
				// "CSOFT".
				GameAnalytics.NewResourceEvent(GAResourceFlowType.Source, currencyName.Replace("_", string.Empty), quantity, "Reward", "WoF");
				SendRewardsAnalytics(currencyName, quantity);
			} else {
				onFailCallback();
			}
			}, (ex) => {
				onFailCallback();
			});
		}

		private void GiveStamina(int quantity, Action onSuccessCallback, Action onFailCallback)
		{
			// The success callback is passed to RefillTourTickets directly. The trailing lambda runs
			// only if the profile save fails: it updates the profile again and still calls
			// onSuccessCallback. Analytics are sent only from that lambda.
			GameDataManager.Instance.PlayerStateData.RefillTourTickets(quantity, false, onSuccessCallback, () => {
                PlayerProfile.Instance.UpdateProfile(() =>
                {
                });
                onSuccessCallback();
                SendRewardsAnalytics("ID_STAMINA", quantity);
			});
		}
		
		private void GiveBikeParts(Action onSuccessCallback, Action onFailCallback){
			if(bikeParts != null && bikeParts.Count > 0){
				int quantity = 0;
                var itemsCollection = new ItemsCollection();
                for (int i = 0; i < bikeParts.Count; i++)
                {
                    // Parts with zero quantity are skipped, both in the collection and in the
                    // total sent to analytics.
                    if (bikeParts[i].Quantity > 0)
                    {
                        itemsCollection.Add(bikeParts[i].Item.label, (uint)bikeParts[i].Quantity);
                        quantity +=bikeParts[i].Quantity;
                    }
                }
				PlayerInventory.Instance.AddItems(itemsCollection, (success) => {
					if (success) {
						onSuccessCallback();
						foreach (BikePartItemReward itemBike in bikeParts) {
							// This reports the player's total count for each part type and level
							// after the add.
							int bikePartQuantity = PlayerInventory.Instance.GetAmountOfBikeParts(itemBike.Item.Type, itemBike.Item.Level);
							GameAnalytics.NewDesignEvent("BikeParts:Quantity:" + itemBike.Item.Type.ToString() + itemBike.Item.Level, bikePartQuantity);
						}
						SendRewardsAnalytics("BIKE_PARTS", quantity);
						// Cleared only on success, so the next bike-part reward generates a new
						// set.
						bikeParts = null;
					} else {
						onFailCallback();
					}
				}, (ex) => {
					onFailCallback();
				});
			}
		}

        private void GiveCyclistPacks(string packName, Action onSuccessCallback, Action onFailCallback)
		{
			// Packs are looked up by NameLocId. If no shop pack matches, success is reported
			// without granting anything or sending analytics.
			var shopItem = ItemDatabase.Instance.GetShopPacksList().Find(item => item.NameLocId.Equals(packName));
			if(shopItem != null){
				PacksController.GiveCyclistPack(packName, true, null, (success) => {
					if (success) {
						if (onSuccessCallback != null) {
							onSuccessCallback();
						}
						SendRewardsAnalytics(packName, 1);
					} else {
						if (onFailCallback != null) {
							onFailCallback();
						}
					}
				}, false, "WoF");
			}else{
				onSuccessCallback();
			}
		}
		
		private void CreateRewardsDictionary(WoFConfiguration config){
			// A price of 0 selects the "FreeSpinReward" prefix; any other price selects
			// "PaidSpinReward".
			prefixAnalytics = config.PriceInTokens == 0 ? "WoF:FreeSpinReward:":"WoF:PaidSpinReward:";
			possibleRewards = new Dictionary<string, int>();
			for(int i = 0; i < config.RewardsList.Count; i++){
				// Rewards that share a name collapse into one analytics entry.
				if(!possibleRewards.ContainsKey(config.RewardsList[i].Name)){
					possibleRewards.Add(config.RewardsList[i].Name, 0);
				}
			}
		}
		
		private void SendRewardsAnalytics(string itemName, int quantity){
			// With names C_SOFT, C_HARD and BIKE_PARTS, a soft win of 100 sends C_SOFT=100,
			// C_HARD=0 and BIKE_PARTS=0. A name not in the table adds no entry.
			if(possibleRewards.ContainsKey(itemName)){
				possibleRewards[itemName] = quantity;
			}
			foreach(var possibleReward in possibleRewards){
				GameAnalytics.NewDesignEvent(prefixAnalytics+possibleReward.Key, possibleReward.Value);
			}
		}
	}
}
