/*
 * Connects the game's shop to Unity IAP. Each purchase is run as a handshake between a Playlive
 * server transaction and a store purchase. BuyIAP stores a PurchaseData entry keyed by store id
 * and asks Playlive to start a transaction; OnTransactionStart then opens the store purchase.
 * Unity reports the purchase back through ProcessPurchase, which hands the receipt to
 * ValidatePurchase for saving, server verification and analytics. OnTransactionVerify updates
 * player stats, runs the success callback, confirms the store purchase and removes the entry;
 * OnTransactionFail runs the failure callback and may invalidate the server transaction.
 * CheckIfThereIsAnythingToGiveToPlayer pairs leftover store receipts with server transactions
 * still marked started. InitializePurchasing must finish (OnInitialized) before buying, restoring
 * or querying products.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Purchasing;
using Selrolor.Playlive.Entities;
using GameAnalyticsSDK;
using Selrolor.TdF;
using Selrolor.Playlive;
using TdF.ResourcesManagement;
using TdF.Player;

namespace TdF.Shop{
	/// <summary>
	/// Acts as the IStoreListener passed to UnityPurchasing.Initialize, so Unity delivers
	/// initialization, purchase and failure events to this singleton instance.
	/// </summary>
	public class IAPManager : Singleton<IAPManager>, IStoreListener {
        /// <summary>
        /// Null until OnInitialized runs; GetStoreProduct and IsProductBought return null or false
        /// while it is null, and IsInitialized also requires the extension provider.
        /// </summary>
        private static IStoreController m_StoreController;          // The Unity Purchasing system.
        private static IExtensionProvider m_StoreExtensionProvider; // The store-specific Purchasing subsystems.
        private static IAppleConfiguration m_AppleConfig;

        /// <summary>
        /// Set to true only when an Apple restore starts, and cleared in OnTransactionRestored
        /// whether or not the restore succeeded.
        /// </summary>
        protected bool isRestoringPurchases;

        /// <summary>
        /// float.MinValue marks that no purchase has been validated in this run;
        /// LastIAPMade30MinsAgoIngame treats any value not above zero as no purchase.
        /// </summary>
        public float LastIAPGameLaunchedTime = float.MinValue;
        
		/// <summary>
		/// Holds one in-flight purchase per product; a second BuyIAP for the same store id replaces
		/// the entry. Entries are read by package StoreId and by Unity product definition id, so
		/// both must be the same string, which holds because InitializePurchasing registers each
		/// product under its StoreId. Only OnTransactionVerify removes entries.
		/// </summary>
		protected Dictionary<string, PurchaseData> purchaseProcesses = new Dictionary<string, PurchaseData>();

        /// <summary>
        /// Filled by CheckIfThereIsAnythingToGiveToPlayer with receipt and transaction pairs whose
        /// callbacks are null; this class only appends to it.
        /// </summary>
        public List<PurchaseData> BoughtItemsButNotGiven = new List<PurchaseData>();

        /// <summary>
        /// Carries one purchase across its asynchronous steps: transaction is filled when the
        /// Playlive transaction starts, and product is filled during validation if it was not
        /// passed in.
        /// </summary>
        public class PurchaseData {
			public IAPPackage package;
			public IAPTransaction transaction;
			public System.Action onSuccessCallback;
			public System.Action<Exception> onFailedCallback;
			public Product product;
		}

        #region init
        /// <summary>
        /// Registers every package from the Feature, HardCurrency and Packs shop lists under its
        /// StoreId, using its Store_Type property as the product type. It then starts the
        /// asynchronous initialization, whose answer arrives in OnInitialized or
        /// OnInitializeFailed. Returns at once if already initialized, and needs ItemDatabase to be
        /// loaded first.
        /// </summary>
        public void InitializePurchasing() {
            // If we have already connected to Purchasing ...
            if (IsInitialized()) {
                // ... we are done here.
                return;
            }

            // Create a builder, first passing in a suite of Unity provided stores.
            var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
            // Google Play settings are applied to the builder, so they must be set before
            // UnityPurchasing.Initialize receives it.
            var googlePlayConfiguration = builder.Configure<IGooglePlayConfiguration>();
            var readKey = "YOUR_GOOGLE_PLAY_PUBLIC_KEY";
			googlePlayConfiguration.SetPublicKey(readKey);

            //Get all packages from playlive
            var allIAPPackages = ItemDatabase.Instance.GetIAPShopList(IAPShopViewEnum.Feature);
            // Same registration for each of the three shop lists; only packages in these lists can
            // later be bought or looked up through the store controller.
            foreach (IAPPackage package in allIAPPackages)
                builder.AddProduct(package.Content.StoreId, ParseIAPType(package.Properties["Store_Type"].ToString()));

            allIAPPackages = ItemDatabase.Instance.GetIAPShopList(IAPShopViewEnum.HardCurrency);
            foreach (IAPPackage package in allIAPPackages)
                builder.AddProduct(package.Content.StoreId, ParseIAPType(package.Properties["Store_Type"].ToString()));

            allIAPPackages = ItemDatabase.Instance.GetIAPShopList(IAPShopViewEnum.Packs);
            foreach (IAPPackage package in allIAPPackages)
                builder.AddProduct(package.Content.StoreId, ParseIAPType(package.Properties["Store_Type"].ToString()));


            // Kick off the remainder of the set-up with an asynchrounous call, passing the configuration 
            // and this class' instance. Expect a response either in OnInitialized or OnInitializeFailed.
            UnityPurchasing.Initialize(this, builder);
            m_AppleConfig = builder.Configure<IAppleConfiguration>();
        }

        /// <summary>
        /// Both references come from OnInitialized together, so this turns true only after a
        /// successful initialization.
        /// </summary>
        protected bool IsInitialized() {
            return m_StoreController != null && m_StoreExtensionProvider != null;
        }

		/// <summary>
		/// Called only from OnTransactionStart, after the server transaction exists. On success the
		/// result arrives later through ProcessPurchase or OnPurchaseFailed. Every failure path
		/// reports through the entry's onFailedCallback, so it expects an entry for productId in
		/// purchaseProcesses.
		/// </summary>
		protected void BuyProductID(String productId ) {
			try {
				if (IsInitialized()) {
					Product product = m_StoreController.products.WithID(productId);
					// A product must be in the registered catalog and currently offered by the
					// store; otherwise the caller is told the purchase cannot start.
					if (product != null && product.availableToPurchase) {
						m_StoreController.InitiatePurchase(product);
						ServiceLocator.Instance.Logging.Log(LoggingCategory.IAP, LoggingPiority.INFO, "Buy product id: " + (productId ?? "NULL"));
					} else {
						if(purchaseProcesses[productId].onFailedCallback != null)
							purchaseProcesses[productId].onFailedCallback(new Exception ("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase"));
						
						ServiceLocator.Instance.Logging.Log(LoggingCategory.IAP, LoggingPiority.ERROR, "Buy product id - product unavailable");					
					}
				} else {
					if(purchaseProcesses[productId].onFailedCallback != null)
						purchaseProcesses[productId].onFailedCallback(new Exception ("BuyProductID FAIL. Not initialized."));
				}
			} catch(Exception e) {
				if (purchaseProcesses [productId].onFailedCallback != null)
					purchaseProcesses [productId].onFailedCallback (new Exception ("BuyProductID: FAIL. Exception during purchase. " + e.Message));
			}			
		}
        #endregion

        #region Restore purchases
        // Restore purchases previously made by this customer. Some platforms automatically restore purchases, like Google. 
        // Apple currently requires explicit purchase restoration for IAP, conditionally displaying a password prompt.
        public void RestorePurchases(Action callback = null) {
            // Without initialization it only logs and returns, and the callback is not invoked.
            if (!IsInitialized()) {
                Debug.Log("RestorePurchases FAIL. Not initialized.");
                return;
            }

            // If we are running on an Apple device ... 
            if (Application.platform == RuntimePlatform.IPhonePlayer ||
                Application.platform == RuntimePlatform.OSXPlayer) {
                // Apple stores need an explicit restore; restored items come back through
                // ProcessPurchase like new purchases.
                Debug.Log("RestorePurchases started ...");

                // Fetch the Apple store-specific subsystem.
                var apple = m_StoreExtensionProvider.GetExtension<IAppleExtensions>();
                // Begin the asynchronous process of restoring purchases. Expect a confirmation response in 
                // the Action<bool> below, and ProcessPurchase if there are previously purchased products to restore.
                isRestoringPurchases = true;
                // The success flag reaches OnTransactionRestored, which ignores it, so
                // ShopManager's restore runs after both outcomes.
                apple.RestoreTransactions((bool success) => {
                    OnTransactionRestored(success, callback);
                });
            }
            else {
                // Other platforms skip the store restore call and go straight to ShopManager's
                // restore.
                ShopManager.Instance.RestoreIAPPurchases(callback);
            }
        }
        #endregion

        #region IStoreListener interface
        /// <summary>
        /// After these two assignments IsInitialized returns true and purchases can start.
        /// </summary>
        public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
        {
            // Overall Purchasing system, configured with products for this application.
            m_StoreController = controller;
            // Store specific subsystem, for accessing device-specific store features.
            m_StoreExtensionProvider = extensions;
        }


        /// <summary>
        /// Both store references stay null, so every later buy reports "Not initialized" through
        /// its failure callback.
        /// </summary>
        public void OnInitializeFailed(InitializationFailureReason error) {
            // Purchasing set-up has not succeeded. Check InitializationFailureReason for further information.
            Debug.Log("OnInitializeFailed InitializationFailureReason:" + error);
        }


        /// <summary>
        /// Unity calls this for each new purchase and, at every launch, for each purchase still
        /// unconfirmed. ValidatePurchase returns false on every path, so the answer is always
        /// Pending. The store purchase is confirmed later by ConfirmPendingIAP once the server has
        /// verified it, and an unverified purchase is delivered again on the next launch.
        /// </summary>
        public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
        {
            PurchaseProcessingResult result = PurchaseProcessingResult.Pending;
            try
            {
                ServiceLocator.Instance.Logging.Log(LoggingCategory.IAP, LoggingPiority.INFO, "Processing purchase: " + (args != null && args.purchasedProduct != null && args.purchasedProduct.definition != null && args.purchasedProduct.definition.id != null ? args.purchasedProduct.definition.id : "NULL"));
                // Also false when no purchaseProcesses entry exists, for example a purchase left
                // over from an earlier session; it then stays pending until reconciliation or a
                // new BuyIAP.
                if (ValidatePurchase(args.purchasedProduct))
                {
                    result = PurchaseProcessingResult.Complete;
                }
                else
                {
                    result = PurchaseProcessingResult.Pending;
                }
            }
            catch (Exception e)
            {
                // Routes the exception through OnPurchaseFailed so the caller's failure callback
                // runs, while the purchase stays pending with the store.
                OnPurchaseFailed(args.purchasedProduct, PurchaseFailureReason.Unknown);
                result = PurchaseProcessingResult.Pending;

                ServiceLocator.Instance.Logging.Log(LoggingCategory.IAP, LoggingPiority.ERROR, "Processing purchase error cached: " + (args != null && args.purchasedProduct != null && args.purchasedProduct.definition != null && args.purchasedProduct.definition.id != null ? args.purchasedProduct.definition.id : "NULL") + " - exc: " + (e != null && e.Message != null ? e.Message : "NULL"));
                Debug.LogError("[IAPManager] catch: " + e.Message);
            }
            return result;
        }


        /// <summary>
        /// Unity calls this when the store rejects or cancels a purchase. It only logs and invokes
        /// the failure callback; the entry stays in purchaseProcesses until the next BuyIAP for
        /// that product replaces it.
        /// </summary>
        public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
        {
            Debug.Log(string.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}", product.definition.storeSpecificId, failureReason));
            if (purchaseProcesses.ContainsKey(product.definition.id))
                if (purchaseProcesses[product.definition.storeSpecificId].onFailedCallback != null)
                    purchaseProcesses[product.definition.storeSpecificId].onFailedCallback(new Exception(string.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}", product.definition.storeSpecificId, failureReason)));
        }

        /// <summary>
        /// This is used to confirm the IAP purchase when user already bought the product before.
        /// See: https://docs.unity3d.com/Manual/UnityIAPProcessingPurchases.html 
        /// </summary>
        /// <param name="product"></param>
        public void ConfirmPendingIAP(Product product)
        {
            // Confirming tells the store the purchase is finished, which stops ProcessPurchase
            // from delivering it again and lets the product be bought again. It needs a
            // controller, so it must only run after initialization.
            if (product != null)
            {
                Debug.Log("IAPManager::ConfirmPendingIAP - " + product.definition.id);
                m_StoreController.ConfirmPendingPurchase(product);
            }
            else
            {
                Debug.LogError("IAPManager::ConfirmPendingIAP - product is null!");
            }
        }

        #endregion

        #region IAP methods
        /// <summary>
        /// Method to request IAP purchase
        /// </summary>
        /// <param name="iappackage"></param>
        /// <param name="onSuccess"></param>
        /// <param name="onFailed"></param>
        public void BuyIAP(IAPPackage iappackage, Action onSuccess, Action<Exception> onFailed){
            // A repeat request only logs a warning; the earlier entry and its callbacks are
            // dropped.
            if (purchaseProcesses.ContainsKey(iappackage.Content.StoreId)){
                Debug.LogWarning(string.Format("[IAPManager] Overriding process:{0}", iappackage.Content.StoreId));
            }
            
            // The entry is created before any asynchronous step so OnTransactionStart and
            // OnTransactionFail can find it; its transaction and product are still null here.
            AddIAPToProcessingList(iappackage: iappackage,
                                        onSuccess: onSuccess,
                                        onFailed: onFailed);

            /// Fix: if user purchases the same product that is already purchased (but not given to player since game is closed)
            /// then its impossible to purchase as you already own this product.
            /// That is why was cached with a) receipt confirm pending and b) transaction started
            if (IsProductBought(iappackage.Content.StoreId))
            {
                // IsProductBought is true only for non-consumables that hold a receipt. Confirming
                // that receipt first frees the product so the new store purchase can proceed.
                ConfirmPendingIAP(GetProductBought(iappackage.Content.StoreId));
                ///now start transaction with playlive and give an item which should be given as if its the first time
                PlayliveManager.Instance.
                    StartIAPTransaction(iappackage,
                    (transaction) => {
                        // Once the server transaction exists, OnTransactionStart stores it and
                        // opens the store purchase.
                        OnTransactionStart(iappackage, transaction);
                    },
                    (ex, toInvalidate) => {
                        // toInvalidate comes from Playlive and decides whether OnTransactionFail
                        // cancels the server transaction.
                        OnTransactionFail(iappackage, ex, toInvalidate);
                    });
            }
            else
            {
                // Same server transaction start as above, without confirming an old receipt first.
                PlayliveManager.Instance.
                    StartIAPTransaction(iappackage,
                    (transaction) => {
                        OnTransactionStart(iappackage, transaction);
                    },
                    (ex, toInvalidate) => {
                        OnTransactionFail(iappackage, ex, toInvalidate);
                    });

            }
		}

		/// <summary>
		/// Adds the IAP to the list of purchases in progress
		/// </summary>
		/// <param name="iappackage"></param>
		/// <param name="playliveTransaction"></param>
		/// <param name="_product"> Optional paramter for cached receipts validation.</param>
		public void AddIAPToProcessingList(IAPPackage iappackage, Action onSuccess, Action<Exception> onFailed, IAPTransaction playliveTransaction = null, Product _product = null) {
			// Overwrites any entry with the same StoreId. The optional transaction and product let
			// a recovered purchase be seeded so ValidatePurchase can reuse the existing
			// transaction id and compare products.
			purchaseProcesses[iappackage.Content.StoreId] = new PurchaseData() {
				package = iappackage, 
				transaction = playliveTransaction,
				onSuccessCallback = onSuccess,
				onFailedCallback = onFailed,
				product = _product
			};
		}


        /// <summary>
        /// Method to validate client side purchase
        /// </summary>
        /// <param name="product"></param>
        public bool ValidatePurchase(Product product, Action tryCatchCallback = null) {

            // Returns false with no side effects when the product has no id or no purchase was
            // registered for it.
            if (product == null || product.definition == null || product.definition.id == null || purchaseProcesses == null || (!purchaseProcesses.ContainsKey(product.definition.id))) {
                return false;
            }
            // Any exception from here on is logged, passed to PlayliveManager.HandleErrors and
            // reported through tryCatchCallback, and the method still returns false.
            try {
                ServiceLocator.Instance.Logging.Log(LoggingCategory.IAP, LoggingPiority.INFO, "Validating purchase: " + (product != null && product.definition != null && product.definition.storeSpecificId != null ? product.definition.storeSpecificId : "NULL"));
                IAPPackage iappackage = purchaseProcesses[product.definition.id].package;
                Debug.Log(string.Format("[IAPManager] ProductLabel: {0} ProductID: {1} Price: {2} TransactionID: {3} Receipt: {4}"
                                        , iappackage.Label
                                        , product.definition.id
                                        , product.metadata.localizedPriceString
                                        , product.transactionID
                                        , product.receipt
                                        ));
                // Unity IAP receipts are JSON whose Payload field holds the store's own receipt;
                // the Payload is read and decoded further below.
                var receiptHash = MiniJSON.JsonDecode(product.receipt) as Hashtable;

                // save players IAP receipt
				var tranistionID = purchaseProcesses != null && purchaseProcesses [product.definition.id] != null && purchaseProcesses [product.definition.id].transaction != null ? purchaseProcesses [product.definition.id].transaction.Id : "NULL";				
                // Saved before server verification, so a history record exists even if
                // verification fails later.
                PlayerProfile.Instance.PurchaseHistory.SavePurchaseData(tranistionID	//IapTransactionID
                                                                        , product.transactionID		//product transactionID - google/apple
                                                                        , product.definition.id		//productID - id on store - GooglePlay
                                                                        , iappackage != null ? iappackage.Label : "null");

                // A mismatch between the stored and the delivered product is only logged;
                // processing continues with the delivered product.
                if ((purchaseProcesses[product.definition.id].product) != null && !purchaseProcesses[product.definition.id].product.definition.storeSpecificId.Equals(product.definition.storeSpecificId)) ///line is only needed when cached iap is verified 
                {
                    Debug.LogError("IAPManager::ValidatePurchase - processed purchase is not the same as validated purchase!");
                }

                // Storing the delivered product lets OnTransactionVerify confirm exactly this
                // purchase with the store.
                if (purchaseProcesses[product.definition.id].product == null)
                {
                    purchaseProcesses[product.definition.id].product = product;
                }
	                            
                // Throws when the receipt has no Payload, which ends in the catch below.
                var payload = receiptHash["Payload"].ToString();

                //Shop view is feature or currency used for analytics
                string shopView = "GenericPurchase";
                // Tags the analytics events with the package's Shop_View, or "GenericPurchase"
                // when it has none.
                if (iappackage.Properties != null &&
                  iappackage.Properties.ContainsKey("Shop_View")) {
                    shopView = iappackage.Properties["Shop_View"].ToString();
               }
               // For example, localizedPrice 4.99 with code "EUR" gives "4.99 EUR"; without an ISO
               // code it falls back to the store's formatted price string.
               var IAPPrice = product != null && product.metadata != null && product.metadata.isoCurrencyCode != null ? product.metadata.localizedPrice.ToString() + " " + product.metadata.isoCurrencyCode : product.metadata.localizedPriceString;

               // On Google Play the Payload is itself JSON whose "json" and "signature" fields
               // hold the purchase data and its signature.
               var payloadJSON = MiniJSON.JsonDecode(payload) as Hashtable;
               string purchaseData = (string)payloadJSON["json"];
               string signature = (string)payloadJSON["signature"];
		
               // Sends the receipt to the server for verification. Verification leads to
               // OnTransactionVerify, which grants, confirms and clears the entry; failure leads
               // to OnTransactionFail.
               PlayliveManager.Instance.IAPBuy(
                   tranistionID
                   , payloadJSON,
                   IAPPrice,
                   (transaction) =>
                   {
                       OnTransactionVerify(iappackage, transaction, product);
                   },
                   (ex, toInvalidate) =>
                   {
                       OnTransactionFail(iappackage, ex, toInvalidate);
                   }
               );

               //Game analytics event for single purchase
			   GameAnalytics.NewBusinessEventGooglePlay(product.metadata.isoCurrencyCode, 
				                                        (int)(product.metadata.localizedPrice * 100), 
				                                        shopView, 
				                                        iappackage.Content.StoreId,
				                                        "Shop", 
				                                        purchaseData,
				                                        signature);

               //send info to AppLovin
               AppLovin_TrackPurchaseEvent((float)(product.metadata.localizedPrice),
                product.metadata.isoCurrencyCode,
                null,
                purchaseData,
                signature
            );

            // Send item earn analytics
            for (int i = 0; i < iappackage.Content.AddedValue.Count; i++)
            {
                if (iappackage.Content.AddedValue[i].ItemLabel.Contains("C_HARD") || iappackage.Content.AddedValue[i].ItemLabel.Contains("C_SOFT"))
                {
                    GameAnalytics.NewResourceEvent(GAResourceFlowType.Source,
                                               iappackage.Content.AddedValue[i].ItemLabel.Replace("_", string.Empty),
                                               iappackage.Content.AddedValue[i].Quantity,
                                               "Purchase",
                                               iappackage.Content.StoreId);
                }
            }
            // LastIAPMade30MinsAgoIngame compares later launch times against this value.
            LastIAPGameLaunchedTime = GameDataManager.Instance.GetGameLaunchTime();
			}catch(Exception ex)
            {
                ServiceLocator.Instance.Logging.Log(LoggingCategory.IAP, LoggingPiority.ERROR, "Validating purchase cached error: " + (product != null && product.definition != null && product.definition.storeSpecificId != null ? product.definition.storeSpecificId : "NULL") + " - exception:" + (ex != null && ex.Message != null ? ex.Message : "NULL"));
				PlayliveManager.Instance.HandleErrors(ex);
                ///this is to prevent crash when cached IAP transactions were trying to be processed
                if (tryCatchCallback != null)
                    tryCatchCallback();
			}
            // Reached after success and after a caught exception alike, so ProcessPurchase always
            // leaves the purchase Pending.
            return false;
        }
        
        /// <summary>
        /// Sends an "iap" event with the amount, the currency and the Google receipt data and
        /// signature.
        /// </summary>
        private void AppLovin_TrackPurchaseEvent(float moneySpent, string currencyCode, string storeKitTransactionId, string googleIAPPurchaseData, string googleIAPSignatureData)
        {
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add("amount", moneySpent.ToString());
            parameters.Add("currency", currencyCode);
            parameters.Add("receipt_data", googleIAPPurchaseData);
            parameters.Add("receipt_data_signature", googleIAPSignatureData);

            AppLovin.TrackEvent("iap", parameters);
        }

        /// <summary>
        /// Callback on Playlive mediator transaction starts
        /// </summary>
        /// <param name="iappackage"></param>
        /// <param name="transaction"></param>
        protected void OnTransactionStart(IAPPackage iappackage, IAPTransaction transaction) {
            // Stores the server transaction so ValidatePurchase can send its id with the receipt.
            if (purchaseProcesses.ContainsKey(iappackage.Content.StoreId)) {
                purchaseProcesses[iappackage.Content.StoreId].transaction = transaction;
            }
            // The store purchase opens only after the server transaction exists, keeping the two
            // sides paired.
            BuyProductID(iappackage.Content.StoreId);
        }
        /// <summary>
        /// Callback on Playlive mediator transaction verified
        /// </summary>
        /// <param name="iappackage"></param>
        /// <param name="transaction"></param>
        /// <param name="product"></param>
        protected void OnTransactionVerify(IAPPackage iappackage, IAPTransaction transaction, Product product) {
            // Facebook purchase analytics are sent only when the manager exists and the package,
            // product and metadata are all present; a missing package or product sends an error
            // event instead.
            if (FacebookManager.Instance != null)
            {
                if (iappackage != null)
                {
                    if (product != null)
                    {
                        if (product.metadata != null)
                        {
                            if (transaction != null && transaction.Status != null)
                            {
                                // Records the server's transaction status, or "NULL" when no
                                // status was returned.
                                GameAnalytics.NewDesignEvent("IAP:Playlive:Verified_" + transaction.Status);
                            }
                            else
                            {
                                GameAnalytics.NewDesignEvent("IAP:Playlive:Verified_NULL");
                            }
                            
                            Debug.Log("IAPManager::OnTransactionVerify - Purchase event F sent successfully: " + product.metadata.localizedPrice);
                            FacebookManager.Instance.PurchaseMadeAnalytics((float)product.metadata.localizedPrice,
                                product.metadata.isoCurrencyCode,
                                iappackage.Label);
                        }
                    }
                    else
                    {
                        string msg = "IAPManager::OnTransactionVerify - cant send IAP event data to facebook because product is null!";
                        Debug.LogError(msg);

                        GameAnalytics.NewErrorEvent(GAErrorSeverity.Error, msg);
                    }
                }
                else
                {
                    string msg = "IAPManager::OnTransactionVerify - cant send IAP event data to facebook because iappackage is null!";
                    Debug.LogError(msg);

                    GameAnalytics.NewErrorEvent(GAErrorSeverity.Error, msg);
                }
            }

            // Proposed_Prize is the value recorded in the player's IAP history and analytics; it
            // is 0 when the package has no properties.
            float proposedPrize = (iappackage != null && iappackage.Properties != null) ? Convert.ToSingle(iappackage.Properties["Proposed_Prize"]) : 0;
            string itemId = (iappackage != null && iappackage.Label != null) ? iappackage.Label : "undefined";
			
			//if first IAP, send FirstIAP event
            if (GameDataManager.Instance.PlayerStateData.InAppPurchasesMade == 0) {
                SendIAPAnalytics("FirstIAP", proposedPrize, itemId);
            } else if (GameDataManager.Instance.PlayerStateData.InAppPurchasesMade == 1)
            {
                SendIAPAnalytics("SecondIAP", proposedPrize, itemId);
            }
            // send all IAPs
            SendIAPAnalytics("IAP", proposedPrize,  itemId);

            // Incrementing after the analytics means OtherIAPsDone reports the count of earlier
            // purchases.
            GameDataManager.Instance.PlayerStateData.InAppPurchasesMade++;
            GameDataManager.Instance.PlayerStateData.LastIAPDate = ServerTime.Now;
            GameDataManager.Instance.PlayerStateData.AddNewIAPToHistory(proposedPrize, ServerTime.Now);

            // The success callback runs before the store confirmation, using the product stored in
            // the entry during validation.
            if (purchaseProcesses.ContainsKey(iappackage.Content.StoreId)) {
                if (purchaseProcesses[iappackage.Content.StoreId].onSuccessCallback != null)
                    purchaseProcesses[iappackage.Content.StoreId].onSuccessCallback();

                // after purchases was validated with Playlive Server and items given, confirm IAP with IAP store
                // Confirm the transaction with the product store or the ProcessPurchase
                // will be called repeatedly for each game launch
                ConfirmPendingIAP(purchaseProcesses[iappackage.Content.StoreId].product);
            } else {
                // Without an entry there is no stored product, so nothing is confirmed and the
                // purchase stays pending with the store.
                Debug.LogError(string.Format("[IAPManager] ProcessPurchase: PASS. Product: {0}, But unable to recognize product.", iappackage.Content.StoreId));
            }

            // Removes the entry in both branches.
            purchaseProcesses.Remove(iappackage.Content.StoreId);

            // Refresh the player type when they purchase anything with IAP
            GameDataManager.Instance.PlayerStateData.RefreshPlayerType();

            //Check for promotions after purchase
            GameDataManager.Instance.PlayerStateData.CheckForPromotions(null, PromotionWhenToStart.AFTER_PURCHASE, false, false);

            ServiceLocator.Instance.Logging.Log(LoggingCategory.IAP, LoggingPiority.INFO, "Transaction verified: " + (iappackage != null && iappackage.Content != null && iappackage.Content.StoreId != null ? iappackage.Content.StoreId : "NULL"));
        }

        /// <summary>
        /// Sends one set of design events under the given prefix, describing the player's context
        /// at purchase time.
        /// </summary>
        public void SendIAPAnalytics(string eventType, float costOfIAP, string itemId) {
            GameAnalytics.NewDesignEvent(eventType + ":Competition:" + GameDataManager.Instance.PlayerStateData.LastPlayedCompetitionLocId);
            GameAnalytics.NewDesignEvent(eventType + ":MultiEvent:" + GameDataManager.Instance.PlayerStateData.LastPlayedMultiEventLocId);
            // InAppPurchasesMade here is the count before the current purchase, because
            // OnTransactionVerify increments it after these calls.
            GameAnalytics.NewDesignEvent(eventType + ":OtherIAPsDone", GameDataManager.Instance.PlayerStateData.InAppPurchasesMade);
            GameAnalytics.NewDesignEvent(eventType + ":XPLevel", GameDataManager.Instance.PlayerStateData.XP);
            GameAnalytics.NewDesignEvent(eventType + ":XPLevelValue", GameDataManager.Instance.PlayerStateData.Level);
            GameAnalytics.NewDesignEvent(eventType + ":XPLevelValues:" + GameDataManager.Instance.PlayerStateData.Level.ToString());
            GameAnalytics.NewDesignEvent(eventType + ":League:" + (PlayliveManager.Instance.GetPlayerLeague() != null ? PlayliveManager.Instance.GetPlayerLeague().Name : "None"));
            GameAnalytics.NewDesignEvent(eventType + ":DayAfterInstall", PlayerProfile.Instance.GetNumberOfDaysFromProfileCreation());
            // Only positive values are sent, so packages with Proposed_Prize 0 skip this event.
            if (costOfIAP > 0) { GameAnalytics.NewDesignEvent(eventType + ":DayAfterInstValSpent:" + PlayerProfile.Instance.GetNumberOfDaysFromProfileCreation().ToString(), costOfIAP); }
            GameAnalytics.NewDesignEvent(eventType + ":CareerSeason", PlayerProfile.Instance.GetSeasonNumber());
            if (itemId != null) GameAnalytics.NewDesignEvent(eventType + ":ItemBought:" + itemId);

            // Sessions are grouped into buckets to keep event names few: 57 stays "57", 350
            // becomes "300+", 4200 becomes "4000+", and 1500000 becomes "1000000+".
            int sessionNumber = GameDataManager.Instance.PlayerStateData.SessionNumber;
            string sessionRange = sessionNumber.ToString();
            if (sessionNumber < 100) { sessionRange = sessionNumber.ToString(); }
            else if (sessionNumber < 1000) { sessionRange = Mathf.FloorToInt(sessionNumber / 100.0f).ToString() + "00+"; }
            else if (sessionNumber < 10000) { sessionRange = Mathf.FloorToInt(sessionNumber / 1000.0f).ToString() + "000+"; }
            else if (sessionNumber < 100000) { sessionRange = Mathf.FloorToInt(sessionNumber / 10000.0f).ToString() + "0000+"; }
            else if (sessionNumber < 1000000) { sessionRange = Mathf.FloorToInt(sessionNumber / 100000.0f).ToString() + "00000+"; }
            else { sessionRange = "1000000+"; }
            GameAnalytics.NewDesignEvent(eventType + ":SessionValues:" + sessionRange);
            GameAnalytics.NewDesignEvent(eventType + ":SessionValue", GameDataManager.Instance.PlayerStateData.SessionNumber);
        }

        /// <summary>
        /// Callback on Playlive mediator transaction failed
        /// </summary>
        /// <param name="iappackage"></param>
        /// <param name="ex"></param>
        /// <param name="toInvalidate"></param>
        protected void OnTransactionFail(IAPPackage iappackage, Exception ex, bool toInvalidate)
        {
            // Only purchases registered through BuyIAP or AddIAPToProcessingList get failure
            // handling here.
            if (purchaseProcesses.ContainsKey(iappackage.Content.StoreId))
            {
                PurchaseData p = purchaseProcesses[iappackage.Content.StoreId];
                if (p.onFailedCallback != null)
                    p.onFailedCallback(ex);

                ServiceLocator.Instance.Logging.Log(LoggingCategory.IAP, LoggingPiority.ERROR, "IAPManager::OnTransactionFail (to invalidate: " + toInvalidate.ToString() + ") " + (ex != null && ex.Message != null ? ex.Message : string.Empty));

                // When Playlive asks for invalidation, the stored server transaction is cancelled
                // with no callback. If the failure came before OnTransactionStart stored a
                // transaction, only a warning event is sent.
                if (toInvalidate)
                {
                    if (p.transaction != null)
                    {
                        PlayliveManager.Instance.InvalidateIAPTransaction(p.transaction.Id, null);
                        GameAnalytics.NewErrorEvent(GAErrorSeverity.Warning, "IAPManager::OnTransactionFail - Transaction invalidated because it failed: " + (p.transaction.Id != null ? p.transaction.Id : "NULL") + "\nplayerId: " + (TdF.Player.PlayerProfile.Instance != null && TdF.Player.PlayerProfile.Instance.GetProfile() != null && TdF.Player.PlayerProfile.Instance.GetProfile().Id != null ? TdF.Player.PlayerProfile.Instance.GetProfile().Id : "NULL") + "\nexception:\n" + (ex != null ? ex.ToString() : "NULL"));
                    }
                    else
                    {
                        GameAnalytics.NewErrorEvent(GAErrorSeverity.Warning, "IAPManager::OnTransactionFail - Transaction should be invalidated because it failed, but transaction was null!" + "\nplayerId: " + (TdF.Player.PlayerProfile.Instance != null && TdF.Player.PlayerProfile.Instance.GetProfile() != null && TdF.Player.PlayerProfile.Instance.GetProfile().Id != null ? TdF.Player.PlayerProfile.Instance.GetProfile().Id : "NULL") + "\nexception:\n" + (ex != null ? ex.ToString() : "NULL"));
                    }
                }
                else {
                    // Playlive has already failed the transaction on its side, so only a warning
                    // event is recorded.
                    GameAnalytics.NewErrorEvent(GAErrorSeverity.Warning, "IAPManager::OnTransactionFail - Transaction should NOT be invalidated, it should already be failed by Playlive" + (p != null && p.transaction != null && p.transaction.Id != null ? p.transaction.Id : "NULL") + "\nplayerId: " + (TdF.Player.PlayerProfile.Instance != null && TdF.Player.PlayerProfile.Instance.GetProfile() != null && TdF.Player.PlayerProfile.Instance.GetProfile().Id != null ? TdF.Player.PlayerProfile.Instance.GetProfile().Id : "NULL") + "\nexception:\n" + (ex != null ? ex.ToString() : "NULL"));
                }
            }
        }

        protected void OnTransactionRestored(bool success, Action callback) {
            // The flag is cleared before handing off, even when the Apple restore reported
            // failure.
            isRestoringPurchases = false;
            ShopManager.Instance.RestoreIAPPurchases(callback);
        }

        protected void OnTransactionDeferred (Product product){

        }
        #endregion

        #region Products / IAPs helper methods
        /// <summary>
        /// Looks up by store-specific id, and returns null before initialization.
        /// </summary>
        public Product GetStoreProduct (string storeID){
			return m_StoreController != null ? m_StoreController.products.WithStoreSpecificID (storeID) : null;
		}

		
		/// <summary>
		/// Consumables never count as bought even with a receipt, so BuyIAP's confirm-first path
		/// applies only to non-consumables.
		/// </summary>
		public bool IsProductBought(string storeID) {
			if (m_StoreController == null) return false;
			var product = m_StoreController.products.WithStoreSpecificID(storeID);
			return product != null && product.hasReceipt && product.definition.type != ProductType.Consumable;
		}


		/// <summary>
		/// Returns first IAP that had receipt(is bought by user).
		/// </summary>
		/// <returns>The product bought.</returns>
		public Product GetProductBought(string storeID) {
            // Returns the first catalog product that IsProductBought accepts, or null when none
            // does; exceptions, such as an uninitialized controller, are logged and also give
            // null.
            try
            {
                foreach (Product product in m_StoreController.products.all)
                {
                    if (IsProductBought(product.definition.storeSpecificId))
                    {
                        return product;
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogWarning("IAPManager::GetProductBought - " + e.Message);
            }
            return null;
		}

        /// <summary>
        /// Lists store ids of non-consumables that hold a receipt; it reads the controller
        /// directly, so initialization must have completed.
        /// </summary>
        public List<string> GetBoughtNonConsumables()
        {
            List<string> result = new List<string>();
            foreach(Product product in m_StoreController.products.all)
            {
                if(product.definition.type == ProductType.NonConsumable && product.hasReceipt)
                {
                    result.Add(product.definition.storeSpecificId);
                }
            }

            return result;
        }

		/// <summary>
		/// The match is exact and case-sensitive: "Consumable" maps to Consumable, while any other
		/// text, including "consumable", maps to NonConsumable.
		/// </summary>
		protected ProductType ParseIAPType(string type) {

			if (type.Equals("Consumable")) return ProductType.Consumable;
			else return ProductType.NonConsumable;
		}

        /// <summary>
        /// Based on game launch time and last IAP launch time compare if buy occured in-game or not.
        /// </summary>
        /// <returns></returns>
        public bool LastIAPMade30MinsAgoIngame()
        {
            // Compares game launch times, not wall-clock purchase times, against a threshold of
            // 1800 in the units of GetGameLaunchTime. For example, a recorded 100 and a current
            // 1000 give 900, which is below 1800, so the result is true.
            if (LastIAPGameLaunchedTime > 0)
                return GameDataManager.Instance.GetGameLaunchTime() - LastIAPGameLaunchedTime < 1800;
            return false;
        }

        /// <summary>
        /// A coroutine that fetches the player's server transactions and keeps those still
        /// "started". Each store receipt with a matching started transaction is queued in
        /// BoughtItemsButNotGiven; a receipt with no match is confirmed. Any started transactions
        /// left over are invalidated. Without a profile it skips all this, but the callback is
        /// still invoked.
        /// </summary>
        public IEnumerator CheckIfThereIsAnythingToGiveToPlayer(Action callback)
        {
            if (TdF.Player.PlayerProfile.Instance != null && TdF.Player.PlayerProfile.Instance.GetProfile()!= null)
            { 
                var playlive_ReceiptsRequest = Selrolor.Playlive.Services.Registry.IAPPurchaseHistoryRequestFactory.PrepareGetPlayersTransactionsRequest(TdF.Player.PlayerProfile.Instance.GetProfile().Id);
                yield return playlive_ReceiptsRequest.Send();

                List<IAPTransaction> boughtItemsButNotGivenTransactions = new List<IAPTransaction>();

                // If the request fails, the started list stays empty, so every product with a
                // receipt is confirmed below and nothing is queued or invalidated.
                if (playlive_ReceiptsRequest.IsFinished && playlive_ReceiptsRequest.IsSuccessful) {
                    if (playlive_ReceiptsRequest.Result != null) {
                        for (int i = 0; i < playlive_ReceiptsRequest.Result.Count; i++) {
                            // Only transactions with status "started" count, meaning the server
                            // never finished them.
                            if (playlive_ReceiptsRequest.Result[i].Status != null && playlive_ReceiptsRequest.Result[i].Status.Equals("started")) {
                                boughtItemsButNotGivenTransactions.Add(playlive_ReceiptsRequest.Result[i]);
                            }
                        }
                    }
                }

                //sort by latest
                if (boughtItemsButNotGivenTransactions != null && boughtItemsButNotGivenTransactions.Count > 0) {
                    // Sorting is skipped when any transaction lacks a Created date, so the
                    // server's order is kept.
                    bool serverDateIsNotNull = true;
                    for (int i = 0; i < boughtItemsButNotGivenTransactions.Count; i++) {
                        if (boughtItemsButNotGivenTransactions[i].Created == null) {
                            serverDateIsNotNull = false;
                            break;
                        }
                    }

                    if (serverDateIsNotNull) {
                        // Newest first matters because Find below takes the first match: with two
                        // started transactions for one product, the newest pairs with the receipt
                        // and the older is invalidated at the end.
                        boughtItemsButNotGivenTransactions = boughtItemsButNotGivenTransactions.OrderByDescending(t => t.Created).ToList();
                    }
                }
                ///Give all items that should be given now - check for stuff that is bought but not given to player (for some reason)
                ///check for PENDING/DEFFERED item purchases 

                if (m_StoreController != null && m_StoreController.products != null && m_StoreController.products.all != null)
                {
                    foreach (Product storeProduct in m_StoreController.products.all)
                    {
                        bool isBought = false;
                        // Any receipt counts here, consumable or not.
                        if (storeProduct.hasReceipt)
                        {
                            isBought = true;
                        }

                        // check if bought and has no transaction, therefore the items could have been not given to player - then process the receipt
                        var iapTransation = boughtItemsButNotGivenTransactions.Find((t) => t.Properties.StoreId.Equals(storeProduct.definition.storeSpecificId));
                        // When the item database has no package for the store id, the receipt is
                        // neither queued nor confirmed, and its transaction stays in the list, so
                        // it is invalidated below.
                        if (isBought && iapTransation != null)
                        {
                            ///check if item is as well present in database
                            var iAPPackage = ItemDatabase.Instance.GetIAPByStoreId(storeProduct.definition.storeSpecificId);

                            if (iAPPackage != null)
                            {
                                // Callbacks are left null because no caller is waiting for a
                                // purchase recovered at start-up.
                                BoughtItemsButNotGiven.Add(new PurchaseData()
                                {
                                    package = iAPPackage,
                                    transaction = iapTransation,
                                    onSuccessCallback = null,
                                    onFailedCallback = null,
                                    product = storeProduct
                                });
                                //remove added purchases from in progress list
                                boughtItemsButNotGivenTransactions.Remove(iapTransation);
                            }
                        }
                        // else if is bought and does not have transaction, this is because a) Playlive Server validated IAP and gave items + transaction was manually ended while confirming pending IAP, or REALLY BAD c) succesfull transaction on Google End (user paid), playlive server did NOT validate transaction and give items (as it should)
                        else if (isBought && iapTransation == null)
                        {
                            Debug.Log("No transaction, confirming pending purchase: " + storeProduct.definition.storeSpecificId);
                            // Confirming stops the store from delivering this receipt to
                            // ProcessPurchase again.
                            ConfirmPendingIAP(storeProduct);
                        }
                    }
                }

                ///Cleanup errorly started transactions. That is because previous transactions that are started are now bought (confirmed pending receipt)
                if (boughtItemsButNotGivenTransactions != null) {
                    // What remains are started transactions with no matching receipt, or whose
                    // package was missing from the item database.
                    for (int i = 0; i < boughtItemsButNotGivenTransactions.Count; i++) {
                        Debug.Log("Transaction started but no receipt - to be invalidated: " + boughtItemsButNotGivenTransactions[i].Properties.StoreId + ", transaction: " + boughtItemsButNotGivenTransactions[i].Id);
                        PlayliveManager.Instance.InvalidateIAPTransaction(boughtItemsButNotGivenTransactions[i].Id, null);
                        GameAnalytics.NewErrorEvent(GAErrorSeverity.Info, "IAP - Invalidating started transaction: " + boughtItemsButNotGivenTransactions[i].Id);
                        ServiceLocator.Instance.Logging.Log(LoggingCategory.IAP, LoggingPiority.INFO, "IAP - Invalidating started transaction: " + boughtItemsButNotGivenTransactions[i].Id);
                    }
                }
            }
            // Runs on every path, including a missing profile or a failed request.
            if (callback != null) { callback(); }
        }

        #endregion
	}

}
