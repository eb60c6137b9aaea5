/*
 * Shows one clan event reward pack (name, image, point total and a progress slider) and plays a
 * staggered reveal of the points earned. Setup fills in the static parts, shows the previous
 * progress and schedules the fill and optional hide through Coroutiner delays keyed by delayIndex.
 * StartFillAnimation stores start and target values that Update then interpolates each frame over
 * FILL_TIME. Tapping the view opens the matching shop pack purchase modal.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using TdF.Localization;
using Selrolor.CrossPromo.CrossPromoInternal;
using Selrolor.FenvaLin;

namespace Selrolor.TdF
{

public class ClanEventPackView : MonoBehaviour
{
	public const int PACK_VIEW_WIDTH = 810;
	[SerializeField] private TextMeshProUGUI packNameLabel;
	[SerializeField] private TextMeshProUGUI pointsLabel;
	[SerializeField] private TextMeshProUGUI pointsLabelShadow;
	[SerializeField] private Image packImage;
	[SerializeField] private Image pointsRangeImage;
	[SerializeField] private Image highlightImage;
	[SerializeField] private Slider pointsSlider;
	[SerializeField] private GenericAnimationScaleChange hideAnimation;

	/// <summary>
	/// Countdown to the next label refresh, so the number ticks every 0.05 seconds instead of every
	/// frame.
	/// </summary>
	private float pointsLabelAnimUpdateTimer = 0.05f;
	
	private float fillAmountToStart;
	private float fillAmountToSet;
	private const float FILL_TIME = 1f;
	private const float HIDE_TIME = 0.6f;
	private float fillTimer;
	private PackRewardStaticData packStaticDataReference;
	private float pointsLabelTimer = 0;
	private int maxPoints;
	int startPointsLabelAnim;
	int targetPointsLabelAnim;
	
	void Update()
	{
		if (fillTimer > 0f)
		{
			fillTimer -= Time.deltaTime;
			if (fillTimer < 0f)
				fillTimer = 0f;
			// Progress runs from 0 to 1 as fillTimer falls from FILL_TIME to 0, which moves the
			// slider linearly from fillAmountToStart to fillAmountToSet.
			float value = 1f - (fillTimer / FILL_TIME);
			if (pointsSlider != null)
				pointsSlider.value = fillAmountToStart + (fillAmountToSet - fillAmountToStart) * value;
		}

		// The label only counts when the two point values differ and a fill has started, because
		// only StartFillAnimation sets pointsLabelTimer above zero.
		if (startPointsLabelAnim != targetPointsLabelAnim && pointsLabelTimer > 0)
		{
			pointsLabelAnimUpdateTimer -= Time.deltaTime;
			pointsLabelTimer -= Time.deltaTime;

			if (pointsLabelAnimUpdateTimer <= 0)
			{
				pointsLabelAnimUpdateTimer += 0.05f;

				if (pointsLabelTimer > 0)
					SetPointsLabel(targetPointsLabelAnim - Mathf.FloorToInt((targetPointsLabelAnim - startPointsLabelAnim) * (pointsLabelTimer/ FILL_TIME)) );
				else
					SetPointsLabel(targetPointsLabelAnim);
			}
		}
	}
	
	
	public void Setup(PackRewardStaticData _packStaticDataReference,  string packName, string packImageName, string packImageBundle, int currentPoints, int previousPoints, int pointsNeededToGetReward, bool highlight, bool deactivate, float packReachPercentage, float packReachPreviousPercentage, bool toHide, int delayIndex, bool hideProgressBarCompletely)
	{
		packStaticDataReference = _packStaticDataReference;
		
		if (packName != null && packImageName != null && packImageBundle != null)
		{
			packNameLabel.text = LocalizationManager.Instance.GetLocalizedString(packName);
			global::TdF.ResourcesManagement.Loading.SpriteLoader.LoadSprite(packImage, packImageBundle, packImageName, false, false);
		}
		// A deactivated pack is tinted to half grey.
		packImage.color = deactivate ? new Color(0.5f, 0.5f, 0.5f) : new Color(1f, 1f, 1f);
		maxPoints = pointsNeededToGetReward; 

		if (highlightImage != null)
			highlightImage.gameObject.SetActive(highlight);

		// Each index adds one fill plus hide slot of 1.6 seconds. Index 0 fills from 0.6 to 1.6
		// seconds and index 1 from 2.2 to 3.2, so packs animate one after another.
		float timeToStart = (delayIndex + 1) * (FILL_TIME + HIDE_TIME);

		// With no earlier progress, the bar and label wait at zero. The fill below is still
		// scheduled unless hideProgressBarCompletely is set.
		if (hideProgressBarCompletely || packReachPreviousPercentage <= 0)
		{
			HideProgressBar();
			SetPointsLabel(0);
			
			startPointsLabelAnim = 0;
			targetPointsLabelAnim = 0;
		}
		else
		{
			pointsSlider.value = packReachPreviousPercentage;
			SetPointsLabel(previousPoints);
			
			startPointsLabelAnim = previousPoints;
			targetPointsLabelAnim = previousPoints;
		}
		
		if (!hideProgressBarCompletely)
			Coroutiner.CallMethodWithDelay(() => StartFillAnimation(packReachPercentage,  packReachPreviousPercentage, previousPoints , currentPoints ), timeToStart - FILL_TIME);

		if (toHide)
			Coroutiner.CallMethodWithDelay(StartHideAnimation, timeToStart);
	}

	private void SetPointsLabel(int pts)
	{
		if (pointsLabel != null)
		{
			pointsLabel.text =
				pts + " / " + maxPoints + " " + LocalizationManager.Instance.GetLocalizedString("ID_PTS");
			if (pointsLabelShadow != null)
				pointsLabelShadow.text = pointsLabel.text;
		}
	}

	public void HideProgressBar()
	{
		if (pointsSlider != null)
		{
			pointsSlider.value = 0f;
			fillAmountToStart = 0f;
			fillAmountToSet = 0f;
			fillTimer = 0f;
		}
	}

	private void StartFillAnimation(float packReachPercentage,  float packReachPreviousPercentage, int previousPoints, int currentPoints)
	{
		if (pointsSlider != null)
		{
			pointsSlider.value = packReachPreviousPercentage;
			fillAmountToStart = packReachPreviousPercentage;
			fillAmountToSet = packReachPercentage;
			// The slider only animates upward. If progress did not grow, it stays at the previous
			// value, but the label still counts.
			fillTimer = packReachPreviousPercentage < packReachPercentage ? ClanEventPackView.FILL_TIME : 0;
		}

		startPointsLabelAnim = previousPoints;
		targetPointsLabelAnim = currentPoints;
		pointsLabelTimer = FILL_TIME;
	}

	private void StartHideAnimation()
	{
		if (hideAnimation != null)
		{
			hideAnimation.Restart();
			// The view is turned off 0.5 seconds after the scale animation restarts.
			Coroutiner.CallMethodWithDelay(Hide, 0.5f);
		}
		else
			Hide();
	}

	private void Hide()
	{
		gameObject.SetActive(false);
	}

	public void Tapped()
	{
		if (packStaticDataReference != null)
		{
			// Matches a shop pack by comparing its NameLocId to this reward's pack name. If
			// nothing matches, the tap does nothing.
			global::TdF.ResourcesManagement.ShopPackItem pack = global::TdF.ResourcesManagement.ItemDatabase.Instance.GetShopPacksList().Find(p => p.NameLocId.Equals(packStaticDataReference.RewardPackName));
			if (pack != null)
			{
				ScreenManager.Instance.BuyShopPackModal.setData(pack, true);
				ScreenManager.Instance.BuyShopPackModal.Open(null);
			}
		}
	}
}

}
