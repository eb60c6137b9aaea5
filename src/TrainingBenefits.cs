/*
 * Wraps a cyclist's training stats dictionary and reads benefit values from it; a null dictionary
 * is replaced by an empty one, so every getter then returns 0.
 */
using System.Collections.Generic;

public class TrainingBenefits
{
    public TrainingBenefits(string cyclistId, int level, Dictionary<string, object> stats)
    {
        CyclistId = cyclistId;
        CardLevel = level;
        Stats = stats;
        if (Stats == null)
        {
            Stats = new Dictionary<string, object>();
        }
    }

    public string CyclistId { get; private set; }
    public int CardLevel { get; private set; }
    public Dictionary<string, object> Stats { get; private set; }

    const string TRAIN_EFFECT_1 = "train_effect1";
    const string TRAIN_EFFECT_2 = "train_effect2";

    /// <summary>
    /// Integer division: card level 37 gives 3 stars.
    /// </summary>
    public int Stars { get { return CardLevel / 10; } }
    /// <summary>
    /// Convert.ToSingle accepts boxed numbers or numeric strings; a missing key gives 0.
    /// </summary>
    public float FlatBenefit { get { return Stats.ContainsKey(TRAIN_EFFECT_1) ? System.Convert.ToSingle(Stats[TRAIN_EFFECT_1]) : 0f ; } }
    public float MountainBenefit { get { return Stats.ContainsKey(TRAIN_EFFECT_2) ? System.Convert.ToSingle(Stats[TRAIN_EFFECT_2]) : 0f; } }
    /// <summary>
    /// Determination, cooperation and finishing are each the mean of both effects, so 4 and 6 give
    /// 5; each is 0 unless both keys exist.
    /// </summary>
    public float DeterminationBenefit { get { return Stats.ContainsKey(TRAIN_EFFECT_1) && Stats.ContainsKey(TRAIN_EFFECT_2) ? (System.Convert.ToSingle(Stats[TRAIN_EFFECT_1]) + System.Convert.ToSingle(Stats[TRAIN_EFFECT_2])) / 2f : 0f ; } }
    public float CooperationBenefit { get { return Stats.ContainsKey(TRAIN_EFFECT_1) && Stats.ContainsKey(TRAIN_EFFECT_2) ? (System.Convert.ToSingle(Stats[TRAIN_EFFECT_1]) + System.Convert.ToSingle(Stats[TRAIN_EFFECT_2])) / 2f : 0f; } }
    public float FinishingBenefit { get { return Stats.ContainsKey(TRAIN_EFFECT_1) && Stats.ContainsKey(TRAIN_EFFECT_2) ? (System.Convert.ToSingle(Stats[TRAIN_EFFECT_1]) + System.Convert.ToSingle(Stats[TRAIN_EFFECT_2])) / 2f : 0f; } }
}
