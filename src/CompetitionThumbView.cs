/*
 * Shows a thumbnail for one stage sub-type: exactly one icon from iconList is visible, an optional
 * label shows the localized type name, and an optional total label shows a count. Awake hides all
 * icons and then calls SetNumberOfEtapes with the serialized type and -1, so the total reads "0"
 * until a caller passes a positive count.
 */
using System.Collections.Generic;
using TdF.Localization;
using TMPro;
using UnityEngine;

public class CompetitionThumbView : MonoBehaviour
{
    public EtapeSubType type;

    public List<GameObject> iconList;

    public CanvasGroup canvasGroup;

    public GameObject unactiveWarning;

    public GameObject activeWarning;

    [SerializeField]
    private TextMeshProUGUI typeLabel;

    public TextMeshProUGUI totalLabel;

    void Awake()
    {
        foreach (var icon in iconList)
        {
            icon.SetActive(false);
        }

        SetNumberOfEtapes(type, -1);
    }

    public void SetNumberOfEtapes(EtapeSubType newType, int value)
    {
        type = newType;
        foreach (var icon in iconList)
        {
            icon.SetActive(false);
        }
        // The icon is picked by the enum's numeric value minus one, so iconList must be ordered to
        // match the enum starting at value 1; for example, value 3 shows iconList[2]. A value of
        // 0, or one past the end of the list, throws an out-of-range exception.
        var index = (int)type - 1;
        iconList[index].SetActive(true);

        if (typeLabel != null)
        {
            typeLabel.text = LocalizationManager.Instance.GetLocalizedString(GetTypeText(newType));
        }

        // Zero and negative counts both show "0", which covers the -1 that Awake passes.
        if (value <= 0)
        {
            if (totalLabel != null)
            {
                totalLabel.text = "0";
            }
        }
        else
        {
            if (totalLabel != null)
            {
                totalLabel.text = value.ToString();
            }
        }
    }

    private string GetTypeText(EtapeSubType type)
    {
        switch (type)
        {
            // Default falls through to the flat case, so any sub-type not listed here gets the
            // flat localization key.
            default:
            case EtapeSubType.NORMAL_FLAT:
                return "ID_ETAPE_DETAILS_FLAT";
            case EtapeSubType.NORMAL_BUMPY:
                return "ID_ETAPE_DETAILS_BUMPY";
            case EtapeSubType.NORMAL_MOUNTAIN:
                return "ID_ETAPE_DETAILS_MOUNTAIN";
            case EtapeSubType.TIME_TRIAL:
                return "ID_ETAPE_DETAILS_TIME_TRIAL";
            case EtapeSubType.TEAM_TIME_TRIAL:
                return "ID_ETAPE_DETAILS_TEAM_TIME_TRIAL";
            case EtapeSubType.CLOBBERSTONE:
                return "ID_ETAPE_DETAILS_PAVEMENT";
        }
    }
}
