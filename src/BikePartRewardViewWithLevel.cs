/*
 * Shows a bike part reward with icon, quantity and level, where each text can be mirrored into an
 * optional outline label. SetData activates the parent, formats both texts, then loads the icon
 * from the generic entry or from the database entry that matches the requested level.
 */
using FenvaLin.ResourcesManagement.Loading;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using TdF.ResourcesManagement;
using TdF.ResourcesManagement.Loading;

public class BikePartRewardViewWithLevel : MonoBehaviour
{
    [SerializeField]
    GameObject parent;
    [SerializeField]
    Image icon;
    [SerializeField]
    TextMeshProUGUI amountLabel;
    [SerializeField]
    TextMeshProUGUI amountLabelOutline;
    [SerializeField]
    TextMeshProUGUI levelLabel;
    [SerializeField]
    TextMeshProUGUI levelLabelOutline;

	public void SetActive( bool isActive)
	{
		parent.SetActive(isActive);
	}
	
    public void SetData(BikePartType partType, int bikePartLevel, int quantity, bool addX = true, bool useGenericBikePartIcon = false)
    {
		parent.SetActive(true);
		
		string qty = (addX ? "x" : string.Empty) + quantity;

        if(amountLabel != null)
            amountLabel.text = qty;
        
        if (amountLabelOutline != null)
            amountLabelOutline.text = qty;

        // Level 4 gives "4" on one line and "lvl" below it; levelLabel itself is not null-checked,
        // so it must be assigned.
        string level = bikePartLevel + "\nlvl";
        levelLabel.text = level;
        if(levelLabelOutline != null)
            levelLabelOutline.text = level; 

        
        if (useGenericBikePartIcon)
        {
            SpriteLoader.LoadSprite(icon, "bike-parts-gfx", "genericBikePart");
        }
        else
        {
            var bikeParts = ItemDatabase.Instance.GetBikePartList(partType);
            // Levels are 1-based: level 3 reads index 2 and does so only when the list has more
            // than two entries. Otherwise the icon keeps its previous sprite.
            if (bikeParts != null && bikeParts.Count > bikePartLevel -1  )
            {   
                BikePartItem item = bikeParts[(bikePartLevel - 1)];
                SpriteLoader.LoadSprite(icon, item.BundleName, item.ImageName);

            }
        }
    }
}
