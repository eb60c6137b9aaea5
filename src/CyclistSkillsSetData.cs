/// <summary>
/// Wraps one skill set of a cyclist. It stores only the skill type and a back-reference to the
/// owning CyclistData, and on each read it picks the matching static skill from that cyclist's
/// StaticData. The effect properties add the cyclist's current training flat or mountain benefit to
/// that static value. Nothing is cached, so changes to the cyclist's static or training data show
/// up on the next read.
/// </summary>
public class CyclistSkillsSetData
{
	private SkillSetType skillSetType;

	private CyclistData cyclistDataReference;

	public CyclistSkillsSetStaticData StaticData
	{
		get
		{
			switch (skillSetType)
			{
			case SkillSetType.PELOTON_SKILL:
				return cyclistDataReference.StaticData.PelotonSkill;
			case SkillSetType.SHARING_EFFORT:
				return cyclistDataReference.StaticData.SharingEffortSkill;
			case SkillSetType.PUTTING_EFFORT:
				return cyclistDataReference.StaticData.PuttingEffortSkill;
			case SkillSetType.SLIPSTREAMING:
				return cyclistDataReference.StaticData.SlipstreamingSkill;
			case SkillSetType.CREATE_TRAIN:
				return cyclistDataReference.StaticData.CreateTrainSkill;
			case SkillSetType.ATTACK_WITH_TRAIN:
				return cyclistDataReference.StaticData.AttackWithTrainSkill;
			case SkillSetType.SPRINTING_WITH_TEAMMATE:
				return cyclistDataReference.StaticData.SprintingWithTeammateSkill;
			case SkillSetType.GIVING_ALL:
				return cyclistDataReference.StaticData.GivingAllSkill;
			case SkillSetType.ESCAPING:
				return cyclistDataReference.StaticData.TryToEscapeSkill;
			case SkillSetType.FOLLOWING_ESCAPE:
				return cyclistDataReference.StaticData.FollowEscapeSkill;
			case SkillSetType.AWAITING_AND_TRY_TO_FINISH:
				return cyclistDataReference.StaticData.AwaitAndTryToFinishSkill;
			default:
				// A type not listed here yields null.
				return null;
			}
		}
	}

	public float FlatMainEffectWithTraining
	{
		get
		{
			float flatEffect = StaticData.FlatMainEffect;
			if (cyclistDataReference.TrainingData != null)
			{
				// For example, a static flat effect of 12 with a FlatBenefit of 3 gives 15;
				// without training data, the result stays 12.
				flatEffect += cyclistDataReference.TrainingData.FlatBenefit;
			}
			return flatEffect;
		}
	}

	public float MountainMainEffectWithTraining
	{
		get
		{
			float mountainEffect = StaticData.MountainMainEffect;
			if (cyclistDataReference.TrainingData != null)
			{
				mountainEffect += cyclistDataReference.TrainingData.MountainBenefit;
			}
			return mountainEffect;
		}
	}

	public CyclistSkillsSetData(SkillSetType _skillType, CyclistData _cyclistDataReference)
	{
		skillSetType = _skillType;
		cyclistDataReference = _cyclistDataReference;
	}
}
