/*
 * Drives the race camera: each Update picks a horizontal target from a temporary group, a
 * specially followed cyclist or the midpoint of the followed cyclist's team, eases toward it,
 * clamps it to the track and takes the height from the road. Zoom changes run as coroutines that
 * write the main camera's orthographicSize and copy it to the cyclist and foreground cameras. The
 * win-animation flag is shared state: it blocks follow changes and sprint zooms and widens the
 * end-of-track limit until a zoom reset clears it. A weather section tilts and resizes the rain
 * and snow particles, scaled by the game's fast-forward speed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Selrolor.CrossPromo.CrossPromoInternal;

public class InGameCamera
{
    //--------------------------------------------------------//

    public Camera CameraReference;
    /// <summary>
    /// Kept in step with CameraReference: the zoom methods copy its orthographicSize here and to
    /// ForegroundsCameraReference after each change.
    /// </summary>
    public Camera CyclistsCameraReference;
    public Camera ForegroundsCameraReference;
    /// <summary>
    /// Transform that the Position setter moves; its z is kept on every move.
    /// </summary>
    private Transform transformCache;
    /// <summary>
    /// Last clamped position written by the Position setter; it is (0,0) until the first set and is
    /// the start point for the easing in UpdatePosition.
    /// </summary>
    private Vector2 positionCache;
    /// <summary>
    /// When set and non-empty this overrides every other target, and the camera jumps straight to
    /// the group's GroupBegining with no easing.
    /// </summary>
    public Group TemporaryFollowedGroup;
    private float teamCameraPositionCache;
    private Cyclist _cameraFollowedCyclist;
    /// <summary>
    /// Followed only while it is outside the main player group, a sprint zoom runs or a mandatory
    /// tutorial is in progress; the sprint coroutine and PlayerWinZoomAnimation set it to null
    /// through GameplayController.Instance.GameCamera.
    /// </summary>
    public Cyclist CameraFollowedCyclistSpecial;

    //--------------------------------------------------------//

    public delegate float GetRoadHeightDelegate(float posX);

    /// <summary>
    /// Maps a world x to the camera's y, so the camera rides the road profile instead of keeping a
    /// stored height.
    /// </summary>
    private GetRoadHeightDelegate GetRoadHeight;

    private float trackBeginPosition;
    private float trackEndPosition;
    /// <summary>
    /// Set by PlayerWinZoomAnimation; while true, follow changes and sprint zooms are ignored and
    /// the end limit is widened. Only SetDefaultCameraZoom and SetResultScreenZoom clear it.
    /// </summary>
    private bool isInWinAnimation;

    //--------------------------------------------------------//

    public InGameCamera(Camera camera, Camera cyclistsCamera, Camera foregroundsCamera, Transform cameraTransform, float _trackBeginPosition, float _trackEndPosition,
                        GetRoadHeightDelegate _GetRoadHeight, GameObject _weatherFogEffectParent, ParticleSystem _weatherParticleRainEffect,
                        ParticleSystem _weatherParticleSnowEffect, WeatherType weatherType)
    {
        CameraReference = camera;
        CyclistsCameraReference = cyclistsCamera;
        ForegroundsCameraReference = foregroundsCamera;
        weatherFogEffectParent = _weatherFogEffectParent;
        weatherParticleRainEffect = _weatherParticleRainEffect;
        weatherParticleSnowEffect = _weatherParticleSnowEffect;
        transformCache = cameraTransform;
        trackBeginPosition = _trackBeginPosition;

        // Musimy przesunac troche to track end position, bo w data jest za wczesnie
        trackEndPosition = _trackEndPosition + MapHelpers.GetCameraViewInSceneValue() * 0.25f;
        GetRoadHeight = _GetRoadHeight;

        SetWeatherCameraEffect(weatherType);
    }

    public Vector2 Position
    {
        get
        {
            return positionCache;
        }
        // The incoming y is ignored: x is clamped to the track limits and y is taken from the road
        // height at that clamped x.
        set
        {
            float newPosX = value.x;
            newPosX = ApplyPositionThresholds(newPosX);
            float newPosY = GetRoadHeight(newPosX);
            transformCache.localPosition = new Vector3(newPosX, newPosY, transformCache.localPosition.z);
            positionCache = new Vector2(newPosX, newPosY);
        }
    }

    public Cyclist CameraFollowedCyclist
    {
        get
        {
            return _cameraFollowedCyclist;
        }
        set
        {
            SetCameraFollowedCyclist(value, true);
        }
    }

    public void SetCameraFollowedCyclist(Cyclist c, bool ShowIndicator, bool resetOffsets = false)
    {
        // During the win animation every change is ignored, including setting null.
        if (isInWinAnimation)
        {
            return;
        }

        // The old indicator is turned off before the new one is turned on, so passing the same
        // cyclist with ShowIndicator true leaves it lit.
        if (_cameraFollowedCyclist != null)
        {
            _cameraFollowedCyclist.SetIndicatorActive(false);
        }

        if (c != null && ShowIndicator)
        {
            c.SetIndicatorActive(true);
        }

        _cameraFollowedCyclist = c;
    }

    public void Update()
    {
        // After Stop the camera neither moves nor updates weather; nothing in this class sets
        // stopped back to false.
        if (!stopped)
        {
            UpdatePosition();
            UpdateWeather();
        }
    }

    public void Stop()
    {
        stopped = true;
    }

    private bool stopped;

    //--------------------------------------------------------//

    private void UpdatePosition()
    {
        // -1 marks no target; because of the >= 0 check below, the camera then stays where it is.
        float newPosX = -1f;
        bool cameraFollowingTemporaryGroup = false;

        // Priority order: temporary group, then the special cyclist under its conditions, then the
        // active followed cyclist's team.
        if (TemporaryFollowedGroup != null && TemporaryFollowedGroup.Cyclists.Count > 0)
        {
            newPosX = TemporaryFollowedGroup.GroupBegining;
            cameraFollowingTemporaryGroup = true;
        }
        else if (CameraFollowedCyclistSpecial != null && (CameraFollowedCyclistSpecial.IsNotInMainPlayerGroup() || SprintCameraAnimationOngoing || TutorialController.IsMandatoryTutorialInProgress()))
        {
            newPosX = CameraFollowedCyclistSpecial.Position.x;
        }
        else if (CameraFollowedCyclist != null && CameraFollowedCyclist.gameObject.activeSelf)
        {
            // Bounds of the team members still in the main player group; the camera aims at their
            // midpoint. If none qualify, the bounds stay at their extremes, the midpoint overflows
            // to negative infinity and the move is skipped below.
            float leftMostCyclistPositionOnRoad = float.MaxValue;
            float rightMostCyclistPositionOnRoad = float.MinValue;

            for (int i = 0; i < CameraFollowedCyclist.Team.Cyclists.Count; i++)
            {
                Cyclist cyclist = CameraFollowedCyclist.Team.Cyclists[i];
                if (cyclist.IsNotInMainPlayerGroup())
                {
                    continue;
                }

                if (leftMostCyclistPositionOnRoad > cyclist.Position.x)
                {
                    leftMostCyclistPositionOnRoad = cyclist.Position.x;
                }

                if (rightMostCyclistPositionOnRoad < cyclist.Position.x)
                {
                    rightMostCyclistPositionOnRoad = cyclist.Position.x;
                }
            }

            // Example: members at x 100, 104 and 110 give 100 + (110 - 100) / 2 = 105.
            newPosX = leftMostCyclistPositionOnRoad + (rightMostCyclistPositionOnRoad - leftMostCyclistPositionOnRoad) / 2f;
            teamCameraPositionCache = newPosX;
        }

        if (!cameraFollowingTemporaryGroup)
        {
            if (newPosX >= 0f)
            {
                // The step per frame is the larger of 40 units per unscaled second and one
                // fifteenth of the remaining gap, so far targets are closed fast and near ones at
                // a steady pace. Example: camera at 100, target 130, unscaled delta 0.02 gives
                // max(0.8, 2) = 2, so x becomes 102.
                float speed = Mathf.Max(40f * Time.unscaledDeltaTime, Mathf.Abs(positionCache.x - newPosX) / 15f);
                float srednia = (positionCache.x < newPosX) ? positionCache.x + speed : positionCache.x - speed;
                // Snaps onto the target when the step would overshoot it.
                if (Mathf.Abs(positionCache.x - newPosX) < Mathf.Abs(speed))
                    srednia = newPosX;
                Position = new Vector2(srednia, 0f);
            }
        }
        else
        {
            Position = new Vector2(newPosX, 0f);
        }
    }

    private float ApplyPositionThresholds(float posX)
    {
        // Dostosowanie thresholda, tak by to nie zmienialo wymaganego abstandu pomiedzy kolarzami
        // Po zmianie zoom kamery musimy o to samo przesunac threshold w obu kierunkach
        float roadThreshold = Globals.SCENE_ORTHOGRAPHIC_SIZE / CameraReference.orthographicSize;
        if (isInWinAnimation)
        {
            // The win animation lets the camera run a further 50 road elements beyond the end.
            roadThreshold += 50f;
        }
        float roadThresholdInSceneValue = roadThreshold * GameplayController.Instance.Map.RoadElementWidthInSceneValues;

        // x is capped at trackEndPosition plus the margin and floored at trackBeginPosition, with
        // no margin on the start side.
        return  (posX > trackEndPosition + roadThresholdInSceneValue)
                ? trackEndPosition + roadThresholdInSceneValue
                : (posX < trackBeginPosition) ? trackBeginPosition : posX;
    }

    public void PlayerWinZoomAnimation()
    {
        // Clearing the special target first lets UpdatePosition fall back to the group or team
        // target during the win zoom.
        GameplayController.Instance.GameCamera.CameraFollowedCyclistSpecial = null;
        Coroutiner.StartCoroutine(AnimateCameraZoomForWinAnimation());
        isInWinAnimation = true;
    }

    IEnumerator AnimateCameraZoomForWinAnimation()
    {
        // The loop runs for 2 seconds of real time while the zoom completes at 1.5, so the final
        // size is held for the last half second.
        float start = Time.realtimeSinceStartup;
        while (Time.realtimeSinceStartup < start + 2f)
        {
            // percent goes from 0 to 1 over 1.5 real seconds; the negated checks also catch NaN
            // and force 1.
            float percent = (Time.realtimeSinceStartup - start) / 1.5f;

            if (!(percent >= 0f) || !(percent <= 1f))
            {
                percent = 1.0f;
            }

            if (GameplayController.Instance != null)
            {
                if (GameplayController.Instance.Map != null)
                {
                    // Dividing by percent + 1 halves the size by the end, doubling the zoom: with
                    // a base of 7 it goes 7, then 4.67 at half time, then 3.5. The base is 7 when
                    // DescreasedCameraZoom is positive, otherwise the scene size.
                    CameraReference.orthographicSize = ((GameplayController.Instance.Map.SpritesReferences.DescreasedCameraZoom > 0) ? 7f : Globals.SCENE_ORTHOGRAPHIC_SIZE) / (percent + 1f);
                }

                CyclistsCameraReference.orthographicSize = CameraReference.orthographicSize;
                ForegroundsCameraReference.orthographicSize = CameraReference.orthographicSize;
            }
            yield return null;
        }

        yield return null;
    }

    public void PlayerSprintZoomAnimation()
    {
        // A new sprint zoom never starts during the win animation or while one is already running.
        if (isInWinAnimation || SprintCameraAnimationOngoing)
        {
            return;
        }

        Coroutiner.StartCoroutine(AnimateCameraZoomForSprintAnimation());
    }

    /// <summary>
    /// True from the sprint coroutine's first step until any of its exits; UpdatePosition uses it
    /// to keep following the special cyclist.
    /// </summary>
    public bool SprintCameraAnimationOngoing;

    IEnumerator AnimateCameraZoomForSprintAnimation()
    {
        SprintCameraAnimationOngoing = true;
        float start = Time.realtimeSinceStartup;

        // Animation in
        float animationTimeIn = SimpleBalanceData.CAMERA_ZOOM_IN_TIME;
        float animationTimeOut = SimpleBalanceData.CAMERA_ZOOM_OUT_TIME;
        float delayTime = SimpleBalanceData.CAMERA_ZOOM_DELAY;
        float zoomPercent = SimpleBalanceData.CAMERA_ZOOM_PERCENT;
        float defaultCameraZoom = ((GameplayController.Instance.Map.SpritesReferences.DescreasedCameraZoom > 0) ? 7f : Globals.SCENE_ORTHOGRAPHIC_SIZE);

        start = Time.realtimeSinceStartup;
        // The extra 0.1 seconds ensures a frame past the end time, where percent exceeds 1 and is
        // forced to exactly 1.
        while (Time.realtimeSinceStartup <= start + animationTimeIn + 0.1f)
        {
            // Every phase checks the win flag and, if it is set, ends the coroutine after clearing
            // the sprint flag and the special target, so the win zoom takes over.
            if (isInWinAnimation)
            {
                SprintCameraAnimationOngoing = false;
                GameplayController.Instance.GameCamera.CameraFollowedCyclistSpecial = null;
                yield break;
            }

            float percent = (Time.realtimeSinceStartup - start) * (1f / animationTimeIn);
            // Raising to the fifth power makes the zoom start slowly and speed up near the end: at
            // half the time percent is 0.03125.
            percent = percent * percent * percent * percent * percent; // Power of 5

            // The negated form also catches NaN, which a zero animation time would produce on the
            // first frame.
            if (!(percent >= 0f) || !(percent <= 1f))
            {
                percent = 1.0f;
            }

            float zoomCurrentPercent = 1f - zoomPercent * percent;

            if (GameplayController.Instance != null)
            {
                if (GameplayController.Instance.Map != null)
                {
                    // Size is clamped between the fully zoomed size and the base. Example: base 7,
                    // zoomPercent 0.2, percent 1 gives 7 * 0.8 = 5.6.
                    CameraReference.orthographicSize = Mathf.Max(defaultCameraZoom * (1f - zoomPercent), Mathf.Min(defaultCameraZoom, defaultCameraZoom * zoomCurrentPercent));
                }
            }

            CyclistsCameraReference.orthographicSize = CameraReference.orthographicSize;
            ForegroundsCameraReference.orthographicSize = CameraReference.orthographicSize;

            yield return null;
        }

        // Waiting until animation is complete
        start = Time.realtimeSinceStartup;

        // Holds the zoom while the special cyclist keeps one of the three sprint or attack
        // actions; a null special cyclist counts as GROUP_MATCH_PACE and ends the wait.
        CyclistActionType actionType = (GameplayController.Instance.GameCamera.CameraFollowedCyclistSpecial != null) ? GameplayController.Instance.GameCamera.CameraFollowedCyclistSpecial.State.GetActionType() : CyclistActionType.GROUP_MATCH_PACE;
        while (
            actionType == CyclistActionType.SPRINTING_SPRINT_BEHIND_SOMEONE ||
            actionType == CyclistActionType.SPRINTING_SPRINT_FOR_SOMEONE ||
            actionType == CyclistActionType.OFFENSIVE_GIVE_ALL_YOU_HAVE
        )
        {
            actionType = (GameplayController.Instance.GameCamera.CameraFollowedCyclistSpecial != null) ? GameplayController.Instance.GameCamera.CameraFollowedCyclistSpecial.State.GetActionType() : CyclistActionType.GROUP_MATCH_PACE;

            if (isInWinAnimation)
            {
                SprintCameraAnimationOngoing = false;
                GameplayController.Instance.GameCamera.CameraFollowedCyclistSpecial = null;
                yield break;
            }

            yield return null;
        }

        // Animation out
        start = Time.realtimeSinceStartup;
        while (Time.realtimeSinceStartup <= start + animationTimeOut + 0.1f)
        {
            if (isInWinAnimation)
            {
                SprintCameraAnimationOngoing = false;
                GameplayController.Instance.GameCamera.CameraFollowedCyclistSpecial = null;
                yield break;
            }

            float percent = (Time.realtimeSinceStartup - start) * (1f / animationTimeOut);
            percent = percent * percent * percent * percent * percent; // Power of 5
            // Inverted, so the zoom leaves the closest size slowly and returns to the base fastest
            // near the end.
            percent = 1f - percent;

            if (!(percent >= 0f) || !(percent <= 1f))
            {
                // Past the end time 1 - t^5 goes negative and is forced to 0, which restores the
                // base size.
                percent = 0.0f;
            }

            float zoomCurrentPercent = 1f - zoomPercent * percent;

            if (GameplayController.Instance != null)
            {
                if (GameplayController.Instance.Map != null)
                {
                    CameraReference.orthographicSize = Mathf.Max(defaultCameraZoom * (1f - zoomPercent), Mathf.Min(defaultCameraZoom, defaultCameraZoom * zoomCurrentPercent));
                }
            }

            CyclistsCameraReference.orthographicSize = CameraReference.orthographicSize;
            ForegroundsCameraReference.orthographicSize = CameraReference.orthographicSize;

            yield return null;
        }

        // Waiting after sprint animation
        start = Time.realtimeSinceStartup;
        // A final hold of CAMERA_ZOOM_DELAY seconds, during which the flag stays true and further
        // sprint zooms are refused.
        while (Time.realtimeSinceStartup < start + delayTime)
        {
            if (isInWinAnimation)
            {
                SprintCameraAnimationOngoing = false;
                GameplayController.Instance.GameCamera.CameraFollowedCyclistSpecial = null;
                yield break;
            }

            yield return null;
        }

        SprintCameraAnimationOngoing = false;
        GameplayController.Instance.GameCamera.CameraFollowedCyclistSpecial = null;

        yield return null;
    }

    public void SetDefaultCameraZoom()
    {
        // Clears the win flag so follow changes, sprint zooms and the normal end limit apply
        // again.
        isInWinAnimation = false;
        if (GameplayController.Instance != null)
        {
            if (GameplayController.Instance.Map != null)
            {
                CameraReference.orthographicSize = ((GameplayController.Instance.Map.SpritesReferences.DescreasedCameraZoom > 0) ? 7f : Globals.SCENE_ORTHOGRAPHIC_SIZE);
            }

            CyclistsCameraReference.orthographicSize = CameraReference.orthographicSize;
            ForegroundsCameraReference.orthographicSize = CameraReference.orthographicSize;
        }
    }

    public void SetResultScreenZoom()
    {
        isInWinAnimation = false;
        if (GameplayController.Instance != null && GameplayController.Instance.Map != null)
        {
            // The result screen uses fixed sizes, 5 or 6 depending on DescreasedCameraZoom;
            // nothing changes when Instance or Map is null.
            CameraReference.orthographicSize = (GameplayController.Instance.Map.SpritesReferences.DescreasedCameraZoom > 0) ? 5f : 6f;
            CyclistsCameraReference.orthographicSize = CameraReference.orthographicSize;
            ForegroundsCameraReference.orthographicSize = CameraReference.orthographicSize;
        }
    }

    //--------------------------------------------------------//
    /// <summary>
    /// We do two points of weather updates - the first point update for constant actions which has to be in sync with other actions in the app so we cannot make them on random time steps (it is Update physics like function, called every second)
    /// The second section is updated in the Update() method as it doesn't matter when it is updated during constant weather
    /// </summary>
    #region Weather
    private float weatherRandomizationTimer = 0f;
    private float weatherUpdateTimer = 0f;

    private GameObject weatherFogEffectParent;
    private ParticleSystem weatherParticleRainEffect;
    private ParticleSystem weatherParticleSnowEffect;

    private void UpdateWeather()
    {
        // Both timers run at game time multiplied by the weather fast-forward factor of 1 to 2.5.
        weatherRandomizationTimer += Time.deltaTime * GetFastForwardForWeather();
        weatherUpdateTimer += Time.deltaTime * GetFastForwardForWeather();

        // Rain tilts between -15 and -45 degrees over a slow sine cycle; snow uses a third of that
        // angle, -5 to -15.
        float weatherRandomizationAngle = -(15f + Mathf.Abs(Mathf.Sin(weatherRandomizationTimer * 0.1f)) * 30f);
        weatherParticleRainEffect.gameObject.transform.localEulerAngles = new Vector3(0f, 0f, weatherRandomizationAngle);
        weatherParticleSnowEffect.gameObject.transform.localEulerAngles = new Vector3(0f, 0f, weatherRandomizationAngle / 3f);

        // The once-a-second part: resetting to 0 rather than subtracting 1 drops any overshoot, so
        // each interval is at least one scaled second.
        if (weatherUpdateTimer >= 1f)
        {
            weatherUpdateTimer = 0f;
            bool optimizePerformance = Controller.Instance.ShouldOptimizePerformance;

            // The index runs from 3 to 10. Example: index 5 unoptimized gives rain max 650
            // particles and rate 650, snow max 975 and rate 243 after integer division.
            int weatherRandomizationIndex = Mathf.CeilToInt(Mathf.Abs(Mathf.Sin(weatherRandomizationTimer * 0.05f)) * 7f + 3f);
            int weatherParticleRainEffectMaxParticles = weatherRandomizationIndex * (optimizePerformance ? 40 : 130);

            // Only maxParticles and the emission rate change here; simulation speed and start size
            // are passed back unchanged. The module structs write through to their particle
            // system, so passing them by value works.
            SetWeatherParticleParameter(weatherParticleRainEffect.main, weatherParticleRainEffect.main.simulationSpeed, weatherParticleRainEffectMaxParticles, weatherParticleRainEffect.main.startSize);
            SetWeatherParticleParameter(weatherParticleRainEffect.emission, new ParticleSystem.MinMaxCurve(weatherParticleRainEffectMaxParticles));

            SetWeatherParticleParameter(weatherParticleSnowEffect.main, weatherParticleSnowEffect.main.simulationSpeed, (weatherParticleRainEffectMaxParticles * 3 /2), weatherParticleSnowEffect.main.startSize);
            SetWeatherParticleParameter(weatherParticleSnowEffect.emission, new ParticleSystem.MinMaxCurve(weatherParticleRainEffectMaxParticles * 3 / 8));
        }
    }

    public void SetWeatherParticlesSimulationSpeed(bool forcePause = false)
    {
        float modifiedWeatherFastForward = GetFastForwardForWeather();
        if (forcePause)
        {
            // A forced pause slows the particles to 0.2 instead of freezing them.
            modifiedWeatherFastForward = 0.2f;
        }

        SetWeatherParticleParameter(weatherParticleRainEffect.main, modifiedWeatherFastForward, weatherParticleRainEffect.main.maxParticles, weatherParticleRainEffect.main.startSize);
        SetWeatherParticleParameter(weatherParticleSnowEffect.main, modifiedWeatherFastForward, weatherParticleSnowEffect.main.maxParticles, weatherParticleSnowEffect.main.startSize);
    }

    public static float GetFastForwardForWeather()
    {
        float fastForwardWeather = GameplayController.Instance.GetFastForwardingSpeed();
        // Game speed is clamped to 1..4 and mapped onto 1..2.5: speed 1 gives 1, 2 gives 1.5, 4
        // gives 2.5.
        fastForwardWeather = Mathf.Max(1f, Mathf.Min(4f, fastForwardWeather));

        return fastForwardWeather / 2f + 0.5f;
    }

    public void SetWeatherCameraEffect(WeatherType weatherType)
    {
        bool optimizePerformance = Controller.Instance.ShouldOptimizePerformance;
        // Each effect is active only for its own weather type, and a hidden particle system is
        // also stopped.
        weatherFogEffectParent.gameObject.SetActive(weatherType == WeatherType.FOG);

        weatherParticleRainEffect.gameObject.SetActive(weatherType == WeatherType.RAIN);
        if (weatherType == WeatherType.RAIN)
        {
            weatherParticleRainEffect.Play();
        }
        else
        {
            weatherParticleRainEffect.Stop();
        }

        // Limits are applied whether or not rain is active: 400 particles and rate 400 when
        // optimizing, otherwise 1300, the same as index 10 in UpdateWeather.
        if (optimizePerformance)
        {
            SetWeatherParticleParameter(weatherParticleRainEffect.main, weatherParticleRainEffect.main.simulationSpeed, 400, new ParticleSystem.MinMaxCurve(0.2f, 0.4f));
            SetWeatherParticleParameter(weatherParticleRainEffect.emission, new ParticleSystem.MinMaxCurve(400f));
        }
        else
        {
            SetWeatherParticleParameter(weatherParticleRainEffect.main, weatherParticleRainEffect.main.simulationSpeed, 1300, new ParticleSystem.MinMaxCurve(0.02f, 0.4f));
            SetWeatherParticleParameter(weatherParticleRainEffect.emission, new ParticleSystem.MinMaxCurve(1300f));
        }

        weatherParticleSnowEffect.gameObject.SetActive(weatherType == WeatherType.SNOW);
        if (weatherType == WeatherType.SNOW)
        {
            weatherParticleSnowEffect.Play();
        }
        else
        {
            weatherParticleSnowEffect.Stop();
        }

        if (optimizePerformance)
        {
            // Snow gets max 500 and rate 120 when optimizing, otherwise max 2000 and rate 500;
            // UpdateWeather replaces these counts once its once-a-second step runs.
            SetWeatherParticleParameter(weatherParticleSnowEffect.main, weatherParticleSnowEffect.main.simulationSpeed, 500, new ParticleSystem.MinMaxCurve(0.4f, 1f));
            SetWeatherParticleParameter(weatherParticleSnowEffect.emission, new ParticleSystem.MinMaxCurve(120f));
        }
        else
        {
            SetWeatherParticleParameter(weatherParticleSnowEffect.main, weatherParticleSnowEffect.main.simulationSpeed, 2000, new ParticleSystem.MinMaxCurve(0.02f, 1f));
            SetWeatherParticleParameter(weatherParticleSnowEffect.emission, new ParticleSystem.MinMaxCurve(500f));
        }
    }

    private void SetWeatherParticleParameter(ParticleSystem.MainModule module, float simulationSpeed, int maxParticles, ParticleSystem.MinMaxCurve startSize)
    {
        module.simulationSpeed = simulationSpeed;
        module.maxParticles = maxParticles;
        module.startSize = startSize;
    }

    private void SetWeatherParticleParameter(ParticleSystem.EmissionModule module, ParticleSystem.MinMaxCurve rateOverTime)
    {
        module.rateOverTime = rateOverTime;
    }

    #endregion
    //--------------------------------------------------------//
}
