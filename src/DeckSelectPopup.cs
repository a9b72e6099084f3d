/*
 * Lists the player's decks for choosing. The parameterless Init is editable and makes the chosen
 * deck the active deck on close; the ID form is read-only, starts on the given deck (0 means the
 * current one) and leaves the active deck alone. Entries are rebuilt on each Init and when a
 * NEW_DECK_ADDED message arrives, and tapping one selects it and closes the popup. An add-deck
 * button is appended when the store offers a deck slot item.
 */
using UnityEngine;

public class DeckSelectPopup : Popup
{
	public tk2dUIScrollableArea DeckListScroller;
	public tk2dUILayoutContainerSizer DeckListContainer;
	public TMPro.TextMeshPro TitleText;

	//  Container
	public GameObject DeckEntryPrefab;
	public GameObject AddDeckButtonPrefab;

	public int OriginalSelectedDeckID { get; private set; }	// Used to determine if deck has changed or not
	public int SelectedDeckID { get; private set; }	// Updated by entry tap, applied on close if changed
	public bool _isEditable;

	private void Awake()
	{
		// Subscribe to deck update message
		Messenger.AddListener("NEW_DECK_ADDED", updateDecks);
	}

	private void OnDestroy()
	{
		Messenger.RemoveListener("NEW_DECK_ADDED", updateDecks);
	}

	/// <summary>
	/// Initializes the deck list. Call this when the popup is first opened.
	/// </summary>
	public DeckSelectPopup Init(string title = "")
	{
		//  Base setup
		base.Init();

		_isEditable = true;

		initializeDeckList();

		OriginalSelectedDeckID = Managers.Deck.CurrentDeckID;
		SelectDeck(Managers.Deck.CurrentDeckID);

		if (title != string.Empty)
		{
			TitleText.text = title;
		}

		return this;
	}

	public DeckSelectPopup Init(int currentDeckID, string title = "")
	{
		//  Base setup
		base.Init();

		_isEditable = false;

		initializeDeckList();

		if(currentDeckID == 0)
		{
			currentDeckID = Managers.Deck.CurrentDeckID;
		}

		OriginalSelectedDeckID = currentDeckID;
		SelectDeck(currentDeckID);

		if (title != string.Empty)
		{
			TitleText.text = title;
		}

		return this;
	}

	private void updateDecks()
	{
		// The list is rebuilt without resetting the scroll position, so the view stays where the
		// player was.
		initializeDeckList(false);
		SelectDeck(Managers.Deck.CurrentDeckID);
	}

	private void initializeDeckList(bool resetScroller = true)
	{
		// Clearing first keeps repeated builds from duplicating entries.
		DeckListContainer.Clear();

		foreach (ServiceDeckData deckData in Managers.Deck.Decks)
		{
			var view = ((GameObject)Object.Instantiate(DeckEntryPrefab)).GetComponent<DeckEntry>();

			view.initialize(deckData, _isEditable);
			view.name = "DeckEntry " + deckData.DeckID;

			view.SetOnTap(() =>
			{
				SelectDeck(view.Model.DeckID, true);
			});

			view.SetOnRename(() =>
			{
				Managers.Popup.Load<DeckRenamePopup>().Init(view.Model.DeckID).Show();
			});

			DeckListContainer.AddLayout(view.GetComponent<tk2dUILayout>(), tk2dUILayoutItem.FixedSizeLayoutItem());
		}

		if (Managers.Store.DeckSlotItem != null)
		{
			GameObject AddDeckButton = (GameObject)Instantiate(AddDeckButtonPrefab);
			DeckListContainer.AddLayout(AddDeckButton.GetComponent<tk2dUILayout>(), tk2dUILayoutItem.FixedSizeLayoutItem());
		}

		// Content length is measured after every entry and the add button are laid out.
		DeckListScroller.ContentLength = DeckListContainer.GetInnerSize().y;

		if (resetScroller)
		{
			// A y of 0 scrolls the list back to the top.
			DeckListContainer.transform.localPosition = new Vector3(DeckListContainer.transform.localPosition.x, 0, DeckListContainer.transform.localPosition.z);
		}
	}

	public void SelectDeck(int deckID, bool closePopup = false)
	{
		SelectedDeckID = deckID;

		// Iterate through all nodes, set appropriately
		for (int i = 0; i < DeckListContainer.transform.childCount; i++)
		{
			DeckEntry deckEntry = DeckListContainer.transform.GetChild(i).GetComponent<DeckEntry>();
			// Children without a DeckEntry, such as the add-deck button, are skipped.
			if (deckEntry != null)
			{
				deckEntry.IsSelected = (deckEntry.Model.DeckID == SelectedDeckID);
			}
		}

		if(closePopup)
		{
			Hide();
		}
	}

	public void OnAddDeck()
	{
		SaleItemPopup popup = Managers.Popup.Load<SaleItemPopup>().Init(Managers.Store.DeckSlotItem);
		popup.Show();
	}

	public override void OnHide()
	{
		// Do nothing if not editable
		if (!_isEditable || SelectedDeckID == Managers.Deck.CurrentDeckID)
		{
			base.OnHide();
			return;
		}

		var popup = Managers.Popup.Loading(string.Empty, null, null, true);

		Managers.Deck.SetActiveDeck(SelectedDeckID, (x) =>
		{
			popup.Hide();
			base.OnHide();
		});
	}
}
