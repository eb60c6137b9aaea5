/// <summary>
/// How deep in the menus a screen is, counted in back steps from the main menu
/// (ScreenManager.GoToUILevel); the after-game menu is one level past the results.
/// </summary>
public enum UILevel
{
	AFTERGAME_MENU = 4
}
