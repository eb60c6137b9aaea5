using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Selrolor.TdF {
	public class ClanGoalHistory {

		/// <summary>
		/// This is the sum of the members' "LeagueLevel" values, rebuilt while loading with member
		/// profiles. It is the threshold used to pick a reward tier.
		/// </summary>
		public static int CurrentPlayerCurrentClanOverallFansCount = 0;

		public List<ClanGoalData> History = new List<ClanGoalData>();

		public DateTime LastUpdateTime;

		public ClanGoalHistory() {
		
		}

		public void AddFansToCurrentClanGoal( int fans ) {
			if( this.History != null && this.History.Count > 0 ) {
				// The current goal is the first entry whose end is still in the future. An expired
				// sprint gets no fans until a new goal is made.
				ClanGoalData currentGoal = this.History.Find( g => g.CurrentSprintEndTime > ServerTime.Now );

				if( currentGoal != null ) {
					currentGoal.AddFans( fans );
					// The save is passed false as its second argument here, while creating a goal
					// passes true.
					this.Save( null, false );
				}
				else {
					Debug.LogWarning( "ClanGoalHistory::AddFansToCurrentClanGoal - current goal is null!" );
				}
			}
			else {
				Debug.LogWarning( "ClanGoalHistory::AddFansToCurrentClanGoal - history is: " + ( this.History != null ? this.History.Count.ToString() : "NULL" ) );
			}
		}

		public ClanGoalData GetClanGoalWhereThereIsSomethingToClaim() {
			if( this.History != null && this.History.Count > 0 ) {
				// The newest unclaimed reached goal is offered first.
				List<ClanGoalData> historyLatestFirstList = this.History.OrderByDescending( g => g.CurrentSprintEndTime ).ToList();

				for( int i = 0; i < historyLatestFirstList.Count; i++ ) {
					if( historyLatestFirstList[i].IsGoalReached() && !historyLatestFirstList[i].RewardClaimed && !historyLatestFirstList[i].JoinedClanAfterGoalDefined ) {
						return historyLatestFirstList[i];
					}
				}
			}

			return null;
		}

		// Returns the running clan goal, or creates a new one if there is none
		public ClanGoalData GetCurrentClanGoal( List<Selrolor.Playlive.Entities.Profile> clanMembersList ) {

			ClanGoalData currentGoal = null;

			if( this.History != null && this.History.Count > 0 ) {
				// if we found current goal, no need to recalculate
				currentGoal = this.History.Find( g => g.CurrentSprintEndTime > ServerTime.Now );
			}

			if( currentGoal == null ) {
				// Otherwise select goal judging by current value of CurrentPlayerCurrentClanOverallFansCount

				DateTime lastClanGoalDate = ServerTime.Now; // Keep it here for clubs where goal is being defined for the first time
				if( this.History != null && this.History.Count > 0 )
					lastClanGoalDate = this.History.OrderByDescending( g => g.CurrentSprintEndTime ).ToList()[0].CurrentSprintEndTime;

				// The sprint length always comes from the first reward entry, whatever reward is
				// picked afterwards, so every tier must share that length for the times to line
				// up.
				DateTime currentSprintEndDate = ClanGoalData.GetCurrentClanGoalDate( GameDataManager.Instance.ClanRewardStaticDataList[0].ClanRewardLengthInMinutes, lastClanGoalDate );
				TimeSpan currentSprintLength = ClanGoalData.GetLengthAsTimeSpan( GameDataManager.Instance.ClanRewardStaticDataList[0].ClanRewardLengthInMinutes );

				DateTime currentSprintStartDate = currentSprintEndDate - currentSprintLength;

				DateTime playerClanJoinDate = global::TdF.Player.PlayerProfile.Instance.GetClanJoinDate();

				bool playerJoinedAfterGoalDefined = true;
				if( playerClanJoinDate <= currentSprintStartDate ) { // Player only takes part in goals that started after joining
					playerJoinedAfterGoalDefined = false;
				}

				if( playerJoinedAfterGoalDefined ) {
					Selrolor.Playlive.Entities.Profile currentPlayerProfile = clanMembersList.Find( pr => pr.Id.Equals( global::TdF.Player.PlayerProfile.Instance.GetProfile().Id ) );

					if( currentPlayerProfile != null )
						clanMembersList.Remove( currentPlayerProfile );
				}

				List<int> allClanMembersSingleMatchFansStake = new List<int>();
				
				for( int i = 0; i < clanMembersList.Count; i++ ) {
					// Members with no league property count at the "Trainee" stake.
					int summaryFansForTheMatch = PlayliveHeadToHeadManager.GetFansAtStakeInHeadToHeadMatchInLeague( "Trainee" );
					if( clanMembersList[i].Properties != null && clanMembersList[i].Properties.ContainsKey( "LeagueInternalName" ) ) {
						summaryFansForTheMatch = PlayliveHeadToHeadManager.GetFansAtStakeInHeadToHeadMatchInLeague( clanMembersList[i].Properties["LeagueInternalName"].ToString() );
					}

					allClanMembersSingleMatchFansStake.Add( summaryFansForTheMatch );
				}

				currentGoal = this.SelectNewGoal( CurrentPlayerCurrentClanOverallFansCount, allClanMembersSingleMatchFansStake, lastClanGoalDate, playerJoinedAfterGoalDefined );
			
				GameAnalyticsSDK.GameAnalytics.NewDesignEvent( "Club:ClubGoal:Defined" );
			}

			return currentGoal;
		}

		private ClanGoalData SelectNewGoal( int clanOverallFansCount, List<int> allClanMembersSingleMatchFansStake, DateTime lastClanGoalDate, bool excludeCurrentPlayerFromParticipating ) {

			ClanRewardStaticData selectedReward = GameDataManager.Instance.ClanRewardStaticDataList[0];

			// This picks the highest tier whose RequiredClanFans is at or below the total. If none
			// qualify, the first entry is used.
			List<ClanRewardStaticData> matchingRewardsList = GameDataManager.Instance.ClanRewardStaticDataList.FindAll( r => r.RequiredClanFans <= clanOverallFansCount );
			if( matchingRewardsList != null && matchingRewardsList.Count > 0 ) {
				selectedReward = matchingRewardsList.OrderByDescending( r => r.RequiredClanFans ).ToList()[0];
			}

			ClanGoalData newGoal = new ClanGoalData( selectedReward, lastClanGoalDate, allClanMembersSingleMatchFansStake, excludeCurrentPlayerFromParticipating );

			this.History.Add( newGoal );

			this.Save( null, true );

			return newGoal;
		}

		public void Save( Action callback, bool save = true ) {
			global::TdF.Player.PlayerProfile.Instance.SaveClanGoalHistory( callback, save );
		}

		#region Serialization
		#region Serialization/Deserialization (CLIENT <-> Playlive)

		public string SaveToJSON() {
			//latest json format
			return MiniJSON.JsonEncode( new Hashtable( this.SaveToJSONInternal( false ) ) );
		}

		/// <summary>
		/// Save to matchInfo so json object can be sent with body of match to playscript
		/// </summary>
		/// <returns>The JS object.</returns>
		public Dictionary<string, object> SaveToJSONObject() {
			//latest json format
			return this.SaveToJSONInternal( true );
		}

		public Dictionary<string, object> SaveToJSONInternal( bool asObject ) {
			Dictionary<string, object> result = new Dictionary<string, object>();

			//last saved version
			if( this.History != null && this.History.Count > 0 ) {
				// The timestamp moves only when there is history, so an empty history never
				// outranks a clubmate's data in the newest-wins merge.
				this.LastUpdateTime = ServerTime.Now;
			}

			result.Add( "ClanGD_UpdateTime", Helpers.DateTimeToString( this.LastUpdateTime ) );

			// Keys are numbered one after another from 0. The loader stops at the first gap and at
			// 100 entries.
			for( int i = 0; i < this.History.Count; i++ ) {
				if( asObject ) {
					result.Add( "ClanGD_" + i.ToString(), this.History[i].SaveToJSONObject() );
				}
				else {
					result.Add( "ClanGD_" + i.ToString(), this.History[i].SaveToJSON() );
				}
			}

			return result;
		}

		/// <summary>
		/// Load data from json string with fields used in latest version for saving/sending player history
		/// </summary>
		/// <param name="json">Json.</param>
		/// <param name="membersProfiles">only used if we are reading current player data</param>
		/// <param name="readingOtherPlayerData">true if we are reading data from someone else profile, false if it's our profile</param>
		public void LoadFromJSON( string json, List<Selrolor.Playlive.Entities.Profile> membersProfiles, bool readingOtherPlayerData = false, bool savePlayerProfileIfNeeded = true ) {

    		if( json != null ) {
				Hashtable data = (Hashtable)MiniJSON.JsonDecode( json );
				if( data != null ) {
					this.LoadFromJSONInternal( data, membersProfiles, readingOtherPlayerData, savePlayerProfileIfNeeded );
				}
			}
		}

		/// <summary>
		/// Load data from JSON object with the same fields as LoadFromJSON - this function used if we are loading data from playlive playerProperties or we are loading data from finished match body
		/// </summary>
		/// <param name="json">Data.</param>
		/// <param name="membersProfiles">only used if we are reading current player data</param>
		/// <param name="readingOtherPlayerData">true if we are reading data from someone else profile, false if it's our profile</param>
		public void LoadFromJSONObject( object json, List<Selrolor.Playlive.Entities.Profile> membersProfiles, bool readingOtherPlayerData = false, bool savePlayerProfileIfNeeded = true ) {

			if( json != null && json is Dictionary<string, object> ) {
				Dictionary<string, object> dict = json as Dictionary<string, object>;

				this.LoadFromJSONInternal( new Hashtable( dict ), membersProfiles, readingOtherPlayerData, savePlayerProfileIfNeeded );
				
			}
		}

		private void LoadFromJSONInternal( Hashtable data, List<Selrolor.Playlive.Entities.Profile> membersProfiles, bool readingOtherPlayerData = false, bool savePlayerProfileIfNeeded = true ) {

			bool hasToBeSaved = false;

			if( data != null ) {

				if( data.ContainsKey( "ClanGD_UpdateTime" ) ) {
					this.LastUpdateTime = Helpers.StringToDateTime( data["ClanGD_UpdateTime"].ToString() );
				}

				#region CPU: Check if last clan goal is running
				// Any existing history is thrown away and replaced by what is in the data.
				this.History = new List<ClanGoalData>();

				for( int i = 0; i < 100; i++ ) {

					string clanHistoryKey = "ClanGD_" + i.ToString();

					if( data.ContainsKey( clanHistoryKey ) ) {

						ClanGoalData newData = new ClanGoalData();

						// Detecting what format is clan data saved in - string (latest format) or dictionary<string, object> (older format)
						if( data[clanHistoryKey] is string ) { // Latest clan goal data format
							newData.LoadFromJSON( data[ clanHistoryKey ].ToString() );
						}
						else { // Older clan goal data format
							newData.LoadFromJSONObject( data[ clanHistoryKey ] );
						}

						History.Add( newData );
				    }
				    else {
				    	// No more values found - no need to iterate more
				    	break;
				    }
			    }
			    #endregion

			    #region CPU: Re-load progress for clan goal
			    // Personal fields are copied aside before a clubmate's newer history replaces
			    // them.
			    List<ClanGoalData> previousHistory = new List<ClanGoalData>();
			    if( this.History != null ) {
				    for( int i = 0; i < this.History.Count; i++ ) {
				    	previousHistory.Add( this.History[i] );
				    }
				}

			    bool clanGoalUpdated = false;
				// This is worked out from the freshly loaded data, so a player with no saved goals
				// is marked as a late joiner for goals taken from clubmates.
				bool thereWereNoGoalsBefore = ( this.History == null || this.History.Count == 0 );
				if( membersProfiles != null ) {
					// Take the most recently updated history among clubmates

					CurrentPlayerCurrentClanOverallFansCount = 0;

					for( int i = 0; i < membersProfiles.Count; i++ ) {

						Selrolor.Playlive.Entities.Profile currMemberProfile = membersProfiles[i];

						if( currMemberProfile.Properties != null && currMemberProfile.Properties.ContainsKey( "ClanData" ) ) {

							object clanHistoryData = currMemberProfile.Properties["ClanData"];

							if( clanHistoryData != null ) {
								ClanGoalHistory clanHistory = new TdF.ClanGoalHistory();

								// Detecting what format is clan data saved in - string (latest format) or dictionary<string, object> (older format)
								if( clanHistoryData is string ) { // Latest clan goal data format
									clanHistory.LoadFromJSON( clanHistoryData.ToString(), null, true );
								}
								else { // Older clan goal data format
									clanHistory.LoadFromJSONObject( clanHistoryData, null, true );
								}

								// The newest LastUpdateTime wins. Clubmates' histories are loaded
								// with readingOtherPlayerData set, so loading them never saves.
								if( clanHistory.LastUpdateTime > LastUpdateTime ) {
									History = clanHistory.History;
									LastUpdateTime = clanHistory.LastUpdateTime;
									clanGoalUpdated = true;
									hasToBeSaved = true;
								}
							}
						}

						if( currMemberProfile.Properties != null && currMemberProfile.Properties.ContainsKey( "LeagueLevel" ) ) {
							CurrentPlayerCurrentClanOverallFansCount += int.Parse( currMemberProfile.Properties["LeagueLevel"].ToString() );
						}
					}

					if( clanGoalUpdated && previousHistory != null && History != null ) {
						for( int i = 0; i < History.Count; i++ ) {
							// Goals are matched by sprint end time, because that is the only key
							// shared between members.
							ClanGoalData previousGoalData = previousHistory.Find( h => h.CurrentSprintEndTime.Equals( History[i].CurrentSprintEndTime ) );

							if( previousGoalData != null ) {
								History[i].GoalFansToReachPersonal = previousGoalData.GoalFansToReachPersonal;
								History[i].CurrentFansThisSprintPersonal = previousGoalData.CurrentFansThisSprintPersonal;
								History[i].RewardClaimed = previousGoalData.RewardClaimed;
								History[i].JoinedClanAfterGoalDefined = previousGoalData.JoinedClanAfterGoalDefined;
							}
							else {
								History[i].GoalFansToReachPersonal = PlayliveHeadToHeadManager.GetFansAtStakeInHeadToHeadMatchInLeague( global::TdF.Player.PlayerProfile.Instance.GetLeagueInternalName() ) * History[i].SelectedReward.PlayerFansGoalMultiplier;
								History[i].CurrentFansThisSprintPersonal = 0;
								History[i].RewardClaimed = false;
								History[i].JoinedClanAfterGoalDefined = thereWereNoGoalsBefore;
							}
						}
					}
				}
				#endregion

			    #region CPU: Calculate whole clan value
			    if( membersProfiles != null ) {
			    	if( membersProfiles.Count > 0 ) {
			    		for( int i = 0; i < History.Count; i++ ) {
			    			// Whole-club counts are rebuilt from scratch on every sync, so counts
			    			// are never added twice.
			    			History[i].CurrentFansThisSprintWholeClan = 0;
			    		}
			    	}
			    	else {
			    		Debug.LogError( "ClanGoalHistory::LoadFromJSON - when synchronizing clan goal data - clan member list is: " + ( membersProfiles != null ? membersProfiles.Count.ToString() : "NULL" ) );
			    	}

				    // This runs even when the list is empty, so it only logs. A null list never
				    // gets here.
				    for( int i = 0; i < membersProfiles.Count; i++ ) {
				    	Selrolor.Playlive.Entities.Profile currMemberProfile = membersProfiles[i];

						if( currMemberProfile.Properties != null && currMemberProfile.Properties.ContainsKey( "ClanData" ) ) {

							object clanHistoryData = currMemberProfile.Properties["ClanData"];

							if( clanHistoryData != null ) {
								ClanGoalHistory clanHistory = new ClanGoalHistory();

								// Detecting what format is clan data saved in - string (latest format) or dictionary<string, object> (older format)
								if( clanHistoryData is string ) { // Latest clan goal data format
									clanHistory.LoadFromJSON( clanHistoryData.ToString(), null, true );
								}
								else { // Older clan goal data format
									clanHistory.LoadFromJSONObject( clanHistoryData, null, true );
								}

								for( int j = 0; j < History.Count; j++ ) {
									ClanGoalData currMemberGoalData = clanHistory.History.Find( h => h.CurrentSprintEndTime.Equals( History[j].CurrentSprintEndTime ) );

									if( currMemberGoalData != null ) {
										// The player's own profile is expected to be in
										// membersProfiles, because their personal fans count only
										// through this sum.
										History[j].CurrentFansThisSprintWholeClan += currMemberGoalData.CurrentFansThisSprintPersonal;
									}
								}
							}
						}
					}
				}
				#endregion

				// Remove all goals that are 14 days older than current time - otherwise Playlive load data profile will register "data too big"
				if( History != null && History.Count > 0 ) {
					int historyCountBefore = History.Count;
					// Dropping goals that ended more than 14 days ago keeps the saved profile
					// small.
					this.History = this.History.FindAll( h => h.CurrentSprintEndTime + new TimeSpan( 14, 0, 0, 0 ) > ServerTime.Now ).ToList();
					if( historyCountBefore > History.Count ) {
						hasToBeSaved = hasToBeSaved || true;
					}
				}
			}

			// SAVE DATA
			if( !readingOtherPlayerData && hasToBeSaved ) {
				this.Save( null, savePlayerProfileIfNeeded );
			}
		}

    	#endregion
    	#endregion

		public void Reset() {
			this.History = new List<ClanGoalData>();
			this.LastUpdateTime = new DateTime( 0 );
		}
	}
}
