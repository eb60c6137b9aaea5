/// <summary>
/// Class CyclistNPC.
/// </summary>
public class CyclistNPC : Cyclist 
{
}

/// <summary>
/// Class CyclistPlayer.
/// </summary>
public class CyclistPlayer : Cyclist 
{
	/// <summary>
	/// a cyclist.
	/// </summary>
	protected override void Awake() 
    {
        // This must be set before base.Awake, because the strategy handler chosen there checks
        // IsPlayerCyclist.
        IsPlayerCyclist = true;
        base.Awake();
    }

    /// <summary>
    /// Method called when the script instance is being loaded.
    /// </summary>
    protected override void Start() 
    {
        base.Start();

        // The comparison is on the data object, so a player cyclist spawned after the camera
        // replaces a followed cyclist that carries the same data.
        if (GameplayController.Instance.GameCamera.CameraFollowedCyclist.Data == Data)
        {
            GameplayController.Instance.GameCamera.SetCameraFollowedCyclist(this, true); //update the camera reference to the current cyclist (in case the camera was instantiated after the cyclist)
        }
    }

    /// <summary>
    /// Called when the cyclist passes a gate.
    /// </summary>
    /// <param name="gateData">The data of the gate.</param>
    /// <param name="rank">The rank of the cyclist.</param>
    /// <param name="aquiredMountainPoints">The number of acquired mountain points.</param>
    /// <param name="aquiredSprintPoints">The number of acquired sprint points.</param>
    public override void OnGatePassed(EtapeGateData gateData, int rank, int aquiredMountainPoints, int aquiredSprintPoints)
    {
        base.OnGatePassed(gateData, rank, aquiredMountainPoints, aquiredSprintPoints);
        if (!GameplayController.Instance.IsPlayingShortGameplayMode && !TutorialController.INGAME_TUTORIAL_I)
        {
            // The shown points come from the gate type, which uses mountain points for mountain
            // gates and sprint points for every other gate.
            cyclistAnimationHandler.ShowPointsAquiredAnimation(gateData.StaticData.Type, gateData.StaticData.IsMountainGate() ? aquiredMountainPoints : aquiredSprintPoints);
        }
    }
}
