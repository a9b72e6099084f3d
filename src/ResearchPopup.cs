/*
 * Lets the player drag two cards from a scrolling card library into two research slots and, once
 * both slots are filled, shows the research time and the gem cost of finishing instantly. A slot
 * counts as filled only while its card view is active, and UpdateDisplay reads that state to
 * re-sort the library, tint the slot tubes and switch the buttons. Starting or instantly finishing
 * research hides the popup and passes both slot card IDs plus Index to a callback set by the
 * caller. Awake must run before Init, since Init and every slot check use the card views loaded
 * there. Tutorial messages can pin chosen cards to the top of the library and move them into the
 * slots.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using LanviMex.Data;

public class ResearchPopup : Popup {
    public tk2dCameraAnchor CloseButtonAnchor;
    public Transform TopPanel, BottomPanel;
    
    public tk2dUIToggleButtonGroup Tabs;
    public GameObject ResearchButton;
    public GameObject DisabledResearchButton;
    public CardScrollerViewNew LibraryNew;
    
	public GameObject CardSlot1;
	public Animator CardSlotAnimator1;
	/// <summary>
	/// Slot 1's card view, loaded once in Awake; its active flag is the only record that slot 1
	/// holds a card.
	/// </summary>
	public CardViewFull Card1 { get; private set; }
	public PrefabProxy Card1Proxy;
	
	/// <summary>
	/// Used only while a card is being replaced: it copies slot 1's old card and flies it back to
	/// the library, so Card1 can show the new card at once.
	/// </summary>
	public PrefabProxy ReplacedCard1Proxy;
	public CardViewFull ReplacedCard1 { get; private set; }
	
	/// <summary>
	/// Tinted with a lightened rarity color of slot 1's card whenever UpdateDisplay finds the slot
	/// filled.
	/// </summary>
	public tk2dSprite[] TubeLiquid1;

	public GameObject CardSlot2;
	public Animator CardSlotAnimator2;
	public CardViewFull Card2 { get; private set; }
	public PrefabProxy Card2Proxy;
	
	public PrefabProxy ReplacedCard2Proxy;
	public CardViewFull ReplacedCard2 { get; private set; }
	
	public tk2dSprite[] TubeLiquid2;

	/// <summary>
	/// Null when slot 1 is empty, so checks against null here mean "slot empty"; Card1 must already
	/// be set by Awake.
	/// </summary>
	private CardView cardInSlot1 { get { return Card1.gameObject.activeSelf ? Card1 : null; } }
	private CardView cardInSlot2 { get { return Card2.gameObject.activeSelf ? Card2 : null; } }

    /// <summary>
    /// Passed unchanged as the third argument to both research callbacks.
    /// </summary>
    public int Index { get; set; }

    public TextMeshPro ResearchTimeText;
    
    public GameObject TextGlow;

    public GameObject InstantResearchButton;
    public TextMeshPro[] InstantResearchCostTexts;
    public Transform[] InstantResearchCostIcons;
        
    public GameObject CardFilterPopupPrefab;
    private CardFilterPopup _filterPopup;
    
    /// <summary>
    /// Null outside the tutorial; otherwise holds UnitIndex values, of which UpdateDisplay reads
    /// entries 0 and 1, so the list needs at least two.
    /// </summary>
    private List<int> tutorialResearchCardUnitIndices = null;

    /// <summary>
    /// Recomputed by UpdateDisplay each time both slots are filled and reset to 0 by Init;
    /// InstantResearch compares the player's hard currency against it.
    /// </summary>
    private int instantResearchCost = 0;
    
    public System.Action<int, int, int> _OnStartResearch;
    public System.Action<int, int, int> _OnInstantResearch;

    /// <summary>
    /// Once the player confirms gem spending, later InstantResearch calls skip the confirmation
    /// popup; nothing in this class sets it back to false.
    /// </summary>
    private bool _gemsConfirmed;

	// Use this for initialization
	void Awake () {
		// Each view is instantiated from its proxy and hidden straight away, which leaves both
		// slots empty.
		Card1 = Card1Proxy.LoadPrefab().GetComponent<CardViewFull>();
		Card1.gameObject.SetActive(false);
        ReplacedCard1 = ReplacedCard1Proxy.LoadPrefab().GetComponent<CardViewFull>();
        ReplacedCard1.gameObject.SetActive(false);
		Card2 = Card2Proxy.LoadPrefab().GetComponent<CardViewFull>();
		Card2.gameObject.SetActive(false);
		ReplacedCard2 = ReplacedCard2Proxy.LoadPrefab().GetComponent<CardViewFull>();
        ReplacedCard2.gameObject.SetActive(false);
		
		// Only the slot cards get press and release handlers, so a card in a slot can be picked up
		// and sent back to the library.
		Card1.GetComponent<tk2dUIItem>().OnDownUIItem += OnSlotCardDown;
		Card2.GetComponent<tk2dUIItem>().OnDownUIItem += OnSlotCardDown;
		Card1.GetComponent<tk2dUIItem>().OnReleaseUIItem += OnSlotCardRelease;
		Card2.GetComponent<tk2dUIItem>().OnReleaseUIItem += OnSlotCardRelease;

        // The filter popup is loaded once and kept alive across hides so ShowFilterPopup can reuse
        // it; its action applies the chosen filter to the library.
        _filterPopup = Managers.Popup.Load<CardFilterPopup>(CardFilterPopupPrefab);
        _filterPopup.DontDestroyOnHide = true;
        _filterPopup.SetOnAction((filter) => {
            LibraryNew.CardFilter = filter;
        });

        LibraryNew.OnCardDragEnd = OnDeckDragEnd;

        // Both subscriptions are removed in OnDestroy, so the messenger does not call into a
        // destroyed popup.
        Messenger<LanviMex.Data.TutorialAction>.AddListener("TUTORIAL_ACTION", OnTutorialAction);
        Messenger.AddListener("TUTORIAL_DEACTIVATED", EndTutorial);
    }

    void OnDestroy() {
        Messenger<LanviMex.Data.TutorialAction>.RemoveListener("TUTORIAL_ACTION", OnTutorialAction);
        Messenger.RemoveListener("TUTORIAL_DEACTIVATED", EndTutorial);
    }
    
    /// <summary>
    /// Hides the base Init and returns this for chaining. It empties both slots, clears the cost
    /// and rebuilds the library for the selected tab; OnTabChange already calls UpdateDisplay, so
    /// the second call repeats the same refresh.
    /// </summary>
    public new ResearchPopup Init() {
        base.Init();

        PopAnimation = TPopAnimation.Custom;
        ShowSound = "UI/lanvimex_swipe";
        HideSound = "UI/lanvimex_swipe";
        
        Card1.gameObject.SetActive(false);
        ReplacedCard1.gameObject.SetActive(false);
        Card2.gameObject.SetActive(false);
        ReplacedCard2.gameObject.SetActive(false);
        
        LibraryNew.InfoPopup.ShowLevel = false;
        LibraryNew.OnCardDragEnd = OnDeckDragEnd;

        instantResearchCost = 0;
        
        OnTabChange();
        UpdateDisplay();

        return this;
    }

    /// <summary>
    /// Clearing the list makes UpdateDisplay go back to plain combo-availability sorting.
    /// </summary>
    private void EndTutorial() {
        tutorialResearchCardUnitIndices = null;
        UpdateDisplay();
    }
    
    /// <summary>
    /// Handles four tutorial action names; any other name is ignored.
    /// </summary>
    private void OnTutorialAction(LanviMex.Data.TutorialAction action) {
        switch(action.Name) {
        case "tagResearchCards":
            tutorialResearchCardUnitIndices = new List<int>();
            // The argument under "Commander" plus the starting commander ID is a comma-separated
            // list of card IDs; each must parse as an int and must be found in the inventory,
            // because the Find result is used directly.
            string[] cards = action.Args["Commander" + Managers.Deck.GetStartingCommanderID()].Split(new char[]{','});
            foreach (var card in cards) {
                int cardID = int.Parse(card);
                tutorialResearchCardUnitIndices.Add(Managers.Deck.GetCardsInInventory().Find(x => x.CardID == cardID).UnitIndex);
            }
            UpdateDisplay();
            
            // Highlights the library card object named "LibraryScroller Card 0", after
            // UpdateDisplay has sorted the library with the tutorial card as priority.
            Managers.Tutorial.SetHighlightable(LibraryNew.transform.FindChild("LibraryScroller Card 0").gameObject);

            Managers.Tutorial.EventTriggered("researchCardsTagged");
            break;
        case "selectResearchCard1":
            StartCoroutine(OnTutorialResearchSelectCard1());
            break;
        case "setResearchCard2Highlightable":
            Managers.Tutorial.SetHighlightable(LibraryNew.transform.FindChild("LibraryScroller Card 0").gameObject);
            Managers.Tutorial.EventTriggered("researchCard2Highlightable");
            break;
        case "selectResearchCard2":
            StartCoroutine(OnTutorialResearchSelectCard2());
            break;
        }
    }

    /// <summary>
    /// StartCoroutine runs MoveCardToSlot up to its first yield at once, so the first library
    /// card's data and position are copied into slot 1 before Remove(0) takes it out of the
    /// library. The 0.125 s wait matches the slide time for a move without replacement.
    /// </summary>
    private IEnumerator OnTutorialResearchSelectCard1() {
        Card1.gameObject.SetActive(true);
        CardViewFull selectedCard = LibraryNew.transform.FindChild("LibraryScroller Card 0").GetComponent<CardViewFull>();
        StartCoroutine(MoveCardToSlot(selectedCard, 1, false));
        LibraryNew.Remove(0);
        
        yield return new WaitForSeconds(0.125f);

        Managers.Tutorial.EventTriggered("researchCard1Selected");
    }
    
    /// <summary>
    /// Same steps as the first tutorial selection, but fills slot 2.
    /// </summary>
    private IEnumerator OnTutorialResearchSelectCard2() {
        Card2.gameObject.SetActive(true);
        CardViewFull selectedCard = LibraryNew.transform.FindChild("LibraryScroller Card 0").GetComponent<CardViewFull>();
        StartCoroutine(MoveCardToSlot(selectedCard, 2, false));
        LibraryNew.Remove(0);

        yield return new WaitForSeconds(0.125f);

        Managers.Tutorial.EventTriggered("researchCard2Selected");
    }
	
	/// <summary>
	/// Places the top panel at y 4.5 and the bottom panel at y -3.5, then moves each past its
	/// resting point by 0.25 in 0.2 s and settles it at zero in 0.1 s, for 0.3 s in total.
	/// </summary>
	public override AbstractGoTween PopInAnimation() {
        TopPanel.localPosition = new Vector3(0, 4.5f, 0);
        BottomPanel.localPosition = new Vector3(0, -3.5f, 0);

        var flow = new GoTweenFlow();
        flow.autoRemoveOnComplete = true;

        // move top in
        var topMove1 = new GoTween(TopPanel, 0.2f, new GoTweenConfig().localPosition(new Vector3(0, -0.25f, 0), false).setEaseType(GoEaseType.QuintOut));
        var topMove2 = new GoTween(TopPanel, 0.1f, new GoTweenConfig().localPosition(Vector3.zero, false).setEaseType(GoEaseType.QuintIn));
        flow.insert(0, topMove1).insert(0.2f, topMove2);

        // move bottom in
        var botMove1 = new GoTween(BottomPanel, 0.2f, new GoTweenConfig().localPosition(new Vector3(0, 0.25f, 0), false).setEaseType(GoEaseType.QuintOut));
        var botMove2 = new GoTween(BottomPanel, 0.1f, new GoTweenConfig().localPosition(Vector3.zero, false).setEaseType(GoEaseType.QuintIn));
        flow.insert(0, botMove1).insert(0.2f, botMove2);

        return flow;
	}
	
	/// <summary>
	/// Plays the pop-in in reverse: a 0.1 s pull of 0.25 toward the centre, then a 0.2 s move out
	/// to the same off-screen positions PopInAnimation starts from.
	/// </summary>
	public override AbstractGoTween PopOutAnimation() {
        var flow = new GoTweenFlow();
        flow.autoRemoveOnComplete = true;

        // move top away
        var topMove1 = new GoTween(TopPanel, 0.1f, new GoTweenConfig().localPosition(new Vector3(0, -0.25f, 0), false).setEaseType(GoEaseType.QuintIn));
        var topMove2 = new GoTween(TopPanel, 0.2f, new GoTweenConfig().localPosition(new Vector3(0, 4.5f, 0), false).setEaseType(GoEaseType.QuintOut));
        flow.insert(0, topMove1).insert(0.1f, topMove2);

        // move bottom away
        var botMove1 = new GoTween(BottomPanel, 0.1f, new GoTweenConfig().localPosition(new Vector3(0, 0.25f, 0), false).setEaseType(GoEaseType.QuintIn));
        var botMove2 = new GoTween(BottomPanel, 0.2f, new GoTweenConfig().localPosition(new Vector3(0, -3.5f, 0), false).setEaseType(GoEaseType.QuintOut));
        flow.insert(0, botMove1).insert(0.1f, botMove2);

        return flow;
	}
    
    public override void OnShow() {
        base.OnShow();
        // The close button anchors to whichever camera the popup manager is using now, so the
        // anchor is set again on every show.
        CloseButtonAnchor.AnchorCamera = Managers.Popup.CurrentCamera;
    }

    public override void OnHide() {
        base.OnHide();
        // An "exit" analytics event is sent only when both slots hold cards.
        if (cardInSlot1 != null && cardInSlot2 != null) {
            trackNavAction(cardInSlot1.cardID, cardInSlot2.cardID, "exit");
        }
    }
    
    public void SetOnStartResearch(System.Action<int, int, int> callback) {
        _OnStartResearch = callback;
    }

	/// <summary>
	/// Needs both slots filled and shows a message otherwise. The popup hides before the callback
	/// runs, and the start sound plays only when a callback is set.
	/// </summary>
	public void StartResearch() {
		if (cardInSlot1 == null || cardInSlot2 == null) {
            Managers.Popup.Message(LanviMex.Utils.LocalizationUtil.getLocalizedString("Messages/Select Cards to Combo Message", string.Empty));
            return;
        }
        
        Hide();
        if (_OnStartResearch != null) {
            _OnStartResearch(cardInSlot1.cardID, cardInSlot2.cardID, Index);
            Managers.Audio.PlaySound("Research/lanvimex_start_research");
        }			
	}
    
    public void SetOnInstantResearch(System.Action<int, int, int> callback) {
        _OnInstantResearch = callback;
    }

	/// <summary>
	/// Goes through three checks in order: both slots filled, enough hard currency for
	/// instantResearchCost, then a one-time gem confirmation.
	/// </summary>
	public void InstantResearch() {
		if (cardInSlot1 == null || cardInSlot2 == null) {
            Managers.Popup.Message(LanviMex.Utils.LocalizationUtil.getLocalizedString("Messages/Select Cards to Combo Message", string.Empty));
            return;
        }

        if (Managers.Player.HardCurrency < instantResearchCost) {
            string title = LanviMex.Utils.LocalizationUtil.getLocalizedString("Messages/Not Enough Gems", "Not Enough Gems");
            string msg = LanviMex.Utils.LocalizationUtil.getLocalizedString("Messages/Not Enough Gems Research Message", "Get more gems to finish this research.");
            string okStr = LanviMex.Utils.LocalizationUtil.getLocalizedString("UI Text/Get Gems", string.Empty);
            CallToActionPopup popup = Managers.Popup.Load<CallToActionPopup>();
            popup.Init(title, msg, okStr, null, "HardCurrencyIconLarge", false, true);
            // The shop opens only after the call-to-action popup hides, because its action just
            // registers the hide handler.
            popup.setOnAction(delegate(CallToActionPopup x) {
                popup.setOnHide(delegate(Popup a) {
                    Managers.Popup.Shop(2, "shop", "home_screen").Show();
                });
            });
            popup.Show();
            Hide();
            ShowOrQueue();
            return;
        }
        
        if (!_gemsConfirmed) {
            // The confirm callback sets _gemsConfirmed before running the research, so later
            // instant researches skip this popup.
            RechargePopup rp = Managers.Popup.Load<RechargePopup>().Init(
                LanviMex.Utils.LocalizationUtil.LocalizeMessage("Are you sure you want to use gems?", "Instant Research Confirm Title"),
                LanviMex.Utils.LocalizationUtil.LocalizeUI("Research"),
                instantResearchCost,
                () => { 
                    _gemsConfirmed = true;
                    DoInstantResearch(); 
                }
            );
            
            rp.Show();
            return;
        }

        DoInstantResearch();
    }

    /// <summary>
    /// Follows the same order as StartResearch: hide, pass both slot IDs and Index to the callback,
    /// and play the sound only when a callback exists.
    /// </summary>
    private void DoInstantResearch() {
        Hide();
        if (_OnInstantResearch != null) {
            _OnInstantResearch(cardInSlot1.cardID, cardInSlot2.cardID, Index);
            Managers.Audio.PlaySound("Research/lanvimex_start_research");
        }
    }
    
    private void ShowFilterPopup() {
        // The popup is reinitialised with the library's current filter so it opens showing what is
        // already applied.
        _filterPopup.Init(LibraryNew.CardFilter).Show();
    }

	/// <summary>
	/// Pressing a slot card sets that slot's animator to "Empty" and enables dragging. The card
	/// then moves 0.5 toward the camera relative to where it is and grows to 1.1 scale over 0.05 s.
	/// </summary>
	private void OnSlotCardDown(tk2dUIItem item) {
		if (item.GetComponent<CardViewFull>() == Card1) {
			CardSlotAnimator1.Play("Empty");
		}
		
		if (item.GetComponent<CardViewFull>() == Card2) {
			CardSlotAnimator2.Play("Empty");
		}
		
		item.GetComponent<tk2dUIDragItem>().enabled = true;
		Go.addTween(new GoTween(item.transform, 0.05f, new GoTweenConfig().position(new Vector3(0, 0, -0.5f), true).scale(1.1f, false)));
	}
	
	/// <summary>
	/// Wherever the card is let go, dragging is switched off and the card goes back to the library.
	/// </summary>
	private void OnSlotCardRelease(tk2dUIItem item) {
		item.GetComponent<tk2dUIDragItem>().enabled = false;
		StartCoroutine(MoveCardToLibrary(item.GetComponent<CardViewFull>()));
	}
	
	/// <summary>
	/// Clears the research time and buttons at once, because the slot is about to empty. Touch
	/// stays off for the 0.25 s flight to the library; then the card's data returns to the library
	/// and hiding the view empties the slot.
	/// </summary>
	private IEnumerator MoveCardToLibrary(CardViewFull card) {
		if (card == Card1) {
			CardSlotAnimator1.Play("Empty");
		}

		if (card == Card2) {
			CardSlotAnimator2.Play("Empty");
		}

        ResearchTimeText.text = string.Empty;
        TextGlow.SetActive(false);
        InstantResearchButton.SetActive(false);
		ResearchButton.SetActive(false);
		DisabledResearchButton.SetActive(true);

		IsTouchEnabled = false;
		
		card.transform.localScale = 1.2f * Vector3.one;
		card.transform.localPosition += new Vector3(0, 0, -0.5f);
		Go.addTween(new GoTween(card.transform, 0.25f, new GoTweenConfig().scale(1f, false).position(LibraryNew.transform.position + new Vector3(0, 0, -0.5f), false).setEaseType(GoEaseType.QuintOut)));
		
		yield return new WaitForSeconds(0.25f);
		
		LibraryNew.Add(card.CardData);
		card.gameObject.SetActive(false);
		
		UpdateDisplay();

		IsTouchEnabled = true;
	}
	
	/// <summary>
	/// Returns true when the dragged library card will move into a slot. It returns false when the
	/// drop misses both slots, when the pair has no combo, or when that combo is already known.
	/// </summary>
	private bool OnDeckDragEnd(CardScrollerViewNew scroller, int cardIndex, CardViewFull draggedCard) {
		bool bothSlotsFilled = Card1.gameObject.activeSelf && Card2.gameObject.activeSelf;
		
		CardViewFull destCard = null;
        CardViewFull otherCard = null;
		// When both slots are full, the slot dropped on gets replaced; otherwise the card goes to
		// an empty slot. For example, with only slot 1 filled, a drop on slot 1 sends the card to
		// slot 2, and with both empty a drop on slot 2 fills slot 2.
		if (ObjectIsOver(draggedCard.gameObject, CardSlot1)) {
			destCard = bothSlotsFilled ? Card1 : (Card1.gameObject.activeSelf ? Card2 : Card1);
		}
		else if (ObjectIsOver(draggedCard.gameObject, CardSlot2)) {
			destCard = bothSlotsFilled ? Card2 : (Card2.gameObject.activeSelf ? Card1 : Card2);			
		}
		else {
			return false;
		}
        
        otherCard = (destCard == Card1) ? Card2 : Card1;
        int slotNum = (destCard == Card1) ? 1 : 2;
        
        // The combo check runs only when the new card would pair with a card already in a slot; a
        // replacement sends both old cards back, so no pair is left to check.
        if (!bothSlotsFilled && otherCard.gameObject.activeSelf) {
            Combo combo = Managers.Combo.GetComboResult(draggedCard.CardData.CardID, otherCard.CardData.CardID);
            if (combo == null) {
                Managers.Popup.Message(LanviMex.Utils.LocalizationUtil.getLocalizedString("Messages/No Combo Message", string.Empty));
                return false;
            }
            else if (Managers.Combo.IsComboInInventory(combo)) {
                Managers.Popup.Message(LanviMex.Utils.LocalizationUtil.getLocalizedString("Messages/Combo Learned Message", string.Empty));
                return false;
            }
        }
        
		StartCoroutine(MoveCardToSlot(draggedCard, slotNum, bothSlotsFilled));
		
		return true;
	}
	
	/// <summary>
	/// When replace is set, both cards already in the slots fly back to the library and the new
	/// card becomes the only one in a slot. The wait is 0.25 s to match those return tweens, or
	/// 0.125 s to match the incoming slide alone.
	/// </summary>
	private IEnumerator MoveCardToSlot(CardViewFull source, int slotNum, bool replace) {
        IsTouchEnabled = false;
        float animDuration = replace ? 0.25f : 0.125f;
        CardViewFull card = slotNum == 1 ? Card1 : Card2;
        CardViewFull otherCard = slotNum == 1 ? Card2 : Card1;
        CardViewFull replacedCard = slotNum == 1 ? ReplacedCard1 : ReplacedCard2;
        
        if (replace) {
            if (otherCard == Card1) {
                CardSlotAnimator1.Play("Empty");
            }
            if (otherCard == Card2) {
                CardSlotAnimator2.Play("Empty");
            }

            ResearchTimeText.text = string.Empty;
            TextGlow.SetActive(false);
            InstantResearchButton.SetActive(false);
            ResearchButton.SetActive(false);
            DisabledResearchButton.SetActive(true);
            
            // The replaced-card view takes over the target slot's old data, because Card1 or Card2
            // is reused for the incoming card just below.
            replacedCard.initialize(card.CardData, CardView.CardStatus.offScreen);
            replacedCard.gameObject.SetActive(true);
            replacedCard.transform.localScale = Vector3.one * 1.1f;
            replacedCard.transform.localPosition = new Vector3(0, 0, -0.5f);
            Go.addTween(new GoTween(replacedCard.transform, 0.25f, 
                new GoTweenConfig()
                  .position(LibraryNew.transform.position + new Vector3(0, 0, -0.6f), false)
                  .setEaseType(GoEaseType.QuintOut)
                  .onComplete(a => replacedCard.transform.localScale = Vector3.one)
            ));
            
            otherCard.transform.localScale = Vector3.one * 1.1f;
            otherCard.transform.localPosition = new Vector3(0, 0, -0.6f);
            Go.addTween(new GoTween(otherCard.transform, 0.25f, 
                new GoTweenConfig()
                  .position(LibraryNew.transform.position + new Vector3(0, 0, -0.7f), false)
                  .setEaseType(GoEaseType.QuintOut)
                  .onComplete(a => otherCard.transform.localScale = Vector3.one)
            ));
        }
		
		card.initialize(source.CardData, CardView.CardStatus.offScreen);
		card.gameObject.SetActive(true);
        // The slot card starts at the library card's world position, scaled by the ratio of world
        // scales so it looks the same size. For example, a source with lossy scale 0.5 and a slot
        // card at 1 halves the local scale, which the tween then brings back to 1.
        card.transform.position = source.transform.position;
        card.transform.localPosition = new Vector3(card.transform.localPosition.x, card.transform.localPosition.y, -0.5f);
        card.transform.localScale *= source.transform.lossyScale.x/card.transform.lossyScale.x;
		Go.addTween(new GoTween(card.transform, 0.125f, new GoTweenConfig().localPosition(new Vector3(0, 0, -0.5f), false).scale(1f, false).setEaseType(GoEaseType.QuintIn)));
        
        yield return new WaitForSeconds(animDuration);
        
        // After the wait, all views are snapped to rest; with replace, both old cards' data is
        // added back to the library and their views are hidden.
        card.transform.localPosition = Vector3.zero;
        if (replace) {
            replacedCard.transform.localScale = Vector3.one;
            replacedCard.transform.localPosition = Vector3.zero;
            LibraryNew.Add(replacedCard.CardData);
            replacedCard.gameObject.SetActive(false);
            
            otherCard.transform.localScale = Vector3.one;
            otherCard.transform.localPosition = Vector3.zero;
            LibraryNew.Add(otherCard.CardData);
            otherCard.gameObject.SetActive(false);
        }

        UpdateDisplay();

		IsTouchEnabled = true;
	}

	/// <summary>
	/// Tests only the object's pivot against the slot collider's bounds, which are grown by 2 in z
	/// (1 each way), so depth offsets of a lifted card still count. It returns false if the slot
	/// has no BoxCollider.
	/// </summary>
	private bool ObjectIsOver(GameObject obj, GameObject container) {
		BoxCollider boxCollider = container.GetComponent<BoxCollider>();
		if (boxCollider == null) {
			return false;
		}
		
		Bounds bounds = boxCollider.bounds;
		bounds.Expand(new Vector3(0, 0, 2)); // Allow objects to overlap boundaries
		return bounds.Contains(obj.transform.position);
	}
	
	private void UpdateDisplay() {
        // During the tutorial, the first tutorial card gets priority while both slots are empty,
        // and the second once either slot holds a card.
        if (tutorialResearchCardUnitIndices != null) {
            List<int> priority = new List<int>();
            if (cardInSlot1 == null && cardInSlot2 == null) {
                priority.Add(tutorialResearchCardUnitIndices[0]);
            }
            else {
                priority.Add(tutorialResearchCardUnitIndices[1]);
            }
            LibraryNew.SortCardsByComboAvailability(cardInSlot1, cardInSlot2, priority);
        }
        else {
            LibraryNew.SortCardsByComboAvailability(cardInSlot1, cardInSlot2);
        }

		if (cardInSlot1 != null) {
			// Adds 0.2 to each RGB channel of the rarity color and leaves alpha unchanged.
			Color tubeColor = Managers.Card.getRarityColor(Card1.cardRarity) + new Color(0.2f, 0.2f, 0.2f, 0f);
			foreach (var tube in TubeLiquid1) {
				tube.color = tubeColor;
			}
			CardSlotAnimator1.Play("Filled");
		}
		else {
			CardSlotAnimator1.Play("Empty");
		}
		
		if (cardInSlot2 != null) {
			Color tubeColor = Managers.Card.getRarityColor(Card2.cardRarity) + new Color(0.2f, 0.2f, 0.2f, 0f);
			foreach (var tube in TubeLiquid2) {
				tube.color = tubeColor;
			}
			CardSlotAnimator2.Play("Filled");
		}
		else {
			CardSlotAnimator2.Play("Empty");
		}

		// If either slot is empty, the time, glow and both live buttons are hidden and the
		// disabled button is shown.
		if (cardInSlot1 == null || cardInSlot2 == null) {
			ResearchTimeText.text = string.Empty;
			TextGlow.SetActive(false);
            InstantResearchButton.SetActive(false);
			ResearchButton.SetActive(false);
			DisabledResearchButton.SetActive(true);
		}
		else {
            Combo combo = Managers.Combo.GetComboResult(cardInSlot1.cardID, cardInSlot2.cardID);
            var cp = Managers.Combo.GetResearchTime(combo);
            System.TimeSpan ts = System.TimeSpan.FromSeconds(cp);
            // Hours come from TotalHours, so times over a day keep counting; for example, 93784
            // seconds displays as "26:03:04".
            this.ResearchTimeText.text = string.Format("{0:D2}:{1:D2}:{2:D2}", (int)ts.TotalHours, ts.Minutes, ts.Seconds);
			TextGlow.SetActive(true);
            
            // The instant cost is derived from the same research time. It is written to every cost
            // label, and the icons shift left for costs of 10 or more.
            this.instantResearchCost = Managers.Store.GetFinishNowCost(Managers.Combo.GetResearchTime(combo));
            foreach (var costText in this.InstantResearchCostTexts) {
                costText.text = this.instantResearchCost.ToString();
            }
            
            foreach (var costIcon in InstantResearchCostIcons) {
                costIcon.localPosition = new Vector3(this.instantResearchCost < 10 ? 1.31f : 1.15f, costIcon.localPosition.y, costIcon.localPosition.z);
            }
            
			InstantResearchButton.SetActive(true);
			ResearchButton.SetActive(true);
			DisabledResearchButton.SetActive(false);
            
            // A "research" analytics event is sent on every refresh that finds both slots filled,
            // not only when a slot changes.
            trackNavAction(cardInSlot1.cardID, cardInSlot2.cardID, "research");
		}
	}
    
    /// <summary>
    /// Sends one "nav_actions" event that lists both card IDs as strings, with actionStr as the
    /// result.
    /// </summary>
    private void trackNavAction(int card1ID, int card2ID, string actionStr) {
        Managers.Analytics.SendBasicEvent(
            "nav_actions",
            new Dictionary<string, object>() {
                { "nav_element_name", "research" },
                { "sub_nav_element_name", new List<string>() { card1ID.ToString() , card2ID.ToString() } },
                { "origin", "home_screen" },
                { "result", actionStr }
            }
        );
    }
    
    /// <summary>
    /// Tab 0 lists cards in the current deck; any other tab lists cards outside it. Both lists keep
    /// one card per CardID, the highest-level copy: sorting by level descending and taking the
    /// first of each group keeps level 5 over level 3 for the same card.
    /// </summary>
    private void OnTabChange() {
        if (Tabs.SelectedIndex == 0) {
            LibraryNew.Init(Managers.Deck.GetCardsInDeck(Managers.Deck.CurrentDeckID).OrderByDescending(x => x.Level).GroupBy(x => x.CardID).Select(x => x.First()).ToList(), true);
            UpdateDisplay();
        }
        else {
            LibraryNew.Init(Managers.Deck.GetCardsNotInDeck(Managers.Deck.CurrentDeckID).Where(x => x.DeckID != Managers.Deck.CurrentDeckID).OrderByDescending(x => x.Level).GroupBy(x => x.CardID).Select(x => x.First()).ToList(), true);
            UpdateDisplay();
        }
    }
}
