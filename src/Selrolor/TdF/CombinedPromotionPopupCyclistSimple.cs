/*
 * Shows a promoted cyclist through a rarity frame and a portrait. Setup finds the static entry for
 * CyclistIdDataToGive, resets both rarity images to white, gives them the same material, and then
 * loads the portrait from portraits-gfx.
 */
using System;
using System.Collections.Generic;
using TdF.ResourcesManagement.Loading;
using UnityEngine;
using UnityEngine.UI;

namespace Selrolor.TdF
{
	public class CombinedPromotionPopupCyclistSimple : MonoBehaviour
	{
		[SerializeField] private Image cyclistRarityImageLeft;
		[SerializeField] private Image cyclistRarityImageRight;
		[SerializeField] private List<Material> rarityMaterials;
		
		[SerializeField] private Image cyclistPortraitImage;
		
		public void Setup(PromotionData promotionData, Action<int, string> fillDescriptionParam)
		{
			CyclistStaticData staticData = GameDataManager.Instance.CyclistsStaticDataList.Find(c => c.CyclistId == promotionData.CyclistIdDataToGive);

			cyclistRarityImageLeft.color = Color.white;
			cyclistRarityImageRight.color = Color.white;
			// Needs at least six materials; LeagueLevel picks one with a minus-one offset, so
			// level 3 uses index 2.
			if(rarityMaterials != null && rarityMaterials.Count >= 6)
			{
				int correctIndex = (int)staticData.LeagueLevel - 1; 
				cyclistRarityImageLeft.material = rarityMaterials[correctIndex];
				cyclistRarityImageRight.material = rarityMaterials[correctIndex];
			}
			else
			{
				Debug.LogError("CombinedPromotionPopupCyclistSimple::Setup - rarity materials list is not correct!");
			}

			SpriteLoader.LoadSprite(cyclistPortraitImage, "portraits-gfx", staticData.Portrait, false, false);
		}
	}
}
