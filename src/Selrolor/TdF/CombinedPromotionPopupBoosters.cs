/*
 * Lists promotion boosters one per element. Setup hides both lines and every element, then fills
 * elements in list order with each entry's quantity and type and activates the element's parent.
 * Entries beyond the element count are not shown.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Selrolor.FenvaLin;

namespace Selrolor.TdF
{
	public class CombinedPromotionPopupBoosters : MonoBehaviour
	{
		[SerializeField] private List<BoosterViewWithQuantity> boosterElements;
		[SerializeField] private GameObject topLine;
		[SerializeField] private GameObject bottomLine;
		
		public void Setup(List<BoosterRewardData> list, Action<int, string> fillDescriptionParam)
		{
			if(topLine != null)
			{
				topLine.SetActive(false);
			}
			if(bottomLine != null)
			{
				bottomLine.SetActive(false);
			}
			
			for(int i = 0; i < boosterElements.Count; ++i)
			{
				boosterElements[i].gameObject.SetActive(false);
			}
		
			int correctEntry = 0;
			for(int i = 0; i < list.Count; ++i)
			{
				if(boosterElements.Count > correctEntry)
				{
					boosterElements[correctEntry].Setup(list[i].Quantity, list[i].BoosterType);
					boosterElements[correctEntry].transform.parent.gameObject.SetActive(true);
					correctEntry++;
				}
			}			
		}
	}
}
