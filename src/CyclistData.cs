/*
 * Holds one cyclist's race state (energy, total time, points, jersey flags and stage counters)
 * together with its static data, its team and eleven skill-set wrappers that read back into this
 * object. TrainingData and BikeData resolve in a fixed order: first a loaded copy for a
 * multiplayer cyclist outside the player's team, then predefined or cached values, and last the
 * singleton managers keyed by CyclistId. Saving builds a compact dictionary that leaves out
 * default values. Loading reads the same keys, resets absent ones to their defaults and rebuilds
 * the multiplayer training and bike data when their keys are present. GetOverallValue adds
 * gear-score table entries for the training and bike levels to a per-cyclist randomizer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Selrolor.TdF;
using TdF.ResourcesManagement;
using UnityEngine;

public class CyclistData
{
	public CyclistStaticData StaticData;

	/// <summary>
	/// Built from a loaded "Tr" level. TrainingData returns it only for a multiplayer cyclist
	/// outside the player's team.
	/// </summary>
	private TrainingBenefits _trainingDataMultiplayer;

	/// <summary>
	/// When non-null, it takes priority over the training manager lookup, but not over the
	/// multiplayer copy.
	/// </summary>
	private TrainingBenefits _predefinedTrainingData;

	/// <summary>
	/// Filled either by LoadFromJsonInternal or lazily by the BikeData getter. Loading nulls it
	/// first, so a payload without bike keys leaves the getter to create a default one.
	/// </summary>
	public BikeData _bikeDataMultiplayer;

	/// <summary>
	/// Cache for the manager lookup: once it is non-null, BikeManager is not asked again for this
	/// cyclist.
	/// </summary>
	public BikeData _bikeData;

	public TeamData TeamData;

	public bool IsPlayerSelectedLeader;

	public float TotalTime;

	/// <summary>
	/// 10000 is the default: saving skips it, and both loading and Reset restore it.
	/// </summary>
	public float Energy = 10000f;

	public int SprintPoints;

	public int MountainPoints;

	public int CombinedRankingPoints;

	public JerseyType JerseyType;

	public bool IsTimeRankingJerseyWearer;

	public bool IsMountainRankingJerseyWearer;

	public bool IsSprintRankingJerseyWearer;

	public bool IsAdditionalRankingJerseyWearer;

	public int EtapesWon;

	public int StagesCountThatHadMainJersey;

	public int StagesCountThatHadSprintJersey;

	public int StagesCountThatHadMountainJersey;

	public int StagesCountThatHadAdditionalJersey;

	/// <summary>
	/// Each wrapper reads its base values from StaticData and adds TrainingData benefits on every
	/// access.
	/// </summary>
	public CyclistSkillsSetData PelotonSkillWithTraining;

	public CyclistSkillsSetData SharingEffortSkillWithTraining;

	public CyclistSkillsSetData PuttingEffortSkillWithTraining;

	public CyclistSkillsSetData SlipstreamingSkillWithTraining;

	public CyclistSkillsSetData CreateTrainSkillWithTraining;

	public CyclistSkillsSetData AttackWithTrainSkillWithTraining;

	public CyclistSkillsSetData SprintingWithTeammateSkillWithTraining;

	public CyclistSkillsSetData GivingAllSkillWithTraining;

	public CyclistSkillsSetData TryToEscapeSkillWithTraining;

	public CyclistSkillsSetData FollowEscapeSkillWithTraining;

	public CyclistSkillsSetData AwaitAndTryToFinishSkillWithTraining;

	public TrainingBenefits TrainingData
	{
		get
		{
			// The multiplayer copy is used only if a load built one; otherwise this case falls
			// through to the next steps.
			if (TeamData != null && TeamData.IsMultiplayer && !TeamData.IsPlayerTeam && _trainingDataMultiplayer != null)
			{
				return _trainingDataMultiplayer;
			}
			if (_predefinedTrainingData != null)
			{
				return _predefinedTrainingData;
			}
			// Unlike BikeData, this result is not cached, so the manager is asked on every read.
			// StaticData must be set by this point.
			return Singleton<TrainingManager>.Instance.GetCurrentBenefitsForCyclist(StaticData.CyclistId);
		}
	}

	public BikeData BikeData
	{
		get
		{
			// In this case the getter never falls back to the manager. Without a loaded copy, it
			// creates a BikeData(null, true) and keeps it.
			if (TeamData != null && TeamData.IsMultiplayer && !TeamData.IsPlayerTeam)
			{
				if (_bikeDataMultiplayer == null)
				{
					_bikeDataMultiplayer = new BikeData(null, true);
				}
				return _bikeDataMultiplayer;
			}
			if (_bikeData != null)
			{
				return _bikeData;
			}
			// A null result is not cached, so the next read asks the manager again.
			_bikeData = Singleton<Selrolor.TdF.BikeManager>.Instance.GetCurrentBikeForCyclist(StaticData.CyclistId);
			return _bikeData;
		}
	}

	public string Name => StaticData.Name;

	/// <summary>
	/// With null data, the skill wrappers stay null. A later load can set StaticData but does not
	/// create them.
	/// </summary>
	public CyclistData(CyclistStaticData data, TeamData teamData)
	{
		StaticData = data;
		TeamData = teamData;
		if (StaticData != null)
		{
			PelotonSkillWithTraining = new CyclistSkillsSetData(SkillSetType.PELOTON_SKILL, this);
			SharingEffortSkillWithTraining = new CyclistSkillsSetData(SkillSetType.SHARING_EFFORT, this);
			PuttingEffortSkillWithTraining = new CyclistSkillsSetData(SkillSetType.PUTTING_EFFORT, this);
			SlipstreamingSkillWithTraining = new CyclistSkillsSetData(SkillSetType.SLIPSTREAMING, this);
			CreateTrainSkillWithTraining = new CyclistSkillsSetData(SkillSetType.CREATE_TRAIN, this);
			AttackWithTrainSkillWithTraining = new CyclistSkillsSetData(SkillSetType.ATTACK_WITH_TRAIN, this);
			SprintingWithTeammateSkillWithTraining = new CyclistSkillsSetData(SkillSetType.SPRINTING_WITH_TEAMMATE, this);
			GivingAllSkillWithTraining = new CyclistSkillsSetData(SkillSetType.GIVING_ALL, this);
			TryToEscapeSkillWithTraining = new CyclistSkillsSetData(SkillSetType.ESCAPING, this);
			FollowEscapeSkillWithTraining = new CyclistSkillsSetData(SkillSetType.FOLLOWING_ESCAPE, this);
			AwaitAndTryToFinishSkillWithTraining = new CyclistSkillsSetData(SkillSetType.AWAITING_AND_TRY_TO_FINISH, this);
		}
	}

	public void SetPredefinedTrainingData(TrainingBenefits benefits)
	{
		_predefinedTrainingData = benefits;
	}

	/// <summary>
	/// Each field is written only when it differs from the default that LoadFromJsonInternal
	/// restores for a missing key, so a save followed by a load round-trips the fields it writes.
	/// </summary>
	private Dictionary<string, object> SaveToJsonInternal(bool asObject, bool saveTrainingAndBikeForMultiplayer = false)
	{
		Dictionary<string, object> dictionary = new Dictionary<string, object>();
		if (Energy != 10000f)
		{
			// Energy is stored truncated to an int, for example 9876.6 becomes 9876.
			dictionary.Add("E", (int)Energy);
		}
		// Zero or negative totals and points are left out and load back as 0.
		if (TotalTime > 0f)
		{
			dictionary.Add("T", TotalTime);
		}
		if (SprintPoints > 0)
		{
			dictionary.Add("S", SprintPoints);
		}
		if (MountainPoints > 0)
		{
			dictionary.Add("M", MountainPoints);
		}
		if (JerseyType != JerseyType.TEAM_JERSEY)
		{
			dictionary.Add("J", (int)JerseyType);
		}
		// The flag keys carry 1, but loading checks only whether the key is present.
		if (IsTimeRankingJerseyWearer)
		{
			dictionary.Add("TTop", 1);
		}
		if (IsMountainRankingJerseyWearer)
		{
			dictionary.Add("MTop", 1);
		}
		if (IsSprintRankingJerseyWearer)
		{
			dictionary.Add("STop", 1);
		}
		if (IsAdditionalRankingJerseyWearer)
		{
			dictionary.Add("ATop", 1);
		}
		if (EtapesWon > 0)
		{
			dictionary.Add("Won", EtapesWon);
		}
		if (StagesCountThatHadMainJersey > 0)
		{
			dictionary.Add("TCount", StagesCountThatHadMainJersey);
		}
		if (StagesCountThatHadSprintJersey > 0)
		{
			dictionary.Add("SCount", StagesCountThatHadSprintJersey);
		}
		if (StagesCountThatHadMountainJersey > 0)
		{
			dictionary.Add("MCount", StagesCountThatHadMountainJersey);
		}
		if (StagesCountThatHadAdditionalJersey > 0)
		{
			dictionary.Add("ACount", StagesCountThatHadAdditionalJersey);
		}
		// "D" is always written, and StaticData must be non-null here. Loading looks the cyclist
		// up by this id.
		dictionary.Add("D", StaticData.CyclistId);
		if (IsPlayerSelectedLeader)
		{
			dictionary.Add("IsL", 1);
		}
		// Writes the training card level and one "B" plus enum-int key per bike part, for example
		// "B0", with the level as a string. Loading parses through ToString, so strings and
		// numbers both work.
		if (saveTrainingAndBikeForMultiplayer)
		{
			if (TrainingData != null)
			{
				dictionary.Add("Tr", TrainingData.CardLevel);
			}
			if (BikeData != null)
			{
				BikePartType[] bikePartTypes = (BikePartType[])Enum.GetValues(typeof(BikePartType));
				foreach (BikePartType bikePartType in bikePartTypes)
				{
					dictionary.Add("B" + (int)bikePartType, BikeData.GetCurrentLevel(bikePartType).ToString());
				}
			}
		}
		return dictionary;
	}

	public Dictionary<string, object> SaveToJsonObject(bool saveTrainingAndBikeForMultiplayer = false)
	{
		return SaveToJsonInternal(true, saveTrainingAndBikeForMultiplayer);
	}

	public string SaveToJson(bool saveTrainingAndBikeForMultiplayer = false)
	{
		Dictionary<string, object> dictionary = SaveToJsonInternal(false, saveTrainingAndBikeForMultiplayer);
		return MiniJSON.JsonEncode(new Hashtable(dictionary));
	}

	public void LoadFromJson(string json)
	{
		if (json != null)
		{
			Hashtable hashtable = (Hashtable)MiniJSON.JsonDecode(json);
			if (hashtable != null)
			{
				LoadFromJsonInternal(hashtable);
			}
		}
	}

	public void LoadFromJsonObject(object json)
	{
		if (json != null && json is Dictionary<string, object>)
		{
			Dictionary<string, object> dictionary = json as Dictionary<string, object>;
			LoadFromJsonInternal(new Hashtable(dictionary));
		}
	}

	/// <summary>
	/// Every field handled here is assigned, either from its key or from its default, so a load
	/// fully replaces previous race state. "ENRG" and "Jersey" are accepted as fallback keys for
	/// energy and jersey.
	/// </summary>
	private void LoadFromJsonInternal(Hashtable data, int forcedJerseyId = -1)
	{
		if (data != null)
		{
			if (data.ContainsKey("E"))
			{
				Energy = Helpers.StringToFloat(data["E"].ToString());
			}
			else if (data.ContainsKey("ENRG"))
			{
				Energy = Helpers.StringToFloat(data["ENRG"].ToString());
			}
			else
			{
				Energy = 10000f;
			}
			// A negative stored energy is clamped to 0.
			Energy = Mathf.Max(Energy, 0f);
			if (data.ContainsKey("T"))
			{
				TotalTime = Helpers.StringToFloat(data["T"].ToString());
			}
			else
			{
				TotalTime = 0f;
			}
			if (data.ContainsKey("S"))
			{
				SprintPoints = int.Parse(data["S"].ToString());
			}
			else
			{
				SprintPoints = 0;
			}
			if (data.ContainsKey("M"))
			{
				MountainPoints = int.Parse(data["M"].ToString());
			}
			else
			{
				MountainPoints = 0;
			}
			if (data.ContainsKey("J"))
			{
				JerseyType = (JerseyType)int.Parse(data["J"].ToString());
			}
			else if (data.ContainsKey("Jersey"))
			{
				JerseyType = (JerseyType)int.Parse(data["Jersey"].ToString());
			}
			else
			{
				JerseyType = JerseyType.TEAM_JERSEY;
			}
			// Only the presence of the key matters, not its value.
			IsTimeRankingJerseyWearer = data.ContainsKey("TTop");
			IsMountainRankingJerseyWearer = data.ContainsKey("MTop");
			IsSprintRankingJerseyWearer = data.ContainsKey("STop");
			IsAdditionalRankingJerseyWearer = data.ContainsKey("ATop");
			if (data.ContainsKey("Won"))
			{
				EtapesWon = int.Parse(data["Won"].ToString());
			}
			else
			{
				EtapesWon = 0;
			}
			if (data.ContainsKey("TCount"))
			{
				StagesCountThatHadMainJersey = int.Parse(data["TCount"].ToString());
			}
			else
			{
				StagesCountThatHadMainJersey = 0;
			}
			if (data.ContainsKey("SCount"))
			{
				StagesCountThatHadSprintJersey = int.Parse(data["SCount"].ToString());
			}
			else
			{
				StagesCountThatHadSprintJersey = 0;
			}
			if (data.ContainsKey("MCount"))
			{
				StagesCountThatHadMountainJersey = int.Parse(data["MCount"].ToString());
			}
			else
			{
				StagesCountThatHadMountainJersey = 0;
			}
			if (data.ContainsKey("ACount"))
			{
				StagesCountThatHadAdditionalJersey = int.Parse(data["ACount"].ToString());
			}
			else
			{
				StagesCountThatHadAdditionalJersey = 0;
			}
			if (data.ContainsKey("IsL"))
			{
				IsPlayerSelectedLeader = int.Parse(data["IsL"].ToString()) == 1;
			}
			else
			{
				IsPlayerSelectedLeader = false;
			}
			// StaticData is resolved from "D" before the training level, which depends on its
			// league. An unknown id leaves it null.
			int cyclistId = int.Parse(data["D"].ToString());
			StaticData = Singleton<GameDataManager>.Instance.CyclistsStaticDataList.Find((CyclistStaticData c) => c.CyclistId == cyclistId);
			// Cleared before any rebuild, so a payload without "Tr" drops a previous multiplayer
			// copy.
			_trainingDataMultiplayer = null;
			if (data.ContainsKey("Tr") && StaticData != null)
			{
				int trainingLevel = int.Parse(data["Tr"].ToString());
				// LeagueLevel is 1-based into the training tables: league 2 with level 3 uses
				// TrainingStaticDataList[1][2]. A level outside 1..table count leaves the copy
				// null.
				int index = (int)StaticData.LeagueLevel - 1;
				if (Singleton<TrainingManager>.Instance != null && Singleton<TrainingManager>.Instance.TrainingStaticDataList != null && Singleton<TrainingManager>.Instance.TrainingStaticDataList.Count > index && trainingLevel > 0 && trainingLevel <= Singleton<TrainingManager>.Instance.TrainingStaticDataList[index].Count)
				{
					_trainingDataMultiplayer = new TrainingBenefits(null, trainingLevel, Singleton<TrainingManager>.Instance.TrainingStaticDataList[index][trainingLevel - 1].Benefits.Stats);
				}
			}
			_bikeDataMultiplayer = null;
			// All or nothing: if any single "B" key is missing, no multiplayer bike is built.
			bool hasAllBikePartKeys = true;
			BikePartType[] requiredPartTypes = (BikePartType[])Enum.GetValues(typeof(BikePartType));
			foreach (BikePartType bikePartType in requiredPartTypes)
			{
				if (!data.ContainsKey("B" + (int)bikePartType))
				{
					hasAllBikePartKeys = false;
					break;
				}
			}
			if (hasAllBikePartKeys)
			{
				// Five slots default to level 1. A part whose enum value falls outside 0..4 keeps
				// no level here.
				int[] partLevels = new int[5] { 1, 1, 1, 1, 1 };
				BikePartType[] bikePartTypes = (BikePartType[])Enum.GetValues(typeof(BikePartType));
				foreach (BikePartType bikePartType in bikePartTypes)
				{
					int partIndex = (int)bikePartType;
					string key = "B" + partIndex;
					if (data.ContainsKey(key) && partIndex >= 0 && partIndex < partLevels.Length)
					{
						partLevels[partIndex] = int.Parse(data[key].ToString());
					}
				}
				_bikeDataMultiplayer = new BikeData(null, false);
				_bikeDataMultiplayer.AssignDifferentLevels(partLevels);
			}
		}
	}

	/// <summary>
	/// Clears race progress only; the leader flag, StaticData, training and bike data are kept.
	/// </summary>
	public void Reset()
	{
		Energy = 10000f;
		TotalTime = 0f;
		MountainPoints = 0;
		SprintPoints = 0;
		JerseyType = JerseyType.TEAM_JERSEY;
		IsTimeRankingJerseyWearer = false;
		IsMountainRankingJerseyWearer = false;
		IsSprintRankingJerseyWearer = false;
		IsAdditionalRankingJerseyWearer = false;
		EtapesWon = 0;
		StagesCountThatHadMainJersey = 0;
		StagesCountThatHadSprintJersey = 0;
		StagesCountThatHadMountainJersey = 0;
		StagesCountThatHadAdditionalJersey = 0;
	}

	public bool IsLeader()
	{
		if (TeamData != null)
		{
			// For a team without StaticData, the leader is the player-selected cyclist. If none is
			// selected yet, the first cyclist asked marks itself, so calling this has a side
			// effect.
			if (TeamData.StaticData == null)
			{
				bool anyLeaderSelected = false;
				for (int i = 0; i < TeamData.Cyclists.Count; i++)
				{
					if (TeamData.Cyclists[i].IsPlayerSelectedLeader)
					{
						anyLeaderSelected = true;
						break;
					}
				}
				if (!anyLeaderSelected)
				{
					IsPlayerSelectedLeader = true;
				}
				return IsPlayerSelectedLeader;
			}
			// For a team with StaticData, the leader is the first cyclist in the list.
			return TeamData.Cyclists[0] == this;
		}
		return false;
	}

	public float GetOverallValue()
	{
		// A missing bike or training data counts as level 1.
		int bikeLevel = ((BikeData != null) ? BikeData.GetOverallUpgradesLevel() : 1);
		int trainingLevel = ((TrainingData != null) ? TrainingData.CardLevel : 1);
		int count = Singleton<GameDataManager>.Instance.CyclistGearscores.Count;
		// Both levels are clamped to 1..entry count, so with 10 gear-score entries a level of 14
		// uses entry [9].
		bikeLevel = Mathf.Min(count, Mathf.Max(1, bikeLevel));
		trainingLevel = Mathf.Min(count, Mathf.Max(1, trainingLevel));
		return Singleton<GameDataManager>.Instance.CyclistGearscores[trainingLevel - 1].GetTrainingLevelValueForRarity(StaticData.LeagueLevel) + Singleton<GameDataManager>.Instance.CyclistGearscores[bikeLevel - 1].GetBikeLevelValueForRarity(StaticData.LeagueLevel) + StaticData.OverallValueRandomizer;
	}

	public int GetOverallValueAsInt()
	{
		return Mathf.RoundToInt(GetOverallValue());
	}

	public float GetOverallValueAfterBikeUpgrade(BikeUpgradeItem upgradeItem)
	{
		// The result is the current value plus 1 whatever the item.
		return GetOverallValue() + 1f;
	}

	public float GetOverallValueAfterTraining(TrainingBenefits currentBenefits, TrainingBenefits nextBenefits)
	{
		// Adds the change in the average of flat and mountain benefits. For example, current 4 and
		// 6 (average 5) and next 7 and 9 (average 8) give +3.
		return GetOverallValue() + ((nextBenefits.FlatBenefit + nextBenefits.MountainBenefit) / 2f - (currentBenefits.FlatBenefit + currentBenefits.MountainBenefit) / 2f);
	}

	public bool IsTeammate(Cyclist cyclist)
	{
		return IsTeammate(cyclist.Data);
	}

	public bool IsTeammate(CyclistData cyclistData)
	{
		if (TeamData == null)
		{
			return false;
		}
		// Any two cyclists on player teams count as teammates, even across TeamData instances.
		// Otherwise this team's list decides.
		if (TeamData.IsPlayerTeam && cyclistData.TeamData.IsPlayerTeam)
		{
			return true;
		}
		return TeamData.Cyclists.Contains(cyclistData);
	}

	/// <summary>
	/// Always false.
	/// </summary>
	public bool IsBusyWithTour()
	{
		return false;
	}
}
