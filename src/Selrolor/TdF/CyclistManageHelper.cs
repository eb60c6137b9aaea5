/*
 * Grants and sells cyclists for the player by chaining asynchronous inventory, training and bike
 * calls, with each step started from the success callback of the step before it. GiveCyclist adds
 * the cyclist item together with a training item, reloads the inventory, raises the cyclist's
 * training level and can then build a bike with every part at one level through
 * SetDifferentBikeForCyclist. SellCyclist asks CanSellCyclist for a blocker, prices the sale with
 * GetSellingCyclistReward, grants the rewards, then deletes bike upgrade data, the cyclist item
 * and training data before reloading the inventory and showing the rewards popup. Both flows show
 * a waiting popup at their start and hide it when they finish or when HandleError runs;
 * HandleError also logs the text and passes it to the error callback wrapped in an Exception.
 */
using System;
using System.Collections.Generic;
using Selrolor.Playlive.Entities;
using TdF.ResourcesManagement;
using TdF.Player;

namespace Selrolor.TdF
{
	public class CyclistManageHelper
	{
		public CyclistManageHelper()
		{
		}
		
		private static Action<Exception> ahh = null;

		/// <summary>
		/// Gives to the player cyclist with specified <param name="cyclistId"/>.
		/// It will add the cyclist card, give the card training and create bike for cyclist.
		/// </summary>
		/// <param name="cyclistId">Identifier.</param>
		/// <param name="trainingLevel">Training level.</param>
		/// <param name="callback">On success callback.</param>
		/// <param name="errorCallback">On error callback.</param>
		/// <param name="bikeEachPartLevel">Bike part level - level for all bike parts, only for developer purpouses (that's why it's default set to -1).</param>
		public void GiveCyclist(int cyclistId, int trainingLevel, Action callback, Action<Exception> errorCallback, int bikeEachPartLevel = -1)
		{
			// A cyclist the player already owns is refused at once; HandleError is called with
			// isError false, so this case is logged as a warning rather than an error, but the
			// error callback still receives an Exception.
			if (!PlayerInventory.Instance.BoughtCyclistsIds.Contains(cyclistId))
			{
				// The waiting popup stays up across all the asynchronous steps below; the final
				// success step, each exception handler and HandleError hide it again.
				Helpers.ShowWaitingPopup(true);
				
				// The cyclist item and the training item go into this one collection, so a single
				// AddItems call grants both.
				ItemsCollection cyclistRewardCollection = new ItemsCollection();
				
				CyclistItem playerCyclistItem = global::TdF.ResourcesManagement.ItemDatabase.Instance.GetCyclistItemByID(cyclistId);
				// A null result means the id has no cyclist item in the item database, which is
				// reported through HandleError below.
				if (playerCyclistItem != null) 
				{
					cyclistRewardCollection.Add(playerCyclistItem.label, 1);
					
					// The static data supplies the cyclist's league, which selects the training
					// table used below.
					CyclistStaticData cyclistStaticData = GameDataManager.Instance.CyclistsStaticDataList.Find(
						delegate(CyclistStaticData c) 
						{
							return c.CyclistId == cyclistId; 
						}
					);
					
					if (cyclistStaticData != null)
					{
						// League values are treated as 1-based, so this gives a 0-based index; for
						// example a league value of 2 gives index 1, and training level 3 then
						// reads TrainingStaticDataList[1][2].
						int leagueIndex = (int)cyclistStaticData.LeagueLevel - 1;
						// Kept as the enum itself for the rate-app and bike-parts info calls made
						// after training is set.
						LeagueCategory cyclistLeagueLevel = cyclistStaticData.LeagueLevel;
						
						// Guards both indexes: the league index must exist in the training table,
						// and the 1-based training level must lie between 1 and that league's
						// entry count, otherwise the request is rejected as a wrong training
						// level.
						if (
							leagueIndex >= 0 && TrainingManager.Instance.TrainingStaticDataList.Count > leagueIndex && 
							trainingLevel > 0 && trainingLevel <= TrainingManager.Instance.TrainingStaticDataList[leagueIndex].Count
						) 
						{
							Selrolor.Playlive.Entities.Item trainingItem = TrainingManager.Instance.TrainingStaticDataList[leagueIndex][trainingLevel - 1].Item;
							if (trainingItem != null)
							{
								cyclistRewardCollection.Add(trainingItem.Label, 1);
								
								// The nested delegates only run after the server answers, so
								// everything from here on completes after GiveCyclist has already
								// returned.
								PlayerInventory.Instance.AddItems(cyclistRewardCollection, 
									delegate(bool success)
									{
										if (success)
										{
											// Reloading the inventory after a successful add
											// brings the local copy in line with the new items
											// before the training level is set.
											PlayerInventory.Instance.LoadPlayerInventory(
												delegate()
												{
													// The top bar is refreshed only when a screen
													// manager exists, so the reload also works without
													// one.
													if (ScreenManager.Instance != null)
													{
														(ScreenManager.Instance as TDFScreenManager).topUI.refresh(); // display correct amount of platinum (mainly for packs from second shop)
													}
													// Makes the granted training level the cyclist's
													// default, using the training item that was just
													// added.
													TrainingManager.Instance.SetHigherTrainingLevelAsDefaultForCyclist(cyclistId, trainingLevel, trainingItem, 
														delegate()
														{
															RateAppHelper.Instance.HandleCyclist(cyclistLeagueLevel, true);

															ServiceLocator.Instance.Info.BikePartsInfo_DisplayInfoPopupIfNeeded(cyclistLeagueLevel);

															// Shared finishing step for both branches below:
															// hides the waiting popup, updates the shop
															// notification state and then calls the success
															// callback.
															Action allDone = 
																delegate() 
																{
																	Helpers.ShowWaitingPopup(false);
																	
																	((ScreenManager.Instance as TDFScreenManager).ShopScreen as ShopScreen).packsController.UpdateNotificationIconState();
																	(ScreenManager.Instance as TDFScreenManager).topUI.ShowShopNotificationIfNeeded(false);
																	
																	if (callback != null)
																	{
																		callback();
																	}
																};
															
															// bikeEachPartLevel defaults to -1, so the bike step
															// is skipped unless a caller passes a value above 1.
															if (bikeEachPartLevel > 1)
															{
																SetDifferentBikeForCyclist(bikeEachPartLevel, cyclistId, playerCyclistItem.label,
																	delegate()
																	{
																		allDone();
																	}
																);
															}
															else
															{
																allDone();
															}
														}, 
														delegate(Exception ex) 
														{
															Helpers.ShowWaitingPopup(false);
															
															if (errorCallback != null)
															{
																errorCallback(ex);
															}
														}
													);
												}, 
												delegate(Exception ex) 
												{
													Helpers.ShowWaitingPopup(false);
													
													if (errorCallback != null)
													{
														errorCallback(ex);
													}
												}
											);
										}
										else
										{
											HandleError("CyclistManageHelper::GiveCyclist - add items unknown error - cyclist id: " + cyclistId + ", training level: " + trainingLevel + ", league index: " + leagueIndex, true, errorCallback);
										}
									}, 
									delegate(Exception ex)
									{
										Helpers.ShowWaitingPopup(false);
										
										if (errorCallback != null)
										{
											errorCallback(ex);
										}
									}, null
								);
							}
							else
							{
								HandleError("CyclistManageHelper::GiveCyclist - no such training item for cyclist with id: " + cyclistId + ", training level: " + trainingLevel + ", league index: " + leagueIndex, true, errorCallback);
							}
						}
						else
						{
							HandleError("CyclistManageHelper::GiveCyclist - wrong training level: " + trainingLevel, true, errorCallback);
						}
					}
					else
					{
						HandleError("CyclistManageHelper::GiveCyclist - there is no cyclist static data for cyclist with id: " + cyclistId, true, errorCallback);
					}
				}
				else 
				{
					HandleError("CyclistManageHelper::GiveCyclist - there is no item for cyclist with id: " + cyclistId, true, errorCallback);
				}
			}
			else
			{
				// Like the other checks, this path returns without touching the inventory.
				HandleError("CyclistManageHelper::GiveCyclist - player already have cyclist with id: " + cyclistId, false, errorCallback);
			}
		}

		/// <summary>
		/// Sets the different bike level for cyclist, only for developer purpouses.
		/// </summary>
		/// <param name="bikeEachPartLevel">Bike part level - level for all bike parts.</param>
		/// <param name="cyclistId">Identifier.</param>
		/// <param name="cyclistItemLabel">Label of the cyclist item.</param>
		/// <param name="callback">On success callback.</param>
		public void SetDifferentBikeForCyclist(int bikeEachPartLevel, int cyclistId, string cyclistItemLabel, Action callback)
		{
			// Each part list is indexed with bikeEachPartLevel - 1, so the accepted range 2..10
			// reads entries 1..9 of the FRAME, HANDLEBAR, PEDAL, SHIFTER and WHEEL lists; level 1
			// is the starting bike and needs no change.
			if (bikeEachPartLevel > 1 && bikeEachPartLevel <= 10) 
			{
				// Builds one upgrade data record that puts the same-level part on all five slots
				// and writes it as the cyclist's bike data.
				BikeManager.Instance.UpdateCyclistBikesData(new BikeUpgradeData(cyclistItemLabel, 1, ServerTime.Now, 1, null, 
					ItemDatabase.Instance.GetBikePartList(BikePartType.FRAME)[bikeEachPartLevel - 1].playliveItem.Label, ItemDatabase.Instance.GetBikePartList(BikePartType.HANDLEBAR)[bikeEachPartLevel - 1].playliveItem.Label, 
					ItemDatabase.Instance.GetBikePartList(BikePartType.PEDAL)[bikeEachPartLevel - 1].playliveItem.Label, ItemDatabase.Instance.GetBikePartList(BikePartType.SHIFTER)[bikeEachPartLevel - 1].playliveItem.Label,
					ItemDatabase.Instance.GetBikePartList(BikePartType.WHEEL)[bikeEachPartLevel - 1].playliveItem.Label),
					callback, 
					delegate(Exception ex) 
					{ 
						// The error handler only logs; it does not call callback.
						UnityEngine.Debug.LogError("CyclistManageHelpers::SetDifferentBikeForCyclist - error: " + (ex != null ? ex.ToString() : "NULL"));
					}, true);
			} 
			else 
			{
				// Out-of-range levels still invoke the callback, so a caller's chain (such as
				// allDone in GiveCyclist) continues.
				if (callback != null)
				{
					callback();
				}
			}
		}

		/// <summary>
		/// Gets the rewards for selling cyclist.
		/// </summary>
		/// <returns>The sell cyclist rewards.</returns>
		/// <param name="cyclistId">Identifier.</param>
		public SellingCyclistReward GetSellingCyclistReward(int cyclistId)
		{
			// Starts from an empty reward, which is returned unchanged when the cyclist id has no
			// static data.
			SellingCyclistReward rewards = new SellingCyclistReward();
			
			CyclistStaticData cyclistStaticData = GameDataManager.Instance.CyclistsStaticDataList.Find(
				delegate(CyclistStaticData c)
				{
					return c.CyclistId == cyclistId;
				}
			);

			if (cyclistStaticData != null)
			{
				TrainingBenefits playerTrainingData = TrainingManager.Instance.GetCurrentBenefitsForCyclist(cyclistId);
				// Missing training data counts as card level 1, and a missing bike counts as
				// overall level 1, so both lookups below still find the first table row.
				int cyclistTrainingLevel = playerTrainingData != null ? playerTrainingData.CardLevel : 1;
				
				LeagueCategory cyclistLeagueLevel = cyclistStaticData.LeagueLevel;
				
				BikeData cyclistBike = BikeManager.Instance.GetCurrentBikeForCyclist(cyclistId);
				int cyclistBikeLevel = cyclistBike != null ? cyclistBike.GetOverallUpgradesLevel() : 1;
				
				// Each of the three tables is indexed 1-based by its own key (training level,
				// league value, overall bike level); a table that is null or too short yields
				// null, which the sums below treat as a zero reward or a multiplier of 1.
				SellingCyclistsRewardsStaticData rewardsForTrainingLevel = GameDataManager.Instance.SellingCyclistsRewardsForCyclists != null && GameDataManager.Instance.SellingCyclistsRewardsForCyclists.Count > cyclistTrainingLevel - 1 ? GameDataManager.Instance.SellingCyclistsRewardsForCyclists[cyclistTrainingLevel - 1] : null;
				SellingCyclistsRewardsMultipliersStaticData multipliersForLeagueLevel = GameDataManager.Instance.SellingCyclistsRewardsMultipliers != null && GameDataManager.Instance.SellingCyclistsRewardsMultipliers.Count > (int)cyclistLeagueLevel - 1 ? GameDataManager.Instance.SellingCyclistsRewardsMultipliers[(int)cyclistLeagueLevel - 1] : null;
				SellingCyclistsRewardsForBikeStaticData rewardsForBikeLevel = GameDataManager.Instance.SellingCyclistsRewardsForBikes != null && GameDataManager.Instance.SellingCyclistsRewardsForBikes.Count > cyclistBikeLevel - 1 ? GameDataManager.Instance.SellingCyclistsRewardsForBikes[cyclistBikeLevel - 1] : null;
				
				//setting values
				rewards.SoftReward = UnityEngine.Mathf.CeilToInt((rewardsForTrainingLevel != null ? rewardsForTrainingLevel.SoftReward : 0) * (multipliersForLeagueLevel != null ? multipliersForLeagueLevel.SoftMultiplier : 1)) + (rewardsForBikeLevel != null ? rewardsForBikeLevel.SoftReward : 0);
				// Worked example: training soft reward 101 with league multiplier 1.5 gives 151.5,
				// ceiled to 152, plus a bike soft reward of 20 gives 172; the hard reward follows
				// the same formula.
				rewards.HardReward = UnityEngine.Mathf.CeilToInt((rewardsForTrainingLevel != null ? rewardsForTrainingLevel.HardReward : 0) * (multipliersForLeagueLevel != null ? multipliersForLeagueLevel.HardMultiplier : 1)) + (rewardsForBikeLevel != null ? rewardsForBikeLevel.HardReward : 0);

				// Bike part rewards come only from the bike-level row and are not scaled by the
				// league multiplier.
				rewards.BikePartsLvl2Reward = rewardsForBikeLevel != null ? rewardsForBikeLevel.BikePartsLvl2Reward : 0;
				rewards.BikePartsLvl3Reward = rewardsForBikeLevel != null ? rewardsForBikeLevel.BikePartsLvl3Reward : 0;
				rewards.BikePartsLvl4Reward = rewardsForBikeLevel != null ? rewardsForBikeLevel.BikePartsLvl4Reward : 0;
				rewards.BikePartsLvl5Reward = rewardsForBikeLevel != null ? rewardsForBikeLevel.BikePartsLvl5Reward : 0;
				rewards.BikePartsLvl6Reward = rewardsForBikeLevel != null ? rewardsForBikeLevel.BikePartsLvl6Reward : 0;
				rewards.BikePartsLvl7Reward = rewardsForBikeLevel != null ? rewardsForBikeLevel.BikePartsLvl7Reward : 0;
				rewards.BikePartsLvl8Reward = rewardsForBikeLevel != null ? rewardsForBikeLevel.BikePartsLvl8Reward : 0;
				rewards.BikePartsLvl9Reward = rewardsForBikeLevel != null ? rewardsForBikeLevel.BikePartsLvl9Reward : 0;
				rewards.BikePartsLvl10Reward = rewardsForBikeLevel != null ? rewardsForBikeLevel.BikePartsLvl10Reward : 0;
			}
			
			return rewards;
		}

		/// <summary>
		/// Determines whether player can sell cyclist with the specified cyclistId.
		/// </summary>
		/// <returns>The blocker why cyclist can't be sold - NONE means he can be sold.</returns>
		/// <param name="cyclistId">Cyclist identifier.</param>
		public SellingCyclistsBlockers CanSellCyclist(int cyclistId)
		{
			// The checks run in a fixed order and the first match is returned, so a cyclist
			// blocked for several reasons reports only the earliest one.
			CompetitionStateData selectedCompetition = GameDataManager.Instance.CareerStateData.GetSelectedCompetition();
			// A cyclist is blocked only if the selected competition already has a created team
			// that contains him.
			if (selectedCompetition != null && selectedCompetition.TeamCreated && selectedCompetition.PlayerTeam != null &&
				selectedCompetition.PlayerTeam.Cyclists.Find(delegate(CyclistData c) { return c.StaticData.CyclistId == cyclistId; }) != null)
			{
				return SellingCyclistsBlockers.USED_IN_CAREER;
			}
			
			ClanEventDataPlayer currentClanEventData = PlayerProfile.Instance.CurrentClanEventPlayerData;
			// Blocks cyclists listed in the player's current club event assignment.
			if (currentClanEventData != null && currentClanEventData.AssignedCyclistsIds != null && currentClanEventData.AssignedCyclistsIds.Count > 0 && 
			    currentClanEventData.AssignedCyclistsIds.Contains(cyclistId))
			{
				return SellingCyclistsBlockers.ASSIGNED_TO_CLUB_EVENT;
			}
			
			if (TrainingManager.Instance.IsCyclistCurrentlyTrained(cyclistId))
			{
				return SellingCyclistsBlockers.CURRENTLY_TRAINED;
			}

			// Any ongoing bike upgrade belonging to this cyclist blocks the sale.
			List<BikeUpgradeData> upgrades = BikeManager.Instance.GetOngoingUpgrades();
			if (upgrades.Find(delegate(BikeUpgradeData c) { return c.GetCyclistId() == cyclistId; }) != null)
			{
				return SellingCyclistsBlockers.HIS_BIKE_CURRENTLY_UPGRADED;
			}
			
			// Only team slots up to LastUnlockedTeamSlot are checked, so a cyclist left in a team
			// slot beyond that does not block the sale.
			for (int i = 0; i < GameDataManager.Instance.PlayerStateData.TeamDataList.Count && i < PlayerInventory.Instance.LastUnlockedTeamSlot(); i++)
			{
				TeamData teamData = GameDataManager.Instance.PlayerStateData.TeamDataList[i];
				if (teamData != null && teamData.Cyclists.Find(delegate(CyclistData c) { return c.StaticData.CyclistId == cyclistId; }) != null)
				{
					return SellingCyclistsBlockers.ASSIGNED_IN_TEAMSET;
				}
			}
			
			// Checked last: the sale is refused while the player owns five or fewer cyclists.
			if (PlayerInventory.Instance.GetOwnedCyclists().Count <= 5)
			{
				return SellingCyclistsBlockers.LAST_OF_5_RIDERS;
			}

			return SellingCyclistsBlockers.NONE;
		}

		/// <summary>
		/// Sells the cyclist with specified cyclistId.
		/// </summary>
		/// <param name="cyclistId">Cyclist identifier.</param>
		/// <param name="callback">On success callback.</param>
		/// <param name="errorCallback">On error callback.</param>
		public void SellCyclist(int cyclistId, Action callback, Action<Exception> errorCallback)
		{
			CyclistStaticData cyclistStaticData = GameDataManager.Instance.CyclistsStaticDataList.Find(
				delegate(CyclistStaticData c)
				{
					return c.CyclistId == cyclistId;
				}
			);

			if (cyclistStaticData != null)
			{
				// Ownership is taken from the player's owned cyclists, not from the static data,
				// so an id that exists but is not owned ends here.
				CyclistItem cyclistItem = PlayerInventory.Instance.GetOwnedCyclists().Find(
					delegate(CyclistItem c)
					{
						return c.CyclistId == cyclistId;
					}
				);

				if (cyclistItem != null)
				{
					// CanSellCyclist is asked again here even if the caller already checked it, so
					// the sale does not proceed while a blocker applies.
					SellingCyclistsBlockers blocker = CanSellCyclist(cyclistId);
					if (blocker == SellingCyclistsBlockers.NONE)
					{
						Helpers.ShowWaitingPopup(true);
						((ScreenManager.Instance as TDFScreenManager).ShopScreen as ShopScreen).packsController.UpdateNotificationIconState();
						
						// rewardsGiven performs the removal chain and receives the popup action as
						// a parameter, so the rewards popup appears only after the inventory has
						// been reloaded; passing null skips the popup.
						Action<Action> rewardsGiven = 
							delegate(Action rewardsPopupShowCallback)
							{
								// Bike upgrade data is deleted first, then the cyclist item, then
								// the training data, each step started from the success callback
								// of the one before.
								BikeManager.Instance.DeleteBikeUpgradeData(cyclistId, 
									delegate() 
									{
										// update displayed upgrades list
										BikeManager.Instance.RefreshUpgradesList();

										ItemsCollection cyclistRewardCollection = new ItemsCollection();
										cyclistRewardCollection.Add(cyclistItem.label, 1);
										// As in AddItems, the trailing null argument is passed
										// through unchanged.
										PlayerInventory.Instance.RemoveItems(cyclistRewardCollection, 
											delegate(bool success)
											{
												if (success)
												{
													TrainingManager.Instance.DeleteCyclistTrainingData(cyclistId, 
														delegate() 
														{
															PlayerInventory.Instance.LoadPlayerInventory(
																delegate()
																{			
																	if (ScreenManager.Instance != null)
																	{
																		(ScreenManager.Instance as TDFScreenManager).topUI.refresh(); // display correct amount of platinum (mainly for packs from second shop)
																	}
																	
																	// The waiting popup is hidden before the rewards
																	// popup is shown.
																	Helpers.ShowWaitingPopup(false);

																	if (rewardsPopupShowCallback != null)
																	{
																		rewardsPopupShowCallback();
																	}
																	
																	((ScreenManager.Instance as TDFScreenManager).ShopScreen as ShopScreen).packsController.UpdateNotificationIconState();
																	(ScreenManager.Instance as TDFScreenManager).topUI.ShowShopNotificationIfNeeded(false);
																	
																	if (callback != null)
																	{
																		// The success callback runs before the cyclist's
																		// statistics are cleared.
																		callback();
																	}

																	// Remove Cyclist Statistics after selling
																	PlayliveManager.Instance.ClearCyclistStatistics(cyclistId);
																}, 
																delegate(Exception ex) 
																{
																	Helpers.ShowWaitingPopup(false);

																	if (errorCallback != null)
																	{
																		errorCallback(ex);
																	}
																}
															);
														}, 
														delegate(Exception ex) 
														{
															Helpers.ShowWaitingPopup(false);

															if (errorCallback != null)
															{
																errorCallback(ex);
															}
														}
													);
												}
												else
												{
													HandleError("CyclistManageHelper::SellCyclist - add items unknown error - cyclist id: " + cyclistId, true, errorCallback);
												}
											}, 
											delegate(Exception ex)
											{
												HandleError("CyclistManageHelper::SellCyclist - removing cyclist item error - cyclist id: " + cyclistId + " - ex: " + (ex != null ? ex.Message : "NULL"), true, errorCallback);
											}, null
										);
									}, 
									delegate(Exception exBike) 
									{
										HandleError("CyclistManageHelper::SellCyclist- deleting bike upgrade error - cyclist id: " + cyclistId, true, errorCallback);
									}
								);
							};

						// Rewards and the training and bike levels are read here, before the
						// removal chain deletes training and bike data, so both the rewards and
						// the analytics use the values from before the sale.
						SellingCyclistReward rewards = GetSellingCyclistReward(cyclistId);
						ItemsCollection rewardsCollection = rewards.GetRewardsCollection();

						LeagueCategory league = cyclistStaticData.LeagueLevel;
						TrainingBenefits playerTrainingData = TrainingManager.Instance.GetCurrentBenefitsForCyclist(cyclistId);
						int trainingLevel = playerTrainingData != null ? playerTrainingData.CardLevel : 1;
						BikeData cyclistBike = BikeManager.Instance.GetCurrentBikeForCyclist(cyclistId);
						int bikeLevel = cyclistBike != null ? cyclistBike.GetOverallUpgradesLevel() : 1;
						
						// Sends the sale's design analytics events and opens the claim popup; it
						// runs only through rewardsGiven, after the inventory reload.
						Action rewardsDisplayPopup = 
							delegate() 
							{
								GameAnalyticsSDK.GameAnalytics.NewDesignEvent("Selling:Sold");
								GameAnalyticsSDK.GameAnalytics.NewDesignEvent("Selling:SoldRarity:" + league);
								GameAnalyticsSDK.GameAnalytics.NewDesignEvent("Selling:SoldLevel:" + trainingLevel);
								GameAnalyticsSDK.GameAnalytics.NewDesignEvent("Selling:SoldLevelAsValue", trainingLevel);
								GameAnalyticsSDK.GameAnalytics.NewDesignEvent("Selling:SoldBikeLevel:" + bikeLevel);
								GameAnalyticsSDK.GameAnalytics.NewDesignEvent("Selling:SoldBikeLevelAsValue", bikeLevel);
								GameAnalyticsSDK.GameAnalytics.NewDesignEvent("Selling:SellRewards:Soft", rewards.SoftReward);
								GameAnalyticsSDK.GameAnalytics.NewDesignEvent("Selling:SellRewards:Hard", rewards.HardReward);
								GameAnalyticsSDK.GameAnalytics.NewDesignEvent("Selling:SellRewards:BikeParts", rewards.GetSelectedBikePartsRewards() != null ? rewards.GetSelectedBikePartsRewards().Count : 0);

								int playerLevel = GameDataManager.Instance.PlayerStateData.Level;
								// ToString("00") pads the player level to two digits, for example
								// level 7 becomes "_XP_07".
								GameAnalyticsSDK.GameAnalytics.NewDesignEvent("Selling:SellRewards:Soft_XP_" + playerLevel.ToString("00"), rewards.SoftReward);
								GameAnalyticsSDK.GameAnalytics.NewDesignEvent("Selling:SellRewards:Hard_XP_" + playerLevel.ToString("00"), rewards.HardReward);
								GameAnalyticsSDK.GameAnalytics.NewDesignEvent("Selling:SellRewards:BikeParts_XP_" + playerLevel.ToString("00"), rewards.GetSelectedBikePartsRewards() != null ? rewards.GetSelectedBikePartsRewards().Count : 0);
							
								// The claim popup gets an empty close callback, because the sale
								// flow continues through callback instead.
								ScreenManager.Instance.BikePartsEventClaimPopup.Setup(delegate() { }, "ID_REWARDS_TITLE", rewards.GetSelectedBikePartsRewards(), rewards.SoftReward, rewards.HardReward);
							}
						;

						// When the reward collection is empty, AddItems is skipped and
						// rewardsGiven(null) removes the cyclist without showing a rewards popup.
						if (rewardsCollection != null && rewardsCollection.Count > 0) 
						{
							PlayerInventory.Instance.AddItems(rewardsCollection, 
								delegate(bool success)
								{
									if (success)
									{
										// rewardsGiven only starts the asynchronous removal, so
										// the resource events below are sent right after that, not
										// after the removal has finished.
										rewardsGiven(rewardsDisplayPopup);
										foreach (var entry in rewardsCollection) 
										{
											// Underscores are stripped from each reward item key
											// before it is used as the analytics resource currency
											// name.
											GameAnalyticsSDK.GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, entry.Key.Replace("_", string.Empty), entry.Value, "Reward", "SoldCyclist");
										}
									}
								}, 
								delegate(Exception ex)
								{
									HandleError("CyclistManageHelper::SellCyclist - giving rewards for selling error - cyclist id: " + cyclistId + " - ex: " + (ex != null ? ex.Message : "NULL"), true, errorCallback);
								}, null
							);
						} 
						else 
						{
							rewardsGiven(null);
						}
					}
					else
					{
						// A blocked sale is logged only as a warning, but the error callback still
						// receives the blocker's name inside the exception message.
						HandleError("CyclistManageHelper::SellCyclist - not selling - cyclist blocked because: " + blocker, false, errorCallback);
					}
				}
				else
				{
					HandleError("CyclistManageHelper::SellCyclist - error, no CyclistItem for id: " + cyclistId + " - maybe player doesn't own that cyclist!", true, errorCallback);
				}
			}
			else
			{
				HandleError("CyclistManageHelper::SellCyclist - error, no CyclistStaticData for id: " + cyclistId, true, errorCallback);
			}
		}

		/// <summary>
		/// Shared failure path: hides the waiting popup, logs errorText as an error or a warning
		/// depending on isError, and passes it to errorCallback as a new Exception when a callback
		/// is given.
		/// </summary>
		private void HandleError(string errorText, bool isError, Action<Exception> errorCallback)
		{
			Helpers.ShowWaitingPopup(false);
			
			if (isError)
			{
				UnityEngine.Debug.LogError(errorText);
			}
			else 
			{
				UnityEngine.Debug.LogWarning(errorText);
			}
			
			if (errorCallback != null)
			{
				errorCallback(new Exception(errorText));
			}
		}
	}
}
