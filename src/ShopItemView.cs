/*
 * Builds one shop entry from a store item: its name in a frame sized to fit, a prefab or a sprite,
 * a description, a cost and a lock. Instantiate loads the prefab and calls Init. The lock is
 * re-evaluated on each "EVENTS_UPDATED" message while the view is enabled. BuyClicked forwards the
 * item to OnBuyClick only when unlocked. Otherwise it shows the locked message, or a sale popup
 * when the item has a HeroXPID.
 */
using UnityEngine;
using TMPro;
using System;
using LanviMex.Utils;

public class ShopItemView : MonoBehaviour {

	public TextMeshPro ItemNameText;
	public tk2dSlicedSprite ItemNameFrame;
	public tk2dSprite ItemImage;
	public AssetPrefab Prefab;
	public ShopCostDisplay CostDisplay;
	public TextMeshPro ItemDescription;
	public GameObject Lock;

	private tk2dUILayout _Layout;
	private GameObject _Prefab;
	private string _LockedMessage;

	////////////////////////////////////////////////////////////////////////////
	// STATIC
	////////////////////////////////////////////////////////////////////////////

	static public ShopItemView Instantiate(ServiceStoreItemData item) {
		var instance = ResourceCache.Instantiate<GameObject>("Prefabs/ShopItem");
		instance.GetComponent<ShopItemView>().Init(item);
		return instance.GetComponent<ShopItemView>();
	}

	////////////////////////////////////////////////////////////////////////////
	// ACCESSORS
	////////////////////////////////////////////////////////////////////////////

	public ServiceStoreItemData model {
		get;
		private set;
	}

	public Action<ServiceStoreItemData> OnBuyClick {
		get;
		set;
	}

	public bool IsLocked {
		get;
		private set;
	}

	////////////////////////////////////////////////////////////////////////////
	// CALLBACKS
	////////////////////////////////////////////////////////////////////////////

	private void Awake() {
		_Layout = GetComponent<tk2dUILayout>();
	}

	private void OnEnable () {
		Messenger.AddListener("EVENTS_UPDATED", UpdateLockDisplay);
	}

	private void OnDisable () {
		Messenger.RemoveListener("EVENTS_UPDATED", UpdateLockDisplay);
	}

	////////////////////////////////////////////////////////////////////////////
	// MAIN
	////////////////////////////////////////////////////////////////////////////

	public void Init(ServiceStoreItemData item) {
		model = item;

		ItemNameText.text = model.Name;
		ItemNameText.ForceMeshUpdate();
		float nameWidth = ItemNameText.textInfo.lineInfo[0].lineExtents.max.x - ItemNameText.textInfo.lineInfo[0].lineExtents.min.x;
		// The measured width includes the left and right margins and is scaled by 100 into frame
		// pixels, with a minimum of 105. For example, 0.8 of text plus 0.2 of margins gives 100,
		// so the frame stays at 105.
		nameWidth += ItemNameText.textContainer.margins.x + ItemNameText.textContainer.margins.z;
		ItemNameFrame.dimensions = new Vector2(Mathf.Max(nameWidth * 100f, 105f), ItemNameFrame.dimensions.y);

		if(model.AssetPrefab != null) {
			Prefab.gameObject.SetActive(true);
			ItemImage.gameObject.SetActive(false);
			Prefab.LoadAsset(model.AssetPrefab, "Prefabs/", "Prefabs/LoadWheel");
		}
		else {
			Prefab.gameObject.SetActive(false);
			ItemImage.gameObject.SetActive(true);
			LanviMex.Utils.ScreenUtil.SetSprite(ItemImage, model.Picture, "pack1");
		}
		ItemDescription.text = model.Desc;
		
		CostDisplay.ShowCost(model);
		ScreenUtil.ChangeLayerWithChildren(Prefab.gameObject, Prefab.gameObject.layer);

		// The locked message is built only when both an event ID and a positive minimum points are
		// set.
		if(model.Requirements != null && model.Requirements.EventID > 0 && model.Requirements.EventMinPoints > 0) {
			var localEvent = Managers.Events.GetEvent(model.Requirements.EventID);
			// {0} is the required points and {1} is the event's challenge name, which is empty
			// when the event has no challenge data.
			_LockedMessage = LocalizationUtil.LocalizeMessage("Reach level {0} in the {1} to unlock this item.", "Challenge Reward Level Requirement Message");
			var localEventName = localEvent.ChallengeData != null ? localEvent.ChallengeData.Name : string.Empty;
			_LockedMessage = string.Format(_LockedMessage, model.Requirements.EventMinPoints, localEventName);
		}

		UpdateLockDisplay();
	}

	public void BuyClicked() {
		if(IsLocked) {
			if(model.HeroXPID > 0) {
				// The popup gets a card for HeroXPID with 10 as given, plus the item and the
				// locked message, and it reuses this view's buy callback.
				var popup = Managers.Popup.Load<LeaderSalePopup>().Init(new ServiceCardData(model.HeroXPID, 10), model, _LockedMessage);
				popup.OnBuyClick = OnBuyClick;
				popup.Show();
			}
			else {
				Managers.Popup.Message(_LockedMessage);
			}
			return;
		}

		if(OnBuyClick != null) {
			OnBuyClick.Invoke(model);
		}
	}

	////////////////////////////////////////////////////////////////////////////
	
	private void UpdateLockDisplay() {
		// No requirement, or an EventID of 0, means unlocked. Otherwise the item is locked while
		// the event's points are below EventMinPoints.
		if(model.Requirements == null || model.Requirements.EventID == 0) {
			IsLocked = false;
		}
		else {
			var localEvent = Managers.Events.GetEvent(model.Requirements.EventID);
			IsLocked = localEvent.Points < model.Requirements.EventMinPoints;
		}

		Lock.SetActive(IsLocked);
	}
}
