/// <summary>
/// Tells the player that the career season is over.
/// </summary>
public class SeasonOverModal : AbstractModalController
{
	public void Setup()
	{
		Open();
	}
}
