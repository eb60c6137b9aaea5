/*
 * Classifies a wheel reward by its name when it is constructed, setting exactly one kind flag and
 * a localized display name. "C_HARD", "C_SOFT" and "BIKE_PARTS" use fixed localization keys.
 * Otherwise "ID_SPIN_TOKEN" and "ID_STAMINA" are recognised, any other name counts as a pack, and
 * the name itself is used as the localization key.
 */
using Selrolor.WheelOfFortune;
using TdF.Localization;

namespace Selrolor.TdF
{
	public class WoFRewardTdF : WoFReward
	{
		public string LocalizedName { get; private set; }
		public bool IsBikeParts { get; private set;}
		public bool IsHardCurrency { get; private set;}
		public bool IsSoftCurrency { get; private set;}
		public bool IsPack { get; private set;}
		public bool IsSpinToken { get; private set;}
		public bool IsStamina { get; private set;}
		public WoFRewardTdF(int _order, string _name, int _quantity, float _probability): 
			base(_order, _name, _quantity, _probability) {
			switch(Name){
				case "C_HARD":
					IsHardCurrency = true;
					LocalizedName = LocalizationManager.Instance.GetLocalizedString("ID_SHOP_HARD_CURRENCY");
					break;
				case "C_SOFT":
					IsSoftCurrency = true;
					LocalizedName = LocalizationManager.Instance.GetLocalizedString("ID_SHOP_SOFT_CURRENCY");
					break;
				case "BIKE_PARTS":
					IsBikeParts = true;
					LocalizedName = LocalizationManager.Instance.GetLocalizedString("ID_BUY_SHOP_REWARD_BIKEPARTS");
					break;
				default:
					IsSpinToken = Name.Equals("ID_SPIN_TOKEN");
					IsStamina = Name.Equals("ID_STAMINA");
					// Any unrecognised name, such as a pack identifier, falls through to IsPack.
					IsPack = !IsSpinToken && !IsStamina;
					LocalizedName = LocalizationManager.Instance.GetLocalizedString(Name);
					break;
			}
		}
	}
}
