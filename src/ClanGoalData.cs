/*
 * Tracks one clan goal sprint: its end time, the clan-wide and personal fan targets, progress
 * toward both, and the claim and late-join flags. The constructor finds the sprint end by stepping
 * whole sprint lengths forward from the last goal date, and derives the clan target from each
 * member's per-match fan stake. SaveToJSONInternal and LoadFromJSONInternal round-trip the stored
 * fields. CurrentFansThisSprintWholeClan is not serialized, so it is 0 after a load. AddFans feeds
 * both progress counters, and IsGoalReached needs both targets met.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ClanGoalData {
	public DateTime CurrentSprintEndTime;
	public int GoalFansToReachWholeClan;
	public ClanRewardStaticData SelectedReward;

	public int CurrentFansThisSprintWholeClan;

	public int GoalFansToReachPersonal;
	public int CurrentFansThisSprintPersonal;
	public bool RewardClaimed;
	public bool JoinedClanAfterGoalDefined;


	public ClanGoalData( ClanRewardStaticData selectedReward, DateTime lastClanGoalDate, List<int> allClanMembersSingleMatchFansStake, bool excludeCurrentPlayerFromParticipating ) {

		CurrentSprintEndTime = ClanGoalData.GetCurrentClanGoalDate( selectedReward.ClanRewardLengthInMinutes, lastClanGoalDate );

		GoalFansToReachWholeClan = 0;
		for( int i = 0; i < allClanMembersSingleMatchFansStake.Count; i++ ) {
			// Each member's stake is scaled by the reward multiplier, e.g. stakes 120 and 80 with
			// multiplier 5 sum to 1000.
			GoalFansToReachWholeClan += allClanMembersSingleMatchFansStake[i] * selectedReward.PlayerFansGoalMultiplier;
		}
		
		// Worked example: a sum of 1190 gives 833 after rounding, and integer division by 100 then
		// times 100 yields 800.
		GoalFansToReachWholeClan = Mathf.RoundToInt(GoalFansToReachWholeClan * 0.7f) / 100 * 100; // 70% of the summed stakes, rounded down to hundreds

		// An empty member list, or any sum below 143 (142 * 0.7 rounds to 99, which truncates to
		// 0), lands here; a zero target would count as reached with no fans at all.
		if( GoalFansToReachWholeClan <= 0 ) {
			Debug.LogError( "ClanGoalData::ClanGoalData - wrong goal calculated: " + GoalFansToReachWholeClan.ToString() + ", members list has: " + ( allClanMembersSingleMatchFansStake != null ? allClanMembersSingleMatchFansStake.Count.ToString() : "NULL" ) );
			GoalFansToReachWholeClan = 100;
		}

		SelectedReward = selectedReward;

		CurrentFansThisSprintWholeClan = 0;

		// The personal target uses the current player's own league stake times the same
		// multiplier, regardless of the member list.
		GoalFansToReachPersonal = PlayliveHeadToHeadManager.GetFansAtStakeInHeadToHeadMatchInLeague( TdF.Player.PlayerProfile.Instance.GetLeagueInternalName() ) * selectedReward.PlayerFansGoalMultiplier;
		CurrentFansThisSprintPersonal = 0;
		RewardClaimed = false;
		// When true, AddFans ignores every fan for this goal, and the history never offers it as
		// claimable.
		JoinedClanAfterGoalDefined = excludeCurrentPlayerFromParticipating;
	}

	/// <summary>
	/// Fields stay at their defaults until LoadFromJSON or LoadFromJSONObject fills them.
	/// </summary>
	public ClanGoalData() { // For serialization

	}

    #region Serialization
    #region Serialization/Deserialization (CLIENT <-> Playscript)

    /// <summary>
    /// The string form is what ClanGoalHistory stores per entry; its loader also accepts the
    /// dictionary form.
    /// </summary>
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

    /// <summary>
    /// Numbers are written as strings and parsed back with int.Parse; date, goalG and rewardName
    /// are always written.
    /// </summary>
    public Dictionary<string, object> SaveToJSONInternal( bool asObject ) {
        Dictionary<string, object> result = new Dictionary<string, object>();

        //last saved version
        result.Add( "date", Helpers.DateTimeToString( this.CurrentSprintEndTime ) );
        result.Add( "goalG", this.GoalFansToReachWholeClan.ToString() );
        // SelectedReward must be non-null here; the reward is identified on load only by this
        // name.
        result.Add( "rewardName", this.SelectedReward.PackRewardName );

        // personal fields
        if( this.CurrentFansThisSprintPersonal > 0 )
        	result.Add( "reachedP", this.CurrentFansThisSprintPersonal.ToString() );
        // Personal fields are written only when non-zero or true; absent keys load back as 0 or
        // false, so the value survives while the stored text stays shorter.
        if( this.GoalFansToReachPersonal > 0 )
        	result.Add( "goalP", this.GoalFansToReachPersonal.ToString() );
        if( this.RewardClaimed )
        	result.Add( "claimedP", "1" );
        if( this.JoinedClanAfterGoalDefined )
        	result.Add( "joinedLateP", "1" );

        return result;
    }
    
    /// <summary>
    /// Load data from json string with fields used in latest version
    /// </summary>
    /// <param name="json">Json.</param>
    public void LoadFromJSON( string json ) {

    	if( json != null ) {
    		Hashtable data = (Hashtable)MiniJSON.JsonDecode( json );

    		if( data != null ) {
				this.LoadFromJSONInternal( data );
    		}
	    }
    }

    /// <summary>
    /// Load data from JSON object with the same fields as LoadFromJSON
    /// </summary>
    /// <param name="json">Data.</param>
    public void LoadFromJSONObject( object json ) {
		// Input of any other type is ignored and leaves every field unchanged.
		if( json != null && json is Dictionary<string, object> ) {
			Dictionary<string, object> dict = json as Dictionary<string, object>;

			this.LoadFromJSONInternal( new Hashtable( dict ) );
		}
    }

    private void LoadFromJSONInternal( Hashtable data ) {

	    if( data != null ) {
	    	// These three keys must be present: the Hashtable indexer returns null for a missing
	    	// key, and ToString on it throws.
	    	this.CurrentSprintEndTime = Helpers.StringToDateTime( data["date"].ToString() );
	    	this.GoalFansToReachWholeClan = int.Parse( data["goalG"].ToString() );
	    	// An unknown reward name falls back to the first static reward, so that list must not
	    	// be empty.
	    	this.SelectedReward = GameDataManager.Instance.ClanRewardStaticDataList.Find( r => r.PackRewardName.Equals( data["rewardName"].ToString() ) );
			if( this.SelectedReward == null ) {
				this.SelectedReward = GameDataManager.Instance.ClanRewardStaticDataList[0];
			}

	    	if( data.ContainsKey( "reachedP" ) ) {
	    		this.CurrentFansThisSprintPersonal = int.Parse( data["reachedP"].ToString() );
	    	}
	    	else {
	    		this.CurrentFansThisSprintPersonal = 0;
	    	}

	    	if( data.ContainsKey( "goalP" ) ) {
	    		this.GoalFansToReachPersonal = int.Parse( data["goalP"].ToString() );
	    	}
	    	else {
	    		this.GoalFansToReachPersonal = 0;
	    	}

	    	if( data.ContainsKey( "claimedP" ) ) {
				// Flags are stored as "1"; any other integer reads back as false.
				this.RewardClaimed = int.Parse( data["claimedP"].ToString() ) == 1;
			}
	    	else {
	    		this.RewardClaimed = false;
	    	}

	    	if( data.ContainsKey( "joinedLateP" ) ) {
	    		this.JoinedClanAfterGoalDefined = int.Parse( data["joinedLateP"].ToString() ) == 1;
	    	}
	    	else {
	    		this.JoinedClanAfterGoalDefined = false;
	    	}
	    }
    }

    #endregion
    #endregion

	public bool IsGoalReached() {
		// If the personal target is 0 (no goalP stored), only the clan target decides.
		return this.CurrentFansThisSprintWholeClan >= this.GoalFansToReachWholeClan && this.CurrentFansThisSprintPersonal >= this.GoalFansToReachPersonal;
	}

	public bool IsPersonalGoalReached() {
		return this.CurrentFansThisSprintPersonal >= this.GoalFansToReachPersonal;
	}

	public void AddFans( int fans ) {
		// Zero, negative amounts and late joiners are ignored; both counters grow together so the
		// local clan total already includes this player's fans.
		if( fans > 0 && !this.JoinedClanAfterGoalDefined ) {
			this.CurrentFansThisSprintPersonal += fans;
			this.CurrentFansThisSprintWholeClan += fans;
		}
	}

	/// <summary>
	/// Returns the first end time not earlier than now, e.g. with 1440 minutes, a last end at 12:00
	/// two days ago and now at 09:00, it steps to 12:00 yesterday and then to 12:00 today.
	/// lengthInMinutes must be positive, or the loop never advances.
	/// </summary>
	public static DateTime GetCurrentClanGoalDate( int lengthInMinutes, DateTime lastClanGoalDate ) {
		
		TimeSpan clanGoalLengthAsTimeSpan = ClanGoalData.GetLengthAsTimeSpan( lengthInMinutes );

		DateTime currentClanGoalEndDate = lastClanGoalDate + clanGoalLengthAsTimeSpan;

		while( currentClanGoalEndDate < ServerTime.Now ) {
			currentClanGoalEndDate += clanGoalLengthAsTimeSpan;
		}

		return currentClanGoalEndDate;
	}

	public static TimeSpan GetLengthAsTimeSpan( int lengthInMinutes ) {
		// Splits minutes into days, hours and minutes: 1530 gives 1 day, 25 % 24 = 1 hour and 30
		// minutes.
		return new TimeSpan( lengthInMinutes / (24 * 60), ( lengthInMinutes / 60 ) % 24, ( lengthInMinutes % 60 ), 0 );
	}
}
