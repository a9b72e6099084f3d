/*
 * Holds the store catalogue sent by the server and runs purchases, in-app ones through
 * Managers.IAP and currency ones through Service coroutines. BuyItem keeps one pending callback
 * and one loading popup in fields; an IAP result comes back as IAP_PURCHASE_SUCCESS or
 * IAP_PURCHASE_FAILED messages, which OnReceiptVerified broadcasts and the handlers registered in
 * Startup consume, while server purchases end in OnBuyItemResponse. Successful purchases show
 * their rewards through displayPurchasedItems, and most paths then hide the loading popup and call
 * the stored callback. Startup needs the first initialization response to exist, and OnAPIResponse
 * replaces the catalogue whenever a response carries store_items.
 */
using System;
using System.Collections.Generic;
using HutongGames.PlayMaker;
using UnityEngine;
using DorvaDex.Data;
using static Synodex.AssetBundleWrapper;
using LanviMex.Utils;

[AddComponentMenu("Tyrant/Managers/Store Manager")]
public class StoreManager : GameManager
{
	/// <summary>
	/// Catalogue of store items, set from the last initialization response and replaced by
	/// OnAPIResponse; the lookups below return null from List.Find when nothing matches.
	/// </summary>
	List<ServiceStoreItemData> _StoreItems;

	/// <summary>
	/// Set when a purchase succeeds during an active tutorial, so the next reward popup fires the
	/// tutorial's cardPackOpened event when hidden.
	/// </summary>
	bool _startShopTutorialPart2;

	/// <summary>
	/// Only one purchase callback is held; each BuyItem call replaces it, so the most recent caller
	/// receives the result.
	/// </summary>
	Action<PurchasableItemResponse> _purchaseCallback;

	/// <summary>
	/// Loading popup opened by BuyItem; its message is switched to success or failure text before
	/// it is hidden.
	/// </summary>
	private LoadingPopup loading;
	#region GameManager Interface
	public override void Startup ()
	{
		// This won't be available until after the first initialization, and this is the first init in the request list
		_StoreItems = Managers.Initialization.LastResponse.StoreItems;

		// Register this class with receiving IAP events
		Messenger<VerifyPurchaseResponse>.AddListener("IAP_PURCHASE_SUCCESS", iapPurchaseSuccess);
		Messenger<string>.AddListener("IAP_PURCHASE_FAILED", iapPurchaseFailure);

		_status = TManagerStatus.Started;
	}

	public override void Shutdown ()
	{
		// Unregister the IAP events
		Messenger<VerifyPurchaseResponse>.RemoveListener("IAP_PURCHASE_SUCCESS", iapPurchaseSuccess);
		Messenger<string>.RemoveListener("IAP_PURCHASE_FAILED", iapPurchaseFailure);

		_status = TManagerStatus.Shutdown;
	}

	public override void OnAPIResponse (JSONObject json)
	{
		//Store items could be updated after every init request. If there are updated store items, update the store items list
		if (json.HasField("store_items"))
		{
			// The new list replaces the old one wholesale, and IAP items are refreshed and
			// listeners notified only in this case.
			_StoreItems = json.ToJSONList<ServiceStoreItemData>("store_items");

			Managers.IAP.RefreshItems();
			Messenger.Broadcast("STORE_ITEMS_UPDATED");
		}
	}
	#endregion	// GameManager Interface


	#region Public Methods
	public ServiceStoreItemData DeckSlotItem
	{
		// First item flagged as a deck slot, or null when there is none.
		get { return _StoreItems.Find(delegate (ServiceStoreItemData i) {return i.IsDeckSlot; }); }
	}

	public List<ServiceStoreItemData> GetAllItems()
	{
		return _StoreItems;
	}

	public ServiceStoreItemData GetStoreItemByInventoryItemID(int inventoryItemId) {
		return _StoreItems.Find(delegate (ServiceStoreItemData x){
			// Only the first inventory entry of each item is compared; items with a null or empty
			// list never match.
			return x.InventoryItems != null && x.InventoryItems.Count > 0 && x.InventoryItems[0].InventoryId == inventoryItemId;
		});
	}

	// Retrieve store item by its item id
	public ServiceStoreItemData GetStoreItemByID(int itemID)
	{
		return _StoreItems.Find(delegate (ServiceStoreItemData i) {return i.ItemID == itemID; });
	}

	public int MinimumItemCost()
	{
		// Starts at int.MaxValue, which is returned unchanged when no non-premium, non-IAP item
		// has a positive cost; e.g. regular costs 0, 50 and 30 give 30.
		int minCost = int.MaxValue;
		foreach(ServiceStoreItemData item in _StoreItems)
		{
			if (!item.IsPremium && !item.IsIAP && item.Cost > 0 && item.Cost < minCost)
				minCost = item.Cost;
		}
		return minCost;
	}

	public bool CanBuyItem(ServiceStoreItemData item)
	{
		bool result = true;
		// An item priced in another item fails when the owned count is short, e.g. a cost of 3 of
		// item 5 with 2 owned; the player's currencies must also cover both PremiumCost and
		// RegularCost.
		if (item.ItemCostID > 0 && item.ItemCostAmount > Managers.Items.GetNumItem(item.ItemCostID)) {
			result = false;
		}
		return result && Managers.Player.HardCurrency >= item.PremiumCost && Managers.Player.SoftCurrency >= item.RegularCost;
	}

	public void Refresh (Action<GetStoreDataResponse> callback = null)
	{
		// Service calls run as coroutines on this component, so they stop if its GameObject is
		// deactivated or destroyed.
		StartCoroutine(Service.GetStoreData(callback));
	}

	public void RechargeEnergy()
	{
		StartCoroutine(Service.RechargeEnergy());
	}

	public void RechargeStamina()
	{
		StartCoroutine(Service.RechargeStamina());
	}

	public void RechargeChallengeEnergy(int ChallengeID)
	{
		StartCoroutine(Service.RefillChallengeEnergy(ChallengeID));
	}

	public void iapPurchaseSuccess(VerifyPurchaseResponse response)
	{
		// A null response logs and returns without hiding the loading popup or calling the
		// purchase callback.
		if (response == null)
		{
			Debug.Log("Special case - payment closed? response=null");
			return;
		}

		Debug.Log("StoreManager::iapPurchaseSuccess response result=" + response.Response.Result);

		// A positive item_id counts as success even when Result is false, the same test
		// OnReceiptVerified applies.
		if (response.Response.Result || response.item_id > 0)
		{
			if (loading != null)
			{
				string success = LocalizationUtil.getLocalizedString ("UI Text/Success!", "Success!");
				loading.Message.text = success;
			}

			Debug.LogWarning ("IAP Purchase Success:");
			// The item is null when item_id is not in the catalogue; displayPurchasedItems then
			// takes banner and sound from the response and defaults.
			ServiceStoreItemData item = GetStoreItemByID (response.item_id);

			displayPurchasedItems (item, response);
		
			if (loading != null)
				loading.Hide ();

			if (_purchaseCallback != null)
				_purchaseCallback(response);
		}
	}
	
	public void iapPurchaseFailure(string message)
	{
		// A blank failed response gives the callback the same shape as a server failure.
		PurchasableItemResponse response = new PurchasableItemResponse(new JSONObject());
		response.Response.Result = false;
		
		if (loading != null)
		{
			string failed = LocalizationUtil.getLocalizedString ("UI Text/Failed", "Failed : (");
			loading.Message.text = failed;
		}
		
		Debug.LogWarning ("IAP Purchase failed: " + message);
		
		Managers.Popup.Message(LocalizationUtil.LocalizeMessage("Purchase failed - Make sure you are logged into your Google account.", "Purchase Fail Google Login"));
		
		if (loading != null)
			loading.Hide ();
		
		if (_purchaseCallback != null)
			_purchaseCallback(response);
	}

	public void TestPromoPurchase()
	{

		// Runs a test purchase whose verification goes through OnReceiptVerified, exercising the
		// same message path as a real receipt.
		StartCoroutine(Service.TestPromoPurchase(OnReceiptVerified));	
	}

	protected virtual void OnReceiptVerified(VerifyPurchaseResponse response)
	{
		Debug.Log("OnReceiptVerified: product=" + response.product_id + " item_id=" + response.item_id + " result=" + response.Response.Result);
		
		// Send to all listeners (so they can respond accordingly)
		if (response.Response.Result || (response.item_id > 0))
		{
			Debug.Log ("Broadcasting IAP_PURCHASE_SUCCESS");
			// This reaches iapPurchaseSuccess through the listener registered in Startup.
			Messenger<VerifyPurchaseResponse>.Broadcast("IAP_PURCHASE_SUCCESS", response);
			
			// Update analytics dump
			Managers.Analytics.SendPaymentEvent(response.gross_amount, response.currency_code);
			// Send AdX Event
			Managers.Analytics.SendSimpleAdXEvent(response.product_id, response.quantity_purchased, string.Empty);
			// PlayerPrefs.GetInt returns 0 for a missing key, so the first-purchase event is sent
			// once and then flagged until the preferences are cleared.
			int firstPurchase = PlayerPrefs.GetInt("firstPurchaseTracked");
			if (firstPurchase == 0)
			{
				PlayerPrefs.SetInt("firstPurchaseTracked", 1);
				// Send NetworkX Event
				KongregateAPI.GetAPI().Analytics.AddEvent("adjust.FIRST_PURCHASE_EVENT_TOKEN", (string)null);
			}

			if (!AppInfo.IsAmazonBuild) {
				// Close the sales session for Adjust.io
				Managers.Analytics.FinishSaleSuccess(response.transaction_id, response.purchase_type, response.hc, response.sc, response.sc2);
			}
			
		}
		else
		{

			// Failure reaches iapPurchaseFailure the same way, carrying the server's result
			// message.
			Messenger<string>.Broadcast("IAP_PURCHASE_FAILED", response.Response.ResultMessage);
			Managers.Analytics.FinishSaleFailed(response.Response.ResultMessage);
		}

		
	}
	
	protected void displayPurchasedItems(ServiceStoreItemData item, PurchasableItemResponse response)
	{
		List<ServiceRewardUnitData> rewardUnitCards = new List<ServiceRewardUnitData>();
		// Each new card becomes a reward unit carrying only its ID and level.
		foreach (ServiceDeckCardData card in response.NewCards)
		{
			ServiceRewardUnitData cardReward = new ServiceRewardUnitData();
			cardReward.ID = card.CardID;
			cardReward.Level = card.Level;
			rewardUnitCards.Add(cardReward);
		}
		ServiceRewardData reward = new ServiceRewardData();
		reward.Cards = rewardUnitCards;
		// hc, sc and sc2 map to hard currency, soft currency and salvage points.
		reward.HardCurrency = response.hc;
		reward.SoftCurrency = response.sc;
		reward.SalvagePoints = response.sc2;

		if(response.HeroXP != null)
			reward.LeaderTokens = response.HeroXP;

		// Store banner
		if (response.bannerPrefab != null)
		{
			// The response's banner wins over the catalogue item's; with neither, no banner is
			// set.
			reward.BannerPrefab = response.bannerPrefab;
		}
		else if (item != null)
		{
			reward.BannerPrefab = item.RewardBanner;
		}

		// transfer over the rewards of this item
		reward.Items = response.NewItems;
		
		// Recharge crates play their own sound
		string soundEffect = "UI/lanvimex_crate_open";
		// An effect with an empty Sound uses the pack intro sound; with no effect at all the crate
		// sound set above stays.
		if (reward.OpenEffect != null)
			soundEffect = (reward.OpenEffect.Sound == string.Empty) ? "Store/lanvimex_pack_open_intro" : reward.OpenEffect.Sound;
		else if (item != null && item.OpenEffect != null)
			soundEffect = (item.OpenEffect.Sound == string.Empty) ? "Store/lanvimex_pack_open_intro" : item.OpenEffect.Sound;
		
		// Show the loot popup
		RewardPopup popup = Managers.Popup.Load<RewardPopup> ();
		popup.Init(reward, item, true, soundEffect);
		
		// Tutorial Flow
		if(_startShopTutorialPart2)
		{
			popup.isTutorialFlow = true;
			popup.setOnHide(delegate(Popup arg1) { Managers.Tutorial.EventTriggered("cardPackOpened"); });
		}
		
		// Show loot popup
		popup.Show ();
		
		// notify anyone who needs to be notified
		Messenger<ServiceStoreItemData>.Broadcast("STORE_PURCHASE",item);
	}

	public void BuyItem(ServiceStoreItemData item, string originTracking = "", Action<PurchasableItemResponse> callback = null)
	{	
		trackNavAction("purchase", item.Name, originTracking);
		// Stored before either path starts so every outcome below, including the early
		// affordability failure, can reach it.
		_purchaseCallback = callback;
		//if it is in-app purchase, call the IAP manager
		if(item.IsIAP)
		{
			loading = Managers.Popup.Loading(LocalizationUtil.LocalizeUI("Processing...", "Processing"), null);
			// The result arrives later through the IAP messages handled by iapPurchaseSuccess and
			// iapPurchaseFailure, which use loading and _purchaseCallback.
			Managers.IAP.Purchase(item.ProductID);
		}
		else //Purchase the item from server
		{
			// Unaffordable items show a message chosen by item kind, premium checked first, and
			// end with a failed response to the callback; no loading popup is opened on this path.
			if (!Managers.Store.CanBuyItem(item))
			{
				if (item.IsPremium)
				{
					string errorTitle = LocalizationUtil.LocalizeMessage("Not Enough Gems","Not Enough Gems");
					string errorMessage = LocalizationUtil.LocalizeMessage("Get more gems to buy this item.","Not Enough Gems Message");
					string actionText = LocalizationUtil.LocalizeUI("Get Gems");
					CallToActionPopup popup = Managers.Popup.Load<CallToActionPopup>();
					popup.Init(errorTitle, errorMessage, actionText, null, "HardCurrencyIconLarge");
					popup.setOnAction(delegate(CallToActionPopup arg1)
					                  {
						// The shop opens only after this popup hides, chained from its action
						// button.
						popup.setOnHide(delegate(Popup arg2) { Managers.Popup.Shop(2, "shop", "home_screen").Show(); });
					});
					popup.Show();
				}
				else if (item.IsChallengeItem)
				{
					ServiceItemData itemData = Managers.Items.GetItem(item.ItemCostID);
					string errorMessage = LocalizationUtil.LocalizeMessage("Not enough tickets to buy this. Complete challenges to earn more.","Not Enough Challenge Currency Shop Message");
					// {x} in the localized text is replaced with the plural name of the item used
					// as currency.
					errorMessage = errorMessage.Replace("{x}", itemData.NamePlural);
					Managers.Popup.Message(errorMessage);
				}
				else if (item.IsItemCost)
				{
					string errorMessage = LocalizationUtil.LocalizeMessage("Not enough currency to buy this.","Not Enough Item Currency Shop Message");
					Managers.Popup.Message(errorMessage);
				}
				else
				{
					Managers.Popup.Message(LocalizationUtil.LocalizeMessage("Not enough coins to buy this item.","Not Enough Coins Shop Message"));
				}

				PurchasableItemResponse response = new PurchasableItemResponse(new JSONObject());
				response.Response.Result = false;
				if (_purchaseCallback != null)
					_purchaseCallback(response);
				return;
			}
			
			// Opened before the coroutine starts; OnBuyItemResponse sets its message and hides it.
			loading = Managers.Popup.Loading(LocalizationUtil.LocalizeUI("Processing...", "Processing"), null);
			
			if(item.IsChallengeItem)
			{
				// Challenge items, box discounts and plain items use different service calls, all
				// ending in OnBuyItemResponse with the item captured.
				StartCoroutine(Service.BuyChallengeReward(item.ItemID, (response) => OnBuyItemResponse(item, response)));
			}
			else if (item.BoxDiscountID != 0)
			{
				StartCoroutine(Service.BuyBoxDiscount(item.ItemID, item.BoxDiscountID, (response) => OnBuyItemResponse(item, response)));
			}
			else
			{
				StartCoroutine(Service.BuyStoreItem(item.ItemID, item.Cost, item.IsPremium, (response) => OnBuyItemResponse(item, response)));
			}
		}
	}

	private void OnBuyItemResponse (ServiceStoreItemData item, BuyStoreItemResponse response)
	{


		
		if (response.Response.Result)
		{
			
			// The tutorial flag is set before displayPurchasedItems runs so this purchase's popup
			// already carries the tutorial hide hook.
			if(Managers.Tutorial.IsActive)
			{
				Managers.Tutorial.EventTriggered("shopItemPurchased");
				_startShopTutorialPart2 = true;
			}
			string success = LocalizationUtil.LocalizeUI("Success!");
			loading.Message.text = success;
			Debug.LogWarning("Purchase Success:");
			// Without new_cards no reward popup is shown, but the loading popup still hides and
			// the callback still runs.
			if (response.NewCards == null)
			{
				Debug.LogWarning("Purchase successful, but new_cards are missing");
			}
			else {
				displayPurchasedItems(item, response);
			}
		}
		else
		{
			string failed = LocalizationUtil.LocalizeUI("Failed : (", "Failed");
			loading.Message.text = failed;
			Debug.LogWarning("Purchase failed: " + response.Response.ResultMessage);
		}
		
		loading.Hide();
		
		if (_purchaseCallback != null)
			_purchaseCallback(response);
	}
	
	public int GetFinishNowCost(float timeRemaining)
	{
		float multiplier = Managers.Player.ConfigData.SpeedUpCostBase;
		float exponent = Managers.Player.ConfigData.SpeedUpCostExponent;
		
		// Seconds become hours, then cost = ceil(base * hours^exponent); e.g. 5400 s is 1.5 h, and
		// base 10 with exponent 0.5 gives 12.25, rounded up to 13.
		float hours = timeRemaining / (60.0f * 60.0f);
		int cost = Mathf.CeilToInt(multiplier * Mathf.Pow(hours, exponent));
		
		return (cost);
	}

	void trackNavAction(string actionStr, string elementName, string origin)
	{
		// Reports the shop action to analytics as a nav_actions event, with the shop as nav
		// element and the item name as sub element.
		Dictionary<string, object> trackingDict = new Dictionary<string, object>();
		trackingDict.Add("nav_element_name", "shop");
		trackingDict.Add("sub_nav_element_name",  elementName);
		trackingDict.Add("origin", origin);
		trackingDict.Add("result",actionStr);
		Managers.Analytics.SendBasicEvent("nav_actions",trackingDict);
	}

	#endregion	// Public Methods
}
