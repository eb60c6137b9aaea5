/*
 * Shows a single reward amount, such as currency, stamina or spin tokens, as plain text.
 */
using System;
using TMPro;
using UnityEngine;

namespace Selrolor.TdF
{
	public class CombinedPromotionPopupSmallItem : MonoBehaviour
	{
		[SerializeField] private TextMeshProUGUI quantityLabel;

		public void Setup(int quantity, Action<int, string> fillDescriptionParam)
		{
			quantityLabel.text = quantity.ToString();
		}
	}
}
