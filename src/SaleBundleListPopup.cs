/*
 * Shows a store bundle in a popup. Init stores the item data and fills in the name, an optional
 * description, the cost displays, and either a loaded asset prefab or a sprite. It can then build
 * a scrolling list of the bundle's rewards, where AddToScroller instantiates each row into a
 * layout container and the scroller's content length is taken from that container afterwards. A
 * coroutine started on enable redraws the sale countdown once a second. Analytics events are sent
 * when the popup opens and when the player buys. A card preview popup is loaded once in Awake,
 * kept across hides, and destroyed with this popup.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using LanviMex.Utils;
using LanviMex.Data;

public class SaleBundleListPopup : Popup 
{
	/// <summary>
	/// Set only by Init and null until then, which RefreshCountdownDisplay allows for, so the timer
	/// may start before Init.
	/// </summary>
	public ServiceStoreItemData model { get; private set; }
    public TextMeshPro ItemNameText;
	public GameObject ItemDescriptionFrame;
    public TextMeshPro ItemDescription;
    public ShopCostDisplay[] CostDisplays;
    public tk2dSprite ItemImage;
    public AssetPrefab Prefab;
    public GameObject TimerFrame;
    public TextMeshPro TimerText;
    public GameObject MaxFusionPreviewPopupPrefab;
	public tk2dUIScrollableArea PackContentScroller;
	public tk2dUILayoutContainerSizer PackContentContainer;
	public GameObject StoreBundleEntryPrefab;

	/// <summary>
	/// Shop tab name given to Init; sent as the analytics origin and passed to the store purchase
	/// call.
	/// </summary>
	private string originTracking;
	private MaxFusionPreviewPopup maxPreviewPopup;
	private bool firstItem = true;

    void OnEnable()
    {
        StartCoroutine(Timer());
    }

    void OnDisable()
    {
        StopCoroutine(Timer());
    }

    void Awake()
    {
        // Loaded once per instance and flagged to survive Hide so OnCardClick can reuse it;
        // OnDestroy destroys its GameObject explicitly.
        maxPreviewPopup = Managers.Popup.Load<MaxFusionPreviewPopup>(MaxFusionPreviewPopupPrefab);
        maxPreviewPopup.DontDestroyOnHide = true;
    }

    void OnDestroy()
    {
        Destroy(maxPreviewPopup.gameObject);
    }

    /// <summary>
    /// Redraws at once and then after each one-second wait, so the countdown appears without a
    /// delay; the loop has no exit of its own.
    /// </summary>
    private IEnumerator Timer()
    {
        while (true)
        {
            RefreshCountdownDisplay();
            yield return new WaitForSeconds(1f);
        }
    }

    public SaleBundleListPopup Init(ServiceStoreItemData item, string shopTabName = "")
	{
        base.Init();

		model = item;
		this.originTracking = shopTabName;

        this.ItemNameText.text = model.Name;

		// The frame is hidden first and only shown again for a non-empty description that the
		// model does not suppress. Each branch moves and resizes the reward scroller to fit the
		// space left: 250 high at y -0.2 with the frame, 320 high at y 0.5 without, with the
		// bottom mask lowered to match.
		this.ItemDescriptionFrame.SetActive(false);
		if (model.Desc != null && model.Desc != string.Empty && !model.NoDescriptionRewardList)
		{
			this.ItemDescriptionFrame.SetActive(true);
			this.ItemDescription.text = model.Desc;
			this.PackContentScroller.transform.position = new Vector3(0.0f, -0.2f, this.PackContentScroller.transform.position.z);
			this.PackContentScroller.GetComponent<tk2dSlicedSprite>().dimensions = new Vector2(520.0f, 250.0f);
			// The scroller needs a child named BottomMask; if FindChild returns null, the
			// .transform access throws.
			Transform bottomMask = this.PackContentScroller.transform.FindChild("BottomMask").transform;
			bottomMask.localPosition = new Vector3(0.0f, -2.48f, -0.1f);
		}
		else
		{
			this.PackContentScroller.transform.position = new Vector3(0.0f, 0.5f, this.PackContentScroller.transform.position.z);
			this.PackContentScroller.GetComponent<tk2dSlicedSprite>().dimensions = new Vector2(520.0f, 320.0f);
			Transform bottomMask = this.PackContentScroller.transform.FindChild("BottomMask").transform;
			bottomMask.localPosition = new Vector3(0.0f, -3.18f, -0.1f);
		}

		// Each cost display gets the whole model and works out for itself what to show.
		foreach(ShopCostDisplay costDisplay in CostDisplays)
		{
			costDisplay.ShowCost(model);
		}

		// With an asset prefab, the sprite is hidden and the prefab is loaded. The callback
		// enables the collider of any full card view inside it so that a tap opens the card
		// preview.
		if (model.AssetPrefab != null)
        {
            this.Prefab.gameObject.SetActive(true);
			this.ItemImage.gameObject.SetActive(false);

			this.Prefab.SetCallback((go) =>
			{
				CardViewFull cardView = go.GetComponentInChildren<CardViewFull>();
				if(cardView != null)
				{
					cardView.GetComponent<BoxCollider>().enabled = true;
					cardView.GetComponent<tk2dUIItem>().OnClickUIItem += this.OnCardClick;
				}
			});
            this.Prefab.LoadAsset(model.AssetPrefab, "Prefabs/", "Prefabs/LoadWheel");
        }
        else
        {
            this.Prefab.gameObject.SetActive(false);
			this.ItemImage.gameObject.SetActive(true);
			ScreenUtil.SetSprite(this.ItemImage, model.Picture, "pack1");
		}

		// Applies the Prefab object's own layer to all of its current children.
		ScreenUtil.ChangeLayerWithChildren(this.Prefab.gameObject, this.Prefab.gameObject.layer);

		// Logs the opening as navigate; OnBuyItem later logs activate with the same identifier.
		this.trackNavAction("navigate");

		// When rewards are not listed, the scroller is hidden and no rows are created.
		if(model.DisplayRewardList)
		{
			this.PackContentScroller.gameObject.SetActive(true);
			this.RefreshBundleContentScroller();
		}
		else
		{
			this.PackContentScroller.gameObject.SetActive(false);
		}

		return this;
    }

	/// <summary>
	/// Appends one row per reward in a fixed order: gems, bonus gems, coins, salvage, hero tokens,
	/// inventory items, card drops. Amounts of zero or less are skipped and null lists are ignored.
	/// Rows are only ever added here, never removed.
	/// </summary>
	private void RefreshBundleContentScroller()
	{ 
		firstItem = true;

		if(model.HardCurrencyAmount > 0)
		{
			AddToScroller(LocalizationUtil.LocalizeUI("Gems"), model.HardCurrencyAmount.ToString(), "icon_hardCurrency");
		}
		if(model.BonusHardCurrencyAmount > 0)
		{
			AddToScroller(LocalizationUtil.LocalizeUI("Bonus Gems"), model.BonusHardCurrencyAmount.ToString(), "icon_hardCurrency");
		}
		if (model.SoftCurrencyAmount > 0)
        {
			AddToScroller(LocalizationUtil.LocalizeUI("Coins"), model.SoftCurrencyAmount.ToString(), "icon_softCurrency");
		}
		if(model.SalvageAmount > 0)
		{
			AddToScroller(LocalizationUtil.LocalizeUI("Salvage"), model.SalvageAmount.ToString(), "icon_shard");
		}
		if (model.HeroTokens != null)
        {
			for (int i = 0; i < model.HeroTokens.Count; i++)
			{
				ServiceStoreItemHeroXPData heroToken = model.HeroTokens[i];

				// A specific commander id builds level-10 card data to supply the row's leader
				// card, while an empty id or "random" uses the mystery token icon. Any other id
				// must parse as an integer.
				if(heroToken.CommanderID != string.Empty && heroToken.CommanderID != "random")
				{
					ServiceCardData card = new ServiceCardData(int.Parse(heroToken.CommanderID), 10);
					AddToScroller(heroToken.Name, heroToken.RewardQuantity.ToString(), string.Empty, null, card.BaseCard);
				}
				else
				{
					AddToScroller(heroToken.Name, heroToken.RewardQuantity.ToString(), "icon_herotokenmystery");
				}
			}
		}
		if (model.InventoryItems != null)
        {
			for (int i = 0; i < model.InventoryItems.Count; i++)
			{
				ServiceStoreItemInventoryData invItem = model.InventoryItems[i];
				ServiceItemData item = Managers.Items.GetItem(invItem.InventoryId);
				StoreBundleContentView view = AddToScroller(item.Name, invItem.RewardQuantity.ToString(), item.Icon, item.AssetPrefab);

				// Declared inside the loop so each tap closure keeps its own text. For example, a
				// quantity of 3 gives "NamePlural +3", a blank line, then the item description.
				string Description = item.NamePlural + " +" + invItem.RewardQuantity + "\n\n" + item.Description;
				view.SetOnTap(()=>
				{
					Managers.Popup.Message(Description);
				});
			}
		}
		if (model.CardDrops != null)
        {
			for (int i = 0; i < model.CardDrops.Count; i++)
			{
				ServiceStoreItemCardData invCard = model.CardDrops[i];
				// A nonzero CardId names one card, giving text like "Lvl. 5 <name> cards" and an
				// icon chosen by that card's rarity. Zero means any card of at least MinRarity.
				if(invCard.CardId != 0)
				{
					LanviMex.Data.Card card = Managers.Card.GetCardByID(invCard.CardId);
					// The plural form is used only for quantities above 1.
					string cardStr = invCard.Quantity > 1 ? LocalizationUtil.LocalizeUI("cards") : LocalizationUtil.LocalizeUI("card");
					string text = LocalizationUtil.LocalizeMessage("Lvl. {0} {1} {2}");
					text = string.Format(text, invCard.CardLevel.ToString(), card.Name, cardStr);

					AddToScroller(text, invCard.Quantity.ToString(), "icon_card_00" + card.Rarity.ToString());
				}
				else
				{
					string cardStr = invCard.Quantity > 1 ? LocalizationUtil.LocalizeUI("cards") : LocalizationUtil.LocalizeUI("card");
					string typeStr = Managers.Card.getRarityString((int)invCard.MinRarity);
					string text = LocalizationUtil.LocalizeMessage("{0} or better {1} {2}");
					// From rarity 4 up, the localized "or better" template is replaced by a plain
					// unlocalized one without those words.
					if((int)invCard.MinRarity >= 4) 
					{
						text = "{0} {1} {2}";
					}
					text = string.Format(text, typeStr, invCard.Type, cardStr);

					// Icon name from the minimum rarity, e.g. rarity 3 gives "icon_card_003".
					AddToScroller(text, invCard.Quantity.ToString(), "icon_card_00" + ((int)invCard.MinRarity).ToString());
				}
			}
		}

		// Read after all rows are added so the scroll range covers every row.
		PackContentScroller.ContentLength = PackContentContainer.GetInnerSize().y;
	}

	/// <summary>
	/// Instantiates a row, initializes it, and parents it under the container without keeping its
	/// world position. It then activates the row and registers its layout at a fixed size. The row
	/// is returned so callers can attach a tap action.
	/// </summary>
	private StoreBundleContentView AddToScroller(string name, string quantity, string iconName, ServiceAssetPrefabData prefab = null, LanviMex.Data.Card leader = null)
	{
		firstItem = false;

		GameObject go = GameObject.Instantiate(StoreBundleEntryPrefab);
		StoreBundleContentView entry = go.GetComponent<StoreBundleContentView>();
		entry.initialize(name, quantity, iconName, prefab, leader);
		entry.transform.SetParent(PackContentContainer.transform, false);
		entry.gameObject.SetActive(true);

		PackContentContainer.AddLayout(entry.GetComponent<tk2dUILayout>(), tk2dUILayoutItem.FixedSizeLayoutItem());

		return entry;
	}

	public void OnBuyItem()
    {
		this.IsTouchEnabled = false;
		Hide();
		this.trackNavAction("activate");
		Managers.Store.BuyItem(model, this.originTracking, (response)=>
		{
		});
    }

	/// <summary>
	/// A positive ItemID wins, e.g. 42 gives "item_id=42"; next comes a non-empty ProductID, and
	/// the name is the last resort.
	/// </summary>
	private string getNavIdentifier()
	{
		if(model.ItemID > 0)
		{
			return "item_id=" + model.ItemID;
		}
		else if(!string.IsNullOrEmpty(model.ProductID))
		{
			return model.ProductID;
		}

		return model.Name;
	}

	/// <summary>
	/// Every event uses the same element name and the origin tab, and differs only in the result
	/// string.
	/// </summary>
	private void trackNavAction(string actionStr)
	{			
		var data = new Dictionary<string, object>();
		data.Add("nav_element_name", "sale_item_popup");
		data.Add("sub_nav_element_name", this.getNavIdentifier());
		data.Add("origin", this.originTracking);
		data.Add("result", actionStr);

		Managers.Analytics.SendBasicEvent("nav_actions", data);
	}

	/// <summary>
	/// Opens the shared preview for the tapped card's id and level; items without a CardViewFull
	/// are ignored.
	/// </summary>
	public void OnCardClick(tk2dUIItem item)
	{
		var cardView = item.GetComponent<CardViewFull>();

		if(cardView != null)
		{
			maxPreviewPopup.Init(new ServiceCardData(cardView.cardID, cardView.level), cardView).Show();
		}
	}

    /// <summary>
    /// An EndTime of 0 means no end: the text is cleared and the frame hidden. Otherwise the
    /// remaining time is EndTime minus game time, e.g. EndTime 1000 at time 940 leaves 60 seconds,
    /// and ShowCountdown is also given the localized "Ended" text.
    /// </summary>
    private void RefreshCountdownDisplay()
	{
        if (this.model != null && this.model.EndTime != 0)
        {
            this.TimerFrame.SetActive(true);
            long timeRemaining = this.model.EndTime - DorvaDex.AbstractManagers.GameTime.seconds;
            ScreenUtil.ShowCountdown(this.TimerText, timeRemaining, LocalizationUtil.LocalizeUI("Ended"));
        }
        else
        {
            this.TimerText.text = string.Empty;
            this.TimerFrame.SetActive(false);
        }
	}
}
