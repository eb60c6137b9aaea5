/*
 * Starts or pauses two particle emitters, optionally for a countdown in fast-forward-scaled time.
 * The enabled flag stops repeated restart or pause calls, and performance optimization always
 * takes the pause path.
 */
using UnityEngine;
using UnityEngine.UI;

public class CanvasParticleAnimationController : MonoBehaviour
{
  [SerializeField]
  private CanvasParticleEmitter top;
  [SerializeField]
  private CanvasParticleEmitter bottom;

  private bool enabled = false;

  private float timer = 0;

  private void Update()
  {
    if (timer > 0)
    {
      timer -= Time.deltaTime * GameplayController.Instance.GetFastForwardingSpeed();
      if (timer <= 0)
      {
        UpdateAnimationEmitters(false);
      }
    }
  }

  public void UpdateAnimationEmitters(bool enable = true, float time = -1)
  {
    // A time of zero or less disables the countdown in Update, so the new state holds until the
    // next call.
    timer = time;
    if (enable && !Controller.Instance.ShouldOptimizePerformance)
    {
      if (!enabled)
      {
        enabled = true;
        top.RestartEmitter();
        bottom.RestartEmitter();
      }
    }
    else
    {
      if (enabled)
      {
        enabled = false;
        top.PauseEmitter();
        bottom.PauseEmitter();
      }
    }
  }
}
