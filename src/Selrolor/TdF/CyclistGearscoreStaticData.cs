/*
 * One gearscore row for a level, with a training value and a bike value for each league from
 * bronze to master. Two lookups pick the field that matches a given league. Both return 1 for any
 * league value outside the six listed, so an unknown league never yields 0 from here.
 */
namespace Selrolor.TdF
{
	public class CyclistGearscoreStaticData
	{
		public int Level;
		public int Training_Bronze;
		public int Training_Silver;
		public int Training_Gold;
		public int Training_Platinum;
		public int Training_Diamond;
		public int Training_Master;
		public int Bike_Bronze;
		public int Bike_Silver;
		public int Bike_Gold;
		public int Bike_Platinum;
		public int Bike_Diamond;
		public int Bike_Master;

		/// <summary>
		/// Maps each of the six listed leagues to its Training_ field. Any other LeagueCategory
		/// value returns 1.
		/// </summary>
		public int GetTrainingLevelValueForRarity(LeagueCategory league)
		{
			int result;
			switch (league)
			{
				case LeagueCategory.BRONZE:
					result = this.Training_Bronze;
					break;
				case LeagueCategory.SILVER:
					result = this.Training_Silver;
					break;
				case LeagueCategory.GOLD:
					result = this.Training_Gold;
					break;
				case LeagueCategory.PLATINUM:
					result = this.Training_Platinum;
					break;
				case LeagueCategory.DIAMOND:
					result = this.Training_Diamond;
					break;
				case LeagueCategory.MASTER:
					result = this.Training_Master;
					break;
				default:
					result = 1;
					break;
			}
			return result;
		}

		/// <summary>
		/// Same mapping as the training lookup, but reads the Bike_ fields, with the same fallback
		/// of 1.
		/// </summary>
		public int GetBikeLevelValueForRarity(LeagueCategory league)
		{
			int result;
			switch (league)
			{
				case LeagueCategory.BRONZE:
					result = this.Bike_Bronze;
					break;
				case LeagueCategory.SILVER:
					result = this.Bike_Silver;
					break;
				case LeagueCategory.GOLD:
					result = this.Bike_Gold;
					break;
				case LeagueCategory.PLATINUM:
					result = this.Bike_Platinum;
					break;
				case LeagueCategory.DIAMOND:
					result = this.Bike_Diamond;
					break;
				case LeagueCategory.MASTER:
					result = this.Bike_Master;
					break;
				default:
					result = 1;
					break;
			}
			return result;
		}
	}
}
