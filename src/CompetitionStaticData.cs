/*
 * Holds one competition's configured data and derives its display name and per-sub-type stage
 * counts once the stage list is loaded. InitializeDependencies resolves the localized name, counts
 * stages, then hands itself to each stage so the stage can build its own name. It must run after
 * EtapeStaticDataList is filled; a null list throws.
 */
using System;
using System.Collections.Generic;

public class CompetitionStaticData
{
	public int CompetitionId;
	public int Order;
	public bool IsActive;
	public string NameLocalizationId;
	public string BoxImageName;
	public string LogoImageName;
	public string LogoImageAssetBundle;
	public int TypeRawValue;
	public CompetitionType Type;
	public List<int> ParticipatingTeamsIdList;
	public List<float> ParticipatingTeamsOverridenStrengthsList;
	public string ImageName;
	public string ImageBundleName;
	public CompetitionObjectivesStaticData ObjectivesStaticData;
	public List<EtapeStaticData> EtapeStaticDataList;

	public string Name { get; private set; }

	public int NumberOfEtapes { get; private set; }

	public int NumberOfSoloTimeTrials { get; private set; }

	public int NumberOfTeamTimeTrials { get; private set; }

	public int NumberOfFlatStages { get; private set; }

	public int NumberOfClobberstoneStages { get; private set; }

	public int NumberOfAccidentalStages { get; private set; }

	public int NumberOfMountainStages { get; private set; }

	/// <summary>
	/// Each count is a separate FindAll scan over the stages, so a list of 21 stages with 2 of sub
	/// type TIME_TRIAL gives NumberOfSoloTimeTrials 2. A sub type not matched here counts only
	/// toward NumberOfEtapes.
	/// </summary>
	public void InitializeDependencies()
	{
		this.Name = Singleton<global::TdF.Localization.LocalizationManager>.Instance.GetLocalizedString(NameLocalizationId, false);
		this.NumberOfEtapes = this.EtapeStaticDataList.Count;
		this.NumberOfSoloTimeTrials = this.EtapeStaticDataList.FindAll((EtapeStaticData e) => e.SubType == EtapeSubType.TIME_TRIAL).Count;
		this.NumberOfTeamTimeTrials = this.EtapeStaticDataList.FindAll((EtapeStaticData e) => e.SubType == EtapeSubType.TEAM_TIME_TRIAL).Count;
		this.NumberOfFlatStages = this.EtapeStaticDataList.FindAll((EtapeStaticData e) => e.SubType == EtapeSubType.NORMAL_FLAT).Count;
		this.NumberOfClobberstoneStages = this.EtapeStaticDataList.FindAll((EtapeStaticData e) => e.SubType == EtapeSubType.CLOBBERSTONE).Count;
		this.NumberOfAccidentalStages = this.EtapeStaticDataList.FindAll((EtapeStaticData e) => e.SubType == EtapeSubType.NORMAL_BUMPY).Count;
		this.NumberOfMountainStages = this.EtapeStaticDataList.FindAll((EtapeStaticData e) => e.SubType == EtapeSubType.NORMAL_MOUNTAIN).Count;
		// This runs after Name is set because each stage substitutes competition.Name into its own
		// name.
		for (int i = 0; i < this.EtapeStaticDataList.Count; i++)
		{
			this.EtapeStaticDataList[i].InitializeDependencies(this);
		}
	}
}
