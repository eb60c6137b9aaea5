/*
 * Shows a booster total on one tile whose icon cycles through booster types. Setup sums the
 * quantities from a reward list and keeps every entry's type, in order and with repeats, while
 * SetupCount uses a fixed list of five types. Both hide the object when the total is zero or less,
 * load the first two types into the icons, and start the cycle at index 1. Update then cross-fades
 * icon2 between types.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Selrolor.TdF
{
	public class CombinedPromotionPopupBoostersSingle : MonoBehaviour
	{
		[SerializeField] private TextMeshProUGUI quantityLabel;
		[SerializeField] private TextMeshProUGUI quantityLabelShadow;
		[SerializeField] private Image icon1;
		[SerializeField] private Image icon2;
		/// <summary>
		/// Seconds that a fade lasts, while iconChangePauseTime is the hold after it; one cycle
		/// step takes their sum.
		/// </summary>
		[SerializeField] private float iconChangeTime;
		[SerializeField] private float iconChangePauseTime;		
		private List<BoosterType> typesToAnimate;
		/// <summary>
		/// Counts down from pause plus change time. It starts at 0, so the first Update already
		/// swaps an icon.
		/// </summary>
		private float fadeTimer;
		private bool fadeIn;
		private int currentIconIndex;

		public void Setup(List<BoosterRewardData> list, Action<int, string> fillDescriptionParam)
		{
			int totalQuantity = 0;
			typesToAnimate = new List<BoosterType>();
			for(int i = 0; i < list.Count; ++i)
			{
				totalQuantity += list[i].Quantity;
				typesToAnimate.Add(list[i].BoosterType);
			}
			if(totalQuantity > 0 && typesToAnimate != null && typesToAnimate.Count > 0)
			{
				gameObject.SetActive(true);
				quantityLabel.text = totalQuantity.ToString();
				quantityLabelShadow.text = totalQuantity.ToString();
				BoosterStaticData.LoadCorrectIcon(icon1, typesToAnimate[0]);
				BoosterStaticData.LoadCorrectIcon(icon2, typesToAnimate.Count > 1 ? typesToAnimate[1] : typesToAnimate[0]);
				currentIconIndex = 1;
			}
			else
			{
				gameObject.SetActive(false);
			}
		}

		public void SetupCount(int totalAmount)
		{
			typesToAnimate = new List<BoosterType>{BoosterType.BOOSTER_TYPE_1_CANNONBALL, BoosterType.BOOSTER_TYPE_2_TEAM_MORALE, BoosterType.BOOSTER_TYPE_4_DANCER, BoosterType.BOOSTER_TYPE_7_FLAT_TIRE, BoosterType.BOOSTER_TYPE_8_POLICEMAN};
			if(totalAmount > 0 && typesToAnimate != null && typesToAnimate.Count > 0)
			{
				gameObject.SetActive(true);
				quantityLabel.text = totalAmount.ToString();
				quantityLabelShadow.text = totalAmount.ToString();
				BoosterStaticData.LoadCorrectIcon(icon1, typesToAnimate[0]);
				BoosterStaticData.LoadCorrectIcon(icon2, typesToAnimate.Count > 1 ? typesToAnimate[1] : typesToAnimate[0]);
				currentIconIndex = 1;
			}
			else
			{
				gameObject.SetActive(false);
			}
		}

		private void Update()
		{
			AnimateIcon();
		}

		private void AnimateIcon()
		{
			// A single type never animates, so icon2's colour is left as it is.
			if(typesToAnimate != null && typesToAnimate.Count > 1)
			{
				fadeTimer -= Time.unscaledDeltaTime;
				// perc runs from 1 to 0 during the fade and goes below 0 for the pause. For
				// example, a change time of 1 and a pause of 2 reset the timer to 3, fade between
				// 3 and 2, and then hold down to 0.
				float perc = (fadeTimer - this.iconChangePauseTime) / iconChangeTime;
				// When fadeIn is set, icon2's alpha falls with perc; otherwise it rises as 1 -
				// perc.
				float correctPerc = fadeIn ? perc : 1 - perc;
				icon2.color = new Color(1, 1, 1, correctPerc);
				bool fade = fadeTimer <= 0;
				if(fade)
				{
					fadeTimer = this.iconChangePauseTime + iconChangeTime;

					fadeIn = !fadeIn;

					currentIconIndex++;
					
					// The index wraps to 0 past the last type, so with types A, B and C the
					// sequence after setup is C, A, B, C and so on.
					if(currentIconIndex >= typesToAnimate.Count)
					{
						currentIconIndex = 0;
					}

					BoosterType displayBoosterType = typesToAnimate[currentIconIndex];
					// When fadeIn becomes true, the next type goes into icon1 while icon2's alpha
					// drops; when it becomes false, the next type goes into icon2 while its alpha
					// rises.
					BoosterStaticData.LoadCorrectIcon(fadeIn ? icon1 : icon2, displayBoosterType);
				}
			}
		}

	}
}
