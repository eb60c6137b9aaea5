/// <summary>
/// Holds one skill's flat and mountain main effect values, both set by the constructor.
/// </summary>
public class CyclistSkillsSetStaticData
{
	public float FlatMainEffect;
	public float MountainMainEffect;

	public CyclistSkillsSetStaticData(float flat, float mountain)
	{
		this.FlatMainEffect = flat;
		this.MountainMainEffect = mountain;
	}
}
