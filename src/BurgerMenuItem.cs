/// <summary>
/// Entries of the top bar's burger menu, by the index MainHUD.BurgerMenuItemTapped takes.
/// </summary>
public enum BurgerMenuItem
{
	Clan = 8
}
