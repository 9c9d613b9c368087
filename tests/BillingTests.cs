/*
 * Each test writes an app setup and then steps frames until billing reports initialized. It then
 * toggles Store.PurchasesPay and Server.AcceptPayments to decide whether the store pays and the
 * server accepts the receipt. Ownership is judged by the InAppProducts_ PlayerPrefs flag, and the
 * server's answers are checked as status lines in the captured console log. Tests that call no
 * WriteApp run on the base class's Android full-game setup.
 */
using System.Linq;
using Assets.SyranexAPI.Scripts;
using UnityEngine;
using Xunit;

public class BillingTests : SceneTest
{
    private static SyranexAPIBilling Billing
    {
        get { return SyranexAPIBilling.Instance; }
    }

    private static AndroidInAppPurchaseManager Store
    {
        get { return AndroidInAppPurchaseManager.Instance; }
    }

    [Theory]
    [InlineData("FullGameInApp", "full_game", new[] { "full_game" }, true)]
    [InlineData("CustomInApps", "full_game", new[] { "coins_100", "no_ads" }, false)]
    [InlineData("TrialLevel", "", new[] { "" }, false)]
    public void StoreSetupListsTheProductsAndSetsThePurchaseTarget(string freemiumType, string fullGameInApp, string[] listed, bool target)
    {
        // This overwrites the full-game setup written by the base constructor, and it does so
        // before any frame is stepped.
        WriteApp(freemiumType, fullGameInApp, "coins_100", "no_ads");
        int ready = 0, targetUpdated = 0;
        // Both handlers are attached before stepping, so events raised during initialization are
        // counted; Load clears static delegate fields, so handlers from earlier tests do not add
        // to these counts.
        SyranexAPIBilling.BillingReady += (sender, e) => ready++;
        SyranexAPIBilling.FullGamePurchaseTargetUpdated += (sender, e) => targetUpdated++;
        StepUntil(() => Billing.IsInitialized);

        Assert.Equal(listed, Store.Inventory.Products.Select(p => p.SKU));
        // The target counts as set only when one exists and its Android SKU equals fullGameInApp;
        // for the CustomInApps row that SKU is "full_game" but no target is expected.
        Assert.Equal(target, Billing.PurchaseTarget != null && Billing.PurchaseTarget.AndroidTemplate.SKU == fullGameInApp);
        Assert.Equal(target ? 1 : 0, targetUpdated);
        // BillingReady is expected once, except in the TrialLevel row, whose empty fullGameInApp
        // expects none.
        Assert.Equal(fullGameInApp == "" ? 0 : 1, ready);
    }

    [Fact]
    public void FullGamePurchaseIsUnpaidUntilTheStorePaysThenReachesOnBillingBuy()
    {
        StepUntil(() => Billing.IsInitialized);
        // On the default setup the store does not pay, so the purchase logs a failure and no
        // payments/android request is logged.
        Billing.FullGamePurchase();
        Assert.Contains("Purchase failed", Log);
        Assert.DoesNotContain("payments/android", Log);

        Store.PurchasesPay = true;
        // Both flags are needed: the store must pay and the server must accept the receipt before
        // full_game is owned.
        Server.AcceptPayments = true;
        Billing.FullGamePurchase();
        StepUntil(() => Owned("full_game"));
        Assert.Contains("Full game bought", Log);
    }

    [Fact]
    public void CustomInAppIsRecordedOnlyWhenTheServerAcceptsItsReceipt()
    {
        WriteApp("CustomInApps", "", "coins_100", "no_ads");
        StepUntil(() => Billing.IsInitialized);
        Store.PurchasesPay = true;
        Billing.PurchaseSelected("coins_100");
        // The server refuses with 402 while AcceptPayments is false, so the test waits for that
        // log line, because ownership never changes.
        StepUntil(() => Log.Contains("payments/android:Status Code:402"));
        Assert.False(Owned("coins_100"));

        Server.AcceptPayments = true;
        Billing.PurchaseSelected("coins_100");
        StepUntil(() => Owned("coins_100"));
        Assert.False(Owned("no_ads"));
    }

    [Theory]
    [InlineData("FullGameInApp", new[] { "full_game" })]
    [InlineData("CustomInApps", new[] { "coins_100", "no_ads" })]
    public void RestoreRecordsTheAcceptedOwnedPurchases(string freemiumType, string[] restored)
    {
        WriteApp(freemiumType, "full_game", "coins_100", "no_ads");
        StepUntil(() => Billing.IsInitialized);
        Server.AcceptPayments = true;
        // These two owned purchases carry an originalJson with their productId, which is the
        // receipt the restore sends on.
        Store.Inventory.Purchases.AddRange(new[] { "coins_100", "no_ads" }
            .Select(sku => new GooglePurchaseTemplate { SKU = sku, originalJson = "{\"productId\":\"" + sku + "\"}" }));
        Billing.Restore();

        StepUntil(() => restored.All(Owned));
        // There is one accepted receipt per restored product, for example two 200 lines for the
        // CustomInApps row and one for FullGameInApp.
        Assert.Equal(restored.Length, Log.Split('\n').Count(line => line.Contains("payments/android:Status Code:200")));
    }

    [Fact]
    public void IOSListsTheProductsAndSendsTheTransactionAsAnIOSReceipt()
    {
        // This is set before the first frame, overriding the Android platform the base constructor
        // chose.
        Application.platform = RuntimePlatform.IPhonePlayer;
        StepUntil(() => Billing.IsInitialized);
        Assert.Equal(new[] { "full_game" }, ISN_Singleton<IOSInAppPurchaseManager>.Instance.Products.Select(p => p.Id));
        Assert.Equal("full_game", Billing.PurchaseTarget.IOSTemplate.Id);
        // On iOS the Android store's inventory is left empty.
        Assert.Empty(Store.Inventory.Products);

        Server.AcceptPayments = true;
        // A completed StoreKit transaction is fed in directly, in place of a purchase call.
        IOSInAppPurchaseManager.OnTransactionComplete(new IOSStoreKitResult(true, "full_game", "receipt-data"));
        StepUntil(() => Owned("full_game"));
        Assert.Contains("payments/ios:Status Code:200", Log);
    }
}
