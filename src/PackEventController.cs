using Selrolor.FenvaLin;
using Selrolor.TdF;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The pack event's window: the event's packs and the player's points, the event's race launched
/// from it and the pack won claimed. Its helpers set pictures that follow the stage type of the
/// event (flat, bumpy or mountainous; a missing stage or any other type counts as flat).
/// </summary>
public class PackEventController : MonoBehaviour
{
    [SerializeField] private PackEventPacksView packsView;

    private void OnEnable()
    {
        Setup();
    }

    /// <summary>
    /// Joins the running event when the player has none, or none with a pack still to claim.
    /// </summary>
    public void Setup()
    {
        Singleton<GameDataManager>.Instance.MultiplayerStateData.UpdatePlayerPackEventData();
        PackEventData eventData = Singleton<GameDataManager>.Instance.MultiplayerStateData.CurrentPackEventData;
        if (eventData != null)
        {
            packsView.Setup(eventData.StaticData, eventData.CurrentScore);
        }
    }

    public void LetsButtonTapped()
    {
        SoundManager.Instance.PlaySound("MENU_SELECT");
        // The race launches only when the stamina covers its cost; otherwise the stamina modal opens.
        if (GameDataManager.Instance.PlayerStateData.TourTickets >= GameDataManager.Instance.MultiplayerStateData.CurrentPackEventData.StaticData.StaminaCost)
        {
            GameDataManager.Instance.MultiplayerStateData.LaunchPackEventStage();
            SceneRedirector.LoadScene("Gameplay", "gameplay-scene");
        }
        else
        {
            ScreenManager.Instance.NotEnoughStaminaModal.SetModalType();
            ScreenManager.Instance.NotEnoughStaminaModal.confirmCallback = () => { };
            ScreenManager.Instance.OpenInteractiveElement(ScreenManager.Instance.NotEnoughStaminaModal);
        }
    }

    public void ClaimRewards()
    {
        SoundManager.Instance.PlaySound("CLAIM_REWARD");
        GameDataManager.Instance.MultiplayerStateData.CurrentPackEventData.ClaimPackEventsRewardsAndFinish(success => Setup(), ScreenManager.Instance.PackOpenModal);
    }

    public static void LoadCorrectBackgroundImage(Image image, Sprite flat, Sprite bumpy, Sprite mountainous, PackEventStaticData staticData)
    {
        SetByStageType(image, flat, bumpy, mountainous, staticData);
    }

    public static void SetCorrectEtapeType(Image image, Sprite flat, Sprite bumpy, Sprite mountainous, PackEventStaticData staticData)
    {
        SetByStageType(image, flat, bumpy, mountainous, staticData);
    }

    private static void SetByStageType(Image image, Sprite flat, Sprite bumpy, Sprite mountainous, PackEventStaticData staticData)
    {
        if (image == null || staticData == null)
        {
            return;
        }
        EtapeStaticData etape = Singleton<GameDataManager>.Instance.CareerStaticData.FindEtapeStaticData(staticData.StageEtapeId);
        image.sprite = flat;
        if (etape != null && etape.SubType == EtapeSubType.NORMAL_BUMPY)
        {
            image.sprite = bumpy;
        }
        else if (etape != null && etape.SubType == EtapeSubType.NORMAL_MOUNTAIN)
        {
            image.sprite = mountainous;
        }
    }
}
