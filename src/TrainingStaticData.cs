using Selrolor.Playlive.Entities;

/// <summary>
/// One training level of one league, read from the server's training config item
/// (C_TrainConfig_level_league): its benefits, price and duration.
/// </summary>
public class TrainingStaticData
{
	public TrainingBenefits Benefits;
	public Item Item;
	public int TrainingLevel;
	public uint DurationInSeconds;
	public uint SoftCurrencyPrice;
	public Price TrainingPrice;
	public uint SpeedUpFullHardCurrencyPrice;
	public Price SpeedupPrice;

	public TrainingStaticData(TrainingBenefits benefits, Item item)
	{
		Benefits = benefits;
		Item = item;
	}
}
