/*
 * Holds the player's daily task list and the server day-of-year it was last rolled for. Both are
 * saved as a map holding a day key plus one entry per task under keys dt_0, dt_1 and so on. Each
 * load runs the reset check, which on a new server day drops unfinished old tasks and rolls new
 * ones from the config matching the player's level and payer status. Game code reports progress
 * through HandleTask, or through CheckItemsGivenForSoftAndBikePartsTasks for granted items;
 * HandleTask also completes FINISH_ALL_ABOVE tasks once every other task is done. Claim removes an
 * achieved task and grants its configured currency, bike parts and XP before calling back.
 */
using Selrolor.Playlive.Entities;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TdF.Player;
using UnityEngine;
using Selrolor.CrossPromo.CrossPromoInternal;
using Selrolor.FenvaLin;

namespace Selrolor.TdF
{
	public class PlayerDailyTasks
	{
		#region FIELDS
		public List<DailyTaskData> CurrentDailyTasks = new List<DailyTaskData>();

		/// <summary>
		/// Server day of year on which tasks were last selected. Any mismatch with today triggers a
		/// reset, and 0 never matches because DayOfYear starts at 1.
		/// </summary>
		public int TasksForDayHandled;

		#endregion

		#region GETTERS/SETTERS

		#endregion

		#region BEHAVIOURS
		public string SaveToJSON()
		{
			Hashtable data = new Hashtable( SaveToJSONInternal( false ) );

			string json = MiniJSON.JsonEncode( data );

			return json;
		}

		public Dictionary<string, object> SaveToJSONObject()
		{
			return SaveToJSONInternal( true );
		}

		/// <summary>
		/// With asObject each task is nested as its own dictionary, otherwise as a JSON string, and
		/// the loader accepts either form. Keys are numbered from 0 without gaps, which the loader
		/// relies on.
		/// </summary>
		public Dictionary<string, object> SaveToJSONInternal( bool asObject )
		{
			Dictionary<string, object> json = new Dictionary<string, object>();

			json.Add( "timeCheck", TasksForDayHandled.ToString() );

			if( CurrentDailyTasks != null )
			{
				for( int i = 0; i < CurrentDailyTasks.Count; i++ )
				{
					if( asObject )
					{
						json.Add( "dt_" + i, CurrentDailyTasks[ i ].SaveToJSONObject() );
					}
					else
					{
						json.Add( "dt_" + i, CurrentDailyTasks[ i ].SaveToJSON() );
					}
				}
			}

			return json;
		}

		public void LoadFromJSON( string json )
		{
			if( json != null )
			{
				Hashtable data = (Hashtable)MiniJSON.JsonDecode( json );
				if( data != null )
				{
					LoadFromJSONInternal( data );
				}
			}
		}

		public void LoadFromJSONObject( object json )
		{
			if( json != null && json is Dictionary<string, object> )
			{
				Dictionary<string, object> obj = json as Dictionary<string, object>;
				LoadFromJSONInternal( new Hashtable( obj ) );
			}
		}

		private void LoadFromJSONInternal( Hashtable data )
		{
			if( data != null )
			{
				if( CurrentDailyTasks == null )
				{
					CurrentDailyTasks = new List<DailyTaskData>();
				}

				CurrentDailyTasks.Clear();

				TasksForDayHandled = data.ContainsKey( "timeCheck" ) ? int.Parse( data[ "timeCheck" ].ToString() ) : 0;

				// Reads dt_0, dt_1 and so on, stops at the first missing key, and takes at most
				// 1000 entries.
				for( int i = 0; i < 1000; i++ )
				{
					string key = "dt_" + i;

					if( data.ContainsKey( key ) )
					{
						DailyTaskData daily = new DailyTaskData();

						// String entries come from SaveToJSON, other entries from
						// SaveToJSONObject.
						if( data[ key ] is string )
						{
							daily.LoadFromJSON( (string)data[ key ] );
						}
						else
						{
							daily.LoadFromJSONObject( data[ key ] );
						}

						CurrentDailyTasks.Add( daily );
					}
					else
					{
						break;
					}
				}
			}

			// Runs even when data is null, so any load also rolls new tasks when the stored day is
			// out of date.
			CheckIfDailyTasksShouldReset();
		}

		/// <summary>
		/// Acts only when the stored day differs from today's server day of year. Tasks that
		/// appeared on another day, or every task when forceReset is set, are removed if not yet
		/// achieved. Achieved tasks stay in the list and remain claimable, as do today's unachieved
		/// tasks when not forced. New tasks are then appended and the state saved. Only DayOfYear
		/// is compared, so the same day number in another year counts as the same day.
		/// </summary>
		public bool CheckIfDailyTasksShouldReset( bool forceReset = false )
		{
			if( TasksForDayHandled != ServerTime.Now.DayOfYear )
			{
				List<DailyTaskData> tasksToKeep = new List<DailyTaskData>();

				for( int i = 0; i < CurrentDailyTasks.Count; i++ )
				{
					if( (CurrentDailyTasks[ i ].DayWhenAppeared != ServerTime.Now.DayOfYear) || forceReset )
					{
						if( !CurrentDailyTasks[ i ].IsAchieved() )
						{
							tasksToKeep.Add( CurrentDailyTasks[ i ] );
						}
					}
				}

				// Removal happens in a second pass so the list is not changed while the first loop
				// walks it.
				for( int i = 0; i < tasksToKeep.Count; i++ )
				{
					CurrentDailyTasks.Remove( tasksToKeep[ i ] );
				}

				SelectNewDailyTasks();

				Singleton<global::TdF.Player.PlayerProfile>.Instance.SavePlayerDailyTasksStateData();

				return true;
			}

			return false;
		}

		public DateTime GetDailyTasksResetDate()
		{
			// Returns the next midnight of the server clock: at 15:30 it gives 00:00 of the
			// following day.
			return new DateTime( ServerTime.Now.Year, ServerTime.Now.Month, ServerTime.Now.Day, 0, 0, 0 ) + new TimeSpan( 1, 0, 0, 0 );
		}

		/// <summary>
		/// Zeroing the day guarantees a mismatch, and forceReset also drops today's unachieved
		/// tasks.
		/// </summary>
		public void DebugForceResetIgnoreTimer()
		{
			TasksForDayHandled = 0;

			CheckIfDailyTasksShouldReset( true );
		}

		public Boolean IsThereSomeDailyTaskRewardToClaim()
		{
			return CurrentDailyTasks.Find( ( DailyTaskData d ) => { return d.IsAchieved(); } ) != null;
		}

		/// <summary>
		/// FindAll returns an empty list rather than null, so this is the count of achieved tasks.
		/// </summary>
		public int AmountOfDailyTaskRewardToClaim()
		{
			List<DailyTaskData> achievedTasks = CurrentDailyTasks.FindAll((DailyTaskData d) => { return d.IsAchieved(); });

			return (achievedTasks != null) ? achievedTasks.Count : 0;
		}

		/// <summary>
		/// Removes the task if it is in the list and saves, then looks up the reward config by the
		/// task's RewardId. Currency and bike parts go to the inventory first, and XP is granted in
		/// the inventory callback. The caller's callback runs after the XP grant or, when there is
		/// no XP, after the top UI refresh. With no matching config or a null task, the callback
		/// runs at once, and the return value is that config or null.
		/// </summary>
		public RewardsConfigStaticData Claim( DailyTaskData task, System.Action callback )
		{
			if( task != null )
			{
				if( CurrentDailyTasks != null && CurrentDailyTasks.Count > 0 && CurrentDailyTasks.Contains( task ) )
				{
					CurrentDailyTasks.Remove( task );

					Singleton<global::TdF.Player.PlayerProfile>.Instance.SavePlayerDailyTasksStateData( () => { } );
				}

				GameAnalyticsSDK.GameAnalytics.NewDesignEvent( "DailyTasks:ClaimedAny" );
				GameAnalyticsSDK.GameAnalytics.NewDesignEvent( "DailyTasks:Claimed:" + task.DailyTaskType.ToString() );

				RewardsConfigStaticData rewards = Singleton<GameDataManager>.Instance.RewardConfigStaticDataList.Find( ( RewardsConfigStaticData r ) => { return r.Id == task.RewardId; } );

				if( rewards != null )
				{
					ItemsCollection itemsToGive = new ItemsCollection();

					if( rewards.SoftAmount > 0 )
					{
						// Amounts are cast to uint for the items collection; only positive amounts
						// reach this point.
						itemsToGive.Add( "C_SOFT", (uint)rewards.SoftAmount );

						GameAnalyticsSDK.GameAnalytics.NewResourceEvent( GameAnalyticsSDK.GAResourceFlowType.Source, "C_SOFT".Replace( "_", string.Empty ), rewards.SoftAmount, "Reward", "DailyTaskReward" );

						GameAnalyticsSDK.GameAnalytics.NewDesignEvent( "DailyTasks:Rewards:" + "C_SOFT".Replace( "_", string.Empty ), rewards.SoftAmount );
					}

					if( rewards.HardAmount > 0 )
					{
						itemsToGive.Add( "C_HARD", (uint)rewards.HardAmount );

						GameAnalyticsSDK.GameAnalytics.NewResourceEvent( GameAnalyticsSDK.GAResourceFlowType.Source, "C_HARD".Replace( "_", string.Empty ), rewards.HardAmount, "Reward", "DailyTaskReward" );

						GameAnalyticsSDK.GameAnalytics.NewDesignEvent( "DailyTasks:Rewards:" + "C_HARD".Replace( "_", string.Empty ), rewards.HardAmount );
					}

					if( rewards.BikePartsAmount > 0 )
					{
						// The randomized bike parts are merged into the same collection, and their
						// popup is shown after a 1.2 second delay.
						List<BikePartItemReward> bikePartsToGive = BikeManager.RandomizeBikePartRewards( rewards.BikePartsAmount, 6, false, BikePartType.FRAME, 1000, -1, false );

						if( bikePartsToGive != null && bikePartsToGive.Count > 0 )
						{
							Coroutiner.CallMethodWithDelay( () => {
								ScreenManager.Instance.BikePartsReceivedInfoPopup.Setup(bikePartsToGive, null);
							}, 1.2f );

							itemsToGive = BikeManager.ParseBikeRewardsToItemsCollection( bikePartsToGive, itemsToGive );
						}

						GameAnalyticsSDK.GameAnalytics.NewDesignEvent( "DailyTasks:Rewards:BikeParts", rewards.BikePartsAmount );
					}

					// Captured for the closure so the deferred step grants this reward's XP.
					int xpToGive = rewards.XPAmount;

					Action defaultRewardsGiven = delegate ()
					{
						if( xpToGive > 0 )
						{
							Singleton<GameDataManager>.Instance.PlayerStateData.GrantXP( xpToGive, () => {
								( ScreenManager.Instance as TDFScreenManager ).topUI.refresh();

								if( callback != null )
								{
									callback();
								}
							}, true );

							GameAnalyticsSDK.GameAnalytics.NewDesignEvent( "DailyTasks:Rewards:XP", xpToGive );
						}
						else
						{
							( ScreenManager.Instance as TDFScreenManager ).topUI.refresh();

							if( callback != null )
							{
								callback();
							}
						}
					};

					if( itemsToGive.Count > 0 )
					{
						// The inventory callback ignores the success flag, so XP and the caller's
						// callback follow either way.
						Singleton<PlayerInventory>.Instance.AddItems( itemsToGive, delegate ( bool success )
						{
							defaultRewardsGiven();
						}, null, null );
					}
					else
					{
						defaultRewardsGiven();
					}
				}
				else
				{
					if( callback != null )
					{
						callback();
					}
				}

				return rewards;
			}

			// fallback
			if( callback != null )
			{
				callback();
			}

			return null;
		}

		/// <summary>
		/// Prefers a config matching both the player's level and payer flag; without one, it takes
		/// the payer-matching config with the highest ForPlayerAtXPLevel. Each DailyTaskType with a
		/// positive goal is added once, in enum declaration order. A type is skipped when its
		/// feature is unavailable. Adding stops once the list holds 50 tasks, and that count
		/// includes tasks kept from earlier days.
		/// </summary>
		private void SelectNewDailyTasks()
		{
			int playerLevel = Singleton<GameDataManager>.Instance.PlayerStateData.Level;
			bool playerIsPayer = Singleton<GameDataManager>.Instance.PlayerStateData.InAppPurchasesMade > 0;

			DailyTasksStaticData dailyTasksStaticData = Singleton<GameDataManager>.Instance.DailyTasksStaticDataList.Find( (DailyTasksStaticData dt) =>
			{
				return dt.ForPlayerAtXPLevel == playerLevel && dt.ForPayer == playerIsPayer;
			});

			if( dailyTasksStaticData == null )
			{
				// there's no config for current player level, we'll take the one aimed at the highest player level
				List<DailyTasksStaticData> tmp = Singleton<GameDataManager>.Instance.DailyTasksStaticDataList.FindAll((DailyTasksStaticData dt) =>
				{
					return dt.ForPayer == playerIsPayer;
				});

				if( tmp != null && tmp.Count > 0 )
				{
					tmp = tmp.OrderByDescending( ( DailyTasksStaticData dt ) => { return dt.ForPlayerAtXPLevel; } ).ToList();
				}

				// After the descending sort, index 0 is the config for the highest level.
				if( tmp != null && tmp.Count > 0 )
				{
					dailyTasksStaticData = tmp[0];
				}
			}

			if( dailyTasksStaticData != null )
			{
				int day = ServerTime.Now.DayOfYear;

				// Set only when a config exists; with none, the stored day stays stale and the
				// next check runs the reset again.
				TasksForDayHandled = day;

				foreach( DailyTaskType type in Enum.GetValues( typeof( DailyTaskType ) ) )
				{
					// for designers - maximum number of dailies that we can show
					if( CurrentDailyTasks.Count >= 50 )
					{
						break;
					}

					int goal = dailyTasksStaticData.GetGoal( type );

					if( goal > 0 )
					{
						bool availableCondition = true;

						// tasks tied to daily challenges or multiplayer events are only rolled
						// while such a feature is ongoing
						if( type == DailyTaskType.PLAY_X_DAILY_CHALLENGE || type == DailyTaskType.WIN_X_DAILY_CHALLENGE )
						{
							availableCondition = Singleton<GameDataManager>.Instance.MultiplayerStateData.DailyChallengeIsOngoing();
						}

						if( type == DailyTaskType.PLAY_X_MULTI_EVENTS || type == DailyTaskType.WIN_X_MULTI_EVENT )
						{
							availableCondition = Singleton<GameDataManager>.Instance.MultiplayerStateData.IsPackEventOngoing()
								|| Singleton<GameDataManager>.Instance.MultiplayerStateData.CompetitionEventIsOngoing()
								|| Singleton<GameDataManager>.Instance.MultiplayerStateData.TournamentIsOngoing( TournamentType.ONE_DAY_EVENT )
								|| Singleton<GameDataManager>.Instance.MultiplayerStateData.TournamentIsOngoing( TournamentType.STANDARD );
						}

						if (type == DailyTaskType.WIN_X_ONE_ON_ONE_IN_A_ROW)
						{
							availableCondition = PlayerInventory.IsOneOneOneAvailable();
						}

						if (availableCondition)
						{
							// A new task starts at amount 0, dated today, with the config's goal
							// and reward id.
							CurrentDailyTasks.Add(new DailyTaskData(type, day, goal, 0, dailyTasksStaticData.GetRewardId(type), false));

							GameAnalyticsSDK.GameAnalytics.NewDesignEvent("DailyTasks:Selected");
							GameAnalyticsSDK.GameAnalytics.NewDesignEvent("DailyTasks:SelectedType:" + type.ToString());
						}
					}
				}
			}
			else
			{
				Debug.LogError( "PlayerDailyTasks::SelectNewDailyTasks - no available tasks for player: " + playerLevel + ", " + playerIsPayer );
			}
		}

		/// <summary>
		/// Soft currency takes the value of the last C_SOFT entry rather than a sum, while bike
		/// part quantities are summed. Each total then feeds HandleTask for its task type.
		/// </summary>
		public void CheckItemsGivenForSoftAndBikePartsTasks(ItemsCollection items)
		{
			int softAmount = 0;
			foreach( var item in items )
			{
				if( item.Key != null && item.Key.Equals( "C_SOFT" ) )
				{
					softAmount = (int)item.Value;
				}
			}

			List<BikePartItemReward> bikeParts = Helpers.GetBikePartsFromItemCollection( items );

			int bikePartsAmount = 0;

			if( bikeParts != null && bikeParts.Count > 0 )
			{
				for( int i = 0; i < bikeParts.Count; i++ )
				{
					bikePartsAmount += bikeParts[ i ].Quantity;
				}
			}

			if( softAmount > 0 )
			{
				HandleTask( DailyTaskType.COLLECT_X_SOFT, softAmount );
			}

			if( bikePartsAmount > 0 )
			{
				HandleTask( DailyTaskType.COLLECT_X_BIKE, bikePartsAmount );
			}
		}

		/// <summary>
		/// Adds changeBy to every task of that type. For WIN_X_ONE_ON_ONE_IN_A_ROW, a negative
		/// value instead resets unachieved streak tasks to 0 and leaves achieved ones intact.
		/// Analytics and the finished counter fire only when a task changes from not achieved to
		/// achieved. State is saved at the end.
		/// </summary>
		public void HandleTask( DailyTaskType type, int changeBy )
		{
			bool reset = false;

			if( type == DailyTaskType.WIN_X_ONE_ON_ONE_IN_A_ROW && changeBy < 0 )
			{
				// it means streak of 1v1 wins was stopped so we reset the progress
				reset = true;
			}

			List<DailyTaskData> tasks = CurrentDailyTasks.FindAll((DailyTaskData d ) => { return d.DailyTaskType == type; });

			if( tasks != null )
			{
				for( int i = 0; i < tasks.Count; i++ )
				{
					bool wasAchievedBefore = tasks[ i ].IsAchieved();

					if( reset )
					{
						if( !tasks[ i ].IsAchieved() )
						{
							tasks[ i ].CurrentAmount = 0;
						}
					}
					else
					{
						tasks[ i ].CurrentAmount += changeBy;
					}

					bool isAchievedNow = tasks[ i ].IsAchieved();

					if( !wasAchievedBefore && isAchievedNow )
					{
						GameAnalyticsSDK.GameAnalytics.NewDesignEvent( "DailyTasks:FinishedAny" );
						GameAnalyticsSDK.GameAnalytics.NewDesignEvent( "DailyTasks:Finished:" + tasks[i].DailyTaskType.ToString() );

						Singleton<global::TdF.Player.PlayerProfile>.Instance.SetDailyTasksFinishedCount();
					}
				}

				List<DailyTaskData> retaskTasks = CurrentDailyTasks.FindAll( ( DailyTaskData d ) => { return d.DailyTaskType != DailyTaskType.FINISH_ALL_ABOVE; } );

				// True when every task other than FINISH_ALL_ABOVE is achieved, and also when
				// there are no such tasks at all.
				Boolean allAreFinished = (retaskTasks != null && retaskTasks.Count > 0) ? retaskTasks.Find( ( DailyTaskData d ) => { return !d.IsAchieved(); } ) == null : true;

				if( allAreFinished )
				{
					List<DailyTaskData> finishTasks = CurrentDailyTasks.FindAll( ( DailyTaskData d ) => { return d.DailyTaskType == DailyTaskType.FINISH_ALL_ABOVE; } );

					for( int i = 0; i < finishTasks.Count; i++ )
					{
						bool wasAchievedBefore = finishTasks[ i ].IsAchieved();

						// Jumps the task straight to its goal, so it completes in one step once
						// the others are done.
						finishTasks[ i ].CurrentAmount = finishTasks[ i ].Goal;

						bool isAchievedNow = finishTasks[ i ].IsAchieved();

						if( !wasAchievedBefore && isAchievedNow )
						{
							GameAnalyticsSDK.GameAnalytics.NewDesignEvent( "DailyTasks:Finished" );
							GameAnalyticsSDK.GameAnalytics.NewDesignEvent( "DailyTasks:Finished:" + finishTasks[ i ].DailyTaskType.ToString() );

							Singleton<global::TdF.Player.PlayerProfile>.Instance.SetDailyTasksFinishedCount();
						}
					}
				}

				Singleton<global::TdF.Player.PlayerProfile>.Instance.SavePlayerDailyTasksStateData();
			}
		}
		#endregion
	}
}
