using Selrolor.TdF;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Icon of a bike-part reward: the picture of the part type and the quantity ("x2").
/// </summary>
public class BikePartRewardUI : MonoBehaviour
{
    [SerializeField] private Image icon;
    [SerializeField] private TextMeshProUGUI quantityLabel;
    // One sprite per BikePartType, in the enum's order.
    [SerializeField] private Sprite[] partTypeSprites;

    public BikePartItemReward Reward { get; private set; }

    public void Setup(BikePartItemReward reward)
    {
        Reward = reward;
        if (reward == null)
        {
            return;
        }
        if (quantityLabel != null)
        {
            quantityLabel.text = "x" + reward.Quantity;
        }
        int type = reward.Item != null ? (int)reward.Item.Type : -1;
        if (icon != null && partTypeSprites != null && type >= 0 && type < partTypeSprites.Length)
        {
            icon.sprite = partTypeSprites[type];
        }
    }
}
