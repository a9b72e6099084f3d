/*
 * Runs purchases for the Kongregate web build through the KongJSGameObject bridge. Startup
 * subscribes to the bridge events and asks for the item list and the user's owned items. The item
 * list is parsed into ServiceKongProductData and copied onto store items as prices in Kreds.
 * Receipts from purchases or owned items are verified on the server with the user token and end in
 * OnReceiptVerified.
 */
using UnityEngine;
using System.Collections.Generic;
using DorvaDex.Data;
using static DorvaDex.AbstractManagers;

/// <summary>
/// Fills id, identifier and price from one JSON entry of the Kongregate item list, either through
/// the JSON constructor or by calling Map.
/// </summary>
public class ServiceKongProductData : DorvaDex.Data.ServiceData
{
	public ServiceKongProductData()
	{
	}
	
	public ServiceKongProductData(DorvaDex.Data.JSONObject json)
	{
		Map(json);
	}

	public int id { get; set; }

	public string identifier { get; set; }

	public int price { get; set; }

	public override void Map(DorvaDex.Data.JSONObject json)
	{
		id = DorvaDex.Data.JSONUtils.ToJSONInt(json, "id");
		identifier = DorvaDex.Data.JSONUtils.ToJSONString(json, "identifier");
		price = DorvaDex.Data.JSONUtils.ToJSONInt(json, "price");
	}

	public override string ToString()
	{
		return string.Format("ServiceKongProductData: ID:{0}, {1}, Price: {2}", id, identifier, price);
	}
}

public class IAPKongManager : IAPManager, IPurchaseManager
{
	/// <summary>
	/// Minimum seconds of GameTime between two purchase attempts.
	/// </summary>
	private const int _purchaseBufferDuration = 5;

	private long _lastPurchaseAttemptTime;

	private List<ServiceKongProductData> _products;

	private KongJSGameObject KongJS
	{
		get { return KongJSGameObject.Instance; }
	}

	public bool CanMakePayments
	{
		get { return true; }
	}

	public override void Startup()
	{
		_lastPurchaseAttemptTime = 0;
		_isTransactionPending = false;

		// Subscriptions happen only when the bridge exists; Shutdown removes them under the same
		// check.
		if (KongJS != null)
		{
			KongJS.purchaseSuccessEvent += OnPurchaseSuccess;
			KongJS.purchaseFailedEvent += OnPurchaseFail;
			KongJS.itemsUpdatedEvent += OnItemList;
			KongJS.userItemsUpdatedEvent += OnUserItems;
		}

		_status = TManagerStatus.Started;
		
		KongJS.GetItemList();
		KongJS.GetUserItems();

	}
	
	public override void Shutdown()
	{
		if (KongJS != null)
		{
			KongJS.purchaseSuccessEvent -= OnPurchaseSuccess;
			KongJS.purchaseFailedEvent -= OnPurchaseFail;
			KongJS.itemsUpdatedEvent -= OnItemList;
			KongJS.userItemsUpdatedEvent -= OnUserItems;
		}

		_status = TManagerStatus.Shutdown;
	}
	
	public void RefreshItems()
	{
		CheckPurchaseIdentifiers();
	}
	
	protected override void CheckPurchaseIdentifiers()
	{
		// to support mocking we map the item products to the kong variations
		
		if (Status != TManagerStatus.Started)
		{
			Debug.LogWarning("iap manager not started");
			return;
		}
		
		_purchaseItems = new List<ServiceStoreItemData>();
		
		var items = Managers.Store.GetAllItems();
		
		bool newPriceFound = false;
		
		foreach (var item in items)
		{
			if (string.IsNullOrEmpty(item.ProductID))
				continue;
			
			// Before the item list arrives nothing is priced and no new list is requested.
			if (_products != null)
			{
				ServiceKongProductData product = _products.Find((x) => { return (x.identifier == item.ProductID); });
				
				if (product != null)
				{
					Debug.Log("mapping identifier: " + item.ProductID);
					// Shows the price in Kreds, for example price 50 gives "50" plus a space and
					// the localized Kreds label.
					item.PurchasePrice = product.price + " " + LanviMex.Utils.LocalizationUtil.LocalizeUI("Kreds");
				}
				else
				{
					newPriceFound = true;
				}
			}
		}
		
		// Any store item missing from the list asks for the list again, and its arrival calls this
		// method once more.
		if (newPriceFound)
		{
			KongJS.GetItemList();
		}
	}
	
	public void Purchase(string identifier)
	{
		// Example: the last attempt was at 100. A call at 103 is refused (3 < 5), and a call at
		// 105 goes ahead. Refused calls do not move the timestamp.
		if (GameTime.seconds - _lastPurchaseAttemptTime < _purchaseBufferDuration)
		{
			Messenger<string>.Broadcast("IAP_PURCHASE_FAILED", "Too Soon.");
			return;
		}
		
		_lastPurchaseAttemptTime = GameTime.seconds;

		Managers.Analytics.StartSale(identifier, 1);
		
		Debug.Log("Purchase: " + identifier);
		KongJS.PurchaseItem(identifier);
	}
	
	protected override void VerifyPurchase(string platform, string receiptData)
	{
		// Sends the receipt together with the bridge's user token; the two-argument overload is
		// the one used on this platform.
		StartCoroutine(GameManager.Service.VerifyPurchaseKong(platform, receiptData, KongJS.userToken, OnReceiptVerified));
		
	}
	
	protected override void VerifyPurchase(string platform, string receiptData, string signature)
	{
		Debug.LogError("Wrong verification for this platform");
	}

	void OnPurchaseSuccess(string receiptData)
	{
		VerifyPurchase("Web", receiptData);
	}
	
	void OnPurchaseFail(string error)
	{
		Messenger<string>.Broadcast("IAP_PURCHASE_FAILED", error);
		Managers.Analytics.FinishSaleFailed(error);
	}
	
	void OnItemList(string jsonString)
	{
		if (string.IsNullOrEmpty(jsonString))
			return;
		
		DorvaDex.Data.JSONObject jsonObj = new DorvaDex.Data.JSONObject(jsonString);

		_products = jsonObj.ToJSONList<ServiceKongProductData>();
		
		RefreshItems();
	}

	/// <summary>
	/// Receipts for items the user already owns go through the same verification as new purchases.
	/// </summary>
	void OnUserItems(string receiptData)
	{
		if (string.IsNullOrEmpty(receiptData))
			return;

		VerifyPurchase("Web", receiptData);
	}
	
	string IPurchaseManager.getBundleCost(string bundle_id)
	{
		return getBundleCost(bundle_id);
	}

	List<ServiceStoreItemData> IPurchaseManager.Items { get { return Items; } }
	
	bool IPurchaseManager.IsTransactionPending { get { return IsTransactionPending; } }
}
