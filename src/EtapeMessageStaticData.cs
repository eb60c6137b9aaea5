/// <summary>
/// A named message with a localization tag, placed at a tile position.
/// </summary>
public class EtapeMessageStaticData
{
	public string Name;
	public string LocalizationTag;
	public int TilePosition;
}
