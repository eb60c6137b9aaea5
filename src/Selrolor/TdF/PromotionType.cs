namespace Selrolor.TdF
{
	/// <summary>
	/// Promotion kinds the code singles out, as the Type numbers of the promotions tables
	/// (PromotionStaticData.Type). Club IAP promotions have Type -10.
	/// </summary>
	public static class PromotionType
	{
		public const int IAP_CLAN = -10;
		public const int CLAN_IAP = IAP_CLAN;
		public const int MAIN_MORALITY_DAY = -20;
	}

	/// <summary>
	/// The generic promotion that only captures transactions and is never shown on the main hub.
	/// </summary>
	public enum PromotionTypes
	{
		GenericHookForCapturingTransactions = -30
	}
}
