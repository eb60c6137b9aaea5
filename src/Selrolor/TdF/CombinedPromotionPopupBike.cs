/*
 * Shows promotion bike parts grouped by level. Setup sums quantities per Item.Level from the main
 * or the additional bike-part list, hides both divider lines and every element, and then fills one
 * element per level in the dictionary's enumeration order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Selrolor.TdF
{
	public class CombinedPromotionPopupBike : MonoBehaviour
	{
		[SerializeField] private List<BikePartRewardViewWithLevel> bikePartElements;
		[SerializeField] private GameObject topBikePartsLine;
		[SerializeField] private GameObject bottomBikePartsLine;

		public void Setup(PromotionData promotionData, Action<int, string> fillDescriptionParam, bool readAdditional = false)
		{
			// The key is Item.Level and the value is the total quantity. For example, entries at
			// levels 2, 2 and 3 with quantities 1, 4 and 2 give {2: 5, 3: 2}.
			Dictionary<int, int> tierQuantity = new Dictionary<int, int>();

			if(readAdditional)
			{
				for(int i = 0; i < promotionData.AdditionalBikePartsSpecialData.Count; ++i)
				{
					if(tierQuantity.ContainsKey(promotionData.AdditionalBikePartsSpecialData[i].Item.Level))
					{
						tierQuantity[promotionData.AdditionalBikePartsSpecialData[i].Item.Level] += promotionData.AdditionalBikePartsSpecialData[i].Quantity;
					}
					else
					{
						tierQuantity.Add(promotionData.AdditionalBikePartsSpecialData[i].Item.Level, promotionData.AdditionalBikePartsSpecialData[i].Quantity);
					}
				}
			}
			else
			{
				for(int i = 0; i < promotionData.BikePartsSpecialData.Count; ++i)
				{
					if(tierQuantity.ContainsKey(promotionData.BikePartsSpecialData[i].Item.Level))
					{
						tierQuantity[promotionData.BikePartsSpecialData[i].Item.Level] += promotionData.BikePartsSpecialData[i].Quantity;
					}
					else
					{
						tierQuantity.Add(promotionData.BikePartsSpecialData[i].Item.Level, promotionData.BikePartsSpecialData[i].Quantity);
					}
				}
			}

			if(topBikePartsLine != null)
			{
				topBikePartsLine.SetActive(false);
			}
			if(bottomBikePartsLine != null)
			{
				bottomBikePartsLine.SetActive(false);
			}

			for(int i = 0; i < bikePartElements.Count; ++i)
			{
				bikePartElements[i].SetActive(false);
			}

			int correctEntry = 0;
			// Every level is shown as a FRAME part with its summed quantity. Levels beyond the
			// number of elements are dropped, and it is each element's parent that gets activated.
			foreach(var tier in tierQuantity)
			{
				if(bikePartElements.Count > correctEntry)
				{
					bikePartElements[correctEntry].SetData(BikePartType.FRAME, tier.Key, tier.Value, true, true);
					bikePartElements[correctEntry].transform.parent.gameObject.SetActive(true);
					correctEntry++;
				}
			}
		}
	}
}
