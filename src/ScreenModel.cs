/// <summary>
/// Parameters handed to a screen on a change; origin names where the change came from.
/// </summary>
public class ScreenModel
{
	public string origin;
}
