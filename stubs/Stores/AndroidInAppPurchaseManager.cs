// Stand-in for the Android store plugin (billing), global namespace as the SDK names it: called members only.
// Like the native plugin it answers only when Application.platform is Android. It answers unpaid: only a test's
// own call makes a purchase pay (PurchasesPay) or puts an owned purchase in Inventory.Purchases.
using System;
using System.Collections.Generic;
using UnityEngine;

public class AndroidNativeSettings
{
    public static readonly AndroidNativeSettings Instance = new AndroidNativeSettings();

    public List<GoogleProductTemplate> InAppProducts = new List<GoogleProductTemplate>();
}

public class GoogleProductTemplate
{
    public string SKU;
    public string Description;
    public string LocalizedPrice;
}

public class GooglePurchaseTemplate
{
    public string SKU;
    public string originalJson;
}

public class BillingResult
{
    public bool isSuccess;
    public GooglePurchaseTemplate purchase;
}

public class AndroidInventory
{
    public List<GoogleProductTemplate> Products = new List<GoogleProductTemplate>();
    public List<GooglePurchaseTemplate> Purchases = new List<GooglePurchaseTemplate>();
}

/// <summary>
/// A singleton on its own GameObject, like the plugin's manager.
/// </summary>
public class AndroidInAppPurchaseManager : ISN_Singleton<AndroidInAppPurchaseManager>
{
    public static Action<BillingResult> ActionBillingSetupFinished;
    public static Action<BillingResult> ActionRetrieveProducsFinished;
    public static Action<BillingResult> ActionProductPurchased;

    public AndroidInventory Inventory = new AndroidInventory();

    /// <summary>
    /// Set only by a test's own call; until then every purchase answers unpaid.
    /// </summary>
    public bool PurchasesPay;

    public void LoadStore()
    {
        if (Application.platform == RuntimePlatform.Android && ActionBillingSetupFinished != null)
        {
            ActionBillingSetupFinished(new BillingResult { isSuccess = true });
        }
    }

    /// <summary>
    /// Lists the registered ids as products; the stand-in knows no descriptions or prices.
    /// </summary>
    public void RetrieveProducDetails()
    {
        if (Application.platform == RuntimePlatform.Android && ActionRetrieveProducsFinished != null)
        {
            Inventory.Products = new List<GoogleProductTemplate>(AndroidNativeSettings.Instance.InAppProducts);
            ActionRetrieveProducsFinished(new BillingResult { isSuccess = true });
        }
    }

    public void AddProduct(string sku)
    {
        if (!AndroidNativeSettings.Instance.InAppProducts.Exists(p => p.SKU == sku))
        {
            AndroidNativeSettings.Instance.InAppProducts.Add(new GoogleProductTemplate { SKU = sku });
        }
    }

    public void Purchase(string sku)
    {
        if (Application.platform == RuntimePlatform.Android && ActionProductPurchased != null)
        {
            GooglePurchaseTemplate purchase = new GooglePurchaseTemplate
            {
                SKU = sku,
                originalJson = PurchasesPay ? "{\"productId\":\"" + sku + "\",\"purchaseToken\":\"" + Guid.NewGuid() + "\"}" : null
            };
            ActionProductPurchased(new BillingResult { isSuccess = PurchasesPay, purchase = purchase });
        }
    }
}
