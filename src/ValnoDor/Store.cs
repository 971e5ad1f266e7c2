/*
 * Sells the real-money store items through Unity IAP and grants their rewards once a server has
 * validated the receipt. InitializePurchasing registers each purchasable real-money item from
 * GameState.Universe as a consumable and passes this object to UnityPurchasing as its listener.
 * OnInitialized stores the controller and extensions in static fields, and those fields decide
 * whether RealMoneyPurchase and RestorePurchases may run. ProcessPurchase unpacks the nested
 * receipt, sends it to BlayFap for validation and returns Pending. The validation callbacks grant
 * the resources, report to Kongregate analytics and confirm the pending purchase.
 */
using System;
using System.Collections.Generic;
using Kongregate;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;

namespace ValnoDor
{
    public class Store : IStoreListener
    {
        public const int BELL_COST_PER_TIME_BLOCK = 2;

        /// <summary>
        /// These are static, so every Store instance shares one controller. They stay null until
        /// OnInitialized runs, and IsInitialized needs both to be set.
        /// </summary>
        static IStoreController m_StoreController;
        static IExtensionProvider m_StoreExtensionProvider;

        public void InitializePurchasing()
        {
            // Only a finished initialization stops the work here. A call made while
            // UnityPurchasing.Initialize is still pending builds and submits the catalog again.
            if (IsInitialized())
            {
                return;
            }

            var module = StandardPurchasingModule.Instance();
            var builder = ConfigurationBuilder.Instance(module);
            var appStore = module.appStore;
            Debug.LogFormat("UnityIAP: AppStore appears to be [{0}]", appStore);

            // Add real money purchasable IDs
            for (int i = 0; i < GameState.Universe.StoreItemsLength; i++)
            {
                StoreItemModel storeItem = GameState.Universe.StoreItems(i).Value;
                // Skipped items never enter the controller's catalog, so RealMoneyPurchase takes
                // its not-found branch for them.
                if (!storeItem.AvailableForPurchase)
                {
                    continue;
                }

                //Add consumable items to the store
                if (storeItem.CostResource == Resource.REAL_MONEY)
                {
                    // Id is the catalog id that later lookups use, in WithID and GetStoreItem.
                    // PlatformId is mapped as the store-specific id both for the detected store
                    // and for AppStore.fake.
                    builder.AddProduct(storeItem.Id, ProductType.Consumable, new IDs
                        {
                            { storeItem.PlatformId, appStore },
                            { storeItem.PlatformId, AppStore.fake }
                        }
                    );
                }
            }

            // Initialization is asynchronous. The outcome arrives later in OnInitialized or
            // OnInitializeFailed.
            UnityPurchasing.Initialize(this, builder);
        }

        bool IsInitialized()
        {
            return m_StoreController != null && m_StoreExtensionProvider != null;
        }

        public void RealMoneyPurchase(string productId)
        {
            if (!IsInitialized())
            {
                Debug.LogError("IAP is not initialized.");
                // A FAIL is reported to analytics here even though StartPurchase was never called
                // for this product.
                KongregateAPI.GetAPI().Analytics.FinishPurchase("FAIL", "Purchasing not initialized.", new Dictionary<string, object>() {
                    { "item", productId}
                });

                return;
            }

            //Get the iap product from the iap product catalog
            Product product = m_StoreController.products.WithID(productId);
            // This lookup is outside the try block, so an exception from GetStoreItem reaches the
            // caller and no FAIL is reported.
            var purchaseFields = new Dictionary<string, object>() { { "type", GameState.Universe.GetStoreItem(productId).Class } };
            try
            {
                // WithID gives null for an id that is not in the catalog. A product may also be in
                // the catalog but not currently purchasable.
                if (product != null && product.availableToPurchase)
                {
                    KongregateAPI.GetAPI().Analytics.StartPurchase(product.definition.storeSpecificId, 1, purchaseFields);
                    Debug.Log(string.Format("Purchasing product: [{0}]", product.definition.id));
                    // The outcome arrives later, in ProcessPurchase on success or in
                    // OnPurchaseFailed.
                    m_StoreController.InitiatePurchase(product);
                }
                else
                {
                    Debug.LogError(string.Format("Unable to find product [{0}] in the IAP catalog.", productId));
                    KongregateAPI.GetAPI().Analytics.FinishPurchase("FAIL", "Product not found or available.", purchaseFields);
                }
            }
            catch (Exception e)
            {
                // An exception from StartPurchase or InitiatePurchase is reported as a FAIL
                // carrying the exception's message.
                KongregateAPI.GetAPI().Analytics.FinishPurchase("FAIL", e.Message, purchaseFields);

            }
        }

        public void RestorePurchases()
        {
            if (!IsInitialized())
            {
                Debug.Log("RestorePurchases FAIL. Not initialized.");
                return;
            }

            // If we are running on an Apple device ... 
            if (Application.platform == RuntimePlatform.OSXPlayer ||
                Application.platform == RuntimePlatform.IPhonePlayer)
            {
                Debug.Log("RestorePurchases started ...");

                // Fetch the Apple store-specific subsystem.
                var apple = m_StoreExtensionProvider.GetExtension<IAppleExtensions>();

                // Begin the asynchronous process of restoring purchases. Expect a confirmation response in 
                // the Action<bool> below, and ProcessPurchase if there are previously purchased products to restore.
                apple.RestoreTransactions((result) =>
                {
                    // The first phase of restoration. If no more responses are received on ProcessPurchase then 
                    // no purchases are available to be restored.
                    Debug.Log("RestorePurchases continuing: " + result + ". If no further messages, no purchases available to restore.");
                });
            }
            // Otherwise ...
            else
            {
                Debug.Log(string.Format("RestorePurchases FAIL. Not supported on platform [{0}]", Application.platform));
            }
        }

        public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
        {
            Debug.Log("Store Initialized");
            // From here on IsInitialized returns true, so purchases and restores are allowed.
            m_StoreController = controller;
            m_StoreExtensionProvider = extensions;
        }

        public void OnInitializeFailed(InitializationFailureReason error)
        {
            Debug.LogError(string.Format("IAP initialization failed: [{0}]", error));
        }

        public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
        {
            Product product = args.purchasedProduct;
            StoreItemModel universeItem = GameState.Universe.GetStoreItem(product.definition.id);
            var purchaseFields = new Dictionary<string, object>() { { "type", universeItem.Class} };
            Debug.Log(string.Format("ProcessPurchase product [{0}]", product.definition.id));

            // The receipt is layered JSON. Its Payload is a JSON string whose "json" field holds a
            // further JSON string (the Google Play receipt) alongside a "signature". If the outer
            // decode gives null, Complete finishes the transaction and grants nothing. A missing
            // key or a wrong type at any later layer throws instead.
            Dictionary<string, object> receiptJson = (Dictionary<string, object>)MiniJson.JsonDecode(product.receipt);
            if (receiptJson == null)
            {
                return PurchaseProcessingResult.Complete;
            }

            string payload = (string)receiptJson["Payload"];
            Dictionary<string, object> payloadJson = (Dictionary<string, object>)MiniJson.JsonDecode(payload);
            string gpJson = (string)payloadJson["json"];
            string gpSig = (string)payloadJson["signature"];
            Dictionary<string, object> gpReceipt = (Dictionary<string, object>)MiniJson.JsonDecode(gpJson);
            string orderId = (string)gpReceipt["orderId"];

            //Validate the transaction on the server
            ValidateAndroidPurchase(gpSig, gpJson,
                () =>
                {
                    // Rewards are granted before SUCCESS is reported and before the purchase is
                    // confirmed with the store.
                    OnReceiptVerificationComplete(universeItem);
                    KongregateAPI.GetAPI().Analytics.FinishPurchase("SUCCESS", gpJson, purchaseFields, gpSig);
                    m_StoreController.ConfirmPendingPurchase(product);
                },
                () =>
                {
                    // A rejected receipt still confirms the purchase. The transaction is closed
                    // and no rewards are granted.
                    KongregateAPI.GetAPI().Analytics.FinishPurchase("RECEIPT_FAIL", gpJson, purchaseFields);
                    m_StoreController.ConfirmPendingPurchase(product);
                });

            // Pending keeps the transaction open with Unity IAP until one of the callbacks above
            // calls ConfirmPendingPurchase.
            return PurchaseProcessingResult.Pending;
        }

        void ValidateAndroidPurchase(string signature, string receiptJson, Action onSuccess, Action onFail)
        {
            //Validate on the server
            var validationRequest = new BlayFapShared.ValidateGooglePlayReceiptRequest()
            {
                Receipt = receiptJson,
                Signature = signature
            };

            BlayFap.BlayFapClient.Instance.ValidateGooglePlayReceipt(validationRequest,
                (response) =>
                {
                    // The callback runs when the server responds. Any non-null Error counts as a
                    // failed validation.
                    if (response.Error == null)
                    {
                        onSuccess();
                    }
                    else
                    {
                        onFail();
                    }
                });
        }

        private void ValidateIosPurchase(string receipt, Action onSuccess, Action onFail)
        {
            //Validate on the server
            var validationRequest = new BlayFapShared.ValidateItunesReceiptRequest()
            {
                Receipt = receipt
            };

            // This works like the Android path but sends only the receipt, with no signature.
            BlayFap.BlayFapClient.Instance.ValidateItunesReceipt(validationRequest,
                (response) =>
                {
                    if (response.Error == null)
                    {
                        onSuccess();
                    }
                    else
                    {
                        onFail();
                    }
                });
        }


        /// <summary>
        /// This will be called is an attempted purchase fails.
        /// </summary>
        /// <param name="product"></param>
        /// <param name="failureReason"></param>
        public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
        {
            // Only logs the failure. No analytics FinishPurchase is sent from this path.
            Debug.Log(string.Format("OnPurchaseFailed product [{0}], PurchaseFailureReason: [{1}]", product.definition.storeSpecificId, failureReason));
        }


        void OnReceiptVerificationComplete(StoreItemModel universeItem)
        {
            //Give the player what we have promised
            for (int i = 0; i < universeItem.ResourceBundleLength; i++)
            {
                // Each bundle entry adds Qty to the resource with its Id. For example, an entry of
                // TAIYAKI with Qty 50 raises TAIYAKI by 50 and also raises TAIYAKIBOUGHT by 50.
                ResourceBundle reward = (ResourceBundle)universeItem.ResourceBundle(i);
                GameState.CurrentState.ResourceMap[reward.Id].Value += reward.Qty;
              
                //Handle dual currency situatons
                if (reward.Id == (int)Resource.TAIYAKI)
                    GameState.CurrentState.ResourceMap[Resource.TAIYAKIBOUGHT].Value += reward.Qty;
                else if (reward.Id == (int)Resource.BELL)
                    GameState.CurrentState.ResourceMap[Resource.BELLSBOUGHT].Value += reward.Qty;

                //Kongregate analytics code for economy transactions
                KongregateAPI kapi = KongregateAPI.GetAPI();
                // One analytics event is sent per bundle entry, and only when the API exists and
                // is ready. BELL counts as hard currency and TAIYAKI as soft currency; any other
                // resource reports "0" for both.
                if (kapi != null && kapi.IsReady())
                {
                    kapi.Analytics.AddEvent("economy_transactions", new Dictionary<string, object>()
                    {
                        {"type", universeItem.PlatformId},
                        {"resources_summary", universeItem.PlatformId},
                        {"hard_currency_change", (reward.Id == (int)Resource.BELL ? reward.Qty.ToString() : "0")},
                        {"soft_currency_change", (reward.Id == (int)Resource.TAIYAKI? reward.Qty.ToString() : "0")},
                        {"soft_currency_2_change", 0},
                        {"context_of_offer", "Store Purchase"}
                    });
                }
            }

            //Quick save we have purchased hard currencies!
            if (universeItem.ResourceBundleLength > 0)
            {
                // The save is queued only when the bundle actually granted something.
                GameState.CurrentState.QueueHighPrioritySave();
            }
        }
    }
}
