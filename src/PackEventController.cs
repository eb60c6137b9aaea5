using Selrolor.FenvaLin;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Pack event helpers: pictures that follow the stage type of the event (flat, bumpy or
/// mountainous; a missing stage or any other type counts as flat).
/// </summary>
public static class PackEventController
{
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
