/*
 * Keeps the item catalog (Items) and the player's owned items (UserItems), each replaced from
 * server payloads in OnAPIResponse, and looks items up by ItemID. Ownership reads UserItems, while
 * details such as DecayTime, OpenEffect and reward rules come from the catalog, so both lists must
 * be loaded first. Item use runs through Service coroutines whose replies pass through OnUseItem
 * before the caller's callback.
 */
using System.Collections.Generic;
using DorvaDex.Data;
using static DorvaDex.AbstractManagers;
using UnityEngine;
using LanviMex.Utils;


	public class ItemManager : GameManager
	{
		private const int ACTIVATE_FRIEND_HELP_TUTORIAL_ID = 704;

		public int VIP_PASS_ID {
			get { return 212; }
		}
		
		public List<ServiceItemData> UserItems { get; private set; } 
		public List<ServiceItemData> Items { get; private set; }
		
		/// <summary>
		/// Whether or not the user has or has had the VIP Pass.
		/// This is used for determining if the user will gift expiry or not.
		/// </summary>
		public bool HadVIPPass
		{
			get { return PlayerPrefs.HasKey("VIPPass"); }
			
			set
			{
				if (value) {
					PlayerPrefs.SetInt("VIPPass", 1);
				} else {
					PlayerPrefs.DeleteKey("VIPPass");
				}
			}
		}
		
		public bool HasVIPPass
		{
			// Requires a positive owned quantity and a catalog DecayTime later than
			// GameTime.seconds. The && skips the catalog lookup when the pass is not owned.
			get { return GetNumItem(VIP_PASS_ID) > 0 && GetItem(VIP_PASS_ID).DecayTime > GameTime.seconds; }
		}
		
		public bool HasNewItems
		{
			get
			{
				List<ServiceItemData> data = UserItems.FindAll(x => { return x.IsStone; } );
				foreach (ServiceItemData item in data) {
					// A stone counts as new when the seen flag was never set, or when its Quantity
					// exceeds a positive ConsumeQuantity. For example, ConsumeQuantity 5 with
					// Quantity 6 is new, but Quantity 5 is not. With no stones the result is
					// false.
					if (!PlayerPrefs.HasKey("seen_stone") || (item.ConsumeQuantity > 0 && item.Quantity > item.ConsumeQuantity)) {
						return true;
					}
				}

				return false;
			}
			
			set
			{
				// The flag is written only when at least one stone is owned, but the broadcast
				// fires either way.
				List<ServiceItemData> data = UserItems.FindAll(x => { return x.IsStone; } );
				foreach (ServiceItemData item in data) {
					if (value) {
						PlayerPrefs.DeleteKey("seen_stone");
					} else {
						PlayerPrefs.SetInt("seen_stone", 1);
					}
				}
				
				Messenger.Broadcast("ITEM_INVENTORY_UPDATED");
			}
		}
		
		public override void Startup()
		{
			_status = TManagerStatus.Started;
		}
		
		public override void Shutdown()
		{
			_status = TManagerStatus.Shutdown;
		}
		
		/// <summary>
		/// A payload may carry either list, and each list is replaced only when its field is
		/// present. item_data is read first so HasVIPPass can use a catalog from the same payload.
		/// HadVIPPass is set true here and never cleared here.
		/// </summary>
		public override void OnAPIResponse (JSONObject json)
		{
			if(json.HasField("item_data")){
				Items = json.ToJSONList<ServiceItemData>("item_data");
			}
			
			if(json.HasField("user_items")){
				UserItems = json.ToJSONList<ServiceItemData>("user_items");
				
				if (HasVIPPass) {
					HadVIPPass = true;
				}				
				
				Messenger.Broadcast("ITEM_INVENTORY_UPDATED");
				Messenger.Broadcast("PLAYER_CURRENCY_UPDATED");
			}
		}
		
		public ServiceItemData GetItem(int itemID)
		{
			ServiceItemData item = Items.Find(i => i.ItemID == itemID);
			return item;
		}
		
		public bool HasItems()
		{
			return UserItems != null && UserItems.Count > 0;
		}
		
		public List<ServiceItemData> GetAllUserItems()
		{
			return UserItems;
		}
		
		public ServiceItemData GetUserItem(int itemID)
		{
			ServiceItemData item = UserItems.Find(i => i.ItemID == itemID);
			return item;
		}
		
		public int GetNumItem(int itemID)
		{
			ServiceItemData item = GetUserItem(itemID);
			if (item != null) {
				return item.Quantity;
			} else {
				return 0;
			}
		}
		
		public void UseAdLockedItem(int itemID, System.Action<UseItemResponse> callback = null)
		{
			StartCoroutine(Service.UseAdLockedItem(itemID, delegate(UseItemResponse response) {
				OnUseItem(response, callback);
			}));
		}
		
		public void UseItem(int itemID, int quantity = 1, System.Action<UseItemResponse> callback = null)
		{
			StartCoroutine(Service.UseItem(itemID, quantity, delegate(UseItemResponse response) {
				OnUseItem(response, callback);
			}));
		}
		
		/// <summary>
		/// Rewards show only for a successful, non-empty result, and the callback runs either way.
		/// For stones, GiveFragment takes priority over GiveCardRarity, and rarities other than 3
		/// or 4 get no message.
		/// </summary>
		private void OnUseItem(UseItemResponse response, System.Action<UseItemResponse> callback)
		{
			// Automatically show any rewards the item generated (e.g. energy, stamina)
			if (response.Response.Result) {
				ServiceRewardData rewards = response.rewards;
				if (!rewards.IsEmpty()) {
					
					ServiceItemData itemData = Managers.Items.GetItem(response.itemID);
					rewards.OpenEffect = itemData.OpenEffect;
					string sound = "UI/lanvimex_crate_open";
					if(itemData.OpenEffect != null && !string.IsNullOrEmpty(itemData.OpenEffect.Sound))
					{
						sound = itemData.OpenEffect.Sound;
					}
					
					
					string message = string.Empty;
					if(itemData.IsStone)
					{
						
						if(itemData.GiveFragment == true)
						{
							message = LocalizationUtil.LocalizeMessage("Gained Mythic Fragments!", "Stones to Mythic Fragments Message");
						}
						else if(itemData.GiveCardRarity == 3)
						{
							message = LocalizationUtil.LocalizeMessage("Crafted an Epic Card!", "Stones to Epic Card Message");
						}
						else if(itemData.GiveCardRarity == 4)
						{
							message = LocalizationUtil.LocalizeMessage("Crafted a Legendary Card!", "Stones to Legendary Card Message");
						}
						
					}
					
					
					RewardPopup rewardPopup = Managers.Popup.Load<RewardPopup>().Init(rewards, null, true, sound, message);
					rewardPopup.Show();
				}
			}
			
			if (callback != null) {
				callback(response);
			}
		}
		
		/// <summary>
		/// Returns the ID of the first owned item, in UserItems order, with a positive
		/// StaminaRefill, or 0 if there is none.
		/// </summary>
		public int GetArenaRefillItem()
		{
			foreach(ServiceItemData data in UserItems) {
				ServiceItemData item = GetUserItem(data.ItemID);
				if (item != null && item.StaminaRefill > 0) {
					return item.ItemID;
				}
			}
			return 0;
		}
		
		/// <summary>
		/// While fragmentReceived is 0, the first mythic fragment decides the result: it returns
		/// false and sets the flag if the friend-help tutorial is complete, otherwise it returns
		/// true. After that, each fragment's ID is treated as a card ID and compared with the cost
		/// to unlock the card or raise it one level. For example, 50 fragments against a cost of 50
		/// returns true.
		/// </summary>
		public bool IsNewFragmentsNotification()
		{
			PlayerPrefs.SetInt("newFragmentsNotification", 0);
			foreach (ServiceItemData item in UserItems) {
				if (item.IsMythicFragment) {
					if (PlayerPrefs.GetInt("fragmentReceived", 0) == 0) {
						if (Managers.Tutorial.IsTutorialComplete(ACTIVATE_FRIEND_HELP_TUTORIAL_ID)) {
							PlayerPrefs.SetInt("fragmentReceived", 1);
							return false;
						} else {
							return true;
						}
					}
					
					bool newCardInInventory = !Managers.Deck.IsCardInInventory(item.ItemID);
					int cardFragmentNum = Managers.Items.GetNumItem(item.ItemID);
					ServiceCardData cardData = newCardInInventory ? new ServiceCardData(item.ItemID, 1) : Managers.Deck.GetCardInInventory(item.ItemID);
					int fragmentTotal = Managers.Card.GetCardUpgradeCost(cardData.Stats.Rarity, newCardInInventory ? 0 : cardData.Level, newCardInInventory ? 1 : cardData.Level + 1);
					if (cardFragmentNum >= fragmentTotal) {
						return true;
					}
				}
			}
			return false;
		}

		public void UseResearchSpeedUpItem(int itemID, int slotIndex, System.Action<GameServiceResponse> callback)
		{
			StartCoroutine (Service.UseResearchSpeedUpItem (itemID, slotIndex, callback));
		}
	}
