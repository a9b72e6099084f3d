/*
 * Shows an archive with two tabs, one for collected cards and one for discovered combos. Init
 * writes the count labels and remembers the starting tab, and OnAfterShow caches the visible
 * scroll area, clears both loaded flags and selects that tab. OnTabChange shows the matching panel
 * and fills it once per show: cards come from an asynchronous request to the deck manager, while
 * combos are read at once from the combo manager. Both lists are sorted and laid out as columns of
 * two cards. Every frame, Update shows only the columns inside the visible area, and the card
 * views come from a shared pool whose objects report clicks to OnCardClick.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using LanviMex.Data;
using LanviMex.Utils;

public class CardArchivePopup : Popup {
    public tk2dUIToggleButtonGroup Tabs;
    public GameObject CardsPanel; public GameObject CombosPanel;
	public GameObject Loading;
    public TMPro.TextMeshPro CardsCountText;
    public tk2dUIScrollableArea CardsScroller; public tk2dUILayoutContainerSizer CardsContainer;
    public TMPro.TextMeshPro CombosCountText;
    public tk2dUIScrollableArea CombosScroller; public tk2dUILayoutContainerSizer CombosContainer;
    public BoxCollider ScrollerVisibleArea;
    public GameObject CardPrefab;
    public GameObject CardsColumnPrefab;
    public GameObject CardInfoPopupPrefab;
    public GameObjectPool Pool { get; private set; }

    private Bounds scrollerVisibleBounds;
    private CardInfoPopup _InfoPopup;
    /// <summary>
    /// Created on first use and kept across hides through DontDestroyOnHide, so every card click
    /// reuses one info popup; OnHide destroys it.
    /// </summary>
    public CardInfoPopup InfoPopup {
        get {
            if (_InfoPopup == null) {
                _InfoPopup = Managers.Popup.Load<CardInfoPopup>(CardInfoPopupPrefab);
                _InfoPopup.ShowUpgrade = false;
                _InfoPopup.DontDestroyOnHide = true;
            }
            return _InfoPopup;
        }
        private set { _InfoPopup = value; }
    }

    private bool cardsLoaded; private bool combosLoaded;
    private int initialTab;

    public void Awake() {
        // The pool's factory subscribes each new card to OnCardClick once, when it is created, so
        // a reused card keeps routing its clicks here without being bound again.
        Pool = ScriptableObject.CreateInstance<GameObjectPool>();
        Pool.Initialize(0, delegate {
            GameObject cardObject = (GameObject) Instantiate(CardPrefab);
            cardObject.GetComponent<tk2dUIItem>().OnClickUIItem += OnCardClick;
            return cardObject;
        });
    }

    void Update() {
        // Picks the container of the selected tab, with index 0 meaning cards and any other index
        // meaning combos.
        UpdateScrollerDisplay(Tabs.SelectedIndex == 0 ? CardsContainer : CombosContainer);
    }

    public override void OnAfterShow() {
        base.OnAfterShow();
        this.scrollerVisibleBounds = ScrollerVisibleArea.bounds;
        // Bounds.Expand adds to the full size, so this widens the z range by 1 on each side and
        // lets column colliders lying at a slightly different depth still count as visible.
        this.scrollerVisibleBounds.Expand(new Vector3(0, 0, 2));
        // Clearing both flags lets the next OnTabChange in this show load its tab again.
        this.cardsLoaded = false; combosLoaded = false;
        Tabs.SelectedIndex = initialTab;
    }

    public override void OnHide() {
        // Clears the pooled card objects and destroys the info popup, which was kept alive across
        // hides.
        Pool.Clear();
        if(_InfoPopup != null) {
            Destroy(_InfoPopup.gameObject);
        }
        base.OnHide();
    }

    /// <summary>
    /// The labels read "&lt;label&gt; :found/total" from the player's discovered counts and the
    /// card manager's totals.
    /// </summary>
    public CardArchivePopup Init(int tab = 0) {
        base.Init();
        this.initialTab = tab;
        this.CardsCountText.text = LocalizationUtil.LocalizeUI("Cards Collected") + " :" + Managers.Player.UserData.DiscoveredCards + "/" + Managers.Card.RegularCardCount;
        this.CombosCountText.text = LocalizationUtil.LocalizeUI("Combos Discovered") + " :" + Managers.Player.UserData.DiscoveredCombos + "/" + Managers.Card.ComboCardCount;
        return this;
    }

    public void OnTabChange() {
        switch(Tabs.SelectedIndex) {
            // cards tab
            case 0:
                CardsPanel.SetActive(true); CombosPanel.SetActive(false);
                LoadCards();
                break;
            //combos tab
            case 1:
                CombosPanel.SetActive(true); CardsPanel.SetActive(false);
                LoadCombos();
                break;
        }
    }

    private void LoadCards() {
        if(cardsLoaded) {
            return;
        }
        cardsLoaded = true;
        Loading.SetActive(true);
        Managers.Deck.GetDiscoveredCards(delegate (DiscoveredCardsResponse response) {
            // Unity's overloaded == makes a destroyed component compare equal to null, which is
            // how this check sees a popup that is gone.
            if(this == null) { //this popup got destroyed while we were waiting for our response
                return;
            }
            Loading.SetActive(false);
            // When the request fails, the list is empty, so every card is shown as undiscovered
            // rather than the load being stopped.
            List<int> DiscoveredCards = response.Response.Result ? response.DiscoveredCards : new List<int>();
            List<Card> AttainableCards = Managers.Card.GetAttainableCards();
            // The second ordering becomes the main key and LINQ's OrderBy is stable, so cards come
            // out by rarity from highest to lowest, with names in order inside each rarity.
            AttainableCards = AttainableCards.OrderBy(x => x.Name).OrderByDescending(x => x.Rarity).ToList();
            int cardIndex = 0;
            // Takes two cards per column; with 5 cards the columns are [0,1], [2,3] and [4,null],
            // and the null slot is marked undiscovered.
            while(cardIndex < AttainableCards.Count) {
                List<Card> pairOfCards = new List<Card>();
                List<bool> areDiscovered = new List<bool>();
                pairOfCards.Add(AttainableCards[cardIndex]);
                areDiscovered.Add(DiscoveredCards.FindIndex(x => x == AttainableCards[cardIndex].ID) > -1);
                cardIndex++;
                pairOfCards.Add(cardIndex < AttainableCards.Count ? AttainableCards[cardIndex] : null);
                areDiscovered.Add(cardIndex < AttainableCards.Count ? DiscoveredCards.FindIndex(x => x == AttainableCards[cardIndex].ID) > -1 : false);
                cardIndex++;

                CardsColumn column = ((GameObject)Instantiate(CardsColumnPrefab)).GetComponent<CardsColumn>();
                column.Init(pairOfCards, areDiscovered, Pool);
                column.transform.SetParent(CardsContainer.transform, false);
                CardsContainer.AddLayout(column.GetComponent<tk2dUILayout>(), tk2dUILayoutItem.FixedSizeLayoutItem());
            }
            // Sets the scroll length to the container's full width and moves the content back to x
            // = 0, so the list starts at its beginning.
            CardsScroller.ContentLength = CardsContainer.GetInnerSize().x;
            CardsScroller.contentContainer.transform.localPosition = new Vector3(0, CardsScroller.contentContainer.transform.localPosition.y, CardsScroller.contentContainer.transform.localPosition.z);
        });
    }
    private void LoadCombos() {
        if(combosLoaded) {
            return;
        }
        combosLoaded = true;

        // Unlike the cards tab, this tab is built at once, with discovery taken from the combo
        // inventory instead of a server reply.
        List<Card> ComboCards = Managers.Card.GetComboCards();
        ComboCards = ComboCards.OrderBy(x => x.Name).OrderByDescending(x => x.Rarity).ToList();
        int cardIndex = 0;
        while(cardIndex < ComboCards.Count) {
            List<Card> pairOfCards = new List<Card>();
            List<bool> areDiscovered = new List<bool>();
            pairOfCards.Add(ComboCards[cardIndex]);
            areDiscovered.Add(Managers.Combo.IsComboInInventory(ComboCards[cardIndex].ID));
            cardIndex++;
            pairOfCards.Add(cardIndex < ComboCards.Count ? ComboCards[cardIndex] : null);
            areDiscovered.Add(cardIndex < ComboCards.Count ? Managers.Combo.IsComboInInventory(ComboCards[cardIndex].ID) : false);
            cardIndex++;

            CardsColumn column = ((GameObject)Instantiate(CardsColumnPrefab)).GetComponent<CardsColumn>();
            column.Init(pairOfCards, areDiscovered, Pool);
            column.transform.SetParent(CombosContainer.transform, false);
            CombosContainer.AddLayout(column.GetComponent<tk2dUILayout>(), tk2dUILayoutItem.FixedSizeLayoutItem());
        }
        CombosScroller.ContentLength = CombosContainer.GetInnerSize().x;
        CombosScroller.contentContainer.transform.localPosition = new Vector3(0, CombosScroller.contentContainer.transform.localPosition.y, CombosScroller.contentContainer.transform.localPosition.z);
    }

    /// <summary>
    /// A column is shown when the bounds of the first BoxCollider found under it intersect the
    /// cached visible bounds, and hidden otherwise, which keeps off-screen columns inactive.
    /// </summary>
    private void UpdateScrollerDisplay(tk2dUILayoutContainerSizer container) {
        for(int columnIndex = 0; columnIndex < container.transform.childCount; columnIndex++) {
            CardsColumn column = container.transform.GetChild(columnIndex).GetComponent<CardsColumn>();
            if(column.GetComponentInChildren<BoxCollider>().bounds.Intersects(this.scrollerVisibleBounds)) {
                column.Show();
            } else {
                column.Hide();
            }
        }
    }

    private void OnCardClick(tk2dUIItem item) {
        if(item.transform.localEulerAngles == Vector3.zero) { //Only show the tooltip if this object is really being displayed
            CardViewFull fullView = item.GetComponent<CardViewFull>();
            // Builds the preview from the card ID held by the clicked view and opens the shared
            // info popup.
            ServiceCardData previewData = new ServiceCardData(fullView.cardID, 1);
            InfoPopup.Init(previewData, fullView).Show();
        }
    }
}
