/*
 * Shows a store box item: its price, banner, title, chase card, countdown, pool cards with
 * collected counts, and a tab of new combos. SetItem fills the fixed parts and runs again whenever
 * a STORE_PURCHASE message names the same item. OnAfterShow rebuilds the pool lists each time the
 * popup is shown. Awake registers the message listeners and loads a preview popup that is kept
 * across hides and destroyed with this one. Buying hides the popup and passes the purchase to the
 * store manager.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using LanviMex;
using LanviMex.Data;
using LanviMex.Utils;
using static DorvaDex.AbstractManagers;

public class CardpoolPopup : Popup {
	public GameObject DiscountButton;
	public Transform BuyButton;

	public ShopCostDisplay[] CostDisplays;
	public TMPro.TextMeshPro ChaseCardDescriptionText;
	public TMPro.TextMeshPro NewComboCountText;
	public tk2dSlicedSprite TitleFrame;
	public TMPro.TextMeshPro TitleText;
	public TMPro.TextMeshPro TotalProgressText;
	public TMPro.TextMeshPro TimeRemainingText;
	public tk2dSprite BoxPoster;
	public CardpoolItem ChaseCard;

	public tk2dUIToggleButtonGroup Tabs;
	public GameObject[] Scrollers;
	public CardpoolItemList Cardpool;
	public CardpoolItemList NewCombos;

	public AssetPrefab Prefab;
	public GameObject PrizeCardPopupPrefab;
	public GameObject MaxFusionPreviewPopupPrefab;

	public ServiceStoreItemData model { get; private set; }

	private string originTracking;
	/// <summary>
	/// Whole seconds left until the item ends; the countdown stops refreshing once this is 0 or
	/// less.
	/// </summary>
	private int timeRemaining;
	private float elapsedTime;
	private MaxFusionPreviewPopup maxPreviewPopup;


	void Update() {
		if (this.gameObject.activeSelf && timeRemaining > 0 ) {
			elapsedTime += Time.deltaTime;
			// Refreshes about once a second and keeps the fraction: 0.98 plus a 0.05 frame
			// refreshes and leaves 0.03.
			if ( elapsedTime > 1f ) {
				// Recomputed from the end time rather than decremented, so frame timing doesn't
				// make the countdown drift.
				timeRemaining = (int) (model.EndTime - GameTime.seconds);
				elapsedTime -= 1;
				this.showTimeRemaining();
			}
		}
	}

	public CardpoolPopup Init( ServiceStoreItemData item, string shopTabName = "" ) {
		base.Init();
		originTracking = shopTabName;
		this.SetItem( item );
		return this;
	}

	void Awake() {
		// Listeners are added here and removed in OnDestroy, so they last as long as the object,
		// not only while it is shown.
		Messenger<ServiceStoreItemData>.AddListener( "STORE_PURCHASE", this.updateItem );
		Messenger<CardViewFull>.AddListener( "SHOW_CARD_INFO", this.ShowInfoPopup );

		// Kept across hides so card taps reuse one preview; OnDestroy destroys it.
		maxPreviewPopup = Managers.Popup.Load<MaxFusionPreviewPopup>( MaxFusionPreviewPopupPrefab );	
		maxPreviewPopup.DontDestroyOnHide = true;
	}

	void OnDestroy() {
		Messenger<ServiceStoreItemData>.RemoveListener( "STORE_PURCHASE", this.updateItem );
		Messenger<CardViewFull>.RemoveListener( "SHOW_CARD_INFO", this.ShowInfoPopup );
		Destroy( maxPreviewPopup.gameObject );
	}

	public override void OnAfterShow() {
		base.OnAfterShow();

		List<ServiceCardData> cards = new List<ServiceCardData>();
		Dictionary<int, int> progress = new Dictionary<int, int>();
		Dictionary<int, int> totals = new Dictionary<int, int>();

		int totalProgress = 0;
		int totalTotal = 0;
		// Pool IDs must be unique, since Dictionary.Add throws on a repeated key.
		for ( int n=0; n<model.BoxPool.Count; n++ ) {
			int ID = model.BoxPool[n].ID;
			cards.Add( new ServiceCardData( ID ) );
			totals.Add( ID, model.BoxPool[n].Count );
			totalTotal += model.BoxPool[n].Count;
			// Cards with no progress entry count as 0 collected. Pool counts of 3 and 5, with 2
			// collected of the first, give "Collected: 2/8".
			if ( model.BoxProgress.ContainsKey( ID ) ) {
				progress.Add( ID, model.BoxProgress[ model.BoxPool[n].ID ] );
				totalProgress += model.BoxProgress[ model.BoxPool[n].ID ];
			} else {
				progress.Add( ID, 0 );
			}
		}

		Cardpool.SetItems( cards, progress, totals );
		if ( model.NewCombos != null ) {
			NewCombos.SetItems( model.NewCombos.ConvertAll<ServiceCardData>( combo => combo ) );
		}

		// A pool whose counts sum to zero hides the total.
		if ( totalTotal > 0 ) {
			TotalProgressText.text = LocalizationUtil.LocalizeUI("Collected:") + " " + totalProgress + "/" + totalTotal;
			TotalProgressText.gameObject.SetActive( true );
		} else {
			TotalProgressText.gameObject.SetActive( false );
		}

		if ( model.ChaseCardID != 0 ) {
			ServiceCardData cardData = new ServiceCardData( model.ChaseCardID );
			// The chase card must be in the pool, or these dictionary lookups throw
			// KeyNotFoundException.
			ChaseCard.initialize( cardData, progress[ model.ChaseCardID ], totals[ model.ChaseCardID ], true );
		}
	}

	void updateItem( ServiceStoreItemData item ) {
		// Only a purchase of this same item refreshes the popup, using fresh data from the store.
		if ( item != null && item.ItemID == model.ItemID ) {
			this.SetItem( Managers.Store.GetStoreItemByID( item.ItemID ) );
		}
	}

	void SetItem( ServiceStoreItemData item ) {
		model = item;

		// Buttons
		BuyButton.localPosition = new Vector3( item.BoxDiscount != null ? 0.55f : 0f, BuyButton.localPosition.y, BuyButton.localPosition.z );
		DiscountButton.SetActive( item.BoxDiscount != null );

		TotalProgressText.gameObject.SetActive( false );

		// Top
		foreach ( ShopCostDisplay display in CostDisplays ) {
			display.ShowCost( model );
		}

		// Sprites
		if ( model.PopupBannerAssetPrefab != null ) {
			Prefab.gameObject.SetActive( true );
			BoxPoster.gameObject.SetActive( false );
			Prefab.LoadAsset( model.PopupBannerAssetPrefab, "Prefabs/", "Prefabs/LoadWheel" );
		} else {
			Prefab.gameObject.SetActive( false );
			BoxPoster.gameObject.SetActive( true );
			// With no asset prefab and an empty image name, the poster keeps whatever sprite it
			// already had.
			if ( model.PopupBannerImage != string.Empty ) {
				ScreenUtil.SetSprite( BoxPoster, model.PopupBannerImage, "gotchaBanner_spaceCadet" );
			}
		}

		TitleText.text = model.Name;

		// The mesh is rebuilt first so textInfo holds the current lines. Summing every line's
		// width plus the margins gives the width to lay them end to end, at least 5 units.
		TitleText.ForceMeshUpdate();
		var totalwidth = TitleText.textContainer.margins.x + TitleText.textContainer.margins.z;
		for ( var n=0; n<TitleText.textInfo.lineCount; n++ ) {
			totalwidth += TitleText.textInfo.lineInfo[n].lineExtents.max.x - TitleText.textInfo.lineInfo[n].lineExtents.min.x;
		}
		TitleText.textContainer.width = Mathf.Max( totalwidth, 5 );
		TitleText.ForceMeshUpdate();
		// The frame gets 100 per text unit with a 500 minimum, so a total width of 4 keeps 500.
		TitleFrame.dimensions = new Vector2( Mathf.Max( 500, totalwidth * 100 ), TitleFrame.dimensions.y );

		// Stats
		ChaseCardDescriptionText.text = model.ChaseCardDescription;
		if ( model.NewCombos != null ) {
			NewComboCountText.text = model.NewCombos.Count + " powerful new combos!";
		}

		// Timers
		this.elapsedTime = 0;
		// Clamped at 0 so an ended item doesn't start the countdown in Update.
		this.timeRemaining = Mathf.Max( 0, (int) (model.EndTime - GameTime.seconds) );
		this.showTimeRemaining();

		// Logged on every SetItem, including refreshes after a purchase.
		this.trackNavAction( "navigate" );
	}

	private void showTimeRemaining() {
		// An EndTime of 0 or less hides the countdown.
		TimeRemainingText.gameObject.SetActive( model.EndTime > 0 );
		ScreenUtil.ShowCountdown( TimeRemainingText, (long) this.timeRemaining, LocalizationUtil.LocalizeUI("Ended"), string.Empty, true );
	}
	
	public void OnTabChange() {
		for ( int n=0; n<Scrollers.Length; n++ ) {
			// Only the scroller matching the selected tab stays active.
			Scrollers[n].SetActive( n == Tabs.SelectedIndex );
		}
	}

	public void ShowBonusCardPopup() {
		// With no reward card ID, the item's description is shown instead of a prize card.
		if ( model.BoxRewardCardID == 0 ) {
			Managers.Popup.Message( model.Desc );
		} else {
			string title = LocalizationUtil.getLocalizedString( "Messages/Completion Bonus Title", "Completion Bonus" );
			string message = LocalizationUtil.getLocalizedString( "Messages/Completion Bonus Message", "Complete your collection and receive this bonus card!" );
			Managers.Popup.Load<PrizeCardPopup>( PrizeCardPopupPrefab ).Init( model.BoxRewardCardID, title, message ).Show();
		}
	}

	public void OnBuyItem() {
		
		// Only items priced in another item check the owned amount; an ItemCostID of 0 goes
		// straight to buying.
		if ( model.ItemCostID != 0 ) {
			ServiceItemData itemData = Managers.Items.GetItem( model.ItemCostID );

			if ( Managers.Items.GetNumItem( model.ItemCostID ) < model.ItemCostAmount ) {
				string message = LocalizationUtil.LocalizeMessage( "Not enough tickets to buy this. Complete challenges to earn more.", "Not Enough Challenge Currency Shop Message" );
				// The {x} placeholder takes the plural name of the cost item.
				message = message.Replace( "{x}", itemData.NamePlural );
				Managers.Popup.Message( message );
				return;
			}
		}

		IsTouchEnabled = false;
		this.Hide();
		this.trackNavAction( "activate" );
		Managers.Store.BuyItem( model, originTracking, (PurchasableItemResponse response) => {} );
	}

	public void ShowDiscountBoxPopup() {
		Popup popup;

		if ( model.DisplayRewardList ) {
			popup = Managers.Popup.Load<SaleBundleListPopup>(null).Init(model.BoxDiscount, "Box Discount");
		} else {
			popup = Managers.Popup.Load<SaleItemPopup>(null).Init(model.BoxDiscount, "Box Discount");
		}
		
		// Touch on this popup is turned back on when the sale popup hides.
		popup.setOnHide( ( Popup a ) => {
			IsTouchEnabled = true;
		} );
		popup.Show();
	}

	public void ShowInfoPopup( CardViewFull card ) {
		maxPreviewPopup.Init( card.CardData, card ).Show();
	}

	public void ShowHelpMessage() {
		Managers.Popup.Message( model.HelpText );
	}

	private string getNavIdentifier() {
		// A positive ID gives, for example, "item_id=42"; otherwise the item name is used.
		if ( model.ItemID > 0 ) {
			return "item_id=" + model.ItemID.ToString();
		}
		return model.Name;
	}

	private void trackNavAction( string actionStr ) {
		// origin is the shop tab name passed to Init, and result is "navigate" or "activate".
		Managers.Analytics.SendBasicEvent( "nav_actions", new Dictionary<string, object> {
			{ "nav_element_name", "event_box_popup" },
			{ "sub_nav_element_name", this.getNavIdentifier() },
			{ "origin", this.originTracking },
			{ "result", actionStr }
		} );
	}
}
