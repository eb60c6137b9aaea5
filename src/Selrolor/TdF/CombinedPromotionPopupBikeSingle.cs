/*
 * Shows all promotion bike parts as a single FRAME element. Setup sums the quantities of the main
 * or the additional bike-part list, while SetupCount takes a ready total; both pass the same fixed
 * second argument, 2.
 */
using System;
using UnityEngine;

namespace Selrolor.TdF
{
	public class CombinedPromotionPopupBikeSingle : MonoBehaviour
	{
		[SerializeField] private BikePartRewardViewWithLevel bikePartElement;

		public void Setup(PromotionData promotionData, Action<int, string> fillDescriptionParam, bool handleAdditional = false)
		{
			int quantity = 0;

			if(handleAdditional)
			{
				for(int i = 0; i < promotionData.AdditionalBikePartsSpecialData.Count; ++i)
				{
					quantity += promotionData.AdditionalBikePartsSpecialData[i].Quantity;
				}
			}
			else
			{
				for(int i = 0; i < promotionData.BikePartsSpecialData.Count; ++i)
				{
					quantity += promotionData.BikePartsSpecialData[i].Quantity;
				}
			}

			bikePartElement.SetData(BikePartType.FRAME, 2, quantity, true, true);
		}

		public void SetupCount(int totalCount)
		{
			bikePartElement.SetData(BikePartType.FRAME, 2, totalCount, true, true);
		}
	}
}
