/*
 * Shows a horizontal strip of cards that scrolls with inertia, recycling a small pool of
 * CardViewFull views over a filtered list of card data. Every data change (Init, Add, Remove,
 * UpdateCardData, SortBy) ends in ApplyFilter, which rebuilds the filtered list, flags a reload
 * and calls Refresh. Input comes either from tk2dUIItem click/press/release events or from
 * FingerGestures tap/drag/swipe, and both paths drive OnDragBegin, OnDragMove and OnDragEnd, which
 * move _scrollX. Update lets the scroll coast and calls Refresh when the position changes; Refresh
 * places the visible cards and squeezes those that cross an edge. Awake must run before data
 * arrives, since it sets the card width and builds the pool.
 */
using LanviMex.Data;
using LanviMex.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[RequireComponent(typeof(RectTransform))]
public class CardScrollerViewNew : MonoBehaviour
{
	public enum SortOrder
	{
		Alpha,
		Attack,
		Defense,
		InDeck,
		NoDeck,
		DustFirst,
		DustInDeckRarity,
		UpgradeTutorial,
		FragmentCount
	}

	public delegate void CardDragOutHandler(CardScrollerViewNew scroller, int cardIndex, Vector2 screenPos);

	public delegate bool CardDragEndHandler(CardScrollerViewNew scroller, int cardIndex, CardViewFull draggedCard);

	public delegate void CardSwipeOutHandler(CardScrollerViewNew scroller, int cardIndex, FingerGestures.SwipeDirection direction);

	public delegate void CardTapHandler(CardScrollerViewNew scroller, int cardIndex);

	public delegate void DataUpdateHandler(CardScrollerViewNew scroller);

	private const float DISABLE_DRAG_OUT_HORIZONTAL_DISTANCE_THRESHOLD = 0.2f;

	private const float DRAGGED_OUT_VERTICAL_DISTANCE_THRESHOLD = 0.02f;

	public bool ShowComboBanner;

	public bool ScaleCardsToFit;

	public bool ShowUpgrade;

	public bool ShowFragments;

	public GameObject CardPrefab;

	public GameObject CardInfoPopupPrefab;

	private CardInfoPopup _InfoPopup;

	[Range(0f, 1f)]
	public float Deceleration = 0.9f;

	public int Rows = 1;

	public bool EnableDragging = true;

	private CardFilter _cardFilter;

	private float _containerWidth;

	private float _containerHeight;

	private float _cardScale;

	private float _cardWidth;

	private float _lastScrollX;

	private float _scrollX;

	private float _maxScrollX;

	private float _scrollSpeed;

	private float _maxSpeed;

	private Vector2 _dragStartScreenPos;

	private Vector2 _dragStartPos;

	private int _dragStartIndex;

	private float _dragStartTime;

	private float _dragStartScrollX;

	private bool _draggedOut;

	private bool _isDragging;

	private float _lastDragTime;

	private float _totalHorizontalDragDistance;

	private bool _hasTouched;

	private bool _needsReload;

	private int _defaultCardID = 10001;

	private List<CardViewFull> _cards = new List<CardViewFull>();

	private List<ServiceCardData> _cardData = new List<ServiceCardData>();

	private List<ServiceCardData> _filteredCardData = new List<ServiceCardData>();

	public CardScrollerViewNew.CardDragEndHandler OnCardDragEnd;

	/// <summary>
	/// Created lazily on first use and kept after hiding, so one popup serves every tap; OnDestroy
	/// destroys it if it was ever created.
	/// </summary>
	public CardInfoPopup InfoPopup
	{
		get
		{
			if (this._InfoPopup == null)
			{
				this._InfoPopup = Managers.Popup.Load<CardInfoPopup>(this.CardInfoPopupPrefab);
				this._InfoPopup.ShowUpgrade = this.ShowUpgrade;
				this._InfoPopup.DontDestroyOnHide = true;
			}
			return this._InfoPopup;
		}
		private set
		{
			this._InfoPopup = value;
		}
	}

	public int ComboableCardID
	{
		get;
		set;
	}

	/// <summary>
	/// Setting a filter re-filters at once and scrolls back to the start.
	/// </summary>
	public CardFilter CardFilter
	{
		get
		{
			return this._cardFilter;
		}
		set
		{
			this._cardFilter = value;
			this.ApplyFilter();
			this.Reset();
		}
	}

	/// <summary>
	/// Needs a Collider on this object; Awake adds a BoxCollider when none exists.
	/// </summary>
	public bool touchEnabled
	{
		get
		{
			return base.GetComponent<Collider>().enabled;
		}
		set
		{
			base.GetComponent<Collider>().enabled = value;
		}
	}

	public int Count
	{
		get
		{
			return this._filteredCardData.Count;
		}
	}

	public int UnfilteredCount
	{
		get
		{
			return this._cardData.Count;
		}
	}

	/// <summary>
	/// Uses the card under the container's center. When that point is past the last card, it falls
	/// back to the last index, which is -1 for an empty list.
	/// </summary>
	public int CurrentIndex
	{
		get
		{
			int centerIndex = this.CardIndexAt(0f);
			return (centerIndex < 0) ? (this._filteredCardData.Count - 1) : centerIndex;
		}
	}

	public List<CardViewFull> Cards
	{
		get
		{
			return this._cards;
		}
	}

	public event CardScrollerViewNew.DataUpdateHandler OnDataUpdate;

	public event CardScrollerViewNew.CardTapHandler OnCardTap;

	public event CardScrollerViewNew.CardDragOutHandler OnCardDragOut;

	public event CardScrollerViewNew.CardSwipeOutHandler OnCardSwipeOut;

	private void Awake()
	{
		Messenger.AddListener("TUTORIAL_ACTIVATED", new Callback(this.StartTutorial));
		this.ComboableCardID = 0;
		// Size is read once here, so later changes to the RectTransform are not picked up.
		this._containerWidth = base.GetComponent<RectTransform>().rect.width;
		this._containerHeight = base.GetComponent<RectTransform>().rect.height;
		BoxCollider boxCollider = base.GetComponent<BoxCollider>();
		if (boxCollider == null)
		{
			boxCollider = base.gameObject.AddComponent<BoxCollider>();
			boxCollider.size = new Vector3(this._containerWidth, this._containerHeight, 0f);
		}
		CardViewFull[] componentsInChildren = base.transform.GetComponentsInChildren<CardViewFull>(true);
		// At least 10 views, then recomputed from the first card's width. The loop bound is
		// re-read on every pass, so this can shrink or grow the pool.
		int viewCount = Mathf.Max(10, componentsInChildren.Length);
		for (int i = 0; i < viewCount; i++)
		{
			GameObject cardObject;
			if (i < componentsInChildren.Length)
			{
				cardObject = componentsInChildren[i].gameObject;
			}
			else if (this.CardPrefab == null)
			{
				cardObject = CardViewFull.instantiateCard();
			}
			else
			{
				cardObject = UnityEngine.Object.Instantiate<GameObject>(this.CardPrefab);
			}
			cardObject.GetComponent<CardViewFull>().V2 = true;
			cardObject.GetComponent<CardViewFull>().fragmentsVisible = this.ShowFragments;
			ScreenUtil.SetLayer(cardObject, base.gameObject.layer, true);
			cardObject.transform.SetParent(base.transform, false);
			cardObject.SetActive(false);
			cardObject.transform.localScale = Vector3.one;
			this._cards.Add(cardObject.GetComponent<CardViewFull>());
			if (i == 0)
			{
				// With ScaleCardsToFit, a card is scaled so its collider height matches the
				// container height; otherwise it uses half size. The 1.03 factor leaves a 3% gap
				// between cards.
				this._cardScale = ((!this.ScaleCardsToFit) ? 0.5f : (this._containerHeight / cardObject.GetComponent<BoxCollider>().size.y));
				this._cardWidth = cardObject.GetComponent<BoxCollider>().size.x * this._cardScale * 1.03f;
				// Refresh draws one card beyond each visible end, and CardAtIndex wraps by pool
				// size, so the pool must cover the visible span plus two. Example: container 1000,
				// collider width 200, scale 0.5 gives cardWidth 103 and ceil(1000/103)+2 = 12
				// views.
				viewCount = Mathf.Max(Mathf.CeilToInt(this._containerWidth / this._cardWidth) + 2, componentsInChildren.Length);
			}
		}
		// A tk2dUIItem selects the tk2d input path; without one, FingerGestures handlers are
		// attached instead.
		if (base.GetComponent<tk2dUIItem>() != null)
		{
			base.GetComponent<tk2dUIItem>().OnClick += new System.Action(this.OnClick);
			base.GetComponent<tk2dUIItem>().OnDown += new System.Action(this.OnPress);
			base.GetComponent<tk2dUIItem>().OnRelease += new System.Action(this.OnRelease);
		}
		else
		{
			FingerGesturesHelper.OnObjectTap(base.gameObject, new FingerGestures.TapEventHandler(this.OnTap));
			FingerGesturesHelper.OnObjectDrag(base.gameObject, new FingerGestures.DragBeginEventHandler(this.OnDragBegin), new FingerGestures.DragMoveEventHandler(this.OnDragMove), new FingerGestures.DragEndEventHandler(this.OnDragEnd));
			FingerGesturesHelper.OnObjectSwipe(base.gameObject, new FingerGestures.SwipeEventHandler(this.OnSwipe));
		}
		Messenger.AddListener("REFRESH_CARD_SCROLLER_DISPLAY", new Callback(this.ForceRefresh));
	}

	private void OnDestroy()
	{
		// A new Callback over the same method and target compares equal to the one added in Awake,
		// so this removes that listener.
		Messenger.RemoveListener("TUTORIAL_ACTIVATED", new Callback(this.StartTutorial));
		FingerGesturesHelper.OnObjectTap(base.gameObject, null);
		FingerGesturesHelper.OnObjectDrag(base.gameObject, null, null, null);
		FingerGesturesHelper.OnObjectSwipe(base.gameObject, null);
		if (this._InfoPopup != null)
		{
			UnityEngine.Object.Destroy(this._InfoPopup.gameObject);
		}
		Messenger.RemoveListener("REFRESH_CARD_SCROLLER_DISPLAY", new Callback(this.ForceRefresh));
	}

	private void StartTutorial()
	{
		using (List<CardViewFull>.Enumerator enumerator = this._cards.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				CardViewFull current = enumerator.Current;
				Managers.Tutorial.SetHighlightable(current.gameObject);
			}
		}
	}

	public void Init(List<ServiceDeckCardData> cards, bool reset = true)
	{
		// Cast and ToList build a new list, so later Add or Remove calls do not touch the caller's
		// list.
		this.Init(cards.Cast<ServiceCardData>().ToList<ServiceCardData>(), reset);
	}

	public void Init(List<ServiceCardData> cards, bool reset = true)
	{
		// The list is kept by reference, so Add and Remove calls change the caller's list too.
		this._cardData = cards;
		this.ApplyFilter();
		// With reset false the scroll position stays, and ApplyFilter's Refresh clamps it to the
		// new length.
		if (reset)
		{
			this.Reset();
		}
	}

	public void Reset()
	{
		// Coasting speed is capped at 20 card widths per second.
		this._maxSpeed = this._cardWidth * 20f;
		this._scrollX = 0f;
		this._needsReload = true;
		this._lastScrollX = 0f;
		this._scrollSpeed = 0f;
		this._isDragging = false;
	}

	public void SortBy(Func<ServiceCardData, int> func)
	{
		this._cardData = this._cardData.OrderBy(func).ToList<ServiceCardData>();
		this.ApplyFilter();
	}

	public void SortBy(CardScrollerViewNew.SortOrder order, List<int> cardsInFront = null)
	{
		// Each orderby clause starts a new stable sort, so the last one is the main key and
		// earlier ones break ties: the result is Name, then Level, then Rarity descending. Every
		// case below sorts stably again, so this order stays as the tie-break.
		this._cardData = (from x in this._cardData
		orderby x.BaseCard.Rarity descending
		orderby x.Level
		orderby x.BaseCard.Name
		select x).ToList<ServiceCardData>();
		switch (order)
		{
		case CardScrollerViewNew.SortOrder.Alpha:
			break;
		case CardScrollerViewNew.SortOrder.Attack:
			this._cardData = this._cardData.OrderByDescending((ServiceCardData x) => x.Stats.Attack).ToList<ServiceCardData>();
			break;
		case CardScrollerViewNew.SortOrder.Defense:
			this._cardData = this._cardData.OrderByDescending((ServiceCardData x) => x.Stats.Health).ToList<ServiceCardData>();
			break;
		case CardScrollerViewNew.SortOrder.InDeck:
			// This order and the other DeckID orders cast every item to ServiceDeckCardData, so
			// they need a list made only of that type; any other item makes the cast throw.
			this._cardData = (from x in this._cardData
			orderby ((ServiceDeckCardData)x).DeckID descending
			select x).ToList<ServiceCardData>();
			break;
		case CardScrollerViewNew.SortOrder.NoDeck:
			this._cardData = (from x in this._cardData
			orderby ((ServiceDeckCardData)x).DeckID
			select x).ToList<ServiceCardData>();
			break;
		case CardScrollerViewNew.SortOrder.DustFirst:
			this._cardData = (from x in this._cardData
			orderby x.IsUpgradeBoost descending
			select x).ToList<ServiceCardData>();
			break;
		case CardScrollerViewNew.SortOrder.DustInDeckRarity:
			// Main key is IsUpgradeBoost (true first), then DeckID descending, then Rarity
			// descending.
			this._cardData = (from x in this._cardData
			orderby x.Stats.Rarity descending
			orderby ((ServiceDeckCardData)x).DeckID descending
			orderby x.IsUpgradeBoost descending
			select x).ToList<ServiceCardData>();
			break;
		case CardScrollerViewNew.SortOrder.UpgradeTutorial:
			// Same keys as DustInDeckRarity, except boost cards go last and rarity rises.
			this._cardData = (from x in this._cardData
			orderby x.Stats.Rarity
			orderby ((ServiceDeckCardData)x).DeckID descending
			orderby x.IsUpgradeBoost
			select x).ToList<ServiceCardData>();
			break;
		case CardScrollerViewNew.SortOrder.FragmentCount:
			// Cards ready to upgrade come first, each group ordered by fragment count, highest
			// first.
			this._cardData = (from x in this._cardData
			orderby x.Fragments descending
			orderby x.IsReadyToUpgrade descending
			select x).ToList<ServiceCardData>();
			break;
		}
		if (cardsInFront != null)
		{
			// A final stable pass moves cards whose UnitIndex is listed to the front and keeps the
			// order inside both groups.
			this._cardData = (from x in this._cardData
			orderby cardsInFront.Contains(x.UnitIndex) descending
			select x).ToList<ServiceCardData>();
		}
		this.ApplyFilter();
	}

	public void SortCardsByComboAvailability(CardView card1, CardView card2, List<int> cardsInFront = null)
	{
		// Base order: Rarity descending, then Name, then Level.
		this._cardData = (from x in this._cardData
		orderby x.Level
		orderby x.BaseCard.Name
		orderby x.Stats.Rarity descending
		select x).ToList<ServiceCardData>();
		// Combo mode starts only when exactly one of the two cards is given; its ID becomes
		// ComboableCardID, which also switches ApplyFilter to combo filtering.
		if ((card1 != null && card2 == null) || (card1 == null && card2 != null))
		{
			this.ComboableCardID = ((!(card1 == null)) ? card1.cardID : card2.cardID);
			// Unlearned combos first, then a stable pass puts available combos in front of them.
			this._cardData = (from x in this._cardData
			orderby Managers.Combo.IsComboLearned(this.ComboableCardID, x.CardID)
			select x).ToList<ServiceCardData>();
			this._cardData = (from x in this._cardData
			orderby Managers.Combo.IsComboAvailable(this.ComboableCardID, x.CardID) descending
			select x).ToList<ServiceCardData>();
		}
		else
		{
			// Clearing the ID brings back the normal filter and puts cards with research available
			// first.
			this.ComboableCardID = 0;
			this._cardData = (from x in this._cardData
			orderby Managers.Combo.IsResearchAvailable(x.CardID) descending
			select x).ToList<ServiceCardData>();
		}
		if (cardsInFront != null)
		{
			this._cardData = (from x in this._cardData
			orderby cardsInFront.Contains(x.UnitIndex) descending
			select x).ToList<ServiceCardData>();
		}
		this.ApplyFilter();
		// Unlike SortBy, this also scrolls back to the start.
		this.Reset();
	}

	private void ApplyFilter()
	{
		// While a combo card is set, _cardFilter is ignored and only cards that have a combo
		// result with that card are kept.
		if (this.ComboableCardID == 0)
		{
			if (this._cardFilter == null)
			{
				// With no filter, the filtered list is the same object as _cardData.
				this._filteredCardData = this._cardData;
			}
			else
			{
				this._filteredCardData = this._cardData.Where(new Func<ServiceCardData, bool>(this._cardFilter.IsMatch)).ToList<ServiceCardData>();
			}
		}
		else
		{
			this._filteredCardData = (from x in this._cardData
			where Managers.Combo.GetComboResult(x.CardID, this.ComboableCardID) != null
			select x).ToList<ServiceCardData>();
		}
		this._needsReload = true;
		this.Refresh();
		if (this.OnDataUpdate != null)
		{
			this.OnDataUpdate(this);
		}
	}

	private void OnSearchChange(CardScrollerSearchBarView searchBar, CardScrollerSearchBarView.TSortOrder sortOrder, string searchText)
	{
		// searchText is not used; sort values other than these three cause no change.
		switch (sortOrder)
		{
		case CardScrollerSearchBarView.TSortOrder.Alpha:
			this.SortBy(CardScrollerViewNew.SortOrder.Alpha, null);
			break;
		case CardScrollerSearchBarView.TSortOrder.Attack:
			this.SortBy(CardScrollerViewNew.SortOrder.Attack, null);
			break;
		case CardScrollerSearchBarView.TSortOrder.Defense:
			this.SortBy(CardScrollerViewNew.SortOrder.Defense, null);
			break;
		}
	}

	private void ForceRefresh()
	{
		this._needsReload = true;
		this.Refresh();
	}

	private void Refresh()
	{
		if (this._needsReload)
		{
			// Remembers whether the strip was at its end, so a strip pinned to the end stays there
			// when the list grows.
			bool wasAtEnd = this._scrollX >= this._maxScrollX;
			// Example: 20 cards at width 103 in a 1000-wide container give 2060 - 1000 = 1060; 5
			// cards give a negative number, so 0 and no scrolling.
			this._maxScrollX = Mathf.Max(0f, this._cardWidth * this._filteredCardData.Count - this._containerWidth);
			if (this._scrollX > this._maxScrollX || wasAtEnd)
			{
				this._scrollX = this._maxScrollX;
			}
			// Hiding every view forces the loop below to call initialize again, because only
			// inactive views get new data.
			this._cards.ForEach(delegate(CardViewFull c)
			{
				c.gameObject.SetActive(false);
				c.status = CardView.CardStatus.inHand;
			});
			this._needsReload = false;
		}
		float leftEdge = -this._containerWidth / 2f;
		// Example: scrollX 250, cardWidth 103, container 1000 gives first 2 and last min(Count,
		// 13) - 1 = 12, so indices 1 to 13 are drawn, capped at Count - 1.
		int firstVisibleIndex = Mathf.FloorToInt(this._scrollX / this._cardWidth);
		int lastVisibleIndex = Mathf.Min(this._filteredCardData.Count, Mathf.CeilToInt((this._scrollX + this._containerWidth) / this._cardWidth)) - 1;
		for (int i = Mathf.Max(0, firstVisibleIndex - 1); i <= Mathf.Min(this._filteredCardData.Count - 1, lastVisibleIndex + 1); i++)
		{
			CardViewFull cardViewFull = this.CardAtIndex(i);
			// center is the card center measured from the container's left edge, and edgeDistance is
			// its distance to the nearer edge. At -cardWidth/2 or below, the card lies wholly outside.
			float center = this._cardWidth / 2f + i * this._cardWidth - this._scrollX;
			float edgeDistance = Mathf.Min(center, this._containerWidth - center);
			if (edgeDistance <= -this._cardWidth / 2f)
			{
				cardViewFull.gameObject.SetActive(false);
			}
			else
			{
				if (!cardViewFull.gameObject.activeSelf && this._filteredCardData[i] != null)
				{
					cardViewFull.initialize(this._filteredCardData[i], CardView.CardStatus.offScreen, 0);
					cardViewFull.status = CardView.CardStatus.inHand;
					// OnTap finds the tapped view by this name, so the format must match there.
					cardViewFull.gameObject.name = base.name + " Card " + i;
					// The scroll sound plays only when a new card comes into view while the strip
					// moves after a user touch, not on the first layout.
					if (this._hasTouched && this._scrollSpeed != 0f)
					{
						Managers.Audio.PlaySound("UI/lanvimex_deck_scroll");
					}
					if (this.ShowComboBanner)
					{
						if (this.ComboableCardID > 0)
						{
							Combo comboResult = Managers.Combo.GetComboResult(cardViewFull.cardID, this.ComboableCardID);
							if (comboResult == null)
							{
								cardViewFull.banner = CardView.Banner.noCombo;
							}
							else
							{
								cardViewFull.banner = ((!Managers.Combo.IsComboInInventory(comboResult) && !Managers.Combo.IsResearchingCombo(comboResult)) ? CardView.Banner.needsResearch : CardView.Banner.learnedCombo);
							}
						}
						else
						{
							cardViewFull.banner = CardView.Banner.none;
						}
					}
					else
					{
						cardViewFull.banner = CardView.Banner.none;
					}
				}
				float scale;
				// A card crossing an edge is pulled 90% of its overhang back inward and scaled by
				// twice its distance from that edge over cardWidth. Example: width 100, center 30
				// on the left gives overhang 20, center 48 and scale 0.96; center -20 gives center
				// 43 and scale 0.86.
				if (edgeDistance < this._cardWidth / 2f)
				{
					if (center < -leftEdge)
					{
						center += (this._cardWidth / 2f - edgeDistance) * 0.9f;
						scale = center / this._cardWidth * 2f;
					}
					else
					{
						center -= (this._cardWidth / 2f - edgeDistance) * 0.9f;
						scale = (this._containerWidth - center) / this._cardWidth * 2f;
					}
				}
				else
				{
					scale = 1f;
				}
				// Distance in cards from the nearest visible end, clamped to 0..4; it sets the z
				// offset, so cards nearer the middle get a more negative z.
				cardViewFull.index = Mathf.Clamp(Mathf.Min(i - firstVisibleIndex, lastVisibleIndex - i), 0, 4);
				cardViewFull.gameObject.SetActive(true);
				cardViewFull.transform.localPosition = new Vector3(leftEdge + center, 0f, cardViewFull.index * -0.05f);
				cardViewFull.transform.localScale = Vector3.one * (scale * this._cardScale);
			}
		}
	}

	private CardViewFull CardAtIndex(int index)
	{
		// Wraps a data index onto the pool, so views are reused as the strip scrolls.
		return this._cards[index % this._cards.Count];
	}

	/// <summary>
	/// x is local to the container's center. Example: scrollX 0, container 1000, cardWidth 100 and
	/// x = -450 give floor(50/100) = 0; points outside the data give -1.
	/// </summary>
	protected int CardIndexAt(float x)
	{
		int index = Mathf.FloorToInt((this._scrollX + x + this._containerWidth / 2f) / this._cardWidth);
		if (index < this._filteredCardData.Count && index >= 0)
		{
			return index;
		}
		return -1;
	}

	protected void OnTap(Vector2 fingerPos)
	{
		// A tap while coasting only stops the scroll.
		if (this._scrollSpeed != 0f)
		{
			this._scrollSpeed = 0f;
		}
		else
		{
			Vector3 vector = ScreenUtil.ScreenToLocalPos(base.transform, fingerPos, tk2dUIManager.Instance.GetUICameraForControl(base.gameObject));
			int index = this.CardIndexAt(vector.x);
			if (index >= 0)
			{
				// Relies on the view named by Refresh for this index being a child at this time.
				CardViewFull component = base.transform.FindChild(base.name + " Card " + index).GetComponent<CardViewFull>();
				if (this.touchEnabled)
				{
					this.InfoPopup.Init(this._filteredCardData[index], component, null, null).Show();
				}
			}
		}
	}

	protected void OnClick()
	{
		this.OnTap(base.GetComponent<tk2dUIItem>().Touch.position);
	}

	protected void OnPress()
	{
		Vector2 position = base.GetComponent<tk2dUIItem>().Touch.position;
		this.OnDragBegin(position, position);
		// While the press is held, each input update is fed to OnDragMove; OnRelease removes this
		// handler.
		tk2dUIManager.Instance.OnInputUpdate += new Action(this.OnInputUpdate);
	}

	protected void OnInputUpdate()
	{
		tk2dUITouch touch = base.GetComponent<tk2dUIItem>().Touch;
		this.OnDragMove(touch.position, touch.deltaPosition);
	}

	protected void OnRelease()
	{
		Vector2 position = base.GetComponent<tk2dUIItem>().Touch.position;
		tk2dUIManager.Instance.OnInputUpdate -= new Action(this.OnInputUpdate);
		this.OnDragEnd(position);
	}

	protected void OnDragBegin(Vector2 startPos, Vector2 fingerPos)
	{
		this._hasTouched = true;
		this._dragStartScreenPos = startPos;
		this._dragStartPos = ScreenUtil.ScreenToLocalPos(base.transform, startPos, tk2dUIManager.Instance.GetUICameraForControl(base.gameObject));
		this._dragStartScrollX = this._scrollX;
		this._dragStartIndex = this.CardIndexAt(this._dragStartPos.x);
		this._dragStartTime = Time.time;
		this._lastDragTime = Time.time;
		this._totalHorizontalDragDistance = 0f;
		this._scrollSpeed = 0f;
		this._draggedOut = false;
		this._isDragging = true;
		// Shows traits on the card under the finger; OnDragEnd hides them unless the card was
		// dragged out.
		if (this._dragStartIndex >= 0 && this.touchEnabled)
		{
			this.CardAtIndex(this._dragStartIndex).ShowTraits();
		}
	}

	protected void OnDragMove(Vector2 fingerPos, Vector2 delta)
	{
		if (!this._isDragging)
		{
			return;
		}
		Vector3 vector = ScreenUtil.ScreenToLocalPos(base.transform, fingerPos, tk2dUIManager.Instance.GetUICameraForControl(base.gameObject));
		float scrollX = this._scrollX;
		// The strip follows the finger: scroll = start scroll minus the local x moved since the
		// drag began, clamped to the valid range.
		this._scrollX = Mathf.Clamp(this._dragStartScrollX - vector.x + this._dragStartPos.x, 0f, this._maxScrollX);
		this._scrollSpeed = 0f;
		float elapsed = Time.time - this._lastDragTime;
		if (elapsed > 0f)
		{
			// Speed is the scroll change since the previous move over the time between them; it
			// sets the starting speed for coasting in Update.
			this._scrollSpeed = Mathf.Clamp((this._scrollX - scrollX) / elapsed, -this._maxSpeed, this._maxSpeed);
		}
		this._lastDragTime = Time.time;
		this._totalHorizontalDragDistance += Mathf.Abs(delta.x);
		// With a 1000-pixel-high screen, more than 200 pixels of total sideways travel blocks
		// drag-out, while more than 20 pixels of vertical travel that beats horizontal travel
		// starts it. Drag-out only happens when an OnCardDragEnd handler is set.
		bool farSideways = this._totalHorizontalDragDistance > 0.2f * Screen.height;
		bool mostlyVertical = Mathf.Abs((fingerPos - this._dragStartScreenPos).y) > Mathf.Abs((fingerPos - this._dragStartScreenPos).x);
		bool farEnoughVertically = Mathf.Abs((fingerPos - this._dragStartScreenPos).y) > 0.02f * Screen.height;
		this._draggedOut = (this.EnableDragging && this.OnCardDragEnd != null && !farSideways && mostlyVertical && farEnoughVertically);
		if (this._draggedOut && this._dragStartIndex >= 0)
		{
			// Clearing _isDragging makes later moves return early, so the strip stops following
			// the finger.
			this._isDragging = false;
			this._draggedOut = true;
			this._scrollSpeed = 0f;
			if (this._dragStartIndex >= 0)
			{
				CardViewFull cardViewFull = this.CardAtIndex(this._dragStartIndex);
				cardViewFull.GetComponent<tk2dUIDragItem>().enabled = true;
				// The lifted card is drawn 10% larger and moved 0.5 toward negative z.
				cardViewFull.transform.localScale = this._cardScale * 1.1f * Vector3.one;
				cardViewFull.transform.localPosition -= new Vector3(0f, 0f, 0.5f);
			}
		}
	}

	protected void OnDragEnd(Vector2 fingerPos)
	{
		if (this._draggedOut && this._dragStartIndex >= 0)
		{
			CardViewFull cardViewFull = this.CardAtIndex(this._dragStartIndex);
			cardViewFull.GetComponent<tk2dUIDragItem>().enabled = false;
			// If the handler accepts the card, its data is removed; otherwise the card tweens back
			// to its slot and Refresh runs when the tween ends.
			if (this.OnCardDragEnd != null && this.OnCardDragEnd(this, this._dragStartIndex, cardViewFull))
			{
				this.Remove(this._dragStartIndex);
			}
			else
			{
				Go.addTween(new GoTween(cardViewFull.transform, 0.2f, new GoTweenConfig().position(this.GetCardPositionAt(this._dragStartIndex), false).setEaseType(GoEaseType.QuadOut), delegate(AbstractGoTween x)
				{
					this.Refresh();
				}));
			}
			// Setting -1 skips HideTraits below for a card that was dragged out.
			this._dragStartIndex = -1;
		}
		if (this._dragStartIndex >= 0 && this.touchEnabled)
		{
			this.CardAtIndex(this._dragStartIndex).HideTraits();
		}
		// _draggedOut stays set until the next OnDragBegin, so in the meantime Update only
		// refreshes when a reload is pending.
		if (!this._isDragging)
		{
			return;
		}
		Vector3 vector = ScreenUtil.ScreenToLocalPos(base.transform, fingerPos, tk2dUIManager.Instance.GetUICameraForControl(base.gameObject));
		this._scrollX = Mathf.Clamp(this._dragStartScrollX - vector.x + this._dragStartPos.x, 0f, this._maxScrollX);
		this._isDragging = false;
	}

	protected void OnSwipe(Vector2 startPos, FingerGestures.SwipeDirection direction, float velocity)
	{
		// Only vertical swipes count; they end the drag and mark it as dragged out, which pauses
		// Update's scroll-driven refresh in the same way.
		if ((direction & (FingerGestures.SwipeDirection.Up | FingerGestures.SwipeDirection.Down)) > FingerGestures.SwipeDirection.None)
		{
			this._isDragging = false;
			this._draggedOut = true;
			if (this.OnCardSwipeOut != null)
			{
				Vector3 vector = ScreenUtil.ScreenToLocalPos(base.transform, startPos, tk2dUIManager.Instance.GetUICameraForControl(base.gameObject));
				int index = this.CardIndexAt(vector.x);
				if (index >= 0)
				{
					this.OnCardSwipeOut(this, index, direction);
				}
			}
		}
	}

	private void Update()
	{
		if (!this._isDragging && this._scrollSpeed != 0f)
		{
			// Speeds under 1/30 of a card width per second stop at once.
			if (Mathf.Abs(this._scrollSpeed) < this._cardWidth / 30f)
			{
				this._scrollSpeed = 0f;
			}
			float deceleration = -this._scrollSpeed * this.Deceleration;
			// _lastDragTime is not updated while coasting, so speed falls linearly from the
			// release speed: v(1 - Deceleration * t). Example: v = 1000 and 0.9 give 550 after 0.5
			// s and 0 after about 1.11 s.
			float elapsed = Time.time - this._lastDragTime;
			float speed;
			if (this._scrollSpeed < 0f)
			{
				// The clamp keeps the speed between the release speed and zero, so coasting never
				// reverses direction.
				speed = Mathf.Clamp(this._scrollSpeed + deceleration * elapsed, this._scrollSpeed, 0f);
			}
			else
			{
				speed = Mathf.Clamp(this._scrollSpeed + deceleration * elapsed, 0f, this._scrollSpeed);
			}
			if (speed == 0f)
			{
				this._scrollSpeed = 0f;
			}
			this._scrollX = Mathf.Clamp(this._scrollX + speed * Time.deltaTime, 0f, this._maxScrollX);
		}
		// Refresh runs only when the position moved and no drag-out is in progress, or when a
		// reload is pending.
		if ((!this._draggedOut && this._lastScrollX != this._scrollX) || this._needsReload)
		{
			this.Refresh();
			this._lastScrollX = this._scrollX;
		}
	}

	public ServiceCardData GetCardData(int index)
	{
		// Indices at or past Count give null; callers must pass a non-negative index.
		return (index >= this._filteredCardData.Count) ? null : this._filteredCardData[index];
	}

	public Vector3 GetCardPositionAt(int index)
	{
		// The card's left edge is clamped into the container, so an off-screen index gives the
		// nearest slot that is in view, converted to world space.
		float positionOnCardIndex = this._cardWidth / 2f + Mathf.Clamp(index * this._cardWidth - this._scrollX, 0f, this._containerWidth - this._cardWidth) - this._containerWidth / 2f;
		return base.transform.TransformPoint(new Vector3(positionOnCardIndex, 0f, 0f));
	}

	public void Add(ServiceCardData data)
	{
		// Cards are matched by CardUID and UnitIndex; a card already present is ignored.
		int index = this._cardData.FindIndex((ServiceCardData x) => x.CardUID == data.CardUID && x.UnitIndex == data.UnitIndex);
		if (index > -1)
		{
			return;
		}
		this._cardData.Add(data);
		this.ApplyFilter();
	}

	public void Remove(int index)
	{
		if (index >= this._filteredCardData.Count)
		{
			return;
		}
		// The index refers to the filtered list; that item is then removed from the full list.
		this._cardData.Remove(this._filteredCardData[index]);
		this.ApplyFilter();
	}

	public void Remove(ServiceCardData cardData)
	{
		// Matches by CardUID and UnitIndex, so another object for the same card also removes it.
		int index = this._cardData.FindIndex((ServiceCardData x) => x.CardUID == cardData.CardUID && x.UnitIndex == cardData.UnitIndex);
		if (index < 0)
		{
			return;
		}
		this._cardData.Remove(this._cardData[index]);
		this.ApplyFilter();
	}

	public void UpdateCardData(ServiceCardData data)
	{
		int index = this._cardData.FindIndex((ServiceCardData x) => x.CardUID == data.CardUID && x.UnitIndex == data.UnitIndex);
		if (index < 0)
		{
			return;
		}
		// Replacing in place keeps the card's position in the current sort order.
		this._cardData[index] = data;
		this.ApplyFilter();
	}

	public List<ServiceCardData> GetAllCardsData()
	{
		// A copy of the unfiltered list in its current order, so callers cannot change the
		// scroller's data through it.
		return new List<ServiceCardData>(this._cardData);
	}
}
