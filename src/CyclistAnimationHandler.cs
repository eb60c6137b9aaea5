/*
 * Finds the rider's body and jersey animations under the rider's object and, each frame, shows or
 * hides their renderers from a single flag. The other calls only record state: the trail action,
 * the icon and indicator flags, and the pause flags. Setup must run before Update for the
 * renderers to be toggled.
 */
using UnityEngine;

/// <summary>
/// The rider's look in the scene: the body and jersey animations found under the rider's object,
/// their renderers, the speciality icon, the leader indicator and the points animation shown at
/// gates. Rendering itself is the engine's.
/// </summary>
public class CyclistAnimationHandler
{
    private Cyclist cyclist;
    private bool paused;
    private bool pausedForTutorial;
    private bool animationsShown = true;
    private bool specialityIconShown;
    private bool indicatorActive;
    private CyclistPointsAquiredAnimation pointsAquiredAnimation;

    public CyclistAnimationMain AnimationMain;
    public CyclistAnimationJersey AnimationJersey;
    public Renderer AnimationMainRendererComponent;
    public Renderer AnimationJerseyRendererComponent;
    public Shader Shader;
    /// <summary>
    /// The action whose colour the trail shows.
    /// </summary>
    public CyclistActionType TrailAction;

    public CyclistAnimationHandler(Cyclist _cyclist)
    {
        cyclist = _cyclist;
    }

    public void Setup()
    {
        // Animations set beforehand are kept, and only missing ones are looked up among the
        // children.
        if (AnimationMain == null)
            AnimationMain = cyclist.GetComponentInChildren<CyclistAnimationMain>();
        if (AnimationJersey == null)
            AnimationJersey = cyclist.GetComponentInChildren<CyclistAnimationJersey>();
        if (AnimationMain != null)
            AnimationMainRendererComponent = AnimationMain.GetComponent<Renderer>();
        if (AnimationJersey != null)
            AnimationJerseyRendererComponent = AnimationJersey.GetComponent<Renderer>();
        pointsAquiredAnimation = cyclist.GetComponentInChildren<CyclistPointsAquiredAnimation>();
    }

    public void Reset()
    {
        paused = false;
        pausedForTutorial = false;
        animationsShown = true;
    }

    /// <summary>
    /// Renderers are re-applied every frame, so a change made by ShowAnimations takes effect on the
    /// next Update.
    /// </summary>
    public void Update()
    {
        if (AnimationMainRendererComponent != null)
            AnimationMainRendererComponent.enabled = animationsShown;
        if (AnimationJerseyRendererComponent != null)
            AnimationJerseyRendererComponent.enabled = animationsShown;
    }

    public bool IsVisible()
    {
        // Requires shown animations, a gameplay camera and the rider on screen. Without a gameplay
        // controller, the result is false.
        return animationsShown && GameplayController.Instance != null && GameplayController.Instance.GameCamera != null && cyclist.IsOnScreen();
    }

    public void ChangeTrailColor()
    {
        TrailAction = cyclist.State != null ? cyclist.State.GetActionType() : CyclistActionType.NONE;
    }

    public void ShowSpecialityIcon(bool show)
    {
        specialityIconShown = show;
    }

    public void SetIndicatorActive(bool active)
    {
        indicatorActive = active;
    }

    public void PauseAnimation(bool isTutorialPause)
    {
        paused = true;
        pausedForTutorial = isTutorialPause;
    }

    /// <summary>
    /// Showing the animations also lifts any pause, including a tutorial pause. Hiding them leaves
    /// the pause flags unchanged.
    /// </summary>
    public void ShowAnimations(bool show)
    {
        animationsShown = show;
        if (show)
        {
            paused = false;
            pausedForTutorial = false;
        }
    }

    public void ShowPointsAquiredAnimation(EtapeGateType gateType, int points)
    {
        // Zero or negative points, or a rider without a points animation, show nothing.
        if (pointsAquiredAnimation != null && points > 0)
            pointsAquiredAnimation.Show(gateType, points);
    }
}
