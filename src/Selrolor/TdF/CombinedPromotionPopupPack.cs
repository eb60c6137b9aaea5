/*
 * Loads a pack icon from iap-packs-gfx. The name is matched against the shop packs by NameLocId
 * and the match's PackImageName is used, or the name itself when nothing matches. Setup reads the
 * name from the promotion, while SetupPack takes it directly.
 */
using System;
using TdF.ResourcesManagement;
using TdF.ResourcesManagement.Loading;
using UnityEngine;
using UnityEngine.UI;

namespace Selrolor.TdF
{
	public class CombinedPromotionPopupPack : MonoBehaviour
	{
		[SerializeField] private Image icon;

		public void Setup(PromotionData promotionData, Action<int, string> fillDescriptionParam)
		{
			string packName = promotionData.StaticData.PackNameToGive;
			var packItem = ItemDatabase.Instance.GetShopPacksList().Find(p => p.NameLocId.Equals(packName));
			string iconPath = packItem != null ? packItem.PackImageName : packName;

			SpriteLoader.LoadSprite(icon, "iap-packs-gfx", iconPath, false, true);
		}

		public void SetupPack(string packName)
		{
			var packItem = ItemDatabase.Instance.GetShopPacksList().Find(p => p.NameLocId.Equals(packName));
			string iconPath = packItem != null ? packItem.PackImageName : packName;

			SpriteLoader.LoadSprite(icon, "iap-packs-gfx", iconPath, false, true);
		}
	}
}
