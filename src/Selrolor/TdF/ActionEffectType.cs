namespace Selrolor.TdF
{
	/// <summary>
	/// Index of an effect in an action's leveling data (GetCurrentEffect / GetTotalEffectValue) for
	/// the escape from the peloton: index 0 lets the escapee ride through others, 1 is its speed,
	/// 2 the gap it opens on the group and 3 its energy.
	/// </summary>
	public enum ActionEffectType
	{
		ATTRIBUTE_OFFENSIVE_ESCAPE_SPEED_FROM_GROUP = 1,
		ATTRIBUTE_OFFENSIVE_ESCAPE_DISTANCE_FROM_GROUP = 2
	}
}
