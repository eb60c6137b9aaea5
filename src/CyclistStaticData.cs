/*
 * Describes one cyclist: identity, cost, type, league, team reference and eleven skill sets. Two
 * derived stats average those skill sets. Clone builds a new instance that shares the skill
 * objects and the team reference with the original.
 */
using System;
using Selrolor.Playlive.Entities;

public class CyclistStaticData
{
	public int CyclistId;
	public string Name;
	public int Age;
	/// <summary>
	/// Weight starts at 1, not 0, when the data does not set it.
	/// </summary>
	public float Weight = 1f;
	public float Height;
	public string Nationality;
	public string Portrait;
	public int OverallValueRandomizer;
	public int Cost;
	public bool AvailableInShop;
	public CyclistType Type;
	public LeagueCategory LeagueLevel;
	public TeamStaticData TeamStaticDataReference;
	public CyclistSkillsSetStaticData PelotonSkill;
	public CyclistSkillsSetStaticData SharingEffortSkill;
	public CyclistSkillsSetStaticData PuttingEffortSkill;
	public CyclistSkillsSetStaticData SlipstreamingSkill;
	public CyclistSkillsSetStaticData CreateTrainSkill;
	public CyclistSkillsSetStaticData AttackWithTrainSkill;
	public CyclistSkillsSetStaticData SprintingWithTeammateSkill;
	public CyclistSkillsSetStaticData GivingAllSkill;
	public CyclistSkillsSetStaticData TryToEscapeSkill;
	public CyclistSkillsSetStaticData FollowEscapeSkill;
	public CyclistSkillsSetStaticData AwaitAndTryToFinishSkill;

	/// <summary>
	/// Recomputed on every read as the plain mean of the flat effects of all eleven skill sets.
	/// Eleven skills at 0.5 each give 0.5. If any one skill set is null, reading this throws
	/// NullReferenceException.
	/// </summary>
	public float StatFlatEase
	{
		get
		{
			float flatEffectSum = this.PelotonSkill.FlatMainEffect + this.SharingEffortSkill.FlatMainEffect + this.PuttingEffortSkill.FlatMainEffect + this.SlipstreamingSkill.FlatMainEffect + this.CreateTrainSkill.FlatMainEffect + this.AttackWithTrainSkill.FlatMainEffect + this.SprintingWithTeammateSkill.FlatMainEffect + this.GivingAllSkill.FlatMainEffect + this.TryToEscapeSkill.FlatMainEffect + this.FollowEscapeSkill.FlatMainEffect + this.AwaitAndTryToFinishSkill.FlatMainEffect;
			return flatEffectSum / 11f;
		}
	}

	/// <summary>
	/// Same averaging as StatFlatEase, over the mountain effects of the same eleven skill sets,
	/// with the same null rule.
	/// </summary>
	public float StatMountainEase
	{
		get
		{
			float mountainEffectSum = this.PelotonSkill.MountainMainEffect + this.SharingEffortSkill.MountainMainEffect + this.PuttingEffortSkill.MountainMainEffect + this.SlipstreamingSkill.MountainMainEffect + this.CreateTrainSkill.MountainMainEffect + this.AttackWithTrainSkill.MountainMainEffect + this.SprintingWithTeammateSkill.MountainMainEffect + this.GivingAllSkill.MountainMainEffect + this.TryToEscapeSkill.MountainMainEffect + this.FollowEscapeSkill.MountainMainEffect + this.AwaitAndTryToFinishSkill.MountainMainEffect;
			return mountainEffectSum / 11f;
		}
	}

	/// <summary>
	/// The skill sets and TeamStaticDataReference are copied as references, so changing a skill's
	/// effect on the clone also changes it on the original. AvailableInShop is forced to false.
	/// OverallValueRandomizer is not copied and starts at 0 in the clone.
	/// </summary>
	public CyclistStaticData Clone()
	{
		return new CyclistStaticData
		{
			CyclistId = this.CyclistId,
			Name = this.Name,
			Age = this.Age,
			Weight = this.Weight,
			Height = this.Height,
			Nationality = this.Nationality,
			Portrait = this.Portrait,
			AvailableInShop = false,
			Cost = this.Cost,
			Type = this.Type,
			LeagueLevel = this.LeagueLevel,
			TeamStaticDataReference = this.TeamStaticDataReference,
			PelotonSkill = this.PelotonSkill,
			SharingEffortSkill = this.SharingEffortSkill,
			PuttingEffortSkill = this.PuttingEffortSkill,
			SlipstreamingSkill = this.SlipstreamingSkill,
			CreateTrainSkill = this.CreateTrainSkill,
			AttackWithTrainSkill = this.AttackWithTrainSkill,
			SprintingWithTeammateSkill = this.SprintingWithTeammateSkill,
			GivingAllSkill = this.GivingAllSkill,
			TryToEscapeSkill = this.TryToEscapeSkill,
			FollowEscapeSkill = this.FollowEscapeSkill,
			AwaitAndTryToFinishSkill = this.AwaitAndTryToFinishSkill
		};
	}
}
