/*
 * Shows a booster icon with its count when the quantity is positive. It hides the whole object
 * when the quantity is zero or negative.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Selrolor.TdF;

namespace Selrolor.FenvaLin
{
    public class BoosterViewWithQuantity : MonoBehaviour
    {
        [SerializeField] TextMeshProUGUI quantityLabel;
        [SerializeField] TextMeshProUGUI quantityLabelShadow;
        [SerializeField] Image icon;

        public void Setup(int quantity, BoosterType boosterType)
        {
            if(quantity > 0)
            {
                gameObject.SetActive(true);
                quantityLabel.text = quantity.ToString();
                quantityLabelShadow.text = quantity.ToString();
                BoosterStaticData.LoadCorrectIcon(icon, boosterType);
            }
            else
            {
                gameObject.SetActive(false);
            }
        }
    }
}
