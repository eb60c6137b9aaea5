/*
 * Shows one slice of the wheel's rewards. SetData fills the quantity text, background colour and
 * icon, or hides the object for a null reward. SetWidthAndRotation sizes and turns the slice, and
 * GreyOutWhenNotWon dims every slice except the won one.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Selrolor.FenvaLin;

namespace Selrolor.TdF
{
    public class WoFRewardEntry : MonoBehaviour
    {
        [SerializeField] private WoFRewardEntryIcon Icon;
        [SerializeField] private RectTransform IconRT;
        [SerializeField] private Image Background;
        [SerializeField] private TextMeshProUGUI Quantity;

        [SerializeField] private Vector2 minAnchorImageWithQuantity;
        [SerializeField] private Vector2 maxAnchorImageWithQuantity;
        [SerializeField] private Vector2 minAnchorOnlyImage;
        [SerializeField] private Vector2 maxAnchorOnlyImage;

        private WoFRewardTdF rewardData;

        public void SetData(WoFRewardTdF _rewardData, Color bgColor, bool freeConfig)
        {
            rewardData = _rewardData;
            if (rewardData != null)
            {
                gameObject.SetActive(true);
                // Quantities of 1000 or more are shown in thousands, rounded to whole numbers with
                // group separators, so 12400 becomes "12K". Quantities from 2 to 999 are shown as
                // they are, and 0 or 1 show no text.
                Quantity.text = rewardData.Quantity >= 1000 ? (rewardData.Quantity * 0.001f).ToString("N0") + "K" : rewardData.Quantity > 1 ? rewardData.Quantity.ToString() : string.Empty;
                Background.color = bgColor;
                // When there is no quantity label the icon uses the image-only anchors.
                IconRT.anchorMin = rewardData.Quantity > 1 ? minAnchorImageWithQuantity : minAnchorOnlyImage;
                IconRT.anchorMax = rewardData.Quantity > 1 ? maxAnchorImageWithQuantity : maxAnchorOnlyImage;
                Quantity.color = Color.white;
                Icon.SetColor(Color.white);
                Icon.SetRewardIcon(rewardData, freeConfig);
            }
            else
            {
                gameObject.SetActive(false);
            }
        }

        public void SetWidthAndRotation(float width, float rotation)
        {
            // Width is the background image's fill amount, normally 0..1 of a full fill. The angle
            // is negated, so a positive rotation turns the slice clockwise.
            Background.fillAmount	= width;
            transform.localRotation = Quaternion.Euler(0, 0, -rotation);
        }

        public void GreyOutWhenNotWon(WoFRewardTdF wonReward)
        {
            // Slices are matched to the won one by Order, so SetData must have set a reward first.
            // Slices that don't match get grey text and icon and a background at half brightness.
            if (!wonReward.Order.Equals(rewardData.Order))
            {
                Color newColor = new Color(0.5f, 0.5f, 0.5f, 1f);
                Quantity.color = newColor;
                Icon.SetColor(newColor);
                Background.color = new Color(Background.color.r * 0.5f, Background.color.g * 0.5f, Background.color.b * 0.5f, 1f);
            }
        }
    }
}
