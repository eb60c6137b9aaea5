using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One requirement of an upgrade: its icon, the level reached against the level needed, and a
/// tick when it is met. An unmet requirement can blink to draw the eye.
/// </summary>
public class RequirementsDataRow : MonoBehaviour
{
    [SerializeField] private Image icon;
    // One sprite per RequirementType, in the enum's order.
    [SerializeField] private Sprite[] requirementTypeSprites = new Sprite[0];
    [SerializeField] private TextMeshProUGUI valueLabel;
    [SerializeField] private GameObject metIcon;
    [SerializeField] private Color metColor = Color.white;
    [SerializeField] private Color notMetColor = Color.red;

    private UpgradeRequirementsData data;
    private CyclistData cyclistData;

    public bool IsMet { get; private set; }

    public void SetData(UpgradeRequirementsData _data, CyclistData _cyclistData = null)
    {
        Show(true);
        data = _data;
        cyclistData = _cyclistData;
        IsMet = data.IsRequirementMet(cyclistData);
        int type = (int)data.Type;
        if (icon != null && type < requirementTypeSprites.Length)
        {
            icon.sprite = requirementTypeSprites[type];
        }
        string text = data.GetCurrentValue(cyclistData) + "/" + data.Value;
        if (data.Type == RequirementType.BIKE_LEVEL_AND_QUANTITY || data.Type == RequirementType.SILVER_RIDER_LEVEL_AND_QUANTITY || data.Type == RequirementType.GOLD_RIDER_LEVEL_AND_QUANTITY)
        {
            text = data.AdditionalValue + " x " + data.Value;
        }
        valueLabel.text = text;
        valueLabel.color = IsMet ? metColor : notMetColor;
        if (metIcon != null)
        {
            metIcon.SetActive(IsMet);
        }
    }

    public void Show(bool show)
    {
        gameObject.SetActive(show);
    }

    public void BlinkIfRequirementNotMet()
    {
        if (data == null || IsMet || !gameObject.activeInHierarchy)
        {
            return;
        }
        transform.DOKill(true);
        transform.DOPunchScale(new Vector3(0.2f, 0.2f, 0f), 0.5f);
    }
}
