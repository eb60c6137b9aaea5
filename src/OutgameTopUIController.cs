/// <summary>
/// The top bar shown over the menu screens (currencies, stamina, level and the menu buttons): the
/// HUD in its outgame form.
/// </summary>
public class OutgameTopUIController : MainHUD
{
}
