/*
 * Popup that offers one store item. Init fills every cost display and the asset from the item and
 * logs a "navigate" analytics event. OnBuyItem turns off touch, logs "activate", hides the popup
 * and passes the item with its origin tag to the store purchase. Init must run first, because both
 * the purchase and the tracking read the stored item.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class VIPPassPopup : Popup {
	public TMPro.TextMeshPro ItemNameText;
	public TMPro.TextMeshPro ItemDescriptionText;
	public ShopCostDisplay[] CostDisplays;
	public AssetPrefab Asset;
	private string originTracking;
	private ServiceStoreItemData model;

	public VIPPassPopup Init(ServiceStoreItemData item, string tracking = "") {
		base.Init();
		model = item;
		originTracking = tracking;

		foreach(ShopCostDisplay costDisplay in CostDisplays)
		{
			costDisplay.ShowCost(model);
		}

		Asset.LoadAsset(model.AssetPrefab);

		trackNavAction("navigate");

		return this;
	}

	public void OnBuyItem()
	{
		IsTouchEnabled = false;
		trackNavAction("activate");
		Hide();
		Managers.Store.BuyItem(model, originTracking);
	}

	private string getNavIdentifier()
	{
		// Picks the label sent with the analytics event. A positive ItemID wins, so 42 gives
		// "item_id=42". Otherwise a non-empty ProductID is used, and failing that, the item's
		// Name.
		if (model.ItemID > 0)
		{
			return "item_id=" + model.ItemID.ToString();
		}
		else if (!String.IsNullOrEmpty(model.ProductID))
		{
			return model.ProductID;
		}
		else
		{
			return model.Name;
		}

	}

	private void trackNavAction(string actionStr)
	{
		Dictionary<string, object> dictData = new Dictionary<string, object>();
		dictData.Add("nav_element_name", "vip_pass_popup");
		dictData.Add("sub_nav_element_name", getNavIdentifier());
		dictData.Add("origin", originTracking);
		dictData.Add("result", actionStr);
		Managers.Analytics.SendBasicEvent("nav_actions", dictData);
	}
}
