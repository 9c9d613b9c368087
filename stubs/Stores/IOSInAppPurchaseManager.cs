// Stand-in for the iOS store plugin (StoreKit), global namespace as the SDK names it: called members only.
// Like the native plugin it answers only when Application.platform is IPhonePlayer. It sells nothing: a
// transaction result comes only from a test's own call of OnTransactionComplete.
using System;
using System.Collections.Generic;
using UnityEngine;

public class IOSNativeSettings
{
    public static readonly IOSNativeSettings Instance = new IOSNativeSettings();

    public List<string> InAppProducts = new List<string>();
}

public class ISN_Result
{
    public ISN_Result(bool isSucceeded)
    {
        IsSucceeded = isSucceeded;
    }

    public bool IsSucceeded { get; private set; }
}

public class IOSStoreKitResult : ISN_Result
{
    public IOSStoreKitResult(bool isSucceeded, string productIdentifier, string receipt) : base(isSucceeded)
    {
        ProductIdentifier = productIdentifier;
        Receipt = receipt;
    }

    public string ProductIdentifier { get; private set; }
    public string Receipt { get; private set; }
}

public class IOSProductTemplate
{
    public string Id;
    public string Description;
    public string LocalizedPrice;
}

/// <summary>
/// A singleton on its own GameObject, made on first use.
/// </summary>
public class ISN_Singleton<T> : MonoBehaviour where T : MonoBehaviour, new()
{
    private static T instance;

    public static T Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new GameObject(typeof(T).Name).AddComponent<T>();
            }
            return instance;
        }
    }
}

public class IOSInAppPurchaseManager : ISN_Singleton<IOSInAppPurchaseManager>
{
    public static Action<ISN_Result> OnStoreKitInitComplete;
    public static Action<IOSStoreKitResult> OnTransactionComplete;

    public List<IOSProductTemplate> Products = new List<IOSProductTemplate>();

    /// <summary>
    /// Lists the registered ids as products; the stand-in knows no descriptions or prices.
    /// </summary>
    public void LoadStore()
    {
        if (Application.platform == RuntimePlatform.IPhonePlayer && OnStoreKitInitComplete != null)
        {
            Products = IOSNativeSettings.Instance.InAppProducts.ConvertAll(id => new IOSProductTemplate { Id = id });
            OnStoreKitInitComplete(new ISN_Result(true));
        }
    }
}
