/*
 * Shows a bike part reward as an icon plus a quantity label, with the text optionally copied into
 * an outline label. SetData activates the object, writes the amount, then loads the icon sprite
 * either from the generic bike part entry or from the item database entry for the given part type.
 */
using Selrolor.FenvaLin;
using FenvaLin.ResourcesManagement.Loading;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using TdF.ResourcesManagement;
using TdF.ResourcesManagement.Loading;

public class BikePartRewardView : MonoBehaviour
{
    public GameObject GameObject;
    public Image Icon;
    public TextMeshProUGUI Amount;
    public TextMeshProUGUI AmountOutline;

	public void SetActive( bool isActive)
	{
		GameObject.SetActive(isActive);
	}
	
    public void SetData(BikePartType partType, uint quantity, bool addX = true, bool showGenericIcon = false)
    {
        GameObject.SetActive(true);

		// With addX true and quantity 3 this gives "x3"; with addX false it gives "3".
		Amount.text = (addX ? "x" : string.Empty) + quantity;
        // The outline label is optional and receives the finished text, so both labels always
        // match.
        if (AmountOutline != null) {
            AmountOutline.text = Amount.text;

        }

        if (showGenericIcon)
        {
            SpriteLoader.LoadSprite(Icon, "bike-parts-gfx", "genericBikePart");
        }
        else
        {
            // The level is fixed at 2, so each case reads index 1 (level-1) of that part type's
            // list, and the list must hold at least two entries. A part type with no case here
            // leaves whatever sprite Icon already had.
            int level = 2;
            switch (partType)
            {
                case BikePartType.FRAME:
                    var frame = ItemDatabase.Instance.GetBikePartList(BikePartType.FRAME) [(level-1)];
                    SpriteLoader.LoadSprite(Icon, frame.BundleName, frame.ImageName);
                    break;
                case BikePartType.HANDLEBAR:
                    var handlebar = ItemDatabase.Instance.GetBikePartList (BikePartType.HANDLEBAR) [(level-1)];
                    SpriteLoader.LoadSprite(Icon, handlebar.BundleName, handlebar.ImageName);
                    break;
                case BikePartType.PEDAL:
                    var pedal = ItemDatabase.Instance.GetBikePartList(BikePartType.PEDAL) [(level-1)];
                    SpriteLoader.LoadSprite(Icon, pedal.BundleName, pedal.ImageName);
                    break;
                case BikePartType.SHIFTER:
                    var shifter = ItemDatabase.Instance.GetBikePartList(BikePartType.SHIFTER) [(level-1)];
                    SpriteLoader.LoadSprite(Icon, shifter.BundleName, shifter.ImageName);
                    break;
                case BikePartType.WHEEL:
                    var wheel = ItemDatabase.Instance.GetBikePartList(BikePartType.WHEEL) [(level-1)];
                    SpriteLoader.LoadSprite(Icon, wheel.BundleName, wheel.ImageName);
                    break;
            }
        }

    }
}
