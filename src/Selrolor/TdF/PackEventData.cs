/*
 * Tracks a player's progress in one pack event: a running score built from stage results, a tries
 * counter, and the static event config that sets scoring and reward thresholds. State is saved as
 * a small id/score/tries map, either encoded to a JSON string or kept as a dictionary. Loading
 * resolves the id back to its static data through the game data manager. AchievedScore adds points
 * after a race and saves multiplayer state. When the event ends, ClaimPackEventsRewardsAndFinish
 * picks the highest reward tier the score reaches, reports analytics, grants the matching shop
 * pack and clears the current event from multiplayer state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TdF.Player;
using Selrolor.Playlive.Entities;
using Selrolor.FenvaLin;

namespace Selrolor.TdF
{
	public class PackEventData
	{
		#region FIELDS

		public PackEventStaticData StaticData;
		/// <summary>
		/// Changed only by Init, loading and AchievedScore, and stored as a decimal string in saved
		/// data.
		/// </summary>
		public int CurrentScore { get; private set; }
		public int NumberOfTries;
		/// <summary>
		/// LastRaceTeams and LastRaceTeamsPositions are not written by SaveToJsonInternal, so they
		/// do not survive a save/load round trip.
		/// </summary>
		public List<string> LastRaceTeams = new List<string>();
		public List<int> LastRaceTeamsPositions = new List<int>();

		#endregion

		#region GETTERS/SETTERS

		#endregion

		#region BEHAVIOURS
		public void Init( PackEventStaticData staticData )
		{
			// A null config is logged but still assigned, so later calls see null StaticData and
			// log their own errors instead of scoring.
			if( staticData == null )
			{
				Debug.LogError( "Pack event static data is null! This should never be the case!" );
			}

			StaticData = staticData;
			CurrentScore = 0;
			NumberOfTries = 0;
		}

		/// <summary>
		/// Score and tries are stored as strings, which LoadFromJsonInternal expects when it parses
		/// them back. StaticData.EventID is read here, so StaticData must be set before saving.
		/// </summary>
		private Dictionary<string, object> SaveToJsonInternal(bool asObject)
		{
			Dictionary<string, object> json = new Dictionary<string, object>();

			json.Add("id", StaticData.EventID);
			json.Add("score", CurrentScore.ToString());
			json.Add("tries", NumberOfTries.ToString());

			return json;
		}

		public Dictionary<string, object> SaveToJsonObject()
		{
			return SaveToJsonInternal(true);
		}

		public string SaveToJson()
		{
			// MiniJSON encodes a Hashtable, so the dictionary is copied into one first.
			Hashtable data = new Hashtable(SaveToJsonInternal(false));

			string json = MiniJSON.JsonEncode( data );

			return json;
		}

		public void LoadFromJson( string json )
		{
			if( json != null )
			{
				Hashtable data = (Hashtable)MiniJSON.JsonDecode( json );
				if( data != null )
				{
					LoadFromJsonInternal( data );
				}
			}
		}

		public void LoadFromJsonObject( object json )
		{
			// Anything that is not a Dictionary<string, object> is ignored. The dictionary is
			// wrapped in a Hashtable so both load paths share LoadFromJsonInternal.
			if( json != null && json is Dictionary<string, object> )
			{
				Dictionary<string, object> obj = json as Dictionary<string, object>;
				LoadFromJsonInternal( new Hashtable( obj ) );
			}
		}

		private void LoadFromJsonInternal( Hashtable data )
		{
			if( data != null )
			{
				if( data.ContainsKey( "id" ) )
				{
					string id = data[ "id" ].ToString();

					// Looks up the event config by exact id match. If nothing matches, StaticData
					// becomes null even if it was set before.
					StaticData = Singleton<GameDataManager>.Instance.PackEventsStaticDataList.Find( ( PackEventStaticData ev ) => { return ev.EventID.Equals( id ); } );

					if( StaticData == null )
					{
						Debug.LogError( "Pack event static data not found - id: " + id );
					}
				}
				else
				{
					Debug.LogError( "Pack event id not found!" );
				}

				if( data.ContainsKey( "score" ) )
				{
					// Expects the string form that SaveToJsonInternal writes.
					CurrentScore = int.Parse( data[ "score" ] as string );
				}

				if( data.ContainsKey( "tries" ) )
				{
					NumberOfTries = int.Parse( data[ "tries" ] as string );
				}
			}
		}

		/// <summary>
		/// Adds the rank points from config, plus sprint and mountain points divided by their
		/// modifiers and rounded up; a modifier of zero or less skips that bonus. For example, 7
		/// sprint points with a modifier of 3 give ceil(2.33) = 3. Multiplayer state is saved after
		/// each call.
		/// </summary>
		public void AchievedScore( int bestStageRank, int sprintPoints, int mountainPoints )
		{
			if( StaticData != null )
			{
				CurrentScore += StaticData.GetPointsForRank(bestStageRank);

				if( StaticData.SprintPointsModificator > 0 )
				{
					CurrentScore += Mathf.CeilToInt(sprintPoints / (float)StaticData.SprintPointsModificator );
				}

				if( StaticData.MountainPointsModificator > 0 )
				{
					CurrentScore += Mathf.CeilToInt(mountainPoints / (float)StaticData.MountainPointsModificator );
				}

				Singleton<GameDataManager>.Instance.MultiplayerStateData.Save( false );
			}
			else
			{
				Debug.LogError( "PackEventData::AchievedScore - StaticData is null!" );
			}
		}

		/// <summary>
		/// Checks tiers from 4 down to 1 and stops at the first threshold the score meets, so the
		/// highest reachable tier wins: with thresholds of 100, 200, 300 and 400, a score of 250
		/// yields the level-2 pack. Below level 1, with no config, or when no shop pack has that
		/// name, the result is null.
		/// </summary>
		public global::TdF.ResourcesManagement.ShopPackItem GetWonPack()
		{
			string wonPackName = null;

			if( StaticData != null )
			{
				if( CurrentScore >= StaticData.RewardLevel4.PointsNeededToGetReward )
				{
					wonPackName = StaticData.RewardLevel4.RewardPackName;
				}
				else if( CurrentScore >= StaticData.RewardLevel3.PointsNeededToGetReward )
				{
					wonPackName = StaticData.RewardLevel3.RewardPackName;
				}
				else if( CurrentScore >= StaticData.RewardLevel2.PointsNeededToGetReward )
				{
					wonPackName = StaticData.RewardLevel2.RewardPackName;
				}
				else if( CurrentScore >= StaticData.RewardLevel1.PointsNeededToGetReward )
				{
					wonPackName = StaticData.RewardLevel1.RewardPackName;
				}
			}
			else
			{
				Debug.LogError( "PackEventData::GetWonPack - StaticData is null!" );
			}

			if( wonPackName != null )
			{
				List<global::TdF.ResourcesManagement.ShopPackItem> tmp = Singleton<global::TdF.ResourcesManagement.ItemDatabase>.Instance.GetShopPacksList();

				return tmp.Find((global::TdF.ResourcesManagement.ShopPackItem p) =>
				{
					return p.NameLocId.Equals( wonPackName );
				});
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Analytics are sent before the pack is granted, so they are recorded even when granting
		/// fails.
		/// </summary>
		public void ClaimPackEventsRewardsAndFinish( Action<bool> callback, PackOpenModalController packOpenPopup )
		{
			Singleton<GameDataManager>.Instance.CareerStateData.InitInside();

			global::TdF.ResourcesManagement.ShopPackItem wonPack = GetWonPack();

			SendEventAnalytics( wonPack );

			Helpers.ShowWaitingPopup( true );

			if( wonPack != null )
			{
				// Granting is asynchronous. The event is cleared from multiplayer state and saved
				// only in the success callback, so a failed grant leaves the current pack event in
				// place.
				PacksController.GiveCyclistPack( wonPack.NameLocId, true, "PackEvent", delegate( bool success )
				{
					if( success )
					{
						Singleton<GameDataManager>.Instance.MultiplayerStateData.UpdatePlayerPackEventData();

						Singleton<GameDataManager>.Instance.MultiplayerStateData.CurrentPackEventData = null;

						Singleton<GameDataManager>.Instance.MultiplayerStateData.Save( true );

						if( ScreenManager.Instance != null )
						{
							( ScreenManager.Instance as TDFScreenManager ).topUI.refresh();
						}

						// Returns to the main menu only when no pack event is running after the
						// clear.
						if( !Singleton<GameDataManager>.Instance.MultiplayerStateData.IsPackEventOngoing() )
						{
							SceneRedirector.LoadScene( "MainMenu", "menu-scene" );
						}

						if( callback != null )
						{
							callback( true );
						}
					}
					else
					{
						string message = "PackEventData::ClaimPackEventsRewardsAndFinish - unidentified error";
						Debug.LogError( message );

						Singleton<PlayliveManager>.Instance.HandleErrors( new System.Exception( message ), null );

						Helpers.ShowWaitingPopup( false );

						if( callback != null )
						{
							callback( false );
						}
					}
				}, true, "PackEvent", false );
			}
			else
			{
				Debug.LogError( "PackEventData::ClaimPackEventsRewardsAndFinish - won pack is null!" );

				// Without a pack, the player's pack event data is still updated, but
				// CurrentPackEventData is not cleared here.
				Singleton<GameDataManager>.Instance.MultiplayerStateData.UpdatePlayerPackEventData();

				Helpers.ShowWaitingPopup( false );

				if( callback != null )
				{
					callback( false );
				}
			}
		}

		/// <summary>
		/// Logs the score and the tier it reached, the tier both inside an event name and as a
		/// generic event, and whether a pack was won. When one was, each of the four reward names
		/// gets 1 if it equals the won pack's name and 0 otherwise.
		/// </summary>
		public void SendEventAnalytics( global::TdF.ResourcesManagement.ShopPackItem wonPack )
		{
			if( StaticData != null )
			{
				int tier = StaticData.GetScoreTierReachedFromScore( CurrentScore );
				GameAnalyticsSDK.GameAnalytics.NewDesignEvent( "PackEvent:ScoreAmount", CurrentScore );
				GameAnalyticsSDK.GameAnalytics.NewDesignEvent( "PackEvent:ScoreTier" + tier.ToString(), tier );
				GameAnalyticsSDK.GameAnalytics.NewDesignEvent( "PackEvent:ScoreTier", tier );

				GameAnalyticsSDK.GameAnalytics.NewDesignEvent( "PackEvent:PacksRewards:NoPackReceived", (wonPack == null) ? 1 : 0 );

				if( wonPack != null )
				{
					GameAnalyticsSDK.GameAnalytics.NewDesignEvent( "PackEvent:PacksRewards:" + StaticData.RewardLevel4.RewardPackName, StaticData.RewardLevel4.RewardPackName.Equals( wonPack.NameLocId ) ? 1 : 0 );

					GameAnalyticsSDK.GameAnalytics.NewDesignEvent( "PackEvent:PacksRewards:" + StaticData.RewardLevel3.RewardPackName, StaticData.RewardLevel3.RewardPackName.Equals( wonPack.NameLocId ) ? 1 : 0 );

					GameAnalyticsSDK.GameAnalytics.NewDesignEvent( "PackEvent:PacksRewards:" + StaticData.RewardLevel2.RewardPackName, StaticData.RewardLevel2.RewardPackName.Equals( wonPack.NameLocId ) ? 1 : 0 );

					GameAnalyticsSDK.GameAnalytics.NewDesignEvent( "PackEvent:PacksRewards:" + StaticData.RewardLevel1.RewardPackName, StaticData.RewardLevel1.RewardPackName.Equals( wonPack.NameLocId ) ? 1 : 0 );
				}
			}
		}
		#endregion
	}
}
