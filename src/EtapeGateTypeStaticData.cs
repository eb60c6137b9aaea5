/// <summary>
/// For one competition type, holds the point arrays for each sprint finish kind, intermediate
/// sprints, each mountain category and arrival time bonus, plus a flag for doubling mountain points
/// on a finish line.
/// </summary>
public class EtapeGateTypeStaticData
{
	public CompetitionType CompetitionTypeId;
	public bool ShouldPointsBeDoubledForMountainGatesOnFinishLine;
	public int[] SprintFinishFlat;
	public int[] SprintFinishMediumMountains;
	public int[] SprintFinishHardMountains;
	public int[] SprintFinishTimeTrial;
	public int[] SprintIntermediate;
	public int[] MountainHC;
	public int[] MountainCAT1;
	public int[] MountainCAT2;
	public int[] MountainCAT3;
	public int[] MountainCAT4;
	public int[] BonusTimeOnArrival;
}
