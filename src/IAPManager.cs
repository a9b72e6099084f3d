/*
 * Base for the platform purchase managers. It keeps the purchasable item list and the
 * pending-transaction flag that subclasses fill. It also handles the server's verification answer
 * for all platforms: broadcasting success or failure and sending the analytics events.
 */
using UnityEngine;
using System.Collections.Generic;


public abstract class IAPManager : GameManager
{
	protected abstract void CheckPurchaseIdentifiers();

	protected List<ServiceStoreItemData> _purchaseItems;

	protected bool _isTransactionPending;

	public List<ServiceStoreItemData> Items { get { return _purchaseItems; } }

	public bool IsTransactionPending { get { return _isTransactionPending; } }


	protected abstract void VerifyPurchase(string platform, string receiptData);

	protected abstract void VerifyPurchase(string platform, string receiptData, string signature);

	protected virtual void OnReceiptVerified(VerifyPurchaseResponse response)
	{
		Debug.Log("OnReceiptVerified: product=" + response.product_id + " item_id=" + response.item_id + " result=" + response.Response.Result);
		// Counts as a success when the server reports a positive result or returns an item id
		// above zero, even if the result flag is false.
		if ((response.Response.Result || response.item_id > 0))
		{
			Debug.Log("Broadcasting IAP_PURCHASE_SUCCESS");

			Messenger<VerifyPurchaseResponse>.Broadcast("IAP_PURCHASE_SUCCESS", response);
			
			Managers.Analytics.SendPaymentEvent(response.gross_amount, response.currency_code);
			Managers.Analytics.SendSimpleAdXEvent(response.product_id, response.quantity_purchased, string.Empty);
			
			// GetInt returns 0 when the key was never set, so the first-purchase event is sent
			// only once per device.
			int count = PlayerPrefs.GetInt("firstPurchaseTracked");
			
			if (count == 0)
			{
				PlayerPrefs.SetInt("firstPurchaseTracked", 1);
				KongregateAPI.GetAPI().Analytics.AddEvent("adjust.agmjtt", null);
			}

            // Amazon builds skip only the final sale analytics; the success broadcast and payment
            // events above still run.
            if (AppInfo.IsAmazonBuild == false)
            {
                Managers.Analytics.FinishSaleSuccess(
                    response.transaction_id, response.purchase_type, response.hc,
                    response.sc, response.sc2);
            }
		}
		else
		{
			Messenger<string>.Broadcast("IAP_PURCHASE_FAILED", response.Response.ResultMessage);
			Managers.Analytics.FinishSaleFailed(response.Response.ResultMessage);
		}
	}

	public virtual void Reset()
	{
		_isTransactionPending = false;
	}

	public virtual void CheckUnconsumedPurchases()
	{
		return;
	}

	/// <summary>
	/// Linear search by ProductID. Returns an empty string when the list is null or no item
	/// matches.
	/// </summary>
	public string getBundleCost(string bundle_id)
	{
		if (Items != null)
		{
			foreach (ServiceStoreItemData item in Items)
			{
				if (item.ProductID == bundle_id)
				{
					return item.PurchasePrice;
				}
			}
		}
		
		return string.Empty;
	}
}
