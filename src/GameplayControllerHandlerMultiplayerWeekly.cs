/// <summary>
/// The weekly multiplayer event race: a normal race whose stage and teams come from the event's
/// data (see GameplayController.GetCorrectEtapeData and the non-career teams of the normal race).
/// </summary>
public class GameplayControllerHandlerMultiplayerWeekly : GameplayControllerHandlerNormal
{
    public GameplayControllerHandlerMultiplayerWeekly(GameplayController _adapter) : base(_adapter)
    {
    }
}
