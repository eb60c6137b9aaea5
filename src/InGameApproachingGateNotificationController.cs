/*
 * Shows an "approaching gate" notification for mountain and sprint gates, and skips any gate whose
 * tile position is not past the last one it handled. It plays the "ApproachingGate" animator state
 * and picks the base icon by competition type. For mountain categories it then asks SpriteLoader
 * to load a climb-category variant from a gate sprite sheet, and that variant replaces the base
 * icon. gatesHandledForTile is the only state carried between calls.
 */
using UnityEngine;
using UnityEngine.UI;
using TdF.ResourcesManagement.Loading;

public class InGameApproachingGateNotificationController : MonoBehaviour
{
    [SerializeField] private Image icon;
    
    [SerializeField] private Sprite defaultIcon;
    [SerializeField] private Sprite defaultItalyIcon;

    [SerializeField] private Animator animator;

    [SerializeField] private CanvasParticleEmitter particles;
    
    /// <summary>
    /// Starting at -1 lets a gate on tile 0 pass the "&gt;=" check in ShowNotification.
    /// </summary>
    private int gatesHandledForTile = -1;
    public int GatesHandledForTile => gatesHandledForTile;

    public void ShowNotification(EtapeGateData forGate)
    {
        // Only strictly increasing tile positions get through: after tile 12 is handled, calls for
        // tile 12 or tile 8 return at once, while tile 15 continues.
        if (forGate == null || forGate.StaticData == null || (gatesHandledForTile >= forGate.StaticData.TilePosition))
        {
            return;
        }

        if (! forGate.StaticData.IsMountainGate() && ! forGate.StaticData.IsSprintGate())
        {
            return;
        }
        
        // Recorded before the animation plays, so a later call for the same gate returns at the
        // guard above and does not replay it.
        gatesHandledForTile = forGate.StaticData.TilePosition;

        animator.Play("ApproachingGate");

        icon.sprite = GameplayController.Instance.CompetitionType == CompetitionType.ITALY_RULES_COMPETITION ? defaultItalyIcon : defaultIcon;

        // Tour de France rules use the "tdf" sheet, and every other competition type, Italy
        // included, uses the "lv" sheet.
        string minimapIconSpriteName = GameplayController.Instance.CompetitionType == CompetitionType.TOUR_DE_FRANCE_RULES_COMPETITION ? "minimapgates-tdf" : "minimapgates-lv";
        string spriteCode = null;
        // Sprint gates, and any type not listed, leave spriteCode null, so the base icon set above
        // stays.
        switch (forGate.StaticData.Type)
        {
            case EtapeGateType.GATE_TYPE_MOUNTAIN_1:
                spriteCode = "1";
                break;
            case EtapeGateType.GATE_TYPE_MOUNTAIN_2:
                spriteCode = "2";
                break;
            case EtapeGateType.GATE_TYPE_MOUNTAIN_3:
                spriteCode = "3";
                break;
            case EtapeGateType.GATE_TYPE_MOUNTAIN_4:
                spriteCode = "4";
                break;
            case EtapeGateType.GATE_TYPE_MOUNTAIN_HC:
                spriteCode = "5";
                break;
        }

        // During these two tutorials every mountain category shows the "2" variant.
        if (TutorialController.INGAME_TUTORIAL_V || TutorialController.INGAME_TUTORIAL_II)
        {
            if (forGate.StaticData.Type == EtapeGateType.GATE_TYPE_MOUNTAIN_1 
                || forGate.StaticData.Type == EtapeGateType.GATE_TYPE_MOUNTAIN_2 
                || forGate.StaticData.Type == EtapeGateType.GATE_TYPE_MOUNTAIN_3 
                || forGate.StaticData.Type == EtapeGateType.GATE_TYPE_MOUNTAIN_4 
                || forGate.StaticData.Type == EtapeGateType.GATE_TYPE_MOUNTAIN_HC)
            {
                spriteCode = "2";
            }
        }
        
        // The loaded sprite overrides the base icon assigned a few lines earlier.
        if (spriteCode != null)
        {
            SpriteLoader.LoadSprite(icon, minimapIconSpriteName, spriteCode);
        }

        // This call only stops the emitter, and it only does so when the performance flag is on
        // and particles is assigned.
        if (Singleton<Controller>.Instance.ShouldOptimizePerformance && particles != null)
        {
            particles.StopEmitter();
        }
    }
}
