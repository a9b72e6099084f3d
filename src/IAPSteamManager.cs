#if UNITY_STANDALONE && !UNITY_WEBPLAYER
using UnityEngine;
using System.Collections.Generic;
using DorvaDex.Data;
using static DorvaDex.AbstractManagers;

public class ServiceSteamProductData : DorvaDex.Data.ServiceData
{
	public ServiceSteamProductData()
	{
	}
	
	public ServiceSteamProductData(DorvaDex.Data.JSONObject json)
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

public class IAPSteamManager : IAPManager, IPurchaseManager
{
	private const int _purchaseBufferDuration = 5;

	private long _lastPurchaseAttemptTime = 0;

	private List<ServiceSteamProductData> _products;
	
	public bool CanMakePayments
	{
		get
		{ return true; }
	}
	
	public override void Startup()
	{
		_lastPurchaseAttemptTime = 0;
		
		_isTransactionPending = false;
		
		_status = TManagerStatus.Started;
	}
	
	public override void Shutdown()
	{
		_status = TManagerStatus.Shutdown;
	}
	
	void OnEnable()
	{
		if (SteamManager.Initialized)
		{
		}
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
			
			if (_products != null)
			{
				ServiceSteamProductData product = _products.Find((x) => { return (x.identifier == item.ProductID); });
				
				if (product != null)
				{
					Debug.Log("mapping identifier: " + item.ProductID);
					item.PurchasePrice = product.price + " " + LanviMex.Utils.LocalizationUtil.LocalizeUI("Kreds");					
				}
				else
				{
					newPriceFound = true;
				}
			}
		}
	}
	
	public void Purchase(string identifier)
	{
		if (GameTime.seconds - _lastPurchaseAttemptTime < _purchaseBufferDuration)
		{
			Messenger<string>.Broadcast("IAP_PURCHASE_FAILED", "Too Soon.");
			return;
		}
		
		_lastPurchaseAttemptTime = GameTime.seconds;
		
		Managers.Analytics.StartSale(identifier, 1);
		
		Debug.Log("Purchase: " + identifier);
		
		StartCoroutine(GameManager.Service.InitSteamPurchase(identifier, Managers.Steam.SteamUserID, Managers.Steam.SteamLanguage, "USD", 
		                                                     (response) => { if (! response.Response.Result)
			Messenger<string>.Broadcast("IAP_PURCHASE_FAILED",
		                             response.Response.ResultMessage); Debug.Log("Response");
		}));
		
	}
	
	protected override void VerifyPurchase(string platform, string receiptData)
	{
		StartCoroutine(GameManager.Service.VerifyPurchase(platform, receiptData, OnReceiptVerified));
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

		_products = jsonObj.ToJSONList<ServiceSteamProductData>();
		
		RefreshItems();
	}
	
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
#endif
