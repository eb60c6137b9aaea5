/*
 * Looks up bike part items by type and level from the ItemDatabase singleton, and adds up per-part
 * effect influences into bike-wide totals. GetBikeParts maps a BikePartType to one of five item
 * lists. GetMaximumLevel, GetPart and GetNextPart index into that list; GetPart treats levels as
 * one-based and GetNextPart as zero-based. The effect properties add up one influence value from
 * the five matching UpgradesDone lists and keep the sum once it is above zero. The ItemDatabase
 * lists must be filled before any of these members are read.
 */
using System.Collections.Generic;

using Selrolor.TdF;
using TdF.ResourcesManagement;

public class BikeStaticData
{
	public BikeStaticData()
	{
	}

	/// <summary>
	/// These basic-bike caches are static, so one computed value is shared by every instance for
	/// the life of the process. The value -1 marks "not yet computed", because the getters only
	/// trust values above zero.
	/// </summary>
	private static int _basicBikeFlatEffect = -1;
	private static int _basicBikeMountainEffect = -1;
	private static int _basicBikeFinishingEffect = -1;
	private static int _basicBikeAerodynamicsEffect = -1;

	/// <summary>
	/// Returns the item at zero-based index currentLevel, which is the part one level above a
	/// one-based currentLevel. Example with five frames: currentLevel 2 returns index 2, the third
	/// frame. currentLevel 5 is not below the count, so index 4, the last frame, is returned
	/// instead.
	/// </summary>
	public BikePartItem GetNextPart(BikePartType part, int currentLevel)
	{
		// The +1 and -1 cancel, so nextLevel equals currentLevel.
		int nextLevel = currentLevel + 1 - 1; // -1 because counting bits from 1
		if (nextLevel < GetMaximumLevel(part))
		{
			return GetBikeParts(part)[nextLevel];
		}
		else
		{
			return GetBikeParts(part)[nextLevel - 1];
		}
	}

	/// <summary>
	/// Converts a one-based level to the index GetNextPart expects. Level 1 becomes currentLevel 0
	/// and yields index 0, the first item; a level equal to the count yields the last item.
	/// </summary>
	public BikePartItem GetPart(BikePartType part, int level)
	{
		return GetNextPart(part, level - 1); //-1 because counting bits from 0
	}

	/// <summary>
	/// The list length is also the highest one-based level GetPart accepts.
	/// </summary>
	public int GetMaximumLevel(BikePartType part)
	{
		return GetBikeParts(part).Count;
	}

	/// <summary>
	/// Any type other than the five listed falls through to null, so callers that index the result
	/// or read Count need one of these five types.
	/// </summary>
	private List<BikePartItem> GetBikeParts(BikePartType type)
	{
		switch (type)
		{
            case BikePartType.FRAME:
                return ItemDatabase.Instance.I_Frames;
            case BikePartType.HANDLEBAR:
			return ItemDatabase.Instance.I_Handlebars;
            case BikePartType.PEDAL:
			return ItemDatabase.Instance.I_Pedals;
            case BikePartType.SHIFTER:
			return ItemDatabase.Instance.I_Shifters;
            case BikePartType.WHEEL:
			return ItemDatabase.Instance.I_Wheels;
			default:
				return null;
		}
	}

	#region effects

	/// <summary>
	/// Per-instance cache, unlike the static basic-bike fields. The getter sums again whenever the
	/// stored value is not above zero, so a total of zero or less is recomputed on every read.
	/// </summary>
	private int _maximumFlatEffect = -1;
	public int MaximumFlatEffect
	{
		get
		{
			if (_maximumFlatEffect > 0)
				return _maximumFlatEffect;
			_maximumFlatEffect = 0;
			// Each loop runs over the count of the part list but reads the matching UpgradesDone
			// list at the same index, so each UpgradesDone list needs at least that many entries.
			// Example: three frames with flat influences 1, 2 and 4 add 7 before the handlebar
			// loop starts.
			for (int i = 0; i < ItemDatabase.Instance.I_Frames.Count; i++)
				_maximumFlatEffect += ItemDatabase.Instance.I_Frames_UpgradesDone[i].FlatEffectInfluence;
			for (int i = 0; i < ItemDatabase.Instance.I_Handlebars.Count; i++)
				_maximumFlatEffect += ItemDatabase.Instance.I_Handlebars_UpgradesDone[i].FlatEffectInfluence;
			for (int i = 0; i < ItemDatabase.Instance.I_Pedals.Count; i++)
				_maximumFlatEffect += ItemDatabase.Instance.I_Pedals_UpgradesDone[i].FlatEffectInfluence;
			for (int i = 0; i < ItemDatabase.Instance.I_Shifters.Count; i++)
				_maximumFlatEffect += ItemDatabase.Instance.I_Shifters_UpgradesDone[i].FlatEffectInfluence;
			for (int i = 0; i < ItemDatabase.Instance.I_Wheels.Count; i++)
				_maximumFlatEffect += ItemDatabase.Instance.I_Wheels_UpgradesDone[i].FlatEffectInfluence;
			return _maximumFlatEffect;
		}
	}

	/// <summary>
	/// Same summation as MaximumFlatEffect, reading MountainEffectInfluence instead.
	/// </summary>
	private int _maximumMountainEffect = -1;
	public int MaximumMountainEffect
	{
		get
		{
			if (_maximumMountainEffect > 0)
				return _maximumMountainEffect;
			_maximumMountainEffect = 0;
			for (int i = 0; i < ItemDatabase.Instance.I_Frames.Count; i++)
				_maximumMountainEffect += ItemDatabase.Instance.I_Frames_UpgradesDone[i].MountainEffectInfluence;
			for (int i = 0; i < ItemDatabase.Instance.I_Handlebars.Count; i++)
				_maximumMountainEffect += ItemDatabase.Instance.I_Handlebars_UpgradesDone[i].MountainEffectInfluence;
			for (int i = 0; i < ItemDatabase.Instance.I_Pedals.Count; i++)
				_maximumMountainEffect += ItemDatabase.Instance.I_Pedals_UpgradesDone[i].MountainEffectInfluence;
			for (int i = 0; i < ItemDatabase.Instance.I_Shifters.Count; i++)
				_maximumMountainEffect += ItemDatabase.Instance.I_Shifters_UpgradesDone[i].MountainEffectInfluence;
			for (int i = 0; i < ItemDatabase.Instance.I_Wheels.Count; i++)
				_maximumMountainEffect += ItemDatabase.Instance.I_Wheels_UpgradesDone[i].MountainEffectInfluence;
			return _maximumMountainEffect;
		}
	}

	/// <summary>
	/// Same summation as MaximumFlatEffect, reading FinishingEffectInfluence instead.
	/// </summary>
	private int _maximumFinishingEffect = -1;
	public int MaximumFinishingEffect
	{
		get
		{
			if (_maximumFinishingEffect > 0)
				return _maximumFinishingEffect;
			_maximumFinishingEffect = 0;
			for (int i = 0; i < ItemDatabase.Instance.I_Frames.Count; i++)
				_maximumFinishingEffect += ItemDatabase.Instance.I_Frames_UpgradesDone[i].FinishingEffectInfluence;
			for (int i = 0; i < ItemDatabase.Instance.I_Handlebars.Count; i++)
				_maximumFinishingEffect += ItemDatabase.Instance.I_Handlebars_UpgradesDone[i].FinishingEffectInfluence;
			for (int i = 0; i < ItemDatabase.Instance.I_Pedals.Count; i++)
				_maximumFinishingEffect += ItemDatabase.Instance.I_Pedals_UpgradesDone[i].FinishingEffectInfluence;
			for (int i = 0; i < ItemDatabase.Instance.I_Shifters.Count; i++)
				_maximumFinishingEffect += ItemDatabase.Instance.I_Shifters_UpgradesDone[i].FinishingEffectInfluence;
			for (int i = 0; i < ItemDatabase.Instance.I_Wheels.Count; i++)
				_maximumFinishingEffect += ItemDatabase.Instance.I_Wheels_UpgradesDone[i].FinishingEffectInfluence;
			return _maximumFinishingEffect;
		}
	}

	/// <summary>
	/// Same summation as MaximumFlatEffect, reading AerodynamicsEffectInfluence instead.
	/// </summary>
	private int _maximumAerodynamicsEffect = -1;
	public int MaximumAerodynamicsEffect
	{
		get
		{
			if (_maximumAerodynamicsEffect > 0)
				return _maximumAerodynamicsEffect;
			_maximumAerodynamicsEffect = 0;
			for (int i = 0; i < ItemDatabase.Instance.I_Frames.Count; i++)
				_maximumAerodynamicsEffect += ItemDatabase.Instance.I_Frames_UpgradesDone[i].AerodynamicsEffectInfluence;
			for (int i = 0; i < ItemDatabase.Instance.I_Handlebars.Count; i++)
				_maximumAerodynamicsEffect += ItemDatabase.Instance.I_Handlebars_UpgradesDone[i].AerodynamicsEffectInfluence;
			for (int i = 0; i < ItemDatabase.Instance.I_Pedals.Count; i++)
				_maximumAerodynamicsEffect += ItemDatabase.Instance.I_Pedals_UpgradesDone[i].AerodynamicsEffectInfluence;
			for (int i = 0; i < ItemDatabase.Instance.I_Shifters.Count; i++)
				_maximumAerodynamicsEffect += ItemDatabase.Instance.I_Shifters_UpgradesDone[i].AerodynamicsEffectInfluence;
			for (int i = 0; i < ItemDatabase.Instance.I_Wheels.Count; i++)
				_maximumAerodynamicsEffect += ItemDatabase.Instance.I_Wheels_UpgradesDone[i].AerodynamicsEffectInfluence;
			return _maximumAerodynamicsEffect;
		}
	}

	/// <summary>
	/// Sums only index 0 of each of the five UpgradesDone lists and stores the result in the static
	/// cache. Once the sum is positive, it is computed once for all instances. Example: first-entry
	/// flat influences 1, 1, 2, 0 and 1 give 5.
	/// </summary>
	public int BasicBikeFlatEffect
	{
		get
		{
			if (_basicBikeFlatEffect > 0)
				return _basicBikeFlatEffect;
			_basicBikeFlatEffect = ItemDatabase.Instance.I_Frames_UpgradesDone[0].FlatEffectInfluence +
				ItemDatabase.Instance.I_Handlebars_UpgradesDone[0].FlatEffectInfluence +
				ItemDatabase.Instance.I_Pedals_UpgradesDone[0].FlatEffectInfluence +
				ItemDatabase.Instance.I_Shifters_UpgradesDone[0].FlatEffectInfluence +
				ItemDatabase.Instance.I_Wheels_UpgradesDone[0].FlatEffectInfluence;
			return _basicBikeFlatEffect;
		}
	}

	/// <summary>
	/// Same as BasicBikeFlatEffect, using MountainEffectInfluence.
	/// </summary>
	public int BasicBikeMountainEffect
	{
		get
		{
			if (_basicBikeMountainEffect > 0)
				return _basicBikeMountainEffect;
			_basicBikeMountainEffect = ItemDatabase.Instance.I_Frames_UpgradesDone[0].MountainEffectInfluence +
				ItemDatabase.Instance.I_Handlebars_UpgradesDone[0].MountainEffectInfluence +
				ItemDatabase.Instance.I_Pedals_UpgradesDone[0].MountainEffectInfluence +
				ItemDatabase.Instance.I_Shifters_UpgradesDone[0].MountainEffectInfluence +
				ItemDatabase.Instance.I_Wheels_UpgradesDone[0].MountainEffectInfluence;
			return _basicBikeMountainEffect;
		}
	}

	/// <summary>
	/// Same as BasicBikeFlatEffect, using FinishingEffectInfluence.
	/// </summary>
	public int BasicBikeFinishingEffect
	{
		get
		{
			if (_basicBikeFinishingEffect > 0)
				return _basicBikeFinishingEffect;
			_basicBikeFinishingEffect = ItemDatabase.Instance.I_Frames_UpgradesDone[0].FinishingEffectInfluence +
				ItemDatabase.Instance.I_Handlebars_UpgradesDone[0].FinishingEffectInfluence +
				ItemDatabase.Instance.I_Pedals_UpgradesDone[0].FinishingEffectInfluence +
				ItemDatabase.Instance.I_Shifters_UpgradesDone[0].FinishingEffectInfluence +
				ItemDatabase.Instance.I_Wheels_UpgradesDone[0].FinishingEffectInfluence;
			return _basicBikeFinishingEffect;
		}
	}

	/// <summary>
	/// Same as BasicBikeFlatEffect, using AerodynamicsEffectInfluence.
	/// </summary>
	public int BasicBikeAerodynamicsEffect
	{
		get
		{
			if (_basicBikeAerodynamicsEffect > 0)
				return _basicBikeAerodynamicsEffect;
			_basicBikeAerodynamicsEffect = ItemDatabase.Instance.I_Frames_UpgradesDone[0].AerodynamicsEffectInfluence +
				ItemDatabase.Instance.I_Handlebars_UpgradesDone[0].AerodynamicsEffectInfluence +
				ItemDatabase.Instance.I_Pedals_UpgradesDone[0].AerodynamicsEffectInfluence +
				ItemDatabase.Instance.I_Shifters_UpgradesDone[0].AerodynamicsEffectInfluence +
				ItemDatabase.Instance.I_Wheels_UpgradesDone[0].AerodynamicsEffectInfluence;
			return _basicBikeAerodynamicsEffect;
		}
	}

	#endregion
}
