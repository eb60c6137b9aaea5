/*
 * Identifies each external service that is listed for consent handling.
 */
namespace Selrolor.TdF
{
	public enum GDPRDependantServices {
		OGURY,
		FACEBOOK,
		GAME_ANALYTICS,
		UNITY_ANALYTICS,
		APPLOVIN,
	}
}
