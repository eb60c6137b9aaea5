using System.Globalization;

/// <summary>
/// One key/value balance setting; the value is kept as text and read as the type asked for.
/// </summary>
public class SimpleDataStaticData
{
	public string Key;
	public string Value;

	public string ValueString { get { return Value; } }

	public float ValueFloat { get { return float.Parse(Value, CultureInfo.InvariantCulture); } }

	public int ValueInt { get { return (int)float.Parse(Value, CultureInfo.InvariantCulture); } }
}
