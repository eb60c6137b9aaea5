/*
 * Summarizes a bike part reward across levels 2 to 10 in one row, with a quantity label per level,
 * a total and an icon. Setup first shows the first indexShown+1 label and background pairs, then
 * fills all nine labels in ascending level order through SetupBikePartLabel. That helper returns
 * each quantity, so Setup can sum them and track the highest level with a nonzero amount, and this
 * level picks the database entry used for the icon.
 */
using FenvaLin.ResourcesManagement.Loading;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using FenvaLin;
using TdF.ResourcesManagement;
using TdF.Localization;
using TdF.ResourcesManagement;
using Selrolor.TdF;
using TdF.ResourcesManagement.Loading;


namespace Selrolor.FenvaLin
{
	public class BikePartRewardViewWithAllLevels : MonoBehaviour
	{

		[SerializeField]
		private Image icon;
		[SerializeField]
		private TextMeshProUGUI nameLabel;
		[SerializeField]
		private TextMeshProUGUI totalAmount;

		[SerializeField]
		private List<TextMeshProUGUI> labelsList;

		[SerializeField]
		private List<Image> backgroundsList;

        public void Setup(int indexShown, BikePartType type, BikePartItemReward lvl2, BikePartItemReward lvl3, BikePartItemReward lvl4, BikePartItemReward lvl5, BikePartItemReward lvl6, BikePartItemReward lvl7, BikePartItemReward lvl8, BikePartItemReward lvl9, BikePartItemReward lvl10, List<Color> levelsColors)
		{
            // The loop stops at the shorter list. With indexShown 2, indices 0 to 2 (levels 2 to
            // 4) are shown and the rest hidden.
            for (int i = 0; i < labelsList.Count && i < backgroundsList.Count; i++)
            {
                labelsList[i].gameObject.SetActive(i <= indexShown);
                backgroundsList[i].gameObject.SetActive(i <= indexShown);
            }

            // Starting at 2 means that when every reward is null or zero, the icon falls back to
            // the level 2 part.
            int highestLevelAquired = 2;
            int totalQuantity = 0;
            int thisLabelQuantity;

            //lvl2
            thisLabelQuantity = SetupBikePartLabel(lvl2, labelsList[0], levelsColors[0]);
            // Levels are processed in ascending order, so each later nonzero level overwrites the
            // earlier one. For example lvl3 = 2, lvl5 = 1 and the rest null give highest level 5
            // and total 3. All nine labels and colors are indexed whatever indexShown is, so both
            // lists need at least nine entries.
            totalQuantity += thisLabelQuantity;
            if (thisLabelQuantity > 0) highestLevelAquired = 2;

            //lvl3
            thisLabelQuantity = SetupBikePartLabel(lvl3, labelsList[1], levelsColors[1]);
            totalQuantity += thisLabelQuantity;
            if (thisLabelQuantity > 0) highestLevelAquired = 3;

            //lvl4
            thisLabelQuantity = SetupBikePartLabel(lvl4, labelsList[2], levelsColors[2]);
            totalQuantity += thisLabelQuantity;
            if (thisLabelQuantity > 0) highestLevelAquired = 4;

            //lvl5
            thisLabelQuantity = SetupBikePartLabel(lvl5, labelsList[3], levelsColors[3]);
            totalQuantity += thisLabelQuantity;
            if (thisLabelQuantity > 0) highestLevelAquired = 5;

            //lvl6
            thisLabelQuantity = SetupBikePartLabel(lvl6, labelsList[4], levelsColors[4]);
            totalQuantity += thisLabelQuantity;
            if (thisLabelQuantity > 0) highestLevelAquired = 6;

            //lvl7
            thisLabelQuantity = SetupBikePartLabel(lvl7, labelsList[5], levelsColors[5]);
            totalQuantity += thisLabelQuantity;
            if (thisLabelQuantity > 0) highestLevelAquired = 7;

            //lvl8
            thisLabelQuantity = SetupBikePartLabel(lvl8, labelsList[6], levelsColors[6]);
            totalQuantity += thisLabelQuantity;
            if (thisLabelQuantity > 0) highestLevelAquired = 8;

            //lvl9
            thisLabelQuantity = SetupBikePartLabel(lvl9, labelsList[7], levelsColors[7]);
            totalQuantity += thisLabelQuantity;
            if (thisLabelQuantity > 0) highestLevelAquired = 9;

            //lvl10
            thisLabelQuantity = SetupBikePartLabel(lvl10, labelsList[8], levelsColors[8]);
            totalQuantity += thisLabelQuantity;
            if (thisLabelQuantity > 0) highestLevelAquired = 10;

            // The entry is matched on its Level field rather than on its list position.
            var shownBikePart = ItemDatabase.Instance.GetBikePartList(type).Find(
                b => { return b.Level == highestLevelAquired; });
            SpriteLoader.LoadSprite(icon, shownBikePart.BundleName, shownBikePart.ImageName, false, true);
            // The part type's enum name serves as the localization key for the displayed name.
            nameLabel.text = LocalizationManager.Instance.GetLocalizedString(type.ToString());
            totalAmount.text = "x" + totalQuantity;
		}

        /// <summary>
        /// A null reward shows "x0" in grey (158/255 per channel) and counts as zero. A non-null
        /// reward shows its quantity in the level color, even when that quantity is 0.
        /// </summary>
        private int SetupBikePartLabel(BikePartItemReward b, TextMeshProUGUI label, Color defaultColor)
        {
            if (b != null)
            {
                label.text = "x" + b.Quantity;
                label.color = defaultColor;

                return b.Quantity;
            }
            else
            {
                label.text = "x0";
                label.color = new Color(158f / 255, 158f / 255, 158f / 255, 1);

                return 0;
            }
        }
	}
}
