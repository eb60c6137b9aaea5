/*
 * Plays the "ApproachingGate" animator state and shows the given cyclist's name prefixed with "#1
 * ". When the controller asks to optimise performance and a particle emitter is assigned, the
 * emitter is stopped.
 */
using UnityEngine;
using TMPro;

public class InGameWinNotificationController : MonoBehaviour
{
    [SerializeField]
    private Animator animator;
    [SerializeField]
    private TextMeshProUGUI cyclistName;
    [SerializeField]
    private UnityEngine.UI.CanvasParticleEmitter particles;
    
    public void ShowNotification(Cyclist forCyclist)
    {
        animator.Play("ApproachingGate");
        cyclistName.text = "#1 " + forCyclist.Data.StaticData.Name;
        if (Singleton<Controller>.Instance.ShouldOptimizePerformance && particles != null)
        {
            particles.StopEmitter();
        }
    }
}
