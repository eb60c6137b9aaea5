/*
 * Keeps the runtime career state: one CompetitionStateData per competition in the static career
 * data, plus the selected competition. Init rebuilds that list, selects the season's current
 * competition when the player profile names one that exists, and resets every competition.
 * InitInside then loads each stage's static gates and messages and initialises each competition,
 * at most once per instance. Reset, SetAsSaved, InitInside and the lookups index the list without
 * a null check, so Init has to run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using TdF.Player;
using GameAnalyticsSDK;


public class CareerStateData {

    CareerStaticData StaticData;
    
    //runtime filled variables
    public List< CompetitionStateData > CompetitionStateDataList;
    CompetitionStateData selectedCompetition;

    /// <summary>
    /// Guards InitInside so its loading runs once per instance; nothing here sets it back to false.
    /// </summary>
    bool initInsideDone = false;


    public CareerStateData(CareerStaticData _data) {
        StaticData = _data;
    }

    public void Reset( bool fromInit = false ) {
        for( int i=0; i < CompetitionStateDataList.Count; ++i ) {
            CompetitionStateDataList[i].Reset( false, fromInit, true );
        }
    }

    public void SaveProgressIfNeeded() {
        // Unlike the other loops here, this one tolerates a list that Init has not built yet, so
        // it does nothing before Init.
        if( CompetitionStateDataList != null ) {
            foreach( CompetitionStateData c in CompetitionStateDataList ) {
                c.SaveProgressIfNeeded();
            }
        }
    }

    #region init
    public void Init() {
        InitIfNeeded();
    }
    public void SetAsSaved() {
        for( int i=0; i < CompetitionStateDataList.Count; ++i ) {
            CompetitionStateDataList[i].SetAsSaved();
        }
    }

    public void InitInside() {
        if( !initInsideDone ) {
            initInsideDone = true;
            for( int i=0; i < StaticData.Competitions.Count; ++i ) {
                for( int j=0; j < StaticData.Competitions[i].EtapeStaticDataList.Count; ++j ) {
                    SaveHelper.LoadStaticEtapeGatesAndMessages( StaticData.Competitions[i].EtapeStaticDataList[ j ] );
                }
            }

            for( int i=0; i < CompetitionStateDataList.Count; ++i ) {
                CompetitionStateDataList[ i ].Init();
            }
        }
    }

    /// <summary>
    /// Despite its name, it rebuilds the list on every call, replacing all existing competition
    /// states and the selection.
    /// </summary>
    void InitIfNeeded() {

		// Init Competition State
		CompetitionStateDataList = new List<CompetitionStateData>();
		for( int i=0; i < StaticData.Competitions.Count; ++i ) {
			CompetitionStateDataList.Add( new CompetitionStateData( StaticData.Competitions[ i ] ) );
		}
		// Defaults to the first competition, and to null only when the static data holds no
		// competitions.
		selectedCompetition = CompetitionStateDataList.Count > 0 ? CompetitionStateDataList[ 0 ] : null;

        // The profile's season competition overrides the default only when its id matches a
        // competition; an unknown id keeps the first one.
        int seasonCurrentCompetitionId = PlayerProfile.Instance.GetSeasonCurrentCompetitionId();
        CompetitionStateData foundSeasonCurrentComp = FindCompetition( seasonCurrentCompetitionId );
        if( foundSeasonCurrentComp != null ) {
            selectedCompetition = foundSeasonCurrentComp;
        }


		// Reset Stages
		Reset(true);
	}


	#endregion


	/// <summary>
	/// An id that matches no competition leaves the selection unchanged; the first match wins.
	/// </summary>
	public void SetSelectedCompetition( int competitionId ) {
		for( int i=0; i < CompetitionStateDataList.Count; ++i ) {
            if( CompetitionStateDataList[ i ].StaticData.CompetitionId == competitionId ) {
				selectedCompetition = CompetitionStateDataList[ i ];
				break;
			}
        }
	}

	public CompetitionStateData GetSelectedCompetition() {
		return selectedCompetition;
	}

    public CompetitionStateData GetCompetition( int competitionId ) {
        return CompetitionStateDataList.Find(c => (c.StaticData.CompetitionId == competitionId));
    }

	public float GetOverallProgressionPercentage() {

		float completedCompetitions = 0f;
		int existingCompetitions = 0;

		for( int k=0; k < CompetitionStateDataList.Count; ++k ) {

            CompetitionStateData competition = CompetitionStateDataList[k];

			if( competition.StaticData.IsActive ) {

				int competitionProgress = 0;
				if( PlayerProfile.Instance != null && PlayerProfile.Instance.PlayerProgress != null ) {
					LVL1ProgressData lvl1 = PlayerProfile.Instance.PlayerProgress.GetLVL1ProgressData();
					if( lvl1 != null ) {
						competitionProgress = lvl1.GetCompetitionProgressInt( competition.StaticData.CompetitionId );						
					}
				}

				// A competition counts as completed once its stored progress reaches 5; with no
				// profile or progress data it stays 0 and counts as not completed.
				if( competitionProgress >= 5 )
					completedCompetitions += 1f;

				++existingCompetitions;
			}
        }

		// Only active competitions count in both totals, so 3 completed out of 4 active gives 75;
		// with none active it returns 0 rather than dividing.
		if( existingCompetitions > 0 ) {
			return completedCompetitions * 100f / existingCompetitions;
        }
        return 0f;
    }

    public CompetitionStaticData FindCompetitionStaticData( int competitionId ) {
        return StaticData.Competitions.Find(c => (c.CompetitionId == competitionId));
    }

    public CompetitionStateData FindCompetition( int competitionId ) {
        return CompetitionStateDataList.Find(c => (c.StaticData.CompetitionId == competitionId));
    }

    /// <summary>
    /// Wraps to the competition with the highest Order when the given one has Order 1 or less, or
    /// when the one at Order - 1 is inactive.
    /// </summary>
    public CompetitionStateData FindPreviousCompetition( int competitionId ) {
        CompetitionStateData competition = FindCompetition( competitionId );
        List<CompetitionStateData> list = CompetitionStateDataList.OrderByDescending(c => c.StaticData.Order).ToList();
        int order = competition.StaticData.Order;

        if( order <= 1 ) {
            if( list != null && list.Count > 0 )
                return list[ 0 ];           
        }
        else {
            CompetitionStateData c = CompetitionStateDataList.Find( i => (i.StaticData.Order == (order-1)) );
            if( c.StaticData.IsActive )
                return c;
            else if( list != null && list.Count > 0 )
                return list[ 0 ];
        }

        Debug.LogError( "CareerStateData::FindPreviousCompetition - couldnt find previous competition for competition with id: " + competitionId );
        return null;
    }

    /// <summary>
    /// Steps to Order + 1, and wraps to the lowest-Order competition at the end or when the next
    /// one is inactive; with Orders 1 to 4 all active, Order 2 gives 3 and Order 4 gives 1.
    /// </summary>
    public CompetitionStateData FindNextCompetition( int competitionId ) {
        CompetitionStateData competition = FindCompetition( competitionId );
        List<CompetitionStateData> list = CompetitionStateDataList.OrderBy(c => c.StaticData.Order).ToList();
        int order = competition.StaticData.Order;

        // Compares Order with Count, so the wrap to list[0] depends on how the Order values are
        // numbered.
        if( order >= CompetitionStateDataList.Count ) {
            if( list != null && list.Count > 0 )
                return list[ 0 ];
        }
        else {
            CompetitionStateData c = CompetitionStateDataList.Find( i => (i.StaticData.Order == (order+1)) );
            if( c.StaticData.IsActive )
                return c;
            else if( list != null && list.Count > 0 )
                return list[ 0 ];
        }

        Debug.LogError( "CareerStateData::FindNextCompetition - couldnt find next competition for competition with id: " + competitionId );
        return null;
    }

    /// <summary>
    /// Reads the current season's multiplier from the configured list; past its end it extrapolates
    /// by the step between the last two entries. List 1.0, 1.2, 1.5 and season 5 give index 4, step
    /// 0.3 and 1.5 + 0.3 * (4 - 2) = 2.1. A season number below 1 keeps 1.
    /// </summary>
    public static float GetSeasonDifficultyMultiplier() {
        float diffMultiplier = 1f;
        int seasonIndex = PlayerProfile.Instance.GetSeasonNumber() - 1;
        if( GameDataManager.Instance.CareerSeasonsDifficultiesList.Count > seasonIndex && seasonIndex >= 0 ) {
            diffMultiplier = GameDataManager.Instance.CareerSeasonsDifficultiesList[ seasonIndex ];
        }
        else if( seasonIndex >= GameDataManager.Instance.CareerSeasonsDifficultiesList.Count ) {
            int maxIndex = GameDataManager.Instance.CareerSeasonsDifficultiesList.Count - 1;
            float lastDiff = GameDataManager.Instance.CareerSeasonsDifficultiesList[ maxIndex ];
            float secondLastDiff = lastDiff - GameDataManager.Instance.CareerSeasonsDifficultiesList[ GameDataManager.Instance.CareerSeasonsDifficultiesList.Count - 2 ];
            diffMultiplier = lastDiff + secondLastDiff * ( seasonIndex - maxIndex );
        }
        return diffMultiplier;
    }

    public void SendWinRatioAnalytics( bool onLaunch = false ) {
        CompetitionStateData competition = GetSelectedCompetition();
        if( competition != null ) {
            int careerStageTriesCount = PlayerProfile.Instance.GetCareerStageTriesCount();
            // With 4 tries the rate is (4 - 1) / 4 = 0.75 and with 1 try it is 0; a launch call
            // reports 1 but is sent only once 3 or more tries are recorded.
            float winRate = onLaunch ? 1f : ( careerStageTriesCount > 0 ? ( careerStageTriesCount - 1f ) / careerStageTriesCount : 0f );
            bool valid = !onLaunch || careerStageTriesCount >= 3;

            // Nothing is sent while CurrentEtapeId is 0 or below; event names use the localization
            // id without its ID_COMPETITION_NAME_ prefix, then the stage id.
            if( valid && competition.CurrentEtapeId > 0 ) {
                GameAnalytics.NewDesignEvent( "CareerWinRatio:" + competition.StaticData.NameLocalizationId.Replace( "ID_COMPETITION_NAME_", String.Empty ) + ":Stage_" + competition.CurrentEtapeId, winRate );
                if( !onLaunch ) {
                    GameAnalytics.NewDesignEvent( "CareerPlayTries:" + competition.StaticData.NameLocalizationId.Replace( "ID_COMPETITION_NAME_", String.Empty ) + ":Stage_" + competition.CurrentEtapeId, careerStageTriesCount );
                }
            }
        }
    }

    /// <summary>
    /// Forwards the flag to the profile's tries counter, which SendWinRatioAnalytics reads.
    /// </summary>
    public void HandleWinRatioAnalytics( bool reset = false ) {
        PlayerProfile.Instance.SetCareerStageTriesCount( reset );
    }
}
