using System;
using System.Collections.Generic;
using System.Linq;
using TdF.Localization;
using FenvaLin.ResourcesManagement;
using TdF.ResourcesManagement;
using TdF.Shop;
using UnityEngine;
using UnityEngine.Purchasing;

public class FeaturedController : MonoBehaviour {
	public InfinityScroller featuredScroller;
	private List<FeaturedContentView> featuredContents;
	public List<FeaturedCardView> featuredCards;

	public List<PurchaseCardModel> purchaseModelList;
	public ShopScreen shopScreen;
	bool firstEntry = false;	
	public GameObject ShopNotInitializedCorrectlyInfoParent;
	public TMPro.TextMeshProUGUI ShopNotInitializedLabel;
	void Start () {
		bool available = false;
		string id = "ID_SHOP_NOT_INITIALIZED_LOGIN_ITUNES";
#if UNITY_ANDROID || UNITY_EDITOR
		id = "ID_SHOP_NOT_INITIALIZED_LOGIN_GOOGLE_PLAY";
#endif

		ShopNotInitializedLabel.text = LocalizationManager.Instance.GetLocalizedString(id);




		firstEntry = true;
		PurchaseCardModel purchaseCardModel;
		List<Selrolor.Playlive.Entities.IAPPackage> featuresList = new List<Selrolor.Playlive.Entities.IAPPackage>();
		List<Selrolor.Playlive.Entities.IAPPackage> lstFeaturesSC = ItemDatabase.Instance.GetIAPShopList(IAPShopViewEnum.SoftCurrency);
		List<Selrolor.Playlive.Entities.IAPPackage> lstFeaturesHC = ItemDatabase.Instance.GetIAPShopList(IAPShopViewEnum.HardCurrency);
		List<Selrolor.Playlive.Entities.IAPPackage> lstFeaturesPack = ItemDatabase.Instance.GetIAPShopList(IAPShopViewEnum.Packs);
		//USING THEIR FIRST, BECAUSE ITS MORE LENIENT

		featuresList = new List<Selrolor.Playlive.Entities.IAPPackage>(ItemDatabase.Instance.GetIAPShopList(IAPShopViewEnum.Feature));
		if(lstFeaturesSC.Count >= 2) {
			featuresList.Add(lstFeaturesSC[lstFeaturesSC.Count - 2]);
		}
		if(lstFeaturesHC.Count >= 2) {
			featuresList.Add(lstFeaturesHC[lstFeaturesHC.Count - 2]);
		}
		if(lstFeaturesPack.Count > 0) {
			featuresList.Add(lstFeaturesPack[0]);
		}
		purchaseModelList = new List<PurchaseCardModel>();
		for(int i = 0; i < featuresList.Count; i++) {
			UnityEngine.Purchasing.Product productIndex = IAPManager.Instance.GetStoreProduct(featuresList[i].Content.StoreId);
			if(productIndex != null) {
				string[] imagePath = featuresList[i].Properties["Image"].ToString().Split(':');
				string bundle = imagePath[0];
				string imageURL = imagePath[1];
				purchaseCardModel = new PurchaseCardModel();
				purchaseCardModel.price = productIndex.metadata.localizedPriceString;
				purchaseCardModel.description = productIndex.metadata.localizedDescription;
				purchaseCardModel.title = productIndex.metadata.localizedTitle;
				purchaseCardModel.image = imageURL;
				purchaseCardModel.bundle = bundle;
				purchaseCardModel.isNonConsumable = productIndex.definition.type == ProductType.NonConsumable;
				purchaseCardModel.storeId = featuresList[i].Content.StoreId;
				purchaseCardModel.IAP = featuresList[i];
				purchaseModelList.Add(purchaseCardModel);
				available = true;
			}
		}
		ShopNotInitializedCorrectlyInfoParent.SetActive(!available);
	}

	public void goTo(int i) {
		if(featuredScroller.page == i || featuredScroller.snapping) return;

		bool backwards = featuredScroller.page > i;

		if(Mathf.Abs(featuredScroller.page) + Mathf.Abs(i) == 2) backwards = !backwards;


		featuredScroller.snapPage(backwards);
		updatePage();
	}

	void updatePage() {
		for(int i = 0; i < featuredCards.Count; i++) {
			featuredCards[i].unselected();
			if(i < purchaseModelList.Count){
				featuredCards[i].buildCard(purchaseModelList[i]);
			}
			if(i < purchaseModelList.Count && purchaseModelList[i].isNonConsumable && ShopManager.Instance.IsIAPProductOwned(purchaseModelList[i].IAP.Label)) {
				featuredContents[i].setAquired();
				featuredCards[i].setAquired();
			}
		}

		if(featuredScroller.page >= 0 && featuredScroller.page < featuredCards.Count) {
			featuredCards[featuredScroller.page].selected();
		}
	}

	void Update () {
		if(firstEntry && featuredScroller.cardPrefabList.Count>0) configFirstStepEntry();
	}
	void configFirstStepEntry() {
		firstEntry = false;
		featuredContents = new List<FeaturedContentView>();
		for(int i = 0; i < featuredScroller.lanes[0].Count && i < purchaseModelList.Count; i++) {
			FeaturedContentView featurIAPView = featuredScroller.lanes[0][i].GetComponent<FeaturedContentView>();
			featuredContents.Add(featurIAPView);
			featurIAPView.buildCard(purchaseModelList[i]);
			var capture = featurIAPView.purchaseModel;
			featurIAPView.confirmCallback = () => openModal(capture);
		}
		featuredScroller.changePageCallback = updatePage;

		updatePage();
	}

	void openModal(PurchaseCardModel purchaseModel) {
		shopScreen.SetLoading(true);
		ShopManager.Instance.BuyIAPPackage(purchaseModel.IAP, () => {
			SoundManager.Instance.PlaySound("BUY");
			shopScreen.RefreshShop();
		}, delegate (Exception ex) {
			shopScreen.SetLoading(false);
		});
	}


}
