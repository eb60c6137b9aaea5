/*
 * Booster kinds numbered one to nine, with NONE as the default zero value.
 */
namespace Selrolor.TdF {
	public enum BoosterType {
		NONE,
		BOOSTER_TYPE_1_CANNONBALL,
		BOOSTER_TYPE_2_TEAM_MORALE,
		BOOSTER_TYPE_3_TEAM_TRIAL,
		BOOSTER_TYPE_4_DANCER,
		BOOSTER_TYPE_5_SHARK,
		BOOSTER_TYPE_6_ALBERTO_SPIN,
		BOOSTER_TYPE_7_FLAT_TIRE,
		BOOSTER_TYPE_8_POLICEMAN,
		BOOSTER_TYPE_9_ALLIES
	}
}
