/*
 * Configures one stage: its date, cities, distance, type, recommended specialities and boosts,
 * time trial bounds, map, weather, gates and messages. Its display name is built by
 * InitializeDependencies, which the owning competition calls after setting its own name.
 * EnvironmentTypeName falls back through the game data manager's list of available environments.
 */
using System;
using System.Collections.Generic;

public class EtapeStaticData
{
	public int CompetitionId;
	public long EtapeId;
	public int EtapeNumber;
	public string NameLocalizationId;
	public int DayOfTheWeek;
	public int DayOfTheMonth;
	public int Month;
	public int Year;
	public string StartCity;
	public string EndCity;
	public int StaminaCost;
	public float DistanceKM;
	public EtapeType Type;
	public List<CyclistType> RecommendedRiderSpecialities;
	public float RecommendedCompatibilityBoostThreshold1;
	public float RecommendedCompatibilityBoostThreshold2;
	public List<float> RecommendedCompatibilitySpeedBoosts;
	public List<float> RecommendedCompatibilityEnergyBoosts;
	public float BestTimeTrialTime;
	public float WorstTimeTrialTime;
	public float DifficultyMultiplier;
	public string MapFileName;
	private string _environmentTypeName;
	public EtapeFinishType FinishType;
	public EtapeSubType SubType;
	public int WeatherId;
	public global::Selrolor.TdF.WeatherConfigStaticData WeatherConfigReference;
	public string Country;
	public EtapeObjectivesStaticData ObjectivesStaticData;
	public EtapeGateStaticData[] EtapeGatesStaticData;
	public EtapeGateStaticData LastGateStaticData;
	public EtapeMessageStaticData[] EtapeMessagesStaticData;
	/// <summary>
	/// This defaults to 30 when the data does not set it.
	/// </summary>
	public float TimeFakingMultiplicator = 30f;
	public int[] RawData;

	public string Name { get; private set; }

	/// <summary>
	/// The stored name is returned only when the GameDataManager singleton exists and lists it.
	/// Otherwise the first available environment is returned, and "CountrysideFrance" when the
	/// manager is missing or its list is empty. The setter stores the value unchecked, so a read
	/// can return something other than what was set.
	/// </summary>
	public string EnvironmentTypeName
	{
		get
		{
			if (Singleton<GameDataManager>.Instance != null && Singleton<GameDataManager>.Instance.AvailableEnvironments.Contains(this._environmentTypeName))
			{
				return this._environmentTypeName;
			}
			if (Singleton<GameDataManager>.Instance != null && Singleton<GameDataManager>.Instance.AvailableEnvironments.Count > 0)
			{
				return Singleton<GameDataManager>.Instance.AvailableEnvironments[0];
			}
			return "CountrysideFrance";
		}
		set
		{
			this._environmentTypeName = value;
		}
	}

	/// <summary>
	/// Fills the localized pattern by replacing "{1}" with the competition name, "{2}" with the
	/// localized "ID_ETAPE_DETAILS_STAGE" text and "{3}" with EtapeNumber. The pattern "{1} {2}
	/// {3}" for stage 4 yields competition name, stage word, then 4. competition.Name must already
	/// be set.
	/// </summary>
	public void InitializeDependencies(CompetitionStaticData competition)
	{
		this.Name = Singleton<global::TdF.Localization.LocalizationManager>.Instance.GetLocalizedString(this.NameLocalizationId, false).Replace("{1}", competition.Name).Replace("{2}", Singleton<global::TdF.Localization.LocalizationManager>.Instance.GetLocalizedString("ID_ETAPE_DETAILS_STAGE", false)).Replace("{3}", this.EtapeNumber.ToString());
	}
}
