/*
 * Runs in-app purchases on the Apple platform. On startup it builds the purchase list from every
 * store item that has a product ID and announces it with IAP_ITEMS_UPDATED. Purchase rejects
 * attempts that come too soon after the previous one. Receipts are sent to the service and the
 * result goes to OnReceiptVerified. The IPurchaseManager members are implemented explicitly and
 * forward to the base class members.
 */
using System.Collections.Generic;
using static DorvaDex.AbstractManagers;
using UnityEngine;

[AddComponentMenu("Tyrant/Managers/IAP Apple Manager")]
public class IAPAppleManager : IAPManager, IPurchaseManager
{
    private const int purchaseBufferDuration = 5;		// Number of seconds to prevent spam purchasing

    private long lastPurchaseAttemptTime;
    private int queryAttempts = 0;

    public bool CanMakePayments
    {
        get
        {
            return true;
        }
    }

    public override void Startup()
    {
        lastPurchaseAttemptTime = 0;

        _isTransactionPending = false;
        _status = TManagerStatus.Started;

        // This runs after the status is set to Started, so the status check in
        // CheckPurchaseIdentifiers passes.
        RefreshItems();
    }

    public override void Shutdown()
    {
        _status = TManagerStatus.Shutdown;
    }

    #region Requesting Items
    /// <summary>
    /// Sets the query counter to 2, and CheckPurchaseIdentifiers lowers it by one on each call.
    /// </summary>
    public void RefreshItems()
    {
        queryAttempts = 2;
        CheckPurchaseIdentifiers();
    }

    protected override void CheckPurchaseIdentifiers()
    {
        if (_status != TManagerStatus.Started)
        {
            Debug.LogWarning("iap manager not started");
            return;
        }

        // The list is rebuilt from scratch on every call, and store items without a product ID are
        // left out.
        _purchaseItems = new List<ServiceStoreItemData>();
        var hasPurchaseIdentifiers = false;

        var packages = Managers.Store.GetAllItems();

        foreach (var p in packages)
        {
            if (!string.IsNullOrEmpty(p.ProductID))
            {
                _purchaseItems.Add(p);
            }
        }


        Debug.Log("total purchase identifiers received: " + _purchaseItems.Count);

        queryAttempts--;
        if (hasPurchaseIdentifiers && queryAttempts >= 0)
        { 
            return;
        }

        // The broadcast is sent only when at least one item has a product ID.
        if(_purchaseItems.Count > 0)
        {
            Messenger.Broadcast("IAP_ITEMS_UPDATED");
        }
    }
    #endregion


    #region Performing purchase
    /// <summary>
    /// If the last attempt was at 100 and this call comes at 103, the gap of 3 is under the buffer,
    /// so the call fails with "Too Soon." and the stored time stays 100. A call at 105 passes and
    /// records 105.
    /// </summary>
    public void Purchase(string identifier)
    {
        if (GameTime.seconds - lastPurchaseAttemptTime < purchaseBufferDuration)
        {
            Messenger<string>.Broadcast("IAP_PURCHASE_FAILED", "Too Soon.");
            return;
        }

        lastPurchaseAttemptTime = GameTime.seconds;
    }
    #endregion

    #region Verifying Purchase
    protected override void VerifyPurchase(string platform, string receiptData)
    {
        StartCoroutine(Service.VerifyPurchase(platform, receiptData, OnReceiptVerified));
    }

    /// <summary>
    /// The overload with a signature only logs an error on this platform. Verification goes through
    /// the two-argument form.
    /// </summary>
    protected override void VerifyPurchase(string platform, string receiptData, string signature)
    {
        Debug.LogError("Wrong verification for this platform");
    }
    #endregion

    #region IPurchaseManager interface
    string IPurchaseManager.getBundleCost(string bundle_id)
    {
        return getBundleCost(bundle_id);
    }

    List<ServiceStoreItemData> IPurchaseManager.Items
    {
        get
        {
            return Items;
        }
    }

    bool IPurchaseManager.IsTransactionPending
    {
        get
        {
            return IsTransactionPending;
        }
    }
    #endregion
}
