/*
 * Fills and drives a confirmation modal for buying a shop pack. setData maps a ShopPackItem's card
 * probabilities, coin rewards and bike part count onto reward widgets, then sets up either an
 * in-game currency price button or a store price button, depending on whether the pack carries an
 * IAP label. setDataForBikePartsPack fills the same modal for a parts pack, with fixed currency
 * amounts and per-level part counts, and always uses the non-IAP button. The isIAP and iapPackage
 * fields are written by setData and read by RefreshAdsModifier, so they must be assigned before it
 * runs. Open restores the buttons that onConfirm hides, and onConfirm hands the purchase to
 * confirmCallback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TdF.Localization;
using FenvaLin.ResourcesManagement;
using TdF.ResourcesManagement;
using TdF.Shop;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
public class BuyShopPackModalController : AbstractModalController {
	public GameObject loader;
	private bool thinking = false;

	[SerializeField]
	private TextMeshProUGUI titleLabel;
	[SerializeField]
	private GameObject descriptionContainer;
	[SerializeField]
	private GameObject contentContainer;
	[SerializeField]
	private GameObject buttonContainer;

	[Header("RiderPart")]
	public GameObject RiderParent;
	public GameObject BronzeRarity;
	public GameObject SilverRarity;
	public GameObject GoldRarity;
	public GameObject PlatinumRarity;
	public GameObject DiamondRarity;
	public GameObject MasterRarity;
	
	[Header("SoftCurrencyReward")]
	public GameObject SoftCurrencyReward;
	public TextMeshProUGUI MinCoinsReward;
	public TextMeshProUGUI MaxCoinsReward;

	[Header("HardCurrencyReward")]
	public GameObject HardCurrencyReward;
	public TextMeshProUGUI MinCashReward;
	public TextMeshProUGUI MaxCashReward;

	//<summary>
	//Upgrade or equipment
	//</summary>
	[Header("BikePartsReward")]
	public GameObject BikePartsParent;
	public TextMeshProUGUI NumberOfBikeParts;
	public UnityEngine.UI.Image BikeImage;

	[Header("SpecificLevelOfBikePartsReward")]
	public List<TextMeshProUGUI> SpecificLevelOfBikePartsAmountLabels;
	
	[Header("ConfirmButton")]
	public TextMeshProUGUI CurrencyAmount;
	public TextMeshProUGUI CurrencyAmountShadow;
	public GameObject HardCurrencyImage;
	public GameObject SoftCurrencyImage;
	public Text IAPPrice;
	public GameObject buyLabel;
	public GameObject buyLabelShadow;
	public GameObject tutorialGlow;


	[Header("Ads Modifier")]
	public GameObject AdsModifierBackground;

	/// <summary>
	/// The close button is hidden while a mandatory tutorial runs, so the player cannot back out.
	/// The confirm button and loader are reset here because onConfirm hid the button and showed the
	/// loader on the previous use.
	/// </summary>
	public override void Open(UnityEngine.Object param = null){
		base.Open(param);
		buttonClose.gameObject.SetActive(!TutorialController.IsMandatoryTutorialInProgress());
		confirmButton.gameObject.SetActive(true);
		loader.SetActive(false);
	}

	/// <summary>
	/// Both buttons are hidden and the loader is shown before confirmCallback runs, so the purchase
	/// cannot be triggered twice. Nothing in this method brings the buttons back; the next Open
	/// does.
	/// </summary>
	public override void onConfirm(){
		SoundManager.Instance.PlaySound("MENU_SELECT");
		thinking = true; 
		buttonClose.gameObject.SetActive(false);
		confirmButton.gameObject.SetActive(false);
		loader.SetActive(true);
		confirmCallback();
	}

	/// <summary>
	/// Set by setData and read by RefreshAdsModifier. When isIAP is false, iapPackage may still
	/// hold a package from an earlier call, but the isIAP check short-circuits before it is used.
	/// </summary>
	bool isIAP;
	Selrolor.Playlive.Entities.IAPPackage iapPackage;
	/// <summary>
	/// With justPreview, the description and button areas are hidden and a different title key is
	/// used, so the modal only lists the pack's content.
	/// </summary>
	internal void setData(ShopPackItem shopPackItem, bool justPreview = false){
		titleLabel.text = LocalizationManager.Instance.GetLocalizedString(justPreview ? "ID_BUY_SHOP_CONTENT_TITLE" : "ID_BUY_SHOPPACK");

		descriptionContainer.SetActive(!justPreview);
		contentContainer.SetActive(true);
		buttonContainer.SetActive(!justPreview);

		//Carefull this name was changed in db, used to be ViewOrder
		isIAP = PackHasIAPLabel(shopPackItem.IAPLabel);

		//LETS START MAPPING DEM RARITIES
		BronzeRarity.SetActive(shopPackItem.BronzeCardProbability != 0);
		SilverRarity.SetActive(shopPackItem.SilverCardProbability != 0);
		GoldRarity.SetActive(shopPackItem.GoldCardProbability != 0);
		PlatinumRarity.SetActive(shopPackItem.PlatinumCardProbability != 0);
		DiamondRarity.SetActive(shopPackItem.DiamondCardProbability != 0);
		MasterRarity.SetActive(shopPackItem.MasterCardProbability != 0);

		// This reads activeSelf from the six rarity badges set just above, so it must stay after
		// them; the rider section shows if any rarity has a nonzero probability.
		RiderParent.gameObject.SetActive(BronzeRarity.activeSelf || SilverRarity.activeSelf || GoldRarity.activeSelf ||
			PlatinumRarity.activeSelf || DiamondRarity.activeSelf || MasterRarity.activeSelf);

		if(shopPackItem.SoftCurrencyRewards.Count > 0) {
			// Only the x component of each reward is used, rounded to an int. For example, x
			// values 150.4 and 300.6 give min 150 and max 301. The section is hidden when the
			// rounded max is 0 or less, even if the list is not empty.
			int maxCoins = shopPackItem.SoftCurrencyRewards.Max((r) => Mathf.RoundToInt(r.x));
			int minCoins = shopPackItem.SoftCurrencyRewards.Min((r) => Mathf.RoundToInt(r.x));
			SoftCurrencyReward.SetActive(maxCoins > 0);
			MinCoinsReward.text = minCoins.ToString();
			MaxCoinsReward.text = maxCoins.ToString();
		} else {
			SoftCurrencyReward.SetActive(false);
		}

		// Shop packs never show a hard currency reward here; only setDataForBikePartsPack can turn
		// it on.
		HardCurrencyReward.SetActive(false);

		for(int i = 0; i < SpecificLevelOfBikePartsAmountLabels.Count; i++) {
			// Each label's great-grandparent is the whole per-level row. All rows are hidden
			// because the modal is reused, and only setDataForBikePartsPack turns rows back on.
			SpecificLevelOfBikePartsAmountLabels[i].transform.parent.parent.parent.gameObject.SetActive(false);
		}

		//BIKE PARTS
		if(shopPackItem.MaxNumberOfBikeParts > 0){
			BikePartsParent.SetActive(true);
			// For example, a MaxNumberOfBikeParts of 5 shows "5 x".
			NumberOfBikeParts.text = shopPackItem.MaxNumberOfBikeParts + " x";

		}else{
			BikePartsParent.SetActive(false);
		}

		if(!isIAP) {
			SetupButton_NotIAP();
			int softCurrencyPrice = shopPackItem.GetSoftCurrencyPrice();
			int hardCurrencyPrice = shopPackItem.GetHardCurrencyPrice();
			// The button shows the larger of the two prices, and the icon follows whichever is
			// larger. For example, soft 0 and hard 50 show "50" with the hard currency icon. If
			// the two prices are equal, neither icon is shown.
			CurrencyAmount.text = CurrencyAmountShadow.text = Mathf.Max(softCurrencyPrice, hardCurrencyPrice).ToString();

			HardCurrencyImage.SetActive(hardCurrencyPrice > softCurrencyPrice);
			SoftCurrencyImage.SetActive(hardCurrencyPrice < softCurrencyPrice);

			// During this tutorial step, the price is replaced by the upper-cased localized free
			// text. The label is enlarged and stretched over 10–90% of the width and 20–80% of the
			// height, and the icons and buy labels are hidden.
			if(TutorialController.OUTGAME_TUTORIAL_II) {
				CurrencyAmount.text = LocalizationManager.Instance.GetLocalizedString("ID_FREE").ToUpper();
				CurrencyAmountShadow.gameObject.SetActive(false);
				CurrencyAmount.alignment = TextAlignmentOptions.CenterGeoAligned;
				CurrencyAmount.fontSizeMax = 200;
				CurrencyAmount.fontSize = 200;
				CurrencyAmount.rectTransform.anchorMin = new Vector2(0.1f, 0.2f);
				CurrencyAmount.rectTransform.anchorMax = new Vector2(0.9f, 0.8f);
				CurrencyAmount.rectTransform.anchoredPosition = Vector2.zero;

				HardCurrencyImage.SetActive(false);
				SoftCurrencyImage.SetActive(false);
				buyLabel.SetActive(false);
				buyLabelShadow.SetActive(false);
			}
		} else {
			SetupButton_IAP();
			// The IAP label is non-empty and not "-" here, as PackHasIAPLabel checked. If no
			// Feature package matches it, the price text is hidden instead of filled.
			iapPackage = GetIAPPackege(shopPackItem.IAPLabel);
			if(iapPackage != null) {
				UnityEngine.Purchasing.Product pr = IAPManager.Instance.GetStoreProduct(iapPackage.Content.StoreId);
				IAPPrice.text = pr.metadata.localizedPriceString;
			} else {
				IAPPrice.gameObject.SetActive(false);
			}
		}
		// Called after isIAP and iapPackage are set for this pack, since it depends on both.
		RefreshAdsModifier();
		if(tutorialGlow != null) {
			tutorialGlow.SetActive(TutorialController.IsMandatoryTutorialInProgress());
		}
	}


	/// <summary>
	/// Each currency shows as a range whose minimum and maximum are the same value. For example,
	/// softCurrency 200 shows "200" and "200". A zero or negative amount hides that reward section.
	/// </summary>
	internal void setDataForBikePartsPack(Selrolor.TdF.BikePartsEventPackStaticData partsPack, int softCurrency, int hardCurrency, bool justPreview = false){
		titleLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_BUY_SHOP_CONTENT_TITLE");

		descriptionContainer.SetActive(!justPreview);
		contentContainer.SetActive(true);
		buttonContainer.SetActive(!justPreview);

		isIAP = false;

		RiderParent.gameObject.SetActive(false);

		if(softCurrency > 0) {
			int maxCoins = softCurrency;
			int minCoins = softCurrency;
			SoftCurrencyReward.SetActive(maxCoins > 0);
			MinCoinsReward.text = minCoins.ToString();
			MaxCoinsReward.text = maxCoins.ToString();
		} else {
			SoftCurrencyReward.SetActive(false);
		}
		
		if(hardCurrency > 0) {
			int maxCash = hardCurrency;
			int minCash = hardCurrency;
			HardCurrencyReward.SetActive(maxCash > 0);
			MinCashReward.text = minCash.ToString();
			MaxCashReward.text = maxCash.ToString();
		} else {
			HardCurrencyReward.SetActive(false);
		}

		//BIKE PARTS TO LEVELS
		BikePartsParent.SetActive(false);

		// This needs at least 9 labels. Index 0 maps to level 2 and index 8 to level 10. Rows with
		// a count of 0 are hidden, but their text is still written. With fewer labels, the rows
		// stay hidden as setData left them.
		if(SpecificLevelOfBikePartsAmountLabels != null && SpecificLevelOfBikePartsAmountLabels.Count >= 9) {
			SpecificLevelOfBikePartsAmountLabels[0].transform.parent.parent.parent.gameObject.SetActive(partsPack.BikePartsLvl2 > 0);
			SpecificLevelOfBikePartsAmountLabels[0].text = partsPack.BikePartsLvl2.ToString() + " x";
			SpecificLevelOfBikePartsAmountLabels[1].transform.parent.parent.parent.gameObject.SetActive(partsPack.BikePartsLvl3 > 0);
			SpecificLevelOfBikePartsAmountLabels[1].text = partsPack.BikePartsLvl3.ToString() + " x";
			SpecificLevelOfBikePartsAmountLabels[2].transform.parent.parent.parent.gameObject.SetActive(partsPack.BikePartsLvl4 > 0);
			SpecificLevelOfBikePartsAmountLabels[2].text = partsPack.BikePartsLvl4.ToString() + " x";
			SpecificLevelOfBikePartsAmountLabels[3].transform.parent.parent.parent.gameObject.SetActive(partsPack.BikePartsLvl5 > 0);
			SpecificLevelOfBikePartsAmountLabels[3].text = partsPack.BikePartsLvl5.ToString() + " x";
			SpecificLevelOfBikePartsAmountLabels[4].transform.parent.parent.parent.gameObject.SetActive(partsPack.BikePartsLvl6 > 0);
			SpecificLevelOfBikePartsAmountLabels[4].text = partsPack.BikePartsLvl6.ToString() + " x";
			SpecificLevelOfBikePartsAmountLabels[5].transform.parent.parent.parent.gameObject.SetActive(partsPack.BikePartsLvl7 > 0);
			SpecificLevelOfBikePartsAmountLabels[5].text = partsPack.BikePartsLvl7.ToString() + " x";
			SpecificLevelOfBikePartsAmountLabels[6].transform.parent.parent.parent.gameObject.SetActive(partsPack.BikePartsLvl8 > 0);
			SpecificLevelOfBikePartsAmountLabels[6].text = partsPack.BikePartsLvl8.ToString() + " x";
			SpecificLevelOfBikePartsAmountLabels[7].transform.parent.parent.parent.gameObject.SetActive(partsPack.BikePartsLvl9 > 0);
			SpecificLevelOfBikePartsAmountLabels[7].text = partsPack.BikePartsLvl9.ToString() + " x";
			SpecificLevelOfBikePartsAmountLabels[8].transform.parent.parent.parent.gameObject.SetActive(partsPack.BikePartsLvl10 > 0);
			SpecificLevelOfBikePartsAmountLabels[8].text = partsPack.BikePartsLvl10.ToString() + " x";
		}

		SetupButton_NotIAP();

		AdsModifierBackground.SetActive(false);
	}


	/// <summary>
	/// Shows only the store price text and hides every in-game currency element on the button.
	/// </summary>
	void SetupButton_IAP() {
		IAPPrice.gameObject.SetActive(true);
		CurrencyAmount.gameObject.SetActive(false);
		CurrencyAmountShadow.gameObject.SetActive(false);
		HardCurrencyImage.SetActive(false);
		SoftCurrencyImage.SetActive(false);
		buyLabel.SetActive(false);
		buyLabelShadow.SetActive(false);
	}

	/// <summary>
	/// Shows the amount and buy labels but leaves the currency icons untouched; the caller decides
	/// which icon to show.
	/// </summary>
	void SetupButton_NotIAP() {
		IAPPrice.gameObject.SetActive(false);
		CurrencyAmount.gameObject.SetActive(true);
		CurrencyAmountShadow.gameObject.SetActive(true);
		buyLabel.SetActive(true);
		buyLabelShadow.SetActive(true);
	}
	
	
	/// <summary>
	/// Searches the Feature shop list in order and returns the first package whose Label equals
	/// iAPLabel. If none matches, it logs an error and returns null.
	/// </summary>
	Selrolor.Playlive.Entities.IAPPackage GetIAPPackege(string iAPLabel) {
		List<Selrolor.Playlive.Entities.IAPPackage> result = ItemDatabase.Instance.GetIAPShopList(IAPShopViewEnum.Feature);
		for(int i = 0;i < result.Count;i++) {
			if(iAPLabel.Equals(result[i].Label)) {
				return result[i];
			}
		}
		Debug.LogError("ShopPackCardView::GetIAPPackage: pack that you are looking for is not in list of pack!");
		return null;
	}
	
	/// <summary>
	/// The background is shown only for an IAP pack for which the ads manager's NoAdsAfterIAP
	/// returns true. A missing background object is skipped.
	/// </summary>
	void RefreshAdsModifier() {
		if(AdsModifierBackground != null) {
			if(isIAP && Selrolor.FenvaLin.AdsManager.Instance.NoAdsAfterIAP(iapPackage)) {
				AdsModifierBackground.SetActive(true);
			} else {
				AdsModifierBackground.SetActive(false);
			}
		}
	}
	
	/// <summary>
	/// A null or empty label, or the placeholder "-", means the pack is paid with in-game currency.
	/// For example, "-" returns false.
	/// </summary>
	bool PackHasIAPLabel(string iAPLabel) {
		return !string.IsNullOrEmpty(iAPLabel) && !iAPLabel.Equals("-");
	}

}
