/*
 * Connects the app's in-app billing to the SyranexAPI backend. Once SyranexAPI raises its
 * initialized event and the network is available, it registers product IDs in the Android and iOS
 * native settings and loads both stores. On each store's product callback it picks out the
 * full-game product or registers the custom products, then raises BillingReady. Android purchases
 * start through the purchase methods; their results, like completed iOS transactions, are passed
 * as receipts to SyranexAPI coroutines for checking, and Restore resends owned Android purchases
 * the same way. Each branch depends on SyranexAPI.Instance.AppFreemiumType, read fresh on every
 * call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using BestHTTP;

namespace Assets.SyranexAPI.Scripts
{
    /// <summary>
    /// Singleton component that loads store products, starts purchases and forwards receipts to
    /// SyranexAPI for checking; the behaviour branches on SyranexAPI.Instance.AppFreemiumType.
    /// </summary>
    public class SyranexAPIBilling : MonoBehaviour 
    {
        /// <summary>
        /// Set by the first instance to run Awake; a later instance removes its own component of
        /// the same type.
        /// </summary>
        public static SyranexAPIBilling Instance;

        /// <summary>
        /// Raised after a store's product callback has finished handling products, so it can fire
        /// once per store; the Android callback skips it when no full-game SKU is configured in the
        /// full-game modes.
        /// </summary>
        public static event EventHandler BillingReady;       
        /// <summary>
        /// Raised each time a store product matching SyranexAPI.Instance.FullGameInApp becomes the
        /// new PurchaseTarget.
        /// </summary>
        public static event EventHandler FullGamePurchaseTargetUpdated;
        /// <summary>
        /// Full-game product built from the matching store template; stays null until a product
        /// callback finds the full-game SKU, and FullGamePurchase only logs while it is null.
        /// </summary>
        public UM_InAppProduct PurchaseTarget;
        /// <summary>
        /// Set to true by the Android product callback whatever its result, and by the iOS StoreKit
        /// callback only on success.
        /// </summary>
        public bool IsInitialized = false;

        /// <summary>
        /// Live view of the Android purchase manager's owned purchases, read by Restore and
        /// RestoreMultiplePurchases.
        /// </summary>
        public List<GooglePurchaseTemplate> AndroidInventory
        {
            get { return AndroidInAppPurchaseManager.Instance.Inventory.Purchases; }
        }

        void Awake()
        {
            if (Instance == null)
            {
                Instance = this;
            }
            else if (Instance != this)
            {
                // Removes the duplicate component and leaves its GameObject in place.
                Destroy(gameObject.GetComponent(Instance.GetType()));
            }

            // Keeps the GameObject across scene loads, so the subscriptions made here outlive the
            // first scene.
            DontDestroyOnLoad(gameObject);

            // Billing setup waits for SyranexAPI: OnAPIInitialized calls Connect, which starts
            // product loading.
            SyranexAPI.InitializedEvent += new EventHandler(OnAPIInitialized);
                
            //Clear product lists before api response
            AndroidNativeSettings.Instance.InAppProducts.Clear();
            // Emptying both lists means the stores later load only the SKUs that AddInAppProducts
            // adds from SyranexAPI data.
            IOSNativeSettings.Instance.InAppProducts.Clear();
        }

        /// <summary>
        /// Starts the Android purchase of the full-game product once a product callback has set
        /// PurchaseTarget.
        /// </summary>
        public void FullGamePurchase()
        {
            SyranexAPIDebug.LogMessage(this, "Purchase target found:" + (PurchaseTarget != null));

            if (PurchaseTarget != null)
            {
                // Subscribed per purchase; OnActionProductPurchased removes itself on its first
                // call, so each purchase gets one result callback.
                AndroidInAppPurchaseManager.ActionProductPurchased += OnActionProductPurchased;
                AndroidInAppPurchaseManager.Instance.Purchase(PurchaseTarget.AndroidTemplate.SKU);

                SyranexAPIDebug.LogMessage(this, "PurchaseTarget: " + PurchaseTarget.AndroidTemplate.SKU);
            }

        }

        /// <summary>
        /// Starts an Android purchase for any SKU given by the caller; the result arrives in
        /// OnActionProductPurchased.
        /// </summary>
        public void PurchaseSelected(string inappID)
        {
            SyranexAPIDebug.LogMessage(this, "Purchasing inapp:" +  inappID);
            // Same one-shot subscription as in FullGamePurchase.
            AndroidInAppPurchaseManager.ActionProductPurchased += OnActionProductPurchased;
            AndroidInAppPurchaseManager.Instance.Purchase(inappID);
            SyranexAPIDebug.LogMessage(this, "Trying purchase inapp: " + inappID);
        }

        /// <summary>
        /// Registers the full-game SKU and reloads both stores, unless FullGameInApp is empty;
        /// AddInAppProducts itself returns early if the SKU is already in the Android list.
        /// </summary>
        public void UpdateFullGameInAppProduct()
        {
            if (string.IsNullOrEmpty(SyranexAPI.Instance.FullGameInApp))
            {
                Debug.Log("Full game inapp is null or empty!");
                return;
            }

            AddInAppProducts();
        }

        /// <summary>
        /// When SyranexAPI.NetworkAvailable is false at this moment, no store callbacks are
        /// subscribed and no store is loaded.
        /// </summary>
        private void Connect()
        {
            if (SyranexAPI.NetworkAvailable)
            {
                AndroidInAppPurchaseManager.ActionBillingSetupFinished += OnActionBillingSetupFinished;
                AndroidInAppPurchaseManager.ActionRetrieveProducsFinished += OnRetrieveProducsFinished;
                IOSInAppPurchaseManager.OnStoreKitInitComplete += OnStoreKitInitComplete;
                IOSInAppPurchaseManager.OnTransactionComplete += OnTransactionComplete;

                // The subscriptions come first so that the setup and product callbacks triggered
                // by LoadStore inside AddInAppProducts are caught.
                AddInAppProducts();
            }
        }

        /// <summary>
        /// Handles each completed iOS transaction: on success with a non-empty receipt, the receipt
        /// goes to SyranexAPI.SendIOSPurchase, run as a coroutine on SyranexAPI.Instance.
        /// </summary>
        void OnTransactionComplete(IOSStoreKitResult obj)
        {
            if(obj.IsSucceeded)
            {
                SyranexAPIDebug.LogMessage(this, "Purchase OK: " + obj.Receipt);

                if (!string.IsNullOrEmpty(obj.Receipt))
                {
                    SyranexAPIDebug.LogMessage(this, "iOS process buying");

                    switch (SyranexAPI.Instance.AppFreemiumType)
                    {
                        // Full-game modes pass success to the user panel's OnBillingBuy and ignore
                        // failure.
                        case SyranexAPI.FreemiumType.FullGameInApp:
                        case SyranexAPI.FreemiumType.TrialLevel:
                            
                            SyranexAPI.Instance.StartCoroutine
                            (
                                SyranexAPI.Instance.SendIOSPurchase
                                (
                                    obj.Receipt,
                                    UI.FNUIUserPanel.Instance.OnBillingBuy,
                                    () => { }
                                )
                            );
                            break;

                        // Custom in-apps record the product identifier as owned through
                        // WriteInAppProductsData only when the send succeeds.
                        case SyranexAPI.FreemiumType.CustomInApps:

                            SyranexAPI.Instance.StartCoroutine(
                                SyranexAPI.Instance.SendIOSPurchase(
                                    obj.Receipt,
                                    () => 
                                    {
                                        Debug.Log("Successfuly purchased: " + obj.ProductIdentifier);
                                        SyranexAPI.Instance.WriteInAppProductsData(obj.ProductIdentifier, true);
                                    },
                                    () => 
                                    {
                                        Debug.Log("Failed purchasing: " + obj.ProductIdentifier);
                                    })
                                );
                            break;
                    }
                }

            }
            else
            {
                SyranexAPIDebug.LogMessage(this, "Purchase failed");
            }
        }

        /// <summary>
        /// On a failed StoreKit init, returns before setting IsInitialized or raising BillingReady.
        /// </summary>
        private void OnStoreKitInitComplete(ISN_Result obj)
        {
            if (!obj.IsSucceeded)
            {
                return;
            }

            IsInitialized = true;

            switch (SyranexAPI.Instance.AppFreemiumType)
            {
                case SyranexAPI.FreemiumType.FullGameInApp:
                case SyranexAPI.FreemiumType.TrialLevel:

                    // Each product whose Id equals FullGameInApp replaces PurchaseTarget and is
                    // appended to the cross-platform product list, then
                    // FullGamePurchaseTargetUpdated is raised.
                    foreach (IOSProductTemplate tpl in ISN_Singleton<IOSInAppPurchaseManager>.Instance.Products)
                    {

                        string productDescriptionText = string.Format("Product Description: {0}, ID: {1}, Price: {2}",
                        tpl.Description,                        
                        tpl.Id,
                        tpl.LocalizedPrice);

                        Debug.Log(productDescriptionText);

                        if (tpl.Id == SyranexAPI.Instance.FullGameInApp)
                        {
                            Debug.Log("Setting Purchase Target:" + tpl.Id);
                            Debug.Log("Purchase Target LocalizedPrice:" + tpl.LocalizedPrice);

                            PurchaseTarget = new UM_InAppProduct();
                            PurchaseTarget.SetTemplate(tpl);                                                       

                           UM_InAppPurchaseManager.Instance.InAppProducts.Add(PurchaseTarget);
                            OnFullGamePurchaseTargetUpdated();
                        }
                    }

                    break;

                // Custom in-apps are only logged here; nothing is registered on iOS.
                case SyranexAPI.FreemiumType.CustomInApps:

                    foreach (IOSProductTemplate tpl in ISN_Singleton<IOSInAppPurchaseManager>.Instance.Products)
                    {
                        string productDescriptionText = string.Format("Product Description: {0}, ID: {1}, Price: {2}",
                        tpl.Description,                        
                        tpl.Id,
                        tpl.LocalizedPrice);

                        Debug.Log(productDescriptionText);

                        Debug.Log("Setting Purchase:" + tpl.Id);                        
                    }

                    break;
            }

            OnBillingReady();
        }

        /// <summary>
        /// Raises BillingReady with this component as sender, if anything has subscribed.
        /// </summary>
        private void OnBillingReady()
        {
            if (BillingReady != null)
            {
                BillingReady(this, new EventArgs());
            }
        }

        /// <summary>
        /// Registers SKUs in the Android and iOS settings, then loads both stores; the setup and
        /// product callbacks go on from there.
        /// </summary>
        private void AddInAppProducts()
        {
            switch (SyranexAPI.Instance.AppFreemiumType)
            {
                case SyranexAPI.FreemiumType.FullGameInApp:
                case SyranexAPI.FreemiumType.TrialLevel:
                    
                    // Full-game modes register one SKU; if it is already in the Android list, the
                    // method returns before LoadStore, so a repeat call loads nothing.
                    if (AndroidNativeSettings.Instance.InAppProducts.Any
                    (
                        a => a.SKU == SyranexAPI.Instance.FullGameInApp
                    ))
                        return;

                    GoogleProductTemplate newProduct = new GoogleProductTemplate();
                    // The same SKU string goes into both platform lists.
                    newProduct.SKU = SyranexAPI.Instance.FullGameInApp;
                    AndroidNativeSettings.Instance.InAppProducts.Add(newProduct);
                    IOSNativeSettings.Instance.InAppProducts.Add(newProduct.SKU);

                    break;

                case SyranexAPI.FreemiumType.CustomInApps:

                    // Every ID in SyranexAPI.Instance.InAppProductIDs is added to both lists; an
                    // empty list still reaches LoadStore.
                    foreach (string inApp in SyranexAPI.Instance.InAppProductIDs)
                    {
                        GoogleProductTemplate tpl = new GoogleProductTemplate();
                        tpl.SKU = inApp;
                        AndroidNativeSettings.Instance.InAppProducts.Add(tpl);
                        IOSNativeSettings.Instance.InAppProducts.Add(inApp);
                    }

                    break;
            }

            AndroidInAppPurchaseManager.Instance.LoadStore();
            ISN_Singleton<IOSInAppPurchaseManager>.Instance.LoadStore();
        }

        /// <summary>
        /// Handler for SyranexAPI.InitializedEvent, subscribed in Awake.
        /// </summary>
        private void OnAPIInitialized(object sender, EventArgs e)
        {
            SyranexAPIDebug.LogMessage(this, "API Initialized, starting");           
            Connect();
        }

        /// <summary>
        /// Raises FullGamePurchaseTargetUpdated with this component as sender, if anything has
        /// subscribed.
        /// </summary>
        private void OnFullGamePurchaseTargetUpdated()
        {
            Debug.Log("APIBilling:OnFullGamePurchaseTargetUpdated");
            if (FullGamePurchaseTargetUpdated != null)
            {
                FullGamePurchaseTargetUpdated(this, new EventArgs());
            }
        }

        /// <summary>
        /// Sends each owned Android purchase's original JSON in turn: yield return waits for each
        /// SendAndroidPurchase coroutine before the next one starts.
        /// </summary>
        private IEnumerator RestoreMultiplePurchases()
        {
            foreach (GooglePurchaseTemplate googlePurchase in AndroidInventory)
            {
                // Copied into a local on each iteration, so each callback reports the SKU of its
                // own purchase.
                string inappID = googlePurchase.SKU;                    
                yield return SyranexAPI.Instance.StartCoroutine(
                        SyranexAPI.Instance.SendAndroidPurchase(googlePurchase.originalJson,
                          () =>
                          {
                              Debug.Log("Successfuly restored purchase: " + inappID);
                              SyranexAPI.Instance.WriteInAppProductsData(inappID, true);
                          },
                          () =>
                          {
                              Debug.Log("Failed restoring purchase: " + inappID);                         
                          })
                          );
            }
        }

        /// <summary>
        /// Android-only restore; nothing is sent when the inventory is empty.
        /// </summary>
        public void Restore()
        {                
            Debug.Log("Restoring purchases");
         
            Debug.Log("AndroidInventory is null:" + (AndroidInventory == null));
                
           // This if guards the whole switch below, since the switch is its only statement.
           if(AndroidInventory.Count > 0)

            switch (SyranexAPI.Instance.AppFreemiumType)
            {
                case SyranexAPI.FreemiumType.FullGameInApp:
                case SyranexAPI.FreemiumType.TrialLevel:                   

                    // Full-game modes resend only the first owned purchase, with OnBillingRestore
                    // as the success callback.
                    if (!String.IsNullOrEmpty(AndroidInventory[0].originalJson))
                    {                       
                        SyranexAPI.Instance.StartCoroutine(
                            SyranexAPI.Instance.SendAndroidPurchase(AndroidInventory[0].originalJson,
                              UI.FNUIUserPanel.Instance.OnBillingRestore,
                              () => { })
                                );
                    }

                    break;

                case SyranexAPI.FreemiumType.CustomInApps:
                    // The outer coroutine runs on this component, while each send inside it runs
                    // on SyranexAPI.Instance.
                    StartCoroutine(RestoreMultiplePurchases());                    
                    break;
            }

        }

        /// <summary>
        /// Android counterpart of OnStoreKitInitComplete; the BillingResult is not read.
        /// </summary>
        private void OnRetrieveProducsFinished(BillingResult obj)
        {
            IsInitialized = true;

            switch (SyranexAPI.Instance.AppFreemiumType)
            { 
                case SyranexAPI.FreemiumType.FullGameInApp:
                case SyranexAPI.FreemiumType.TrialLevel:
                   
                    // With no full-game SKU configured, returns before BillingReady is raised.
                    if (string.IsNullOrEmpty(SyranexAPI.Instance.FullGameInApp))
                        return;

                    Debug.Log("OnRetrieveProducsFinished:Listing products");

                    foreach (GoogleProductTemplate tpl in AndroidInAppPurchaseManager.Instance.Inventory.Products)
                    {

                        string productDescriptionText = string.Format("Product Description: {0}, ID: {1}, Price: {2}",
                            tpl.Description,                            
                            tpl.SKU,
                            tpl.LocalizedPrice);

                        Debug.Log(productDescriptionText);

                        if (tpl.SKU == SyranexAPI.Instance.FullGameInApp)
                        {
                            Debug.Log("Setting Purchase Target:" + tpl.SKU);
                            Debug.Log("Purchase Target LocalizedPrice:" + tpl.LocalizedPrice);
                            PurchaseTarget = new UM_InAppProduct();
                            PurchaseTarget.SetTemplate(tpl);                            

                            UM_InAppPurchaseManager.Instance.InAppProducts.Add(PurchaseTarget);
                            OnFullGamePurchaseTargetUpdated();
                        }
                    }

                    break;

                case SyranexAPI.FreemiumType.CustomInApps:
                    
                    Debug.Log("OnRetrieveProducsFinished:Listing products");

                    foreach (GoogleProductTemplate tpl in AndroidInAppPurchaseManager.Instance.Inventory.Products)
                    {

                        string productDescriptionText = string.Format("Product Description: {0}, ID: {1}, Price: {2}",
                            tpl.Description,                           
                            tpl.SKU,
                            tpl.LocalizedPrice);

                        Debug.Log(productDescriptionText);

                        Debug.Log("Setting Purchase:" + tpl.SKU);
                        // Each retrieved SKU is passed to AddProduct on the Android manager.
                        AndroidInAppPurchaseManager.Instance.AddProduct(tpl.SKU);
                    }

                    break;


            }

            OnBillingReady();
        }

        /// <summary>
        /// Chains setup to product retrieval; the result is not read here.
        /// </summary>
        private void OnActionBillingSetupFinished(BillingResult result)
        {
            AndroidInAppPurchaseManager.Instance.RetrieveProducDetails();
        }

        /// <summary>
        /// Android counterpart of OnTransactionComplete, using the purchase's original JSON as the
        /// receipt and its SKU as the product ID.
        /// </summary>
        private void OnActionProductPurchased(BillingResult obj)
        {
            // Removes itself first, matching the single subscription added by each purchase call.
            AndroidInAppPurchaseManager.ActionProductPurchased -= OnActionProductPurchased;

            if (obj.isSuccess)
            {
                SyranexAPIDebug.LogMessage(this, "Purchase OK: " + obj.purchase.originalJson);

                if (!string.IsNullOrEmpty(obj.purchase.originalJson))
                {
                    SyranexAPIDebug.LogMessage(this, "Android process buying");

                    switch (SyranexAPI.Instance.AppFreemiumType)
                    {
                        case SyranexAPI.FreemiumType.FullGameInApp:
                        case SyranexAPI.FreemiumType.TrialLevel:
                           
                            SyranexAPI.Instance.StartCoroutine
                            (
                                SyranexAPI.Instance.SendAndroidPurchase
                                (
                                    obj.purchase.originalJson,
                                    UI.FNUIUserPanel.Instance.OnBillingBuy,
                                    () => { }
                                )
                            );
                            break;

                        case SyranexAPI.FreemiumType.CustomInApps:

                            SyranexAPI.Instance.StartCoroutine(
                                SyranexAPI.Instance.SendAndroidPurchase(obj.purchase.originalJson,
                                () => 
                                {
                                    Debug.Log("Successfuly purchased: " + obj.purchase.SKU);
                                    SyranexAPI.Instance.WriteInAppProductsData(obj.purchase.SKU, true);
                                },
                                () => 
                                {
                                    Debug.Log("Failed purchasing: " + obj.purchase.SKU);
                                })
                            );
                            break;
                    }
                    
                }

            }
            else
            {
                SyranexAPIDebug.LogMessage(this, "Purchase failed");
            }
        }

    }
}
