/*
 * Runs the deck-editing scene, where the player drags cards between a deck list, a library list, a
 * recycle bin and a mythics list, and keeps those four scrollers, the deck manager and a local
 * list of binned cards in step. Start subscribes to Messenger events, wires a drag-end handler on
 * each scroller and fills them through InitializeScrollers; OnDestroy removes the same listeners.
 * Deck edits go to Managers.Deck at once, but a server save happens only when SaveDeck or GoBack
 * finds hasUnsavedDeckChanges set. Binned cards stay local in _RecycleCardData until ConsumeCards
 * salvages them and ConsumeAnimation plays the effects and empties the bin. Tutorial steps arrive
 * as TUTORIAL_ACTION messages and are answered by driving the same popups a player would open.
 */
using UnityEngine;
using LanviMex.Utils;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;
using LanviMex.Data;

public class EditDeckSceneController: MonoBehaviour {
	public Transform          	Background;
	public Animator				IslandAnimator;
	public Transform          	DeckPanel;
	public Transform          	LibraryPanel;

	public tk2dUIToggleButtonGroup	UpperTabs;
	public tk2dUIToggleButtonGroup	LowerTabs;
	public GameObject			DeckTabContents;
	public GameObject			RecycleTabContents;
	public GameObject			InventoryTabContents;
	public GameObject			MythicsTabContents;

	public LeaderCard         	Leader;
	public CardScrollerViewNew	DeckScroller;
	public CardScrollerViewNew	LibraryScroller;
	public CardScrollerViewNew	RecycleScroller;
	public CardScrollerViewNew	MythicsScroller;
	public TMPro.TextMeshPro[] 	DeckNameTexts;
	public TMPro.TextMeshPro   	StorageCountText;
	public TMPro.TextMeshPro   	DeckCardCountText;
	public TMPro.TextMeshPro	LibraryCardCountText;
	public TMPro.TextMeshPro	RecycleCardCountText;
	public TMPro.TextMeshPro	MythicCardCountText;
	public GameObject          	FilterButton;
	public SalvagePointsBar    	SalvagePointsCounter;
	public Counter				RecyclePointsCounter;
	public GameObject          	EmptyRecycleBinMessage;
	public NewFragmentsNotification FragmentsNotification;
	public tk2dUIToggleButton  	AutoDeckButton;
	public tk2dUIItem          	SwapDeckButton;
	public CardViewFull			DraggedCard;
	public CardFilterPopup     	FilterPopup;
	public GameObject          	CardArchivePopupPrefab;
	public TMPro.TextMeshPro[] 	CommonSalvageTexts;

	public const string PARAM_POPUP = "Popup";
	public const string PARAM_LEADER_SELECT_POPUP = "LeaderSelectPopup";

	const int UPGRADE_TUTORIAL_1_ID = 500;
	const int UPGRADE_TUTORIAL_2_ID = 501;
	const int RECYCLE_TUTORIAL_ID = 550;
	const int FUSION_TUTORIAL_ID = 600;
	const int MYTHICS_TAB_TUTORIAL_ID = 640;
	public const int MYTHICS_TUTORIAL_ID = 650;
	const int MULTIPLE_DECKS_TUTORIAL_ID = 660;
	const int FREE_UPGRADE_CARD_ID = 100000;
	const int SECOND_DECK_ID = 2;
	
	/// <summary>
	/// True only when all six listed tutorial IDs are complete; MULTIPLE_DECKS_TUTORIAL_ID is not
	/// part of the check. OnScreenLoaded uses it to stop achievement popups from showing
	/// automatically while any of these is pending.
	/// </summary>
	bool allTutorialsCompleted {
		get {
			bool value = Managers.Tutorial.IsTutorialComplete(UPGRADE_TUTORIAL_1_ID);
			value = value && Managers.Tutorial.IsTutorialComplete(UPGRADE_TUTORIAL_2_ID);
			value = value && Managers.Tutorial.IsTutorialComplete(RECYCLE_TUTORIAL_ID);
			value = value && Managers.Tutorial.IsTutorialComplete(FUSION_TUTORIAL_ID);
			value = value && Managers.Tutorial.IsTutorialComplete(MYTHICS_TAB_TUTORIAL_ID);
			value = value && Managers.Tutorial.IsTutorialComplete(MYTHICS_TUTORIAL_ID);
			return value;
		}
	}
	
	/// <summary>
	/// The setter forces touch off until part 2 of the upgrade tutorial is complete, so before then
	/// every "touchEnabled = true" in this class leaves input disabled. The getter reads the screen
	/// manager's flag directly.
	/// </summary>
	public bool touchEnabled {
		get {
			return Managers.Screen.TouchEnabled;
		}
		set {
			Managers.Screen.TouchEnabled = Managers.Tutorial.IsTutorialComplete(UPGRADE_TUTORIAL_2_ID) ? value : false;
		}
	}
	
	LeaderSelectPopup _leaderSelectPopup;
	DeckSelectPopup _deckSelectPopup;
	
	bool _hasSeenMaxMsg = false;
	bool _hasSeenMinMsg = false;
	
	/// <summary>
	/// Local running total of the player's salvage points. Start seeds it from Managers.Player,
	/// ConsumeAnimation raises it and deductSalvagePoints lowers it. checkRecycleEligibilityForData
	/// measures the max-salvage limit against it.
	/// </summary>
	int totalSalvagePoints = 0;

	/// <summary>
	/// Set whenever the current deck is changed through Managers.Deck here. SaveDeck and GoBack
	/// call the server save only while it is true, and SaveDeck clears it inside the save callback.
	/// </summary>
	bool hasUnsavedDeckChanges = false;
	/// <summary>
	/// When true, SaveDeck skips the server save for a deck whose size is outside the min/max
	/// bounds, unless auto deck is on.
	/// </summary>
	bool isNewDeck = false;
	/// <summary>
	/// Set by ShowRecycleTab, which loads the library with a recycle-filtered list. ShowDeckTab
	/// checks it so the full scrollers are rebuilt only once, on the first return to the deck tab.
	/// </summary>
	bool _afterRecycle = false;

	/// <summary>
	/// Cards waiting in the recycle bin that have not been salvaged. InitializeScrollers removes
	/// them from the library after each rebuild so they do not appear twice. The sum of their
	/// SalvageValue drives the recycle counter and counts toward the salvage limit.
	/// </summary>
	List<ServiceDeckCardData> _RecycleCardData = new List<ServiceDeckCardData>();

	/// <summary>
	/// Unit indices of the upgrade boosts handed out by the tutorial. Every DustFirst sort of the
	/// library receives this list. It stays null until TutorialGiveFreeUpgradeCard gets a response.
	/// </summary>
	List<int> tutorialFreeUpgradeCardUnitIndices;
	/// <summary>
	/// Created by the "showFreeUpgradeCard" action and hidden by "putFreeUpgradeCardInInventory",
	/// so the tutorial must send those two actions in that order.
	/// </summary>
	CardReceivedPopup tutorialFreeUpgradeCardReceivedPopup;
	
	/// <summary>
	/// If the scene opens with part 1 of the upgrade tutorial done and part 2 still pending, part 2
	/// is auto-completed here, before Start runs. If part 1 finishes while the scene is open,
	/// EndTutorial starts part 2 instead.
	/// </summary>
	private void Awake() {
		if (Managers.Tutorial.IsTutorialComplete(UPGRADE_TUTORIAL_1_ID) && !Managers.Tutorial.IsTutorialComplete(UPGRADE_TUTORIAL_2_ID)) {
			Managers.Tutorial.AutoCompleteTutorial(UPGRADE_TUTORIAL_2_ID);
		}
	}
	
	/// <summary>
	/// Listeners and popups are set up first. The scroller callbacks are wired before
	/// InitializeScrollers fills the scrollers. The panel offsets are applied last so that
	/// StartRoutine can slide the panels back in.
	/// </summary>
	void Start() {
		Messenger.AddListener("SCREEN_TRANSITION_IN", ScreenTransitionIn);
		Messenger.AddListener("SCREEN_TRANSITION_OUT", ScreenTransitionOut);
		Messenger.AddListener("SCREEN_LOADED", OnScreenLoaded);
		Messenger.AddListener("BACK_BUTTON_PRESSED", GoBack);
		Messenger.AddListener("PLAYER_DATA_UPDATED", updateLeaderCard);
		Messenger.AddListener("ACTIVE_DECK_UPDATED", OnActiveDeckUpdate);
		Messenger<ServiceDeckCardData>.AddListener("REMOVE_CARD_FROM_INVENTORY", removeCardFromInventory);
		Messenger<ServiceDeckCardData>.AddListener("ADD_CARD_TO_INVENTORY", addCardToInventory);
		Messenger<ServiceCardData>.AddListener("REMOVE_CARD_FROM_MYTHICS_INVENTORY", removeCardFromMythicsInventory);
		Messenger<ServiceCardData>.AddListener("ADD_CARD_TO_MYTHICS_INVENTORY", addCardToMythicsInventory);
		Messenger<ServiceDeckCardData>.AddListener("UPDATE_CARD_IN_INVENTORY", updateCardInInventory);
		Messenger<ServiceCardData>.AddListener("UPDATE_CARD_IN_MYTHICS_INVENTORY", updateCardInMythicsInventory);
		Messenger.AddListener("REFRESH_CARD_INVENTORY", refreshCardInventory);
		Messenger<int>.AddListener("DEDUCT_SALVAGE_POINTS_FOR_CARD_UPGRADE", deductSalvagePoints);
		Messenger.AddListener("ITEM_INVENTORY_UPDATED", refreshFragmentsInventory);
		Messenger.AddListener("TUTORIAL_ACTIVATED", StartTutorial);
		Messenger.AddListener("TUTORIAL_DEACTIVATED", EndTutorial);
		Messenger<TutorialAction>.AddListener("TUTORIAL_ACTION", OnTutorialAction);
		
		// The leader popup survives being hidden so it can be shown again. Each time it closes,
		// the leader card is rebuilt from the current deck's commander.
		_leaderSelectPopup = Managers.Popup.Load<LeaderSelectPopup>().Init();
		_leaderSelectPopup.DontDestroyOnHide = true;
		_leaderSelectPopup.setOnHide((Popup a) => {
			updateLeaderCard();
		});
		
		// The deck-select popup is also kept after hiding. Its open and close events are reported
		// to the tutorial manager, so a tutorial step can wait for either one.
		_deckSelectPopup = Managers.Popup.Load<DeckSelectPopup>().Init(string.Empty);
		_deckSelectPopup.DontDestroyOnHide = true;
		_deckSelectPopup.setOnHide((Popup a) => {
			Managers.Tutorial.EventTriggered("deckSelectPopupClosed");
		});
		
		_deckSelectPopup.setOnAfterShow(delegate(Popup a) {
			Managers.Tutorial.EventTriggered("deckSelectPopupOpened");
		});
		
		Leader.SetOnClick(delegate {
			ShowLeaderSelectPopup();
		});
		
		FilterPopup.DontDestroyOnHide = true;
		// The chosen filter applies only to the library scroller. The deck, recycle and mythics
		// lists are never filtered from here.
		FilterPopup.SetOnAction(delegate(CardFilter filter) {
			LibraryScroller.CardFilter = filter;
		});
		
		Managers.Popup.Add<CardFilterPopup>(FilterPopup.gameObject);
		
		// All four scrollers share OnDeckUpdate to refresh the count labels. Each one has its own
		// drag-end handler, whose return value tells the scroller whether the drop was accepted.
		DeckScroller.OnDataUpdate += OnDeckUpdate;
		DeckScroller.OnCardDragEnd = OnDeckDragEnd;
		
		LibraryScroller.OnDataUpdate += OnDeckUpdate;
		LibraryScroller.OnCardDragEnd = OnLibraryDragEnd;
		
		RecycleScroller.OnDataUpdate += OnDeckUpdate;
		RecycleScroller.OnCardDragEnd = OnRecycleDragEnd;
		
		MythicsScroller.OnDataUpdate += OnDeckUpdate;
		MythicsScroller.OnCardDragEnd = OnMythicsDragEnd;
		
		InitializeScrollers(true);
		
		// Showing a card's info popup from the library or the deck first saves pending changes.
		// Touch on the popup stays off until the save callback runs; when nothing is unsaved,
		// SaveDeck runs the callback at once.
		LibraryScroller.InfoPopup.setOnAfterShow(delegate(Popup a) {
			LibraryScroller.InfoPopup.IsTouchEnabled = false;
			
			SaveDeck(true, false, delegate {
				LibraryScroller.InfoPopup.IsTouchEnabled = true;
			});
		});
		
		DeckScroller.InfoPopup.setOnAfterShow(delegate(Popup a) {
			DeckScroller.InfoPopup.IsTouchEnabled = false;
			
			SaveDeck(true, false, delegate {
				DeckScroller.InfoPopup.IsTouchEnabled = true;
			});
		});
		
		updateLeaderCard();
		updateCurrentDeck();
		
		// The swap button appears only when the player owns more than one deck. SwapDeck also
		// returns early when there is exactly one.
		SwapDeckButton.gameObject.SetActive(Managers.Deck.Decks.Count > 1);
		
		_hasSeenMaxMsg = false;
		_hasSeenMinMsg = false;

		totalSalvagePoints = Managers.Player.SalvagePoints;
		hasUnsavedDeckChanges = false;
		isNewDeck = false;
		
		// Pop in animation
		DeckPanel.localPosition += new Vector3(0, 4, 0);
		// The deck panel starts 4 units up and the library 4 units down. StartRoutine moves them
		// 4.5 units relatively past home and 0.5 units back, so each settles at its original
		// position after a small overshoot.
		LibraryPanel.localPosition += new Vector3(0, -4, 0);
		// The background starts at 80% scale; TransitionInAnimation tweens it to full scale over
		// 0.6 s.
		Background.localScale = Vector3.one * 0.8f;
		
		RefreshRecycleBinStatus();
	}
	
	/// <summary>
	/// Must remove each listener added in Start, with the same delegate and message name, so that
	/// no message reaches this controller after it is destroyed.
	/// </summary>
	void OnDestroy() {
		Messenger.RemoveListener("SCREEN_TRANSITION_IN", ScreenTransitionIn);
		Messenger.RemoveListener("SCREEN_TRANSITION_OUT", ScreenTransitionOut);
		Messenger.RemoveListener("SCREEN_LOADED", OnScreenLoaded);
		Messenger.RemoveListener("BACK_BUTTON_PRESSED", GoBack);
		Messenger.RemoveListener("PLAYER_DATA_UPDATED", updateLeaderCard);
		Messenger.RemoveListener("ACTIVE_DECK_UPDATED", OnActiveDeckUpdate);
		Messenger<ServiceDeckCardData>.RemoveListener("REMOVE_CARD_FROM_INVENTORY", removeCardFromInventory);
		Messenger<ServiceDeckCardData>.RemoveListener("ADD_CARD_TO_INVENTORY", addCardToInventory);
		Messenger<ServiceCardData>.RemoveListener("REMOVE_CARD_FROM_MYTHICS_INVENTORY", removeCardFromMythicsInventory);
		Messenger<ServiceCardData>.RemoveListener("ADD_CARD_TO_MYTHICS_INVENTORY", addCardToMythicsInventory);
		Messenger<ServiceDeckCardData>.RemoveListener("UPDATE_CARD_IN_INVENTORY", updateCardInInventory);
		Messenger<ServiceCardData>.RemoveListener("UPDATE_CARD_IN_MYTHICS_INVENTORY", updateCardInMythicsInventory);
		Messenger.RemoveListener("REFRESH_CARD_INVENTORY", refreshCardInventory);
		Messenger<int>.RemoveListener("DEDUCT_SALVAGE_POINTS_FOR_CARD_UPGRADE", deductSalvagePoints);
		Messenger.RemoveListener("ITEM_INVENTORY_UPDATED", refreshFragmentsInventory);
		Messenger.RemoveListener("TUTORIAL_ACTIVATED", StartTutorial);
		Messenger.RemoveListener("TUTORIAL_DEACTIVATED", EndTutorial);
		Messenger<TutorialAction>.RemoveListener("TUTORIAL_ACTION", OnTutorialAction);
	}
	
	/// <summary>
	/// Achievement popups are held back while a tutorial runs; EndTutorial turns them back on.
	/// Passing resetScrollers true makes SaveDeck reset the deck and library scrollers even when
	/// nothing was saved.
	/// </summary>
	void StartTutorial() {
		Managers.Achievement.AutoShowCompleted = false;
		
		// Always save the deck(where changes are done in tutorial) when tutorial starts
		// theDraggedCard transitioning currently causes changes not to be flagged as being saved therefore hasUnsavedDeckChanges = false
		// which skips/avoids saving and goes to the screen without expected changes
		SaveDeck(true, true, null);
	}
	
	/// <summary>
	/// If the tutorial that just ended completed part 1 of the upgrade tutorial and part 2 is still
	/// pending, part 2 is started after a one-second delay.
	/// </summary>
	void EndTutorial() {
		touchEnabled = true;
		LibraryScroller.InfoPopup.IsTouchEnabled = true;
		
		if (Managers.Tutorial.IsTutorialComplete(UPGRADE_TUTORIAL_1_ID) && !Managers.Tutorial.IsTutorialComplete(UPGRADE_TUTORIAL_2_ID)) {
			StartCoroutine(StartUpgradeTutorialPart2());
		}
		
		Managers.Achievement.AutoShowCompleted = true;
	}

	IEnumerator StartUpgradeTutorialPart2() {
		yield return new WaitForSeconds(1f);
		
		Managers.Tutorial.EventTriggered("cardUpgraded");
	}
	
	/// <summary>
	/// Each action name is one tutorial step. The card steps all act on the library's child named
	/// "LibraryScroller Card 0".
	/// </summary>
	void OnTutorialAction(TutorialAction action) {
		switch(action.Name) {
		case "selectCardToUpgrade":
			CardViewFull card = LibraryScroller.transform.FindChild("LibraryScroller Card 0").GetComponent<CardViewFull>();

			LibraryScroller.InfoPopup.IsTouchEnabled = false;
			// The info popup is opened in code for that card, and its touch is turned off so the
			// tutorial rather than the player drives what happens next.
			LibraryScroller.InfoPopup.Init(card.CardData, card);
			LibraryScroller.InfoPopup.setOnAfterShow(delegate(Popup a) {
				if (Managers.Tutorial.IsActive) {
					Managers.Tutorial.EventTriggered("cardToUpgradeSelected");
				}
			});

			LibraryScroller.InfoPopup.UpgradeCardPopup.setOnAfterShow(delegate(Popup a) {
				// The upgrade popup accepts touch only once part 2 of the upgrade tutorial is
				// complete. Until then, the upgrade is carried out by the "upgradeCard" action.
				LibraryScroller.InfoPopup.UpgradeCardPopup.IsTouchEnabled = Managers.Tutorial.IsTutorialComplete(UPGRADE_TUTORIAL_2_ID);
				
				if (Managers.Tutorial.IsActive) {
					Managers.Tutorial.EventTriggered("upgradeCardPopupOpened");
				}
			});

			LibraryScroller.InfoPopup.Show();
			break;
		case "showUpgradeCardPopup":
			LibraryScroller.InfoPopup.ShowUpgradePopup();
			break;
		case "upgradeCard":
			LibraryScroller.InfoPopup.UpgradeCardPopup.OnNormalUpgradeCard();
			break;
		case "showFreeUpgradeCard":
			TutorialShowFreeUpgradeCard();
			break;
		case "giveFreeUpgradeCard":
			TutorialGiveFreeUpgradeCard();
			break;
		case "putFreeUpgradeCardInInventory":
			tutorialFreeUpgradeCardReceivedPopup.Hide();
			break;
		case "showDeckSelectPopup":
			_deckSelectPopup.Show();
			break;
		case "selectSecondDeck":
			// Selects the deck with ID SECOND_DECK_ID (2) through the same popup the player uses.
			_deckSelectPopup.SelectDeck(SECOND_DECK_ID, true);
			break;
		}
	}
	
	/// <summary>
	/// Shows a received-card popup for FREE_UPGRADE_CARD_ID, anchored to the first library card,
	/// with a transparent background. When the popup is hidden, the deck is saved with a reset.
	/// Binned cards are then stripped from the library again, because the no-save path of SaveDeck
	/// only resets the scrollers and does not run InitializeScrollers.
	/// </summary>
	void TutorialShowFreeUpgradeCard() {
		CardViewFull card = LibraryScroller.transform.FindChild("LibraryScroller Card 0").GetComponent<CardViewFull>();
		ServiceCardData freeUpgradeCardData = new ServiceCardData(FREE_UPGRADE_CARD_ID, 1);
		
		tutorialFreeUpgradeCardReceivedPopup = Managers.Popup.Load<CardReceivedPopup>().Init(freeUpgradeCardData, card);
		tutorialFreeUpgradeCardReceivedPopup.Background = Color.clear;
		tutorialFreeUpgradeCardReceivedPopup.setOnHide((Popup a) => {
			SaveDeck(true, true, delegate {
				
				foreach (ServiceDeckCardData recycleCardData in _RecycleCardData) {
					LibraryScroller.Remove(recycleCardData);
				}
				
			});
		});
		
		tutorialFreeUpgradeCardReceivedPopup.Show();
	}
	
	/// <summary>
	/// Touch goes off before the request. In the response, the deck is marked unsaved and each
	/// returned card ID is mapped to the UnitIndex of the first matching upgrade boost in the
	/// inventory. A null card list leaves the index list empty.
	/// </summary>
	void TutorialGiveFreeUpgradeCard() {
		touchEnabled = false;

		Managers.Deck.TutorialGiveUpgradeCard(delegate(TutorialGiveUpgradeCardResponse response) {
			hasUnsavedDeckChanges = true;
			
			List<ServiceDeckCardData> upgradeBooststInInventory = Managers.Deck.GetUpgradeBoostsInInventory();
			tutorialFreeUpgradeCardUnitIndices = new List<int>();
			
			if (response.cards != null) {
				foreach (int cardID in response.cards) {
					tutorialFreeUpgradeCardUnitIndices.Add(upgradeBooststInInventory.Find(x => x.CardID == cardID).UnitIndex);
				}
			}
			
			LibraryScroller.CardFilter = new CardFilter(); // Status change filter needs update
			
			Managers.Tutorial.EventTriggered("freeUpgradeCardReceived");
		});
	}
	
	/// <summary>
	/// Automatic achievement popups are held back while any tracked tutorial remains, so they do
	/// not overlap a tutorial started by StartRoutine.
	/// </summary>
	void OnScreenLoaded() {
		if (!allTutorialsCompleted) {
			Managers.Achievement.AutoShowCompleted = false;
		}
		
		StartCoroutine(StartRoutine());
	}
	
	/// <summary>
	/// Touch stays off through the achievement popups and the slide-in, which lasts 0.3 + 0.25 +
	/// 0.1 s after those popups finish. SCENE_READY is broadcast only after the tutorial checks
	/// below have run.
	/// </summary>
	IEnumerator StartRoutine() {
		touchEnabled = false;
		
		yield return StartCoroutine(Managers.Achievement.ShowCompletedAchievements());
		
		// Screen parameters can request the leader popup on arrival: the popup opens when
		// PARAM_POPUP maps to PARAM_LEADER_SELECT_POPUP and the popup is not already showing.
		if (!_leaderSelectPopup.IsVisible && Managers.Screen.ScreenParams.ContainsKey(PARAM_POPUP) && Managers.Screen.ScreenParams[PARAM_POPUP] == PARAM_LEADER_SELECT_POPUP) {
			ShowLeaderSelectPopup();
		}
		
		yield return new WaitForSeconds(0.3f);
		
		Go.addTween(new GoTween(DeckPanel, 0.25f, new GoTweenConfig().setEaseType(GoEaseType.QuadIn).localPosition(new Vector3(0, -4.5f, 0), true)));
		Go.addTween(new GoTween(LibraryPanel, 0.25f, new GoTweenConfig().setEaseType(GoEaseType.QuadIn).localPosition(new Vector3(0, 4.5f, 0), true)));
		
		yield return new WaitForSeconds(0.25f);
		
		Go.addTween(new GoTween(DeckPanel, 0.1f, new GoTweenConfig().setEaseType(GoEaseType.QuadOut).localPosition(new Vector3(0, 0.5f, 0), true)));
		Go.addTween(new GoTween(LibraryPanel, 0.1f, new GoTweenConfig().setEaseType(GoEaseType.QuadOut).localPosition(new Vector3(0, -0.5f, 0), true)));
		
		yield return new WaitForSeconds(0.1f);
		
		touchEnabled = true;

		bool mythicsTutorialTriggered = false;
		// The mythics tutorial is triggered only if part 1 of the upgrade tutorial is done, the
		// mythics tutorial is not, and the player holds at least one mythic fragment. The
		// mythics-tab tutorial is marked complete, and the lower tab is switched to mythics.
		if (Managers.Tutorial.IsTutorialComplete(UPGRADE_TUTORIAL_1_ID) && !Managers.Tutorial.IsTutorialComplete(MYTHICS_TUTORIAL_ID)) {
			
			foreach (ServiceItemData item in Managers.Items.UserItems) {		
				if (item.IsMythicFragment && Managers.Items.GetNumItem(item.ItemID) > 0) {
					Managers.Tutorial.EventTriggered("triggerMythicsTutorial");
					Managers.Tutorial.AutoCompleteTutorial(MYTHICS_TAB_TUTORIAL_ID);
					LowerTabs.SelectedIndex = 1;		// Set to Mythics tutorial
					ShowMythicsTab();
					mythicsTutorialTriggered = true;
					break;
				}
			}
		} 

		// The multiple-decks tutorial event fires only when more than one deck exists and the
		// mythics tutorial was not started on this load, so two tutorials never start together
		// here.
		if(Managers.Tutorial.IsTutorialComplete(UPGRADE_TUTORIAL_1_ID) && !mythicsTutorialTriggered && Managers.Deck.Decks.Count > 1) {
			Managers.Tutorial.EventTriggered("triggerMultipleDecksTutorial");
		}
		
		Messenger.Broadcast("SCENE_READY");
	}
	
	void ScreenTransitionIn() {
		touchEnabled = false;
		StartCoroutine(TransitionInAnimation());
	}
	
	void ScreenTransitionOut() {
		touchEnabled = false;
		StartCoroutine(TransitionOutAnimation());
	}
	
	IEnumerator TransitionInAnimation() {
		IslandAnimator.Play("In");
		
		Go.addTween(new GoTween(Background, 0.6f, new GoTweenConfig().setEaseType(GoEaseType.QuadInOut).scale(Vector3.one)));
		
		yield return new WaitForSeconds(0.6f);
	}
	
	/// <summary>
	/// Reverses the entrance. The background shrinks back to 80%, and the panels move 4.5 units
	/// relatively, the deck up and the library down. The coroutine waits 0.6 s, the longest of
	/// these tweens.
	/// </summary>
	IEnumerator TransitionOutAnimation() {
		IslandAnimator.Play("Out");
		
		Go.addTween(new GoTween(Background, 0.6f, new GoTweenConfig().setEaseType(GoEaseType.QuadInOut).scale(Vector3.one * 0.8f)));

		Go.addTween(new GoTween(DeckPanel, 0.25f, new GoTweenConfig().setEaseType(GoEaseType.QuadIn).localPosition(new Vector3(0, 4.5f, 0), true)));
		Go.addTween(new GoTween(LibraryPanel, 0.25f, new GoTweenConfig().setEaseType(GoEaseType.QuadIn).localPosition(new Vector3(0, -4.5f, 0), true)));
		
		yield return new WaitForSeconds(0.6f);
	}
	
	/// <summary>
	/// Upper tab index 0 is the deck. Every other index shows the recycle bin.
	/// </summary>
	public void OnUpperTabChange() {
		if (UpperTabs.SelectedIndex == 0) {
			ShowDeckTab();
		} else {
			ShowRecycleTab();
		}
	}
	
	/// <summary>
	/// Choosing the mythics tab triggers the mythics tutorial when any fragment is owned, and the
	/// mythics-tab tutorial is marked complete. Otherwise it sends "mythicsTabTapped". Neither
	/// event fires once the mythics tutorial is complete.
	/// </summary>
	public void OnLowerTabChange() {
		if (LowerTabs.SelectedIndex == 0) {
			ShowInventoryTab();
		} else {
			ShowMythicsTab();

			// If any fragments are in inventory, trigger mythics tutorial
			if (!Managers.Tutorial.IsTutorialComplete(MYTHICS_TUTORIAL_ID)) {
				bool fragmentsExist = false;
				
				foreach (ServiceItemData item in Managers.Items.UserItems) {		
					if (item.IsMythicFragment && Managers.Items.GetNumItem(item.ItemID) > 0) {
						Managers.Tutorial.EventTriggered("triggerMythicsTutorial");
						Managers.Tutorial.AutoCompleteTutorial(MYTHICS_TAB_TUTORIAL_ID);
						fragmentsExist = true;
						break;
					}
				}
				
				if (!fragmentsExist) {
					Managers.Tutorial.EventTriggered("mythicsTabTapped");
				}
			}
		}
	}
	
	public void ShowLeaderSelectPopup() {
		_leaderSelectPopup.Show();
	}
	
	public void ShowCardFilterPopup() {
		FilterPopup.Init(LibraryScroller.CardFilter).Show();
	}
	
	public void ShowCardArchive() {
		Managers.Popup.Load<CardArchivePopup>(CardArchivePopupPrefab).Init().Show();
	}
	
	/// <summary>
	/// The player cannot leave while the deck is outside its size bounds; a message shows for 4 s
	/// instead. UnfilteredCount is used, so an active filter does not change the check. Touch stays
	/// off after the check passes because the screen is about to change.
	/// </summary>
	public void GoBack() {
		float infoDelay = 4f;
		float infoHideDelay = 0f;

		if (DeckScroller.UnfilteredCount < Managers.Deck.MinDeckCards) {
			string localizedMsg = LocalizationUtil.LocalizeMessage("Your deck must contain at least {0} cards.", "Min Deck Size Message");
			Managers.Popup.Message(string.Format(localizedMsg, Managers.Deck.MinDeckCards), null, null, infoDelay, infoHideDelay);
		} else if (DeckScroller.UnfilteredCount > Managers.Deck.MaxDeckCards) {
			string localizedMsg = LocalizationUtil.LocalizeMessage("Your deck can only have up to {0} cards.", "Max Deck Size Message");
			Managers.Popup.Message(string.Format(localizedMsg, Managers.Deck.MaxDeckCards), null, null, infoDelay, infoHideDelay);
		} else {
			touchEnabled = false;
			
			if (!hasUnsavedDeckChanges) {
				Managers.Screen.NavigateTo(TScreen.Home);
			} else {
				LoadingPopup loading = Managers.Popup.Loading(LocalizationUtil.LocalizeUI("Saving...", null));
				Managers.Deck.SaveDeck(Managers.Deck.CurrentDeckID, delegate {
					loading.Hide();
				
					Managers.Screen.NavigateTo(TScreen.Home);
				});
			}
		}
	}
	
	#region Update function
	/// <summary>
	/// Rebuilds the leader card from the current deck's commander at the commander's own level.
	/// This runs after PLAYER_DATA_UPDATED, after the leader popup closes, and after a deck switch.
	/// </summary>
	void updateLeaderCard() {
		ServiceDeckCardData commander = Managers.Deck.CurrentDeckCommander;
		LanviMex.Data.Card commanderCard = Managers.Card.GetCardByID(commander.CardID);
		Leader.Init(commanderCard, commander.Level);
	}
	
	void updateCurrentDeck() {
		AutoDeckButton.IsOn = Managers.Deck.CurrentDeck.AutoDeck;
		
		foreach(TMPro.TextMeshPro text in DeckNameTexts) {
			text.text = Managers.Deck.CurrentDeck.Name;
		}
	}
	
	/// <summary>
	/// Runs when another deck becomes active. It resets all scrollers and refreshes the leader
	/// card, the deck name labels and the auto-deck toggle.
	/// </summary>
	void OnActiveDeckUpdate() {
		InitializeScrollers(true);
		updateLeaderCard();
		updateCurrentDeck();
	}
	
	/// <summary>
	/// Refreshes the count labels after any scroller's data changes. The deck count comes from the
	/// deck manager, the library count from LibraryScroller.UnfilteredCount so a filter does not
	/// shrink it, and the recycle and mythics counts from their scrollers.
	/// </summary>
	protected void OnDeckUpdate(CardScrollerViewNew scroller = null) {
		int numDeckCards = Managers.Deck.CurrentDeckCards.Count;
		int numRecycleCards = RecycleScroller.Count;
		int numLibraryCards = Managers.Deck.GetCardsInInventory().Count + Managers.Deck.GetUpgradeBoostsInInventory().Count - numDeckCards - numRecycleCards;
		int numInventoryCards = numDeckCards + numRecycleCards + numLibraryCards;
		int numMythicCards = MythicsScroller.Count;
		
		DeckCardCountText.text = numDeckCards.ToString();
		LibraryCardCountText.text = LibraryScroller.UnfilteredCount.ToString();
		RecycleCardCountText.text = numRecycleCards.ToString();
		MythicCardCountText.text = numMythicCards.ToString();
	}

	/// <summary>
	/// Binned cards that are not upgrade boosts are subtracted, so a pending recycle already shows
	/// as freed space. For example, 120 cards in the inventory with 5 non-boost cards in the bin
	/// and a maximum of 150 shows "115/150".
	/// </summary>
	void UpdateStorageCount() {
		int nonBoostNewRecycleCards = _RecycleCardData.Where(x => !x.IsUpgradeBoost).Count();
		int numInventoryCards = Managers.Deck.GetCardsInInventory().Count - nonBoostNewRecycleCards;
		StorageCountText.text = numInventoryCards + "/" + Managers.Player.MaxCards;
	}
	#endregion
	
	#region On Drag events
	/// <summary>
	/// Accepts a deck card dropped on the library. The library collider's bounds grow by 2 on z, 1
	/// on each side, so depth differences in the drag do not miss the area. Returning true tells
	/// the scroller that the drop was taken.
	/// </summary>
	bool OnDeckDragEnd(CardScrollerViewNew scroller, int cardIndex, CardViewFull deckCard) {
		Bounds libraryScrollerBounds = LibraryScroller.GetComponent<BoxCollider>().bounds;
		libraryScrollerBounds.Expand(new Vector3(0, 0, 2));
		
		if (libraryScrollerBounds.Contains(deckCard.transform.position)) {
			if (Managers.Deck.CurrentDeck.AutoDeck) {
				Managers.Popup.Message(LocalizationUtil.LocalizeMessage("Turn Auto Deck off to modify your deck.", "Auto Deck Warning Message"), null, null, 4f, 0f);
				return false;
			} else if (DeckScroller.UnfilteredCount <= Managers.Deck.MinDeckCards) {
				string localizedMsg = LocalizationUtil.LocalizeMessage("Your deck must contain at least {0} cards.", "Min Deck Size Message");
				Managers.Popup.Message(string.Format(localizedMsg, Managers.Deck.MinDeckCards), null, null, 4f, 0f);

				return false;
			} else {
				if (Managers.Deck.RemoveCardFromDeck(Managers.Deck.CurrentDeckID, deckCard.CardData.UnitIndex) == null) {
					Managers.Popup.Message(LocalizationUtil.LocalizeMessage("Failed to remove card from deck.", "Failed Card Removal Message"), null, null, 4f, 0f);
					return false;
				}
				hasUnsavedDeckChanges = true;
			}
			
			DraggedCard.initialize(deckCard.CardData, CardView.CardStatus.offScreen, 0);
			DraggedCard.transform.position = deckCard.transform.position;
			// Scales the proxy card so that its world size matches the card being dragged. For
			// example, a dragged card with a world scale of 0.5 and a proxy at 1.0 halves the
			// proxy's local scale.
			DraggedCard.transform.localScale *= deckCard.transform.lossyScale.x / DraggedCard.transform.lossyScale.x;
			DraggedCard.gameObject.SetActive(true);
			
			touchEnabled = false;
			
			// The proxy flies to the library centre, 0.5 units toward the camera, over 0.125 s,
			// with touch off. On completion the card is added to the library, the library is
			// sorted with the order for the current tutorial state, the proxy is hidden and touch
			// returns.
			Go.addTween(new GoTween(DraggedCard.transform, 0.125f, new GoTweenConfig().setEaseType(GoEaseType.QuadIn).position(LibraryScroller.transform.position + new Vector3(0,0,-0.5f)), 
				x => {
					LibraryScroller.Add(DraggedCard.GetComponent<CardViewFull>().CardData);
					if (!Managers.Tutorial.IsTutorialComplete(UPGRADE_TUTORIAL_1_ID)) {
						LibraryScroller.SortBy(CardScrollerViewNew.SortOrder.UpgradeTutorial);
					} else {
						LibraryScroller.SortBy(CardScrollerViewNew.SortOrder.DustFirst, tutorialFreeUpgradeCardUnitIndices);
					}
					DraggedCard.gameObject.SetActive(false);
					touchEnabled = true;
				}
			));
			
			return true;
		}
		
		return false;
	}

	/// <summary>
	/// Takes a card out of the bin and back to the library. Only the local bin list changes and the
	/// deck is not touched, so hasUnsavedDeckChanges stays as it was.
	/// </summary>
	bool OnRecycleDragEnd(CardScrollerViewNew scroller, int cardIndex, CardViewFull recycleCard) {
		Bounds libraryScrollerBounds = LibraryScroller.GetComponent<BoxCollider>().bounds;
		libraryScrollerBounds.Expand(new Vector3(0, 0, 2));

		if (libraryScrollerBounds.Contains(recycleCard.transform.position)) {
			_RecycleCardData.Remove(_RecycleCardData.Find(x => x.UnitIndex == recycleCard.CardData.UnitIndex));
			// Called once now to update the counter and the storage count, and again after the
			// card lands, so the common-card count includes the card once it is back in the
			// library.
			RefreshRecycleBinStatus();
			
			DraggedCard.initialize(recycleCard.CardData, CardView.CardStatus.offScreen, 0);
			DraggedCard.transform.position = recycleCard.transform.position;
			DraggedCard.transform.localScale *= recycleCard.transform.lossyScale.x / DraggedCard.transform.lossyScale.x;
			DraggedCard.gameObject.SetActive(true);
			
			touchEnabled = false;
			
			Go.addTween(new GoTween(DraggedCard.transform, 0.125f, new GoTweenConfig().setEaseType(GoEaseType.QuadIn).position(LibraryScroller.transform.position + new Vector3(0,0,-0.5f)),
				x => {
					LibraryScroller.Add(DraggedCard.GetComponent<CardViewFull>().CardData);
					if (!Managers.Tutorial.IsTutorialComplete(UPGRADE_TUTORIAL_1_ID)) {
						LibraryScroller.SortBy(CardScrollerViewNew.SortOrder.UpgradeTutorial);
					} else {
						LibraryScroller.SortBy(CardScrollerViewNew.SortOrder.DustFirst, tutorialFreeUpgradeCardUnitIndices);
					}
					DraggedCard.gameObject.SetActive(false);
					touchEnabled = true;
					RefreshRecycleBinStatus();
				}
			));
			
			return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// The drop target is the deck when the upper tab index is 0, and the bin otherwise. The card
	/// data comes from Managers.Deck.GetCard, and that copy, not the scroller's, is what the proxy
	/// carries.
	/// </summary>
	bool OnLibraryDragEnd(CardScrollerViewNew scroller, int cardIndex, CardViewFull libraryCard) {
		CardScrollerViewNew destinationScroller = UpperTabs.SelectedIndex == 0 ? DeckScroller : RecycleScroller;
		
		Bounds destinationBounds = destinationScroller.GetComponent<BoxCollider>().bounds;
		destinationBounds.Expand(new Vector3(0, 0, 2));
		
		if (destinationBounds.Contains(libraryCard.transform.position)) {
			
			ServiceDeckCardData deckCardData = Managers.Deck.GetCard(libraryCard.CardData.UnitIndex);
			
			if (UpperTabs.SelectedIndex == 0) {
				// An upgrade boost dropped on the deck is sent to the bin instead: it must pass
				// the recycle checks, and the upper tab index is set to 1. The drop is still
				// tested against the deck's bounds, which were chosen before this branch.
				if (libraryCard.CardData.IsUpgradeBoost) {
					if (!checkRecycleEligibility(libraryCard)) {
						return false;
					}
					
					UpperTabs.SelectedIndex = 1;
					destinationScroller = RecycleScroller;
					_RecycleCardData.Add(deckCardData);
					RefreshRecycleBinStatus();
				} else {
					if (Managers.Deck.CurrentDeck.AutoDeck) {
						Managers.Popup.Message(LocalizationUtil.LocalizeMessage("Turn Auto Deck off to modify your deck.", "Auto Deck Warning Message"), null, null, 4f, 0f);
						return false;
					} else if (DeckScroller.UnfilteredCount >= Managers.Deck.MaxDeckCards) {
						string localizedMsg = LocalizationUtil.LocalizeMessage("Your deck can only have up to {0} cards.", "Max Deck Size Message");
						Managers.Popup.Message(string.Format(localizedMsg, Managers.Deck.MaxDeckCards), null, null, 4f, 0f);
						return false;
					} else {
						if (Managers.Deck.AddCardToDeck(Managers.Deck.CurrentDeckID, libraryCard.CardData.UnitIndex) == null) {
							Managers.Popup.Message(LocalizationUtil.LocalizeMessage("Failed to remove card from deck.", "Failed Card Removal Message"), null, null, 4f, 0f);
							return false;
						}
					}
				}
				
				// Set for both deck branches, so a boost sent to the bin from the deck tab also
				// marks the deck unsaved.
				hasUnsavedDeckChanges = true;
			} else {
				if (!checkRecycleEligibility(libraryCard)) {
					return false;
				}
				
				_RecycleCardData.Add(Managers.Deck.GetCard(libraryCard.CardData.UnitIndex));
				RefreshRecycleBinStatus();
			}
			
			DraggedCard.initialize(deckCardData, CardView.CardStatus.offScreen, 0);
			DraggedCard.transform.position = libraryCard.transform.position;
			DraggedCard.transform.localScale *= libraryCard.transform.lossyScale.x / DraggedCard.transform.lossyScale.x;
			DraggedCard.gameObject.SetActive(true);
			
			touchEnabled = false;
			
			Go.addTween(new GoTween(DraggedCard.transform, 0.125f, new GoTweenConfig().setEaseType(GoEaseType.QuadIn).position(destinationScroller.transform.position + new Vector3(0,0,-0.5f)),
				x => {
					destinationScroller.Add(DraggedCard.GetComponent<CardViewFull>().CardData);
					// Both the deck and the bin are sorted alphabetically after a card lands.
					destinationScroller.SortBy(CardScrollerViewNew.SortOrder.Alpha);
					DraggedCard.gameObject.SetActive(false);
					
					touchEnabled = true;
				}
			));
			
			return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// Mythics entries can never be dropped anywhere; the handler always returns false. If the drop
	/// lands over the deck or the bin, a message explains that the card is uncrafted.
	/// </summary>
	bool OnMythicsDragEnd(CardScrollerViewNew scroller, int cardIndex, CardViewFull mythicCard) {
		CardScrollerViewNew targetScroller = UpperTabs.SelectedIndex == 0 ? DeckScroller : RecycleScroller;
		
		Bounds destinationBounds = targetScroller.GetComponent<BoxCollider>().bounds;
		destinationBounds.Expand(new Vector3(0, 0, 2));
		
		if (destinationBounds.Contains(mythicCard.transform.position)) {
			if (UpperTabs.SelectedIndex == 0) {
				string localizedMsg = LocalizationUtil.LocalizeMessage("Can't add un-crafted card to your deck.", "Add Uncrafted Mythic to Deck Message");
				localizedMsg += " " + LocalizationUtil.LocalizeMessage("Collect more fragments to craft this Mythic card.", "Collect More Fragments Message");
				Managers.Popup.Message(localizedMsg, null, null, 4f, 0f);
			} else {
				string localizedMsg = LocalizationUtil.LocalizeMessage("Can't recycle un-crafted card.", "Recycle Uncrafted Mythic Message");
				localizedMsg += " " + LocalizationUtil.LocalizeMessage("Collect more fragments to craft this Mythic card.", "Collect More Fragments Message");
				Managers.Popup.Message(localizedMsg, null, null, 4f, 0f);
			}
		}
		
		return false;
	}
	#endregion
	
	/// <summary>
	/// The loading popup is hidden whatever the response. Only when auto deck is switched on are
	/// local changes dropped and the scrollers and leader rebuilt from the server's deck. Switching
	/// it off rebuilds nothing.
	/// </summary>
	public void OnAutoOptimizeToggle(tk2dUIToggleButton button) {
		LoadingPopup loading = Managers.Popup.Loading(LocalizationUtil.LocalizeUI("Processing...", null));
		
		Managers.Deck.SetAutoDeck(Managers.Deck.CurrentDeckID, button.IsOn, delegate(SetDeckResponse response) {
			if (button.IsOn) {
				hasUnsavedDeckChanges = false;
				InitializeScrollers(true);
				updateLeaderCard();
			}
			
			loading.Hide();
		});
	}
	
	/// <summary>
	/// Going back to the deck tab returns every binned card to the library without salvaging it,
	/// which cancels the pending recycle.
	/// </summary>
	void ShowDeckTab() {
		if (_afterRecycle) {
			_afterRecycle = false;
			InitializeScrollers(true);
		}
		
		DeckTabContents.SetActive(true);
		RecycleTabContents.SetActive(false);

		EmptyRecycleBin(false);
	}
	
	/// <summary>
	/// The library is loaded with recycle-eligible cards before the save and again in the save
	/// callback. A real save runs InitializeScrollers, which would otherwise restore the full
	/// library. If the recycle tutorial is still pending, the lower tab switches to inventory and
	/// that tutorial is triggered.
	/// </summary>
	void ShowRecycleTab() {
		_afterRecycle = true;

		UpdateLibraryScrollerForRecycle();
		RefreshRecycleBinStatus();
		
		DeckTabContents.SetActive(false);
		RecycleTabContents.SetActive(true);
		
		SaveDeck(true, false, delegate() {
			UpdateLibraryScrollerForRecycle();
			if(!Managers.Tutorial.IsTutorialComplete(RECYCLE_TUTORIAL_ID)) {
				LowerTabs.SelectedIndex = 0;  		// switch to inventory tab
				ShowInventoryTab();
				Managers.Tutorial.EventTriggered("triggerRecycleTutorial");	// transition to recycle tutorial
			}
		});
	}

	void ShowInventoryTab() {
		FragmentsNotification.RefreshEnabled = true;
		
		InventoryTabContents.SetActive(true);
		MythicsTabContents.SetActive(false);
	}
	
	void ShowMythicsTab() {
		FragmentsNotification.HideNotification();
		FragmentsNotification.RefreshEnabled = false;
		
		InventoryTabContents.SetActive(false);
		MythicsTabContents.SetActive(true);
	}
	
	bool checkRecycleEligibility(CardViewFull draggedCard) {
		return checkRecycleEligibilityForData(draggedCard.CardData);
	}
	
	/// <summary>
	/// Runs the checks in order and returns false at the first failure, showing a 4-second message
	/// when showMessage is set. The checks are: deck size after removal, membership in any deck
	/// when there are several, Mythic rarity, starter cards below the unlock level, and finally the
	/// salvage limit.
	/// </summary>
	bool checkRecycleEligibilityForData(ServiceCardData cardData, bool showMessage = true, bool maxDustCheck = true) {
		if (Managers.Deck.IsCardInDeck(cardData.UnitIndex)) {
			// Counts this card plus each binned card that is also in a deck. With 12 deck cards
			// and a minimum of 10, one such card in the bin leaves 12 - 2 = 10 and passes; two
			// leave 9 and fail.
			int numCardsInDecks = 1;
			
			foreach (ServiceDeckCardData deckData in _RecycleCardData) {
				numCardsInDecks += Managers.Deck.IsCardInDeck(deckData.UnitIndex) ? 1 : 0;
			}
			
			if (Managers.Deck.getNumDeckCards(Managers.Deck.CurrentDeckID) - numCardsInDecks < Managers.Player.ConfigData.MinimumDeckSizeRequirement) {
				string localizeMsg = LocalizationUtil.LocalizeMessage("Recycling this card will leave less than {0} cards in deck.", "Recycle Deck Limit Message");
				
				if (showMessage) {
					Managers.Popup.Message(String.Format(localizeMsg, Managers.Player.ConfigData.MinimumDeckSizeRequirement), null, null, 4f, 0f);
				}
				
				return false;
			}

		}
		
		// With more than one deck, this loop also tests the current deck, so a card in any deck is
		// refused here. The size check above therefore only decides the outcome when there is a
		// single deck.
		if (Managers.Deck.Decks.Count > 1) {
			foreach (ServiceDeckData deckData in Managers.Deck.Decks) {
				if (Managers.Deck.IsCardInDeck(cardData.UnitIndex, deckData.DeckID)) {
					string localizeMsg = LocalizationUtil.LocalizeMessage("Remove this card from {0} before recycling.", "Recycle Deck Limit Message 2");
					
					if (showMessage) {
						Managers.Popup.Message(String.Format(localizeMsg, deckData.Name), null, null, 4f, 0f);
					}
					
					return false;
				}			
			}
		}

		if (cardData.BaseCard.Rarity == 5) {
			string localizeMsg = LocalizationUtil.LocalizeMessage("You can't recycle Mythic Cards. Are you insane?", "Mythic Recycle Message");
			
			if (showMessage) {
				Managers.Popup.Message(localizeMsg, null, null, 4f, 0f);
			}
			
			return false;
		}

		if (Managers.Deck.GetCard(cardData.UnitIndex).Reserved && Managers.Player.Level < Managers.Player.ConfigData.StartingCardSalvageLevel) {
			string localizedMsg = LocalizationUtil.LocalizeMessage("Reach level {0} to recycle starter cards.", "Recycle Starter Message");
			
			if (showMessage) {
				Managers.Popup.Message(String.Format(localizedMsg, Managers.Player.ConfigData.StartingCardSalvageLevel), null, null, 4f, 0f);
			}
			
			return false;
		}

		// Adds the current salvage points, the bin's total and this card's value. For example, 900
		// + 80 + 30 = 1010 is refused when MaxSalvage is 1000. Passing maxDustCheck false skips
		// this limit.
		int totalPower = totalSalvagePoints;
		totalPower += _RecycleCardData.Aggregate(0, (int sum, ServiceDeckCardData card) => sum + card.SalvageValue);
		totalPower += Managers.Deck.GetCard(cardData.UnitIndex).SalvageValue;

		if (totalPower > Managers.Player.MaxSalvage && maxDustCheck) {
			string localizedMsg = LocalizationUtil.LocalizeMessage("Recycling this card would put you over the {0} power limit.", "Recycle Salvage Limit Message");
			
			if (showMessage) {
				Managers.Popup.Message(string.Format(localizedMsg, Managers.Player.MaxSalvage), null, null, 4f, 0f);
			}
				
			return false;
		}

		return true;
	}
	
	/// <summary>
	/// The recycle counter animates to the sum of the bin's salvage values. CommonSalvageTexts show
	/// how many rarity-1 cards are in the library now.
	/// </summary>
	void RefreshRecycleBinStatus() {
		int totalPowerPoints = _RecycleCardData.Aggregate(0, (int sum, ServiceDeckCardData card) => sum + card.SalvageValue);
		
		RecyclePointsCounter.AnimateCount(totalPowerPoints);
		EmptyRecycleBinMessage.SetActive(_RecycleCardData.Count == 0);

		int numCommon = LibraryScroller.GetAllCardsData().FindAll(x => x.Stats.Rarity == 1).Count();	
		foreach (TMPro.TextMeshPro text in CommonSalvageTexts) {
			text.text = numCommon.ToString();
		}

		UpdateStorageCount();
	}
	
	/// <summary>
	/// With consume false, each binned card goes back to the library, which is re-sorted after
	/// every addition. With consume true, the cards are only dropped from the bin view because they
	/// have been salvaged. The list is cleared only after the loop, since clearing it during the
	/// foreach would break the enumeration.
	/// </summary>
	void EmptyRecycleBin(bool consume) {
		int count = _RecycleCardData.Count;
		foreach (ServiceDeckCardData card in _RecycleCardData) {
			RecycleScroller.Remove(card);
			
			if (!consume) {
				LibraryScroller.Add(card);
				
				if (!Managers.Tutorial.IsTutorialComplete(UPGRADE_TUTORIAL_1_ID)) {
					LibraryScroller.SortBy(CardScrollerViewNew.SortOrder.UpgradeTutorial);
				} else {
					LibraryScroller.SortBy(CardScrollerViewNew.SortOrder.DustFirst, tutorialFreeUpgradeCardUnitIndices);
				}
			}
		}
		
		RecycleCardCountText.text = "0";
		_RecycleCardData.Clear();
		
		RefreshRecycleBinStatus();
		
		LibraryCardCountText.text = LibraryScroller.UnfilteredCount.ToString();

		if (consume) {
			UpdateStorageCount();
		}
	}
	
	/// <summary>
	/// Does nothing for an empty bin. On a failed result, touch returns and the bin is left as it
	/// was. On success, the animation receives the reward items from the response.
	/// </summary>
	IEnumerator ConsumeCards() {
		if (_RecycleCardData.Count == 0) {
			yield break;
		}

		touchEnabled = false;
		
		List<int> unitIDs = new List<int>();
		foreach (ServiceDeckCardData data in _RecycleCardData) {
			unitIDs.Add(data.UnitIndex);
		}
		
		LoadingPopup loading = Managers.Popup.Loading(LocalizationUtil.LocalizeUI("Processing...", null));
		Managers.Deck.SalvageCards(unitIDs.ToArray(), delegate(SalvageCardResponse response) {
			loading.Hide();
			
			if (!response.Response.Result) {
				touchEnabled = true;
			} else {
				StartCoroutine(ConsumeAnimation(response.NewItems));
			}
		});
	}
	
	IEnumerator ConsumeAnimation(List<ServiceUserItemData> recycleRewards) {
		// The bin's value is taken here, before the bin is emptied, because the reward popup at
		// the end needs it.
		int newRecyclePoints = _RecycleCardData.Aggregate(0, (int sum, ServiceDeckCardData card) => sum + card.SalvageValue);
		yield return new WaitForSeconds(RecyclePointsCounter.AnimateCount(newRecyclePoints));
		Managers.Audio.PlaySound("UpgradeRecycle/lanvimex_recycle");
		
		GoTweenFlow flashAnim = new GoTweenFlow();
		flashAnim.autoRemoveOnComplete = true;
		float flashDelay = 0;
		// Active bin cards flash one after another, 0.1 s apart: a 0.1 s fade to white and a 10%
		// grow, then a 0.2 s shrink to 25% while moving to local zero. With three cards, the last
		// one starts at 0.2 s and ends at 0.5 s.
		for (int i = 0; i < RecycleScroller.Cards.Count; i++) {
			CardViewFull card = RecycleScroller.Cards[i];
			
			if (card.gameObject.activeSelf) {
				Vector3 upScale = card.transform.localScale * 1.1f;
				Vector3 downScale = card.transform.localScale * 0.25f;
				
				GoTween flashIn = new GoTween(card, 0.1f, new GoTweenConfig().colorProp("color", Color.white));
				GoTween scaleUp = new GoTween(card.transform, 0.1f, new GoTweenConfig().setEaseType(GoEaseType.QuadOut).scale(upScale));
				GoTween scaleDown = new GoTween(card.transform, 0.2f, new GoTweenConfig().setEaseType(GoEaseType.QuadIn).scale(downScale).localPosition(Vector3.zero));
				
				flashAnim.insert(flashDelay, flashIn).insert(flashDelay, scaleUp).insert(flashDelay + 0.1f, scaleDown);
				flashDelay += 0.1f;
			}
		}
		
		// When the flow starts, the cards are made fully transparent so that the colour tween
		// fades them up to white. When it completes, they are hidden.
		flashAnim.setOnBeginHandler(a => {
			for (int i = 0; i < RecycleScroller.Cards.Count; i++) {
				CardViewFull card = RecycleScroller.Cards[i];
				
				if (card.gameObject.activeSelf) {
					card.color = Color.clear;
				}
			}
		});
		
		flashAnim.setOnCompleteHandler(a => {
			for (int i = 0; i < RecycleScroller.Cards.Count; i++) {
				CardViewFull card = RecycleScroller.Cards[i];
				
				if (card.gameObject.activeSelf) {
					card.gameObject.SetActive(false);
					card.color = Color.clear;
				}
			}
		});
		
		flashAnim.play();

		// The number of salvage-bar pulses grows with the amount: 1 up to 10 points, then 2 above
		// 10, 3 above 30 and 4 above 50. For example, 25 points give 2 pulses.
		int dustAmount = Mathf.RoundToInt(RecyclePointsCounter.count);
		int numPulses = 1;
		if(dustAmount > 10) {
			numPulses = 2;
		}
		if(dustAmount > 30) {
			numPulses = 3;
		}
		if(dustAmount > 50) {
			numPulses = 4;
		}

		GoTweenChain pulseAnim = new GoTweenChain();
		pulseAnim.autoRemoveOnComplete = true;
		for (int i = 0; i < numPulses; i++) {
			pulseAnim.append(SalvagePointsCounter.PulseTween());
		}
		pulseAnim.play();
		
		// Points are added locally and broadcast to the rest of the game, while the recycle
		// counter counts down to zero. The wait covers the longest of the flash, the pulses and
		// the countdown, plus a 0.25 s pause.
		totalSalvagePoints += Mathf.RoundToInt(RecyclePointsCounter.count);
		Messenger<int>.Broadcast("ADD_SALVAGE_POINTS_FOR_RECYCLE", Mathf.RoundToInt(RecyclePointsCounter.count));
		SalvagePointsCounter.AnimateCount(totalSalvagePoints);
		float countdownDuration = RecyclePointsCounter.AnimateCount(0);

		float waitDuration = Mathf.Max(flashAnim.duration, Mathf.Max(pulseAnim.duration, countdownDuration)) + 0.25f; // 0.25 is for a pause
		
		yield return new WaitForSeconds(waitDuration);
		
		EmptyRecycleBin(true);
		
		// A reward popup is shown only when the server returned items. It reports the bin's value
		// as the salvage points together with those items.
		if (recycleRewards.Count > 0) { 
			ServiceRewardData rewards = new ServiceRewardData();
			rewards.SalvagePoints = newRecyclePoints;
			rewards.Items = recycleRewards;
			
			RewardPopup popup = Managers.Popup.Load<RewardPopup>().Init(rewards, null, false, null, LocalizationUtil.LocalizeMessage("Recycle Result", "Recycle Rewards Popup Title"));
			popup.Show();
		}
		
		touchEnabled = true;
	}
	
	/// <summary>
	/// The card is removed from the deck or the library depending on whether the deck manager still
	/// lists it in the deck when the message arrives.
	/// </summary>
	void removeCardFromInventory(ServiceDeckCardData cardData) {
		if (Managers.Deck.IsCardInDeck(cardData)) {
			DeckScroller.Remove(cardData);
		} else {
			LibraryScroller.Remove(cardData);
		}
		
		UpdateStorageCount();
	}
	
	void addCardToInventory(ServiceDeckCardData cardData) {
		if (Managers.Deck.IsCardInDeck(cardData)) {
			// With auto deck on, the scrollers are rebuilt without a reset instead of inserting
			// the card, so the deck matches what auto deck applied.
			if (AutoDeckButton.IsOn) {
				// Wait until auto deck is applied to the deck
				InitializeScrollers(false);
			} else {
				DeckScroller.Add(cardData);
				DeckScroller.SortBy(CardScrollerViewNew.SortOrder.Alpha);
			}
		} else {
			LibraryScroller.Add(cardData);
			if (!Managers.Tutorial.IsTutorialComplete(UPGRADE_TUTORIAL_1_ID)) {
				LibraryScroller.SortBy(CardScrollerViewNew.SortOrder.UpgradeTutorial);
			} else {
				LibraryScroller.SortBy(CardScrollerViewNew.SortOrder.DustFirst, tutorialFreeUpgradeCardUnitIndices);
			}
		}
		
		UpdateStorageCount();
	}

	void removeCardFromMythicsInventory(ServiceCardData cardData) {
		MythicsScroller.Remove(cardData);
	}
	
	void addCardToMythicsInventory(ServiceCardData cardData) {
		MythicsScroller.Add(cardData);
		MythicsScroller.SortBy(CardScrollerViewNew.SortOrder.FragmentCount);
	}
	
	void updateCardInInventory(ServiceDeckCardData cardData) {
		if (Managers.Deck.IsCardInDeck(cardData)) {
			DeckScroller.UpdateCardData(cardData);
		} else {
			LibraryScroller.UpdateCardData(cardData);
		}
	}
	
	void updateCardInMythicsInventory(ServiceCardData cardData) {
		MythicsScroller.UpdateCardData(cardData);
	}
	
	/// <summary>
	/// Marks the deck unsaved so that SaveDeck always calls the server. The scrollers are then
	/// rebuilt without a reset.
	/// </summary>
	void refreshCardInventory() {
		hasUnsavedDeckChanges = true;
		SaveDeck(true, false);
	}

	/// <summary>
	/// Skipped while any popup is open. The mythics list then stays as it was until the next
	/// ITEM_INVENTORY_UPDATED arrives or the scrollers are fully rebuilt.
	/// </summary>
	void refreshFragmentsInventory() {
		if (Managers.Popup.popupIsOpen) {
			return;
		}
		
		initializeMythicsScroller(false);
	}
	
	/// <summary>
	/// Builds one entry for every attainable rarity-5 card. A card that is not owned gets a level-1
	/// placeholder whose CardUID is set to its CardID. Fragment counts are read from items whose ID
	/// equals the card ID.
	/// </summary>
	void initializeMythicsScroller(bool reset) {
		List<ServiceCardData> mythicCards = new List<ServiceCardData>();
		List<LanviMex.Data.Card> cards = Managers.Card.GetAttainableCards().Where(card => card.Rarity == 5).ToList();
		
		foreach (LanviMex.Data.Card card in cards) {
			bool isUncrafted = !Managers.Deck.IsCardInInventory(card.ID);
			ServiceCardData cardData = !isUncrafted ? Managers.Deck.GetCardInInventory(card.ID) : new ServiceCardData(card, 1);
			
			if (isUncrafted) {
				cardData.CardUID = cardData.CardID;
			}

			cardData.IsUncrafted = isUncrafted;
			cardData.Fragments = Managers.Items.GetNumItem(cardData.CardID);
			
			// If at max level, check for the ready to upgrade using the max level,
			// If not at max level, we need to check if we're ready to upgrade to the next level
			int numToNextLevel = isUncrafted ? 1 : Mathf.Min(cardData.Level + 1, cardData.MaxLevel);
			// An uncrafted card is priced from level 0 to 1. An owned card at level 3 with a
			// maximum of 5 is priced from 3 to 4. At level 5 with a maximum of 5, it is priced
			// from 5 to 5.
			int fragmentsToMaxLevel = Managers.Card.GetCardUpgradeCost(5, isUncrafted ? 0 : cardData.Level, numToNextLevel);
			cardData.IsReadyToUpgrade = cardData.Fragments >= fragmentsToMaxLevel;

			cardData.WhereToFind = Managers.Items.GetItem(cardData.CardID).WhereToFind;
			
			mythicCards.Add(cardData);
		}
		
		MythicsScroller.Init(mythicCards, reset);
		MythicsScroller.SortBy(CardScrollerViewNew.SortOrder.FragmentCount);
	}
	
	/// <summary>
	/// Rebuilds the mythics, deck and library lists from the deck manager. The library holds cards
	/// not in the deck plus upgrade boosts. Binned cards are stripped afterwards so that a pending
	/// recycle never shows up in the library again.
	/// </summary>
	void InitializeScrollers(bool reset) {
		initializeMythicsScroller(reset);

		DeckScroller.Init(Managers.Deck.CurrentDeckCards.Cast<ServiceCardData>().ToList(), reset);
		DeckScroller.SortBy(CardScrollerViewNew.SortOrder.Alpha);
		
		List<ServiceCardData> cardsInLibrary = Managers.Deck.GetCardsNotInDeck().Cast<ServiceCardData>().ToList();
		
		cardsInLibrary.AddRange(Managers.Deck.GetUpgradeBoostsInInventory().Cast<ServiceCardData>().ToList());
		LibraryScroller.Init(cardsInLibrary, reset);
		
		if (!Managers.Tutorial.IsTutorialComplete(UPGRADE_TUTORIAL_1_ID)) {
			LibraryScroller.SortBy(CardScrollerViewNew.SortOrder.UpgradeTutorial);
		} else {
			LibraryScroller.SortBy(CardScrollerViewNew.SortOrder.DustFirst, tutorialFreeUpgradeCardUnitIndices);
		}
		
		foreach (ServiceDeckCardData recycleCardData in _RecycleCardData) {
			LibraryScroller.Remove(recycleCardData);
		}

		UpdateStorageCount();
	}
	
	void deductSalvagePoints(int salvagePoints) {
		totalSalvagePoints -= salvagePoints;
		// Sets the salvage bar directly, without animating it.
		SalvagePointsCounter.count = totalSalvagePoints;
	}

	/// <summary>
	/// A new deck outside its size bounds is not saved unless auto deck is on. When the save call
	/// is made, scrollers are rebuilt and the callback runs inside the server response, before the
	/// unsaved flag is cleared. When no save is made, the scrollers are only reset if asked, and
	/// the callback runs at once.
	/// </summary>
	void SaveDeck(bool initializeScrollers, bool resetScrollers, Action callback = null) {
		touchEnabled = false;
		
		bool isUnderMin = DeckScroller.UnfilteredCount < Managers.Deck.MinDeckCards;
		bool isOverMax = DeckScroller.UnfilteredCount > Managers.Deck.MaxDeckCards;
		bool isInvalidNewDeck = isNewDeck && (isUnderMin || isOverMax) && !Managers.Deck.CurrentDeck.AutoDeck;
		
		if (hasUnsavedDeckChanges && !isInvalidNewDeck) {
			LoadingPopup loading = Managers.Popup.Loading(LocalizationUtil.LocalizeUI("Saving...", null));
			Managers.Deck.SaveDeck(Managers.Deck.CurrentDeckID, delegate(SetDeckResponse a) {
				loading.Hide();
				
				if (initializeScrollers) {
					InitializeScrollers(resetScrollers);
				}
				
				if (callback != null) {
					callback.Invoke();
				}

				hasUnsavedDeckChanges = false;
			});
		} else {
			if (resetScrollers) {
				DeckScroller.Reset();
				LibraryScroller.Reset();
			}

			if (callback != null) {
				callback.Invoke();
			}
		}
		
		touchEnabled = true;
	}
	
	/// <summary>
	/// With more than one deck, pending changes are saved and the scrollers reset before the deck
	/// picker opens.
	/// </summary>
	public void SwapDeck() {
		if (Managers.Deck.Decks.Count == 1) {
			return;
		}
		
		SaveDeck(true, true, delegate {
			_deckSelectPopup.Show();
		});
	}

	/// <summary>
	/// Lists inventory cards that pass the recycle checks, with messages and the salvage limit
	/// turned off, and then adds every upgrade boost unchecked. The library label shows this list's
	/// size, not the scroller's unfiltered count.
	/// </summary>
	void UpdateLibraryScrollerForRecycle() {
		List<ServiceDeckCardData> inventory = Managers.Deck.GetCardsInInventory().FindAll(x => checkRecycleEligibilityForData(x, false, false));
		inventory.AddRange(Managers.Deck.GetUpgradeBoostsInInventory());
		LibraryScroller.Init(inventory.Cast<ServiceCardData>().ToList(), true);
		LibraryScroller.SortBy(CardScrollerViewNew.SortOrder.DustFirst);
		LibraryCardCountText.text = inventory.Count.ToString();
	}

	/// <summary>
	/// Moves rarity-1 library cards into the bin in list order. It stops at the first card that
	/// fails the checks, even if later ones would pass. The bin scroller is then reset and sorted
	/// alphabetically.
	/// </summary>
	void RecycleAllCommonCards() {
		List<ServiceCardData> list = LibraryScroller.GetAllCardsData().FindAll(x => x.Stats.Rarity == 1);
		
		foreach (ServiceCardData card in list) {
			if (!checkRecycleEligibilityForData(card, _RecycleCardData.Count == 0)) {
				// If we're empty, show message.
				break;
			}
			
			LibraryScroller.Remove(card);
			_RecycleCardData.Add(Managers.Deck.GetCard(card.UnitIndex));
			RecycleScroller.Add(card);
		}
		
		RecycleScroller.Reset();
		RecycleScroller.SortBy(CardScrollerViewNew.SortOrder.Alpha);

		RefreshRecycleBinStatus();
	}
}
