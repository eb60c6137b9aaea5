using System;
using System.Collections;
using System.Collections.Generic;
using Selrolor.TdF;
using TdF.Player;
using UnityEngine;

/// <summary>
/// What every kind of race shares, behind GameplayController: the race clock, pause and
/// fast-forward, the road grids the riders' physics fill every frame, the riders by id, the
/// visible riders, autoplay and the boosters. The handler for a kind of race builds the stage and
/// drives it.
/// </summary>
public abstract class GameplayControllerHandlerGeneric
{
    protected GameplayController adapter;

    /// <summary>
    /// Road grids of (tiles * 2) * lanes cells, indexed tile + lane * (tiles * 2): the
    /// slipstream each rider casts, how many riders stand on a cell and their speed there.
    /// </summary>
    public int[] CyclistsAirResistanceBubbleArray = new int[0];
    public int[] CyclistsRoadBlockageArray = new int[0];
    public float[] CyclistsOnRoadVelocityArray = new float[0];

    protected Cyclist[] cyclistsOrderedById = new Cyclist[0];
    protected Cyclist[] cyclistsOrderedByIdInactives = new Cyclist[0];

    public bool EverythingLoaded { get; protected set; }
    public float StartingProgress { get; protected set; }
    /// <summary>
    /// Set once the player's riders are all home: the rest of the race is fast-forwarded.
    /// </summary>
    public bool EtapeFasterFinishTriggered { get; protected set; }
    public bool AutoplayOn { get; protected set; }

    public BoosterType selectedBooster1 = BoosterType.NONE;
    public BoosterType selectedBooster2 = BoosterType.NONE;
    private Dictionary<BoosterType, float> boosterEndTimes = new Dictionary<BoosterType, float>();
    private Dictionary<BoosterType, Cyclist> boosterTargets = new Dictionary<BoosterType, Cyclist>();

    protected float raceTime;
    protected bool paused;
    protected float fastForwardingSpeed = 1f;

    public GameplayControllerHandlerGeneric(GameplayController _adapter)
    {
        adapter = _adapter;
        StartingProgress = 0.08f;
    }

    public abstract void Start();

    public virtual void StartGame()
    {
        raceTime = 0f;
        paused = false;
        selectedBooster1 = Singleton<PlayerProfile>.Instance.GetSelectedBooster(1);
        selectedBooster2 = Singleton<PlayerProfile>.Instance.GetSelectedBooster(2);
        if (GameplayUI.Instance != null)
            GameplayUI.Instance.OverlayUI.GameStarted();
    }

    public virtual void Update()
    {
    }

    public virtual void LateUpdate()
    {
    }

    public virtual void OnDestroy()
    {
    }

    public virtual void Quit()
    {
        paused = false;
    }

    public virtual void TutorialActionDone()
    {
    }

    public virtual IEnumerator StageFinishedChangeScene()
    {
        yield break;
    }

    protected void AllocateRoadGrids(int lengthInTiles)
    {
        int cells = lengthInTiles * Globals.LOGICAL_TILES_TO_REAL_TILES_MULTIPLIER * Globals.ROAD_LANES_NUMBER;
        CyclistsAirResistanceBubbleArray = new int[cells];
        CyclistsRoadBlockageArray = new int[cells];
        CyclistsOnRoadVelocityArray = new float[cells];
    }

    protected void ClearRoadGrids()
    {
        Array.Clear(CyclistsAirResistanceBubbleArray, 0, CyclistsAirResistanceBubbleArray.Length);
        Array.Clear(CyclistsRoadBlockageArray, 0, CyclistsRoadBlockageArray.Length);
        Array.Clear(CyclistsOnRoadVelocityArray, 0, CyclistsOnRoadVelocityArray.Length);
    }

    /// <summary>
    /// Seconds of race since the start, in game time scaled by fast-forward and stopped by pause.
    /// </summary>
    public float GetCurrentRaceTime()
    {
        return raceTime;
    }

    public bool IsPaused()
    {
        return paused;
    }

    public virtual void Pause(bool pause)
    {
        PauseWithoutUI(pause);
    }

    public virtual void PauseWithoutUI(bool pause)
    {
        paused = pause;
        for (int i = 0; i < adapter.Cyclists.Count; i++)
        {
            if (pause)
                adapter.Cyclists[i].PauseAnimation(false);
            else
                adapter.Cyclists[i].ShowAnimations(true);
        }
    }

    public float GetFastForwardingSpeed()
    {
        return fastForwardingSpeed;
    }

    public void SetFastForwardingSpeed(float value)
    {
        fastForwardingSpeed = Mathf.Max(0f, value);
    }

    public void ToggleAutoplay()
    {
        AutoplayOn = !AutoplayOn;
    }

    public Cyclist GetCyclistById(int id, bool tryInactiveCyclists = false)
    {
        if (id >= 0 && id < cyclistsOrderedById.Length && cyclistsOrderedById[id] != null)
            return cyclistsOrderedById[id];
        if (tryInactiveCyclists && id >= 0 && id < cyclistsOrderedByIdInactives.Length)
            return cyclistsOrderedByIdInactives[id];
        return null;
    }

    public Cyclist GetCyclistByData(CyclistData data)
    {
        Cyclist cyclist = adapter.Cyclists.Find(c => c.Data == data);
        if (cyclist == null)
            cyclist = Array.Find(cyclistsOrderedByIdInactives, c => c != null && c.Data == data);
        return cyclist;
    }

    /// <summary>
    /// Riders within the camera's view around the given rider (its teammates only), or around the
    /// camera when no rider is given.
    /// </summary>
    public List<Cyclist> FindVisibleCyclists(Cyclist teammatesOf = null, bool includeCyclist = true)
    {
        float halfView = MapHelpers.GetCameraViewInSceneValue() * 0.5f;
        float center = teammatesOf != null ? teammatesOf.Position.x : adapter.GameCamera != null ? adapter.GameCamera.Position.x : 0f;
        List<Cyclist> result = new List<Cyclist>();
        List<Cyclist> candidates = teammatesOf != null && teammatesOf.Team != null ? teammatesOf.Team.Cyclists : adapter.Cyclists;
        for (int i = 0; i < candidates.Count; i++)
        {
            Cyclist c = candidates[i];
            if (c == teammatesOf && !includeCyclist)
                continue;
            if (Mathf.Abs(c.Position.x - center) <= halfView && (teammatesOf == null || c == teammatesOf || c.Group == teammatesOf.Group))
                result.Add(c);
        }
        return result;
    }

    /// <summary>
    /// The player's riders riding with the rider the camera follows.
    /// </summary>
    public List<Cyclist> FindPlayerVisibleCyclists()
    {
        Cyclist followed = adapter.GameCamera != null && adapter.GameCamera.CameraFollowedCyclist != null ? adapter.GameCamera.CameraFollowedCyclist : adapter.PlayerLeader;
        if (followed == null)
            return null;
        return FindVisibleCyclists(followed, true);
    }

    #region Boosters

    public bool IsBoosterAvailable(BoosterType type)
    {
        return type != BoosterType.NONE && !boosterEndTimes.ContainsKey(type) && (type == selectedBooster1 || type == selectedBooster2);
    }

    /// <summary>
    /// Spends the booster, starts it on the followed rider and returns how long it lasts.
    /// </summary>
    public float StartBooster(BoosterType type)
    {
        Singleton<BoostersManager>.Instance.RemoveBoosterItem(type);
        float duration = BoosterStaticData.GetBoosterTime(type);
        boosterEndTimes[type] = raceTime + duration;
        boosterTargets[type] = adapter.GameCamera != null && adapter.GameCamera.CameraFollowedCyclist != null ? adapter.GameCamera.CameraFollowedCyclist : adapter.PlayerLeader;
        return duration;
    }

    public bool IsBoosterTypeOngoing(BoosterType type)
    {
        float end;
        return boosterEndTimes.TryGetValue(type, out end) && raceTime < end;
    }

    public Cyclist GetBoosterTargetCyclist(BoosterType type)
    {
        Cyclist target;
        return boosterTargets.TryGetValue(type, out target) ? target : null;
    }

    #endregion
}
