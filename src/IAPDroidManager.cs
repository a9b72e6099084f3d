/*
 * Runs Android in-app purchases through the GoogleIAB plugin. Startup binds the billing service,
 * and the billing-supported callback starts a refresh that copies Google Play prices onto store
 * items, querying inventory when an item has no price yet. A purchase starts with purchaseProduct.
 * Its receipt and signature then go to the game server through VerifyPurchase, which ends in the
 * shared OnReceiptVerified handler. Succeeded purchases are consumed at once. Purchases left in
 * inventory are kept from the last query until CheckUnconsumedPurchases verifies and consumes
 * them.
 */
using UnityEngine;
using System.Collections.Generic;

[AddComponentMenu("Tyrant/Managers/IAP Droid Manager")]
public class IAPDroidManager : IAPManager, IPurchaseManager
{
    public bool CanMakePayments
    {
        // Always true here; whether billing really works is only reported later through
        // billingSupportedEvent or billingNotSupportedEvent.
        get { return true; }
    }

    public override void Startup()
    {
        Debug.Log("Google IAB starting...");

        GoogleIAB.enableLogging(AppInfo.DevMode);
        // The plugin answers init asynchronously through the billing events subscribed in
        // OnEnable, so the status below is set before billing is known to be supported.
        GoogleIAB.init(AppInfo.IAPAndroidPublicKey);
        Debug.Log("Google IAB started");

        _isTransactionPending = false;
        _status = TManagerStatus.Started;
    }
    
    public override void Shutdown()
    {
        Debug.Log("Google IAB shutting down...");
        GoogleIAB.unbindService();
        Debug.Log("Google IAB shutdown...");
        _status = TManagerStatus.Shutdown;
    }
    
    public void RefreshItems()
    {
        // Resets the query budget so one refresh allows at most two inventory queries. The first
        // CheckPurchaseIdentifiers call drops it to 1 and may query; the call from the query
        // result drops it to 0 and may query again; a third call reaches -1 and stops.
        queryAttempts = 2;
        CheckPurchaseIdentifiers();
    }
    
    protected override void CheckPurchaseIdentifiers()
    {
        // Returns before Startup and after Shutdown without touching _purchaseItems.
        if (Status != TManagerStatus.Started)
        {
            Debug.LogWarning("iap manager not started");
            return;
        }
        
        // Rebuilt on every call from the store's full item list; only items with a ProductID
        // become purchasable.
        _purchaseItems = new List<ServiceStoreItemData>();
        bool queryGooglePlay = false;
        var items = Managers.Store.GetAllItems();

        foreach (var item in items)
        {
            if (string.IsNullOrEmpty(item.ProductID))
                continue;

            _purchaseItems.Add(item);

            GoogleSkuInfo sku = null;

            // _products is null until the first successful inventory query, so every item counts
            // as unpriced and a query is started.
            if (_products != null)
                sku = _products.Find((s) => { return s.productId == item.ProductID; });

            if (sku != null)
            {
                Debug.Log("mapping identifier: " + item.ProductID);
                item.PurchasePrice = sku.price;
            }
            else
            {
                queryGooglePlay = true;
            }
        }
        
        Debug.Log("total purchase identifiers received: " + _purchaseItems.Count);
        queryAttempts = queryAttempts - 1;
        
        // Finishes when every item had a price or the attempts ran out. IAP_ITEMS_UPDATED is
        // broadcast only if at least one item has a ProductID.
        if (queryGooglePlay == false || queryAttempts < 0)
        {
            if (_purchaseItems.Count > 0)
            {
                Messenger.Broadcast("IAP_ITEMS_UPDATED");
            }

            return;
        }

        string[] toQuery = new string[_purchaseItems.Count];
        int index = 0;

        foreach (ServiceStoreItemData item in _purchaseItems)
        {
            toQuery[index] = item.ProductID;
            index++;
        }
        Debug.Log("querying google play inventory for identifiers");
        // The result comes back in queryInventorySucceededEvent, which calls this method again
        // with the new SKU list.
        GoogleIAB.queryInventory(toQuery);
    }
    
    public void Purchase(string identifier)
    {
        // Needs at least one SKU from a successful inventory query; otherwise the failure is
        // broadcast at once and no sale is started.
        if (_products != null && _products.Count > 0)
        {
            Debug.Log("preparing to purchase product: " + identifier);
            // Cleared by the purchase succeeded or failed callbacks, or by Reset.
            _isTransactionPending = true;
            GoogleIAB.purchaseProduct(identifier);
            
            Managers.Analytics.StartSale(identifier, 1);
        }
        else
        {
            Messenger<string>.Broadcast("IAP_PURCHASE_FAILED", "No products found.");		
        }
    }
    protected override void VerifyPurchase(string platform, string receiptData)
    {
        Debug.LogError("Wrong verification for this platform");
    }
    
    protected override void VerifyPurchase(string platform, string receiptData, string signature)
    {
        StartCoroutine(GameManager.Service.VerifyPurchase(platform, receiptData, signature, OnReceiptVerified));
    }
    
    /// <summary>
    /// Each subscription here has a matching removal in OnDisable, which keeps handlers from being
    /// added twice when the component is enabled again.
    /// </summary>
    private void OnEnable()
    {
        // Listen to all billing events
        GoogleIABManager.billingSupportedEvent += billingSupportedEvent;
        GoogleIABManager.billingNotSupportedEvent += billingNotSupportedEvent;
        GoogleIABManager.queryInventorySucceededEvent += queryInventorySucceededEvent;
        GoogleIABManager.queryInventoryFailedEvent += queryInventoryFailedEvent;
        GoogleIABManager.purchaseCompleteAwaitingVerificationEvent += purchaseCompleteAwaitingVerificationEvent;
        GoogleIABManager.purchaseSucceededEvent += purchaseSucceededEvent;
        GoogleIABManager.purchaseFailedEvent += purchaseFailedEvent;
        GoogleIABManager.consumePurchaseSucceededEvent += consumePurchaseSucceededEvent;
        GoogleIABManager.consumePurchaseFailedEvent += consumePurchaseFailedEvent;
    }
    
    
    private void OnDisable()
    {
        // Remove all event handlers
        GoogleIABManager.billingSupportedEvent -= billingSupportedEvent;
        GoogleIABManager.billingNotSupportedEvent -= billingNotSupportedEvent;
        GoogleIABManager.queryInventorySucceededEvent -= queryInventorySucceededEvent;
        GoogleIABManager.queryInventoryFailedEvent -= queryInventoryFailedEvent;
        GoogleIABManager.purchaseCompleteAwaitingVerificationEvent -= purchaseCompleteAwaitingVerificationEvent;
        GoogleIABManager.purchaseSucceededEvent -= purchaseSucceededEvent;
        GoogleIABManager.purchaseFailedEvent -= purchaseFailedEvent;
        GoogleIABManager.consumePurchaseSucceededEvent -= consumePurchaseSucceededEvent;
        GoogleIABManager.consumePurchaseFailedEvent -= consumePurchaseFailedEvent;
    }
    
    
    // event callback process
    void billingSupportedEvent()
    {
        Debug.Log("billingSupportedEvent");
        
        // Loads prices as soon as billing is confirmed; IAP_INITIALIZED goes out right after the
        // query starts, before any prices arrive.
        RefreshItems();

        Messenger.Broadcast("IAP_INITIALIZED");
    }
    
    // event callback process
    void billingNotSupportedEvent(string error)
    {
        Debug.Log("billingNotSupportedEvent: " + error);
        // Clearing the SKU list makes Purchase refuse all products.
        _products = null;
    }
    
    public override void CheckUnconsumedPurchases()
    {
        Debug.Log("Android queryInventorySucceededEvent StoreManager.Status=" + Managers.Store.Status);
        // Works on the purchases saved by the last inventory query. Each one is sent for server
        // verification, and then all are consumed in one call right after the verification
        // coroutines start.
        if (purchases != null && purchases.Count > 0)
        {
            Debug.Log("sku's to consume found");
            string[] skus = new string[purchases.Count];
            int index = 0;
            
            foreach (GooglePurchase p in purchases)
            {
                Debug.Log("consuming sku: " + p.productId);
                skus[index] = p.productId;
                VerifyPurchase("Droid", p.originalJson, p.signature);
                index++;
            }
            
            GoogleIAB.consumeProducts(skus);
        }
        
        // Cleared so another call does nothing until a new inventory query brings purchases back.
        purchases = null;
    }
    
    // event callback process
    void queryInventorySucceededEvent(List<GooglePurchase> purchases, List<GoogleSkuInfo> skus)
    {
        Debug.Log(string.Format("queryInventorySucceededEvent. total purchases: {0}, total skus: {1}", purchases.Count, skus.Count));
        Prime31.Utils.logObject(purchases);
        Prime31.Utils.logObject(skus);

        // Both lists are replaced, not merged. The purchases stay stored for
        // CheckUnconsumedPurchases.
        _products = skus;
        this.purchases = purchases;

        CheckPurchaseIdentifiers();
    }
    
    // event callback process
    void queryInventoryFailedEvent(string error)
    {
        Debug.Log("queryInventoryFailedEvent: " + error);

        Messenger.Broadcast("IAP_ITEMS_UPDATED");
    }
    
    // event callback process
    void purchaseCompleteAwaitingVerificationEvent(string purchaseData, string signature)
    {
        Debug.Log("purchaseCompleteAwaitingVerificationEvent. purchaseData: " + purchaseData + ", signature: " + signature);

        // Sends the receipt and signature to the server; the outcome arrives in OnReceiptVerified.
        VerifyPurchase("Droid", purchaseData, signature);
    }
    
    // event callback process
    void purchaseSucceededEvent(GooglePurchase purchase)
    {
        Debug.Log("purchaseSucceededEvent: " + purchase);

        _isTransactionPending = false;
        // Consumes by product id so the same product can be bought again.
        GoogleIAB.consumeProduct(purchase.productId);
    }
    
    // event callback process
    void purchaseFailedEvent(string error)
    {
        Debug.Log("purchaseFailedEvent: " + error);
        
        _isTransactionPending = false;

        // This exact error string rebinds billing through Reset and then broadcasts success with a
        // null response, so success listeners must accept null.
        if (error == TASK_AFFINITY_ERROR)
        {
            Reset();
            
            Messenger<VerifyPurchaseResponse>.Broadcast("IAP_PURCHASE_SUCCESS", null);
        }
        else
        {
            Messenger<string>.Broadcast("IAP_PURCHASE_FAILED", error);
            Managers.Analytics.FinishSaleFailed(error);
        }
    }
    
    // event callback process
    void consumePurchaseSucceededEvent(GooglePurchase purchase)
    {
        Debug.Log("consumePurchaseSucceededEvent: " + purchase);
    }
    
    // event callback process
    void consumePurchaseFailedEvent(string error)
    {
        Debug.Log("consumePurchaseFailedEvent: " + error);
    }

    public override void Reset()
    {
        base.Reset();

        // Unbinds and inits again, which fires the billing-supported callback once more and so
        // starts a fresh price refresh.
        GoogleIAB.unbindService();
        GoogleIAB.init(AppInfo.IAPAndroidPublicKey);
        
        _isTransactionPending = false;
    }

    /// <summary>
    /// Inventory queries still allowed in the current refresh; may go below zero.
    /// </summary>
    private int queryAttempts;
    private List<GoogleSkuInfo> _products; 
    private List<GooglePurchase> purchases;
    private const string TASK_AFFINITY_ERROR = "Null data in IAB result (response: -1002:Bad response received)";

    /// <summary>
    /// The explicit interface members forward to the base IAPManager members.
    /// </summary>
    string IPurchaseManager.getBundleCost(string bundle_id)
    {
        return getBundleCost(bundle_id);
    }

    List<ServiceStoreItemData> IPurchaseManager.Items { get { return Items; } }

    bool IPurchaseManager.IsTransactionPending { get { return IsTransactionPending; } }
}
