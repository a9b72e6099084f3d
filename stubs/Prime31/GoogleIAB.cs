// Stand-in for Prime31's Google In-App Billing plugin: the store lists the products asked for (no price) and takes no payment, so a purchase is cancelled unless a test sets GoogleIAB.TestNextPurchaseSucceeds; a completed purchase's receipt is signed with the key the server stand-in checks.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

public class GooglePurchase
{
    public string productId;
    public string originalJson;
    public string signature;
}

public class GoogleSkuInfo
{
    public string productId;
    public string price;
}

public static class GoogleIAB
{
    /// <summary>For tests only (nothing in the game or the boot sets it): the next purchaseProduct succeeds, once.</summary>
    public static bool TestNextPurchaseSucceeds;

    static readonly List<GooglePurchase> owned = new List<GooglePurchase>();

    public static void enableLogging(bool shouldEnable) { }

    /// <summary>
    /// publicKey is ignored and billing is reported as supported on the next frame, unlike the
    /// plugin, which binds the billing service and can raise billingNotSupportedEvent instead.
    /// </summary>
    public static void init(string publicKey) { NativeCallbacks.Post(GoogleIABManager.BillingSupported); }

    public static void unbindService() { }

    public static void queryInventory(string[] skus)
    {
        List<GooglePurchase> purchases = owned.ToList();
        // price is left empty for every product, unlike the plugin, which returns the store's
        // price for each product it finds.
        List<GoogleSkuInfo> infos = skus.Select(s => new GoogleSkuInfo { productId = s, price = string.Empty }).ToList();
        NativeCallbacks.Post(() => GoogleIABManager.InventoryQueried(purchases, infos));
    }

    public static void purchaseProduct(string sku)
    {
        if (!TestNextPurchaseSucceeds)
        {
            NativeCallbacks.Post(() => GoogleIABManager.PurchaseFailed("Purchase cancelled: the store stand-in takes no payment"));
            return;
        }
        TestNextPurchaseSucceeds = false;
        string receipt = "{\"productId\":\"" + sku + "\"}";
        // The signature is an HMAC-SHA256 in Base64, not Google Play's RSA signature, so it does
        // not verify against the public key given to init.
        string signature = Convert.ToBase64String(HMACSHA256.HashData(Encoding.UTF8.GetBytes("stand-in store"), Encoding.UTF8.GetBytes(receipt)));
        GooglePurchase purchase = new GooglePurchase { productId = sku, originalJson = receipt, signature = signature };
        owned.Add(purchase);
        NativeCallbacks.Post(() => GoogleIABManager.Purchased(purchase));
    }

    public static void consumeProduct(string sku)
    {
        GooglePurchase purchase = owned.Find(p => p.productId == sku);
        owned.Remove(purchase);
        NativeCallbacks.Post(() => GoogleIABManager.Consumed(purchase, sku));
    }

    public static void consumeProducts(string[] skus)
    {
        foreach (string sku in skus) consumeProduct(sku);
    }
}

public static class GoogleIABManager
{
    public static event Action billingSupportedEvent;
    public static event Action<string> billingNotSupportedEvent;
    public static event Action<List<GooglePurchase>, List<GoogleSkuInfo>> queryInventorySucceededEvent;
    public static event Action<string> queryInventoryFailedEvent;
    public static event Action<string, string> purchaseCompleteAwaitingVerificationEvent;
    public static event Action<GooglePurchase> purchaseSucceededEvent;
    public static event Action<string> purchaseFailedEvent;
    public static event Action<GooglePurchase> consumePurchaseSucceededEvent;
    public static event Action<string> consumePurchaseFailedEvent;

    internal static void BillingSupported() { billingSupportedEvent?.Invoke(); }

    internal static void InventoryQueried(List<GooglePurchase> purchases, List<GoogleSkuInfo> skus) { queryInventorySucceededEvent?.Invoke(purchases, skus); }

    internal static void PurchaseFailed(string error) { purchaseFailedEvent?.Invoke(error); }

    internal static void Purchased(GooglePurchase purchase)
    {
        purchaseCompleteAwaitingVerificationEvent?.Invoke(purchase.originalJson, purchase.signature);
        purchaseSucceededEvent?.Invoke(purchase);
    }

    internal static void Consumed(GooglePurchase purchase, string sku)
    {
        if (purchase != null) consumePurchaseSucceededEvent?.Invoke(purchase);
        else consumePurchaseFailedEvent?.Invoke("Item not owned: " + sku);
    }
}
