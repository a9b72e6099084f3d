/*
 * Holds the player's card inventory, commanders and decks in memory. It is filled from the initial
 * login response at Startup and then refreshed by any API response carrying user_units,
 * user_heroes, user_data.active_deck or user_decks. Deck edits change only the in-memory decks and
 * broadcast "DECK_UPDATED" through Messenger; sending them to the server takes a separate call
 * such as SaveDeck. Server actions like upgrades, salvage, fusion and deck settings are passed to
 * the shared service as coroutines, and their responses go to the given callbacks. A commander
 * newly unlocked during an update is remembered and later shown by ShowLeaderUnlock.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using DorvaDex.Data;
using LanviMex.Data;

[AddComponentMenu("Tyrant/Managers/Deck Manager")]
public class DeckManager : GameManager 
{
	/// <summary>
	/// CardID of a commander unlocked by the latest commanders update, or 0 when none is waiting;
	/// ShowLeaderUnlock reads it and resets it to 0.
	/// </summary>
	public int UnlockedCommanderID = 0;
	
	public int MinDeckCards { get; private set; }
	public int MaxDeckCards { get; private set; }
	public int MaxDecks { get; private set; }

	/// <summary>
	/// Replaced as a whole by UpdateInventory and includes commanders and upgrade boosts, so
	/// card-only queries filter out IsCommander and IsUpgradeBoost entries.
	/// </summary>
	public List<ServiceDeckCardData> Inventory { get; private set; }
	/// <summary>
	/// Stays null until the first API response carrying user_heroes arrives; Startup does not fill
	/// it.
	/// </summary>
	public List<ServiceDeckCommanderData> Commanders { get; private set; }
	public List<ServiceDeckData> Decks { get; private set; }
	/// <summary>
	/// Changed only in OnAPIResponse from user_data.active_deck, so it keeps the int default 0
	/// until such a response arrives.
	/// </summary>
	public int CurrentDeckID { get; private set; }
	/// <summary>
	/// Returns the deck's own list when the deck exists, so changing it changes the deck; an
	/// unknown ID gives a fresh empty list.
	/// </summary>
	public List<ServiceDeckCardData> CurrentDeckCards {
		get { return GetCardsInDeck(CurrentDeckID); }
	}
	public ServiceDeckCommanderData CurrentDeckCommander {
		get { return GetDeckCommander(CurrentDeckID); }
	}

	public int UniqueCardCount { get; private set; } // total number of unique card IDs in inventory
	/// <summary>
	/// Index i counts inventory entries, copies included, whose BaseCard.Rarity equals i + 1; two
	/// copies of a rarity-3 card add 2 to index 2.
	/// </summary>
	public List<int> CardCountsByRarity { get; private set; } // unique count by card rarity

	public ServiceDeckData CurrentDeck {
		get { return GetDeckByID(CurrentDeckID); }
	}

	/// <summary>
	/// CardCountsByRarity must exist before OnInitialDataUpdated runs, because UpdateInventory
	/// skips the rarity counts while that list is null. Decks starts empty, so any decks in the
	/// initial response raise "NEW_DECK_ADDED".
	/// </summary>
	public override void Startup() 
	{
		Inventory = new List<ServiceDeckCardData>();
		
		// 5 buckets, one for each of the 5 rarities
		CardCountsByRarity = new List<int>{ 0, 0, 0, 0, 0 };
		
		Decks = new List<ServiceDeckData>();
		
		OnInitialDataUpdated();
		_status = TManagerStatus.Started;
	}

	public override void Shutdown() 
	{
		_status = TManagerStatus.Shutdown;
		return;
	}

	/// <summary>
	/// Each section is optional and handled on its own. The active deck is applied before
	/// user_decks, so listeners of "ACTIVE_DECK_UPDATED" run against the old deck list when one
	/// response carries both.
	/// </summary>
	public override void OnAPIResponse(JSONObject response) 
	{
		if (response.HasField("user_units"))
		{
			UpdateInventory(response.ToJSONList<ServiceDeckCardData>("user_units"));
		}
		if (response.HasField("user_heroes")) {
			UpdateCommanders(response.ToJSONList<ServiceDeckCommanderData>("user_heroes"));
		}
		if ( response.HasField("user_data") && response.GetField("user_data").HasField("active_deck") ) {
			// 1 is passed to ToJSONInt as the fallback, and both broadcasts fire only when the ID
			// actually changes.
			int newActiveDeckID = response.GetField("user_data").ToJSONInt("active_deck", 1);
			if ( newActiveDeckID != CurrentDeckID ) {
				CurrentDeckID = newActiveDeckID;

				Messenger.Broadcast("ACTIVE_DECK_UPDATED");
				Messenger.Broadcast("DECK_UPDATED");
			}
		}
		if (response.HasField("user_decks")) {
			UpdateDecks(response.ToJSONList<ServiceDeckData>("user_decks"));
		}
	}

	void OnInitialDataUpdated() 
	{ 
		// Needs Managers.Initialization.LastResponse and Managers.Player.ConfigData to be ready
		// when Startup runs; commanders are not read from this response.
		InitResponse initResponse = Managers.Initialization.LastResponse;

		UpdateInventory(initResponse.Cards);
		UpdateDecks(initResponse.Decks);

		MinDeckCards = Managers.Player.ConfigData.MinimumDeckSizeRequirement;
		MaxDeckCards = Managers.Player.ConfigData.MaximumDeckSizeRequirement;
	}

	// playeable cards (excludes commanders and upgrade boosts)
	public List<ServiceDeckCardData> GetCardsNotInDeck(int deckID = 0) 
	{
		// A deckID of 0 means the current deck.
		deckID = (deckID == 0) ? CurrentDeckID : deckID;
		ServiceDeckData deck = GetDeckByID(deckID);

		if ( deck == null ) {
			return new List<ServiceDeckCardData>();
		}

		// Except works on UnitIndex, which tells copies apart, so a second copy of a card already
		// in the deck still counts as not in it: units 10 and 11 share CardID 5, the deck holds
		// 10, and unit 11 is returned.
		List<int> unitIndices = (from x in Inventory select x.UnitIndex)
			.Except(from x in deck.cards select x.UnitIndex).ToList();

		return (from x in Inventory
                where unitIndices.Contains(x.UnitIndex)
						&& !x.IsCommander && !x.IsUpgradeBoost
                select x).ToList();
	}

	public List<ServiceDeckCommanderData> GetCommanders() {
		return Commanders;
	}

	public ServiceDeckCommanderData GetCommander(int CardID) {
		return Commanders.FirstOrDefault((x) => x.CardID == CardID);
	}

	public List<ServiceDeckCommanderData> GetUnlockedCommanders() {
		return Commanders.Where(x => x.IsUnlocked).ToList();
	}

	// gets all cards in inventory
	public List<ServiceDeckCardData> GetCardsInInventory() 
	{
		return new List<ServiceDeckCardData>( from x in Inventory
        									where !x.IsCommander && !x.IsUpgradeBoost 
        									select x );
	}

	public List<ServiceDeckCardData> GetUpgradeBoostsInInventory() 
	{
		return new List<ServiceDeckCardData>( from x in Inventory
        									where x.IsUpgradeBoost
        									select x );
	}

	// determines whether the given card is in the inventory
	public bool IsCardInInventory(int CardID) 
	{
		// Matches by CardID rather than UnitIndex, and commanders and upgrade boosts count as
		// well.
		return Inventory.FirstOrDefault(x => x.CardID == CardID) != null;
	}

	// determines whether the given card is in the current deck
	public bool IsCardInDeck(int unit_index, int deckID = 0) 
	{
		deckID = (deckID == 0) ? CurrentDeckID : deckID;
		// Compares UnitIndex, so this checks one specific copy; an unknown deck gives false
		// because GetCardsInDeck returns an empty list.
		return GetCardsInDeck(deckID).Exists(x => x.UnitIndex == unit_index);
	}
	public bool IsCardInDeck(ServiceDeckCardData data, int deckID = 0) 
	{
		deckID = (deckID == 0) ? CurrentDeckID : deckID;
		return GetCardsInDeck(deckID).Exists(x => x.UnitIndex == data.UnitIndex);
	}
	
	public bool IsFusionAvailable(ServiceCardData card) {
		
		// only need to consider max-level cards as fusion ingredients
		if ( card.IsCommander || !Managers.Card.IsFusionReady(card) ) {
			return false;
		}
		
		// we need an additional copy of the card in the player's inventory
		return Inventory.Exists(x => x.CardID == card.CardID 
			&& x.Level == card.Level && x.UnitIndex != card.UnitIndex );
	}

	public bool IsValidFusion(ServiceCardData card1, ServiceCardData card2) {
		
		// Only card1 is checked for commander status and fusion readiness; card2 just has to be a
		// different copy with the same CardID and Level.
		if ( card1.IsCommander || !Managers.Card.IsFusionReady(card1) ) {
			return false;
		}
		
		return card1.CardID == card2.CardID && card1.Level == card2.Level 
			&& card1.UnitIndex != card2.UnitIndex;
	}
	
	public ServiceDeckCardData GetFusionCardPair(ServiceCardData card) {

		if ( !IsFusionAvailable(card) ) {
			return null;
		}

		// The inventory entry is passed as card1, so readiness is checked on the candidate, and
		// only the card-only subset is searched; the first match or null is returned.
		return GetCardsInInventory().Find(x => Managers.Deck.IsValidFusion(x, card));
	}

	// returns the number of cards in the given deck
	public int getNumDeckCards(int deckID) 
	{
		return GetCardsInDeck(deckID).Count;
	}

	// returns the number of cards of the given deck that can be added to another deck
	public int getNumCardsNotInDeck(int deckID = 0) 
	{
		return GetCardsNotInDeck(deckID).Count;
	}

	// returns the number of cards in the player's inventory
	public int getNumInventoryCards() 
	{
		// Counts the same set that GetCardsInInventory returns.
		return Inventory.Count(x => !x.IsCommander && !x.IsUpgradeBoost);
	}

	// add card to deck
	public ServiceDeckCardData AddCardToDeck(int deckID, int unit_index) 
	{
		// The unit index is resolved through GetCard, so it must name an inventory entry.
		return AddCardToDeck( deckID, GetCard(unit_index) );
	}

	// add card to deck
	public ServiceDeckCardData AddCardToDeck(int deckID, ServiceDeckCardData cardData) 
	{
		ServiceDeckData deck = GetDeckByID(deckID);
		
		// sanity checks
		if (deck == null)  {
			Debug.LogError("invalid deck id: " + deckID);
			return null;
		}

		if (cardData.IsCommander) {
			Debug.LogError("Can't add Commander card. Use SetDeckCommander instead");
			return null;
		}

		// The deck gets its own copy tagged with DeckID, while the inventory entry keeps DeckID 0;
		// deck size and duplicates are not checked here, so callers that need those limits must
		// check first.
		ServiceDeckCardData newCardData = new ServiceDeckCardData(cardData);

		newCardData.DeckID = deckID;
		deck.cards.Add(newCardData);

		Messenger.Broadcast("DECK_UPDATED");

		// Returns the inventory entry passed in, not the copy added to the deck.
		return cardData;
	}

	// fills deck with the given card IDs
	public bool SetDeck(int deckID, List<int> cardIDs) 
	{
		// Despite the parameter name, each value is looked up with GetCard and so must be a
		// UnitIndex.
		ServiceDeckData deck = GetDeckByID(deckID);

		// sanity checks
		if (deck == null) {
			Debug.LogError("invalid deck id: " + deckID);
			return false;
		}

		// An over-size list is rejected with a message on screen before the deck is touched; no
		// minimum size is checked.
		if (cardIDs.Count() > MaxDeckCards) { 
			Managers.Screen.Say("You can have at most " + MaxDeckCards + " units in your squad.");
			return false;
		}
	
		// The deck is cleared before the entries are checked, so a commander entry partway through
		// returns false with the deck holding only the entries before it and no broadcast.
		deck.cards.Clear();
		foreach (int cardID in cardIDs) {
			ServiceDeckCardData data = GetCard(cardID);
			if (data.IsCommander) {
				Debug.LogError("Can't add Commander card. Use SetDeckCommander instead");
				return false;
			}
			ServiceDeckCardData newCardData = new ServiceDeckCardData(data);
			newCardData.DeckID = deckID;
			deck.cards.Add(newCardData);
		}

		Messenger.Broadcast("DECK_UPDATED");

		return true;
	}

	// sets given deck Commander
	public bool SetDeckCommander(int deckID, int CardID) 
	{
		ServiceDeckData deck = GetDeckByID(deckID);

		if (deck == null) {
			Debug.LogError("Invalid deckID: " + deckID);
			return false; 
		}

		// Looked up in Commanders by CardID, so commanders must already have arrived from an API
		// response.
		ServiceDeckCommanderData commander = GetCommander(CardID);
		if (commander == null) {
			Debug.LogError("Invalid cardID: " + CardID);
			return false;
		}

		if (!commander.IsCommander) {
			Debug.LogError ("Not a Commander card: " + commander);
			return false;
		}

		ServiceDeckCommanderData oldCommander = GetDeckCommander(deckID);
		// Choosing the commander already set returns true without copying or broadcasting.
		if (oldCommander != null && oldCommander.CardID == commander.CardID) {
			Debug.LogWarning("New Commander is the same as old Commander");
			return true;
		}

		// The deck stores its own copy tagged with the deck ID, so the shared commander entry
		// keeps DeckID 0.
		ServiceDeckCommanderData newData = new ServiceDeckCommanderData(commander);
		newData.DeckID = deckID;
		deck.commander = newData;

		Messenger.Broadcast("DECK_UPDATED");

		return true;
	}

	// removes from deck
	public ServiceDeckCardData RemoveCardFromDeck(int deckID, int unitIndex) 
	{		
		ServiceDeckData deck = GetDeckByID(deckID);
		
		if (deck == null) {
			Debug.LogError("invalid deck id: " + deckID);
			return null;
		}

		// The unit must still be in the inventory; commander entries are rejected before the deck
		// is searched.
		ServiceDeckCardData dataToRemove = GetCard(unitIndex);
		if (dataToRemove == null) {
			Debug.LogError("Invalid unitIndex: " + unitIndex);
			return null;
		}

		if (dataToRemove.IsCommander) {
			Debug.LogError("Can't remove. Deck must have a Commander card");
			return null;
		}

		ServiceDeckCardData cardToRemove = deck.cards.Find(x => x.UnitIndex == unitIndex);
		// A deck without this unit returns null without logging, which RemoveCard uses to tell
		// whether a deck changed.
		if ( cardToRemove == null ) {
			return null;
		}

		deck.cards.Remove(cardToRemove);

		Messenger.Broadcast("DECK_UPDATED");

		// Returns the inventory entry rather than the deck copy that was removed.
		return dataToRemove;
	}

	// removes card by index from inventory, and all decks
	public void RemoveCard(int unit_index) 
	{
		ServiceDeckCardData cardToRemove = GetCard(unit_index);
		if (cardToRemove == null) {
			return;
		}

		bool changed = false;
		// remove from all decks
		foreach (ServiceDeckData deck in Decks) {
			// Each successful removal already broadcasts "DECK_UPDATED", so listeners get one per
			// affected deck plus the one below.
			ServiceDeckCardData removed = RemoveCardFromDeck(deck.DeckID, unit_index);
			// did it actually remove something?
			if (removed != null) { 
				changed = true;
			}
		}
		if (changed) {
			Messenger.Broadcast("DECK_UPDATED");
		}
		
		if ( Inventory.Contains(cardToRemove) ) {
			Inventory.Remove(cardToRemove);
			Messenger.Broadcast("CARD_INVENTORY_UPDATED");
		}
	}

	// finds card data by unit_index
	public ServiceDeckCardData GetCard(int unit_index) 
	{
		ServiceDeckCardData card = Inventory.FirstOrDefault(c => { return c.UnitIndex == unit_index; });
		
		return card;
	}

	// gets cards in deck by deck id
	public List<ServiceDeckCardData> GetCardsInDeck(int deck_id) 
	{
		ServiceDeckData deck = GetDeckByID(deck_id);
		
		// Returns the deck's own list, so callers can change the deck through it.
		return deck != null ? deck.cards : new List<ServiceDeckCardData>();
	}

	public ServiceDeckCommanderData GetDeckCommander(int deck_id) {
		ServiceDeckData deck = GetDeckByID(deck_id);

		return deck != null ? deck.commander : null;
	}

	// gets cards in inventory that have not been used yet
	public List<ServiceDeckCardData> GetNewCards() 
	{ 
		return ( from c in Inventory where c.IsNew select c ).ToList();
	}

	// gets card in inventory based off cardID
	public ServiceDeckCardData GetCardInInventory(int CardID) {
		return Inventory.FirstOrDefault((x) => x.CardID == CardID);
	}

	public ServiceDeckData GetDeckByID(int deckID)
	{
		return Decks.FirstOrDefault(d => d.DeckID == deckID);
	}

	private void UpdateInventory(List<ServiceDeckCardData> cards) 
	{ 
		// Keeps the given list itself and resets every entry to DeckID 0 and SlotID -1, marking
		// entries as inventory copies apart from the copies that decks hold.
		Inventory = cards;

		foreach (ServiceDeckCardData cardData in Inventory) {
			cardData.DeckID = 0;
			cardData.SlotID = -1;
		}

		// Counts distinct CardIDs: CardIDs 4, 4 and 9 give 2.
		UniqueCardCount = (from x in Inventory select x.CardID).Distinct().Count();

		// Skipped while Startup has not yet created the list.
		if ( CardCountsByRarity != null ) {
			for (int i = 0; i < 5; i++) {
				CardCountsByRarity[i] = ( from x in Inventory where x.BaseCard.Rarity == (i + 1) select x ).Count();
			}
		}

		Messenger.Broadcast("CARD_INVENTORY_UPDATED");
	}

	/// <summary>
	/// The deck objects are replaced, so local edits not yet saved are lost. "NEW_DECK_ADDED" fires
	/// only when the count grows, and the first call compares against 0.
	/// </summary>
	private void UpdateDecks(List<ServiceDeckData> decks) 
	{ 
		int oldCount = (Decks != null) ? Decks.Count : 0;

		Decks = decks;

		if ( Decks.Count > oldCount ) {
			Messenger.Broadcast("NEW_DECK_ADDED");
		}
	}

	private void UpdateCommanders(List<ServiceDeckCommanderData> commanders) {
		// Nothing is recorded on the first update because there is no older list; after that, only
		// the first commander that is unlocked now but was not unlocked before, by CardID, is
		// stored, even if several were unlocked.
		if (Commanders != null) {
			foreach (var commander in commanders.FindAll(x => x.IsUnlocked)) {
				if ( !Commanders.Exists(x => x.CardID == commander.CardID && x.IsUnlocked)) {
					this.UnlockedCommanderID = commander.CardID;
					break;
				}
			}
		}
		this.Commanders = commanders;
		foreach (var commander in Commanders) {
			commander.DeckID = 0;
			commander.SlotID = -1;
		}
		Messenger.Broadcast("CARD_INVENTORY_UPDATED");
	}

	// requests an auto-generated deck
	public void GetAutoDeck(System.Action<AutoDeckResponse> callback) { 
		StartCoroutine( GameManager.Service.GetAutoDeck(callback));
	}

	// sets whether a specific deck should auto generate
	public void SetAutoDeck(int deckID, bool autoDeck, System.Action<SetDeckResponse> callback) { 
		var deck = GetDeckByID(deckID);
		if ( deck == null ) { 
			return;
		}
		// The local flag changes before the request, and this method does not revert it.
		deck.AutoDeck = autoDeck;
		StartCoroutine(GameManager.Service.SetAutoDeck(deckID, autoDeck, callback));
	}

	// sets player's active deck unless it is unknown or already active
	public void SetActiveDeck(int deckID, System.Action<SetDeckResponse> callback) { 
		var deck = GetDeckByID(deckID);
		// CurrentDeckID is not changed here; it changes only when OnAPIResponse sees
		// user_data.active_deck.
		if (deck == null || deckID == CurrentDeckID) {
			return;
		}

		StartCoroutine(GameManager.Service.SetActiveDeck(deckID, callback));
	}

	// gets discovered card IDs from the server
	public void GetDiscoveredCards(System.Action<DiscoveredCardsResponse> callback) {
		StartCoroutine(GameManager.Service.GetDiscoveredCards(callback));
	}

	public void SetDeckName(int deckID, string deckName, System.Action<SetDeckResponse> callback) { 
		var deck = GetDeckByID(deckID);
		if (deck == null) {
			return;
		}

		// save old name in case it gets rejected
		string oldDeckName = deck.Name;
		
		// we'll assume it's correct until the server response comes back bad
		deck.Name = deckName;
		Messenger.Broadcast("DECK_UPDATED");

		StartCoroutine(GameManager.Service.SetDeckName(deckID, deckName, (SetDeckResponse response) => {
			if ( !response.Response.Result ) {
				// name not valid
				if ( response.InvalidNameMessage != string.Empty ) {
					Managers.Popup.HideTopPopup();
					Managers.Popup.Message(response.InvalidNameMessage);
				}
				// revert to old name
				deck.Name = oldDeckName;
				Messenger.Broadcast("DECK_UPDATED");
			}
			if (callback != null) {
				callback(response);
			}
			return;
		}));
	}

	public void SaveDeck(int deckID, System.Action<SetDeckResponse> callback) {
		// The cards and commander always come from the current deck, while deckID only names the
		// target, so the current deck must have a commander.
		List<int> cardIndices = new List<int>((from x in CurrentDeckCards select x.UnitIndex));
		StartCoroutine(GameManager.Service.SetDeckCards(deckID, CurrentDeckCommander.CardID, cardIndices, callback));
	}

	public void SaveDeckCommander(int deckID, System.Action<SetDeckResponse> callback = null) {
		StartCoroutine(GameManager.Service.SetDeckCommander(deckID, CurrentDeckCommander.CardID, callback));
	}

	// upgrades a card in the player's inventory
	public void UpgradeCard(int cardIndex, System.Action<UpgradeCardResponse> callback) { 
		StartCoroutine(GameManager.Service.UpgradeCard(cardIndex, callback));
	}
	public IEnumerator UpgradeCardAndWaitForResponse(int cardIndex, System.Action<UpgradeCardResponse> callback) { 
		// Yielding the started coroutine lets a caller wait until the service request has
		// finished; the other ...AndWaitForResponse methods do the same.
		yield return StartCoroutine(GameManager.Service.UpgradeCard(cardIndex, callback));
	}

	public void UpgradeCard(int cardIndex, int targetLevel, System.Action<UpgradeCardResponse> callback) { 
		StartCoroutine(GameManager.Service.UpgradeCard(cardIndex, targetLevel, callback));
	}

	public void InstantUpgradeCard(int cardIndex, System.Action<UpgradeCardResponse> callback) { 
		StartCoroutine(GameManager.Service.InstantUpgradeCard(cardIndex, callback));
	}
	public IEnumerator InstantUpgradeCardAndWaitForResponse(int cardIndex, System.Action<UpgradeCardResponse> callback) { 
		yield return StartCoroutine(GameManager.Service.InstantUpgradeCard(cardIndex, callback));
	}

	public void InstantUpgradeCard(int cardIndex, int targetLevel, System.Action<UpgradeCardResponse> callback) { 
		StartCoroutine(GameManager.Service.InstantUpgradeCard(cardIndex, targetLevel, callback));
	}

	public void SalvageCard(int cardIndex, System.Action<SalvageCardResponse> callback) { 
		StartCoroutine(GameManager.Service.SalvageCard(cardIndex, callback));
	}

	public void SalvageCards(int[] cardIndices, System.Action<SalvageCardResponse> callback) {
		StartCoroutine(GameManager.Service.SalvageCards(cardIndices, callback));
	}

	public void FuseCard(int fusionID, int cardIndex1, int cardIndex2, System.Action<FuseCardResponse> callback) {
		StartCoroutine(GameManager.Service.FuseCard(fusionID, cardIndex1, cardIndex2, callback));
	}
	public IEnumerator FuseCardAndWaitForResponse(int fusionID, int cardIndex1, int cardIndex2, System.Action<FuseCardResponse> callback) {
		yield return StartCoroutine(GameManager.Service.FuseCard(fusionID, cardIndex1, cardIndex2, callback));
	}

	public void CraftMythic(int cardID, System.Action<CraftMythicResponse> callback) { 
		StartCoroutine(GameManager.Service.CraftMythicCard(cardID, callback));
	}

	public void UnlockCommander(int CardID, System.Action<UnlockCommanderResponse> callback) { 
		StartCoroutine(GameManager.Service.UnlockCommander(CardID, callback));
	}

	public void TutorialGiveUpgradeCard(System.Action<TutorialGiveUpgradeCardResponse> callback) { 
		StartCoroutine(GameManager.Service.TutorialGiveUpgradeCard(callback));
    }

	public void SetStartingCommander(int cardID) { 
        // 0 is ignored because GetStartingCommanderID returns 0 to mean that none is stored.
        if (cardID == 0) { 
            return;
        }
        PlayerPrefs.SetInt("starting_commander", cardID);
    }

    public int GetStartingCommanderID() { 
        return PlayerPrefs.GetInt("starting_commander", 0);
    }
	
	public IEnumerator ShowLeaderUnlock(System.Action callback = null) { 
        if ( Managers.Deck.UnlockedCommanderID != 0 ) {
			ServiceCommanderUnlockData unlockData = Managers.Card.GetCommanderUnlockData(Managers.Deck.UnlockedCommanderID);
			Card card = Managers.Card.GetCardByID(Managers.Deck.UnlockedCommanderID);
            // The ID is cleared before the popup opens, so each unlock is shown at most once.
            Managers.Deck.UnlockedCommanderID = 0;
            // Only unlocks with a PvP level requirement or a reward get a popup; the popup uses
            // the commander's level, or 1 when the commander value tests false.
            if ( unlockData.PVPLevelReq > 0 || unlockData.IsReward ) {
                var awaiting = true;
                var commander = Managers.Deck.GetCommander(card.ID);
                LeaderUnlockPopup leaderUnlockPopup = Managers.Popup.Load<LeaderUnlockPopup>(null).Init(card, commander ? commander.Level : 1);
                leaderUnlockPopup.setOnHide((Popup a) => {
                    awaiting = false;
                });
                leaderUnlockPopup.Show();
                // Waits one frame at a time until the popup's hide handler clears awaiting.
                while(awaiting) { 
                    yield return null;
                }
            }
        } else {
			// With nothing to show it still waits one frame, and the callback below runs on every
			// path.
			yield return null;
		}
        if (callback != null) {
            callback();
        }
    }

    public void ShowLeaderUnlockAndWait(System.Action callback) {
        StartCoroutine(ShowLeaderUnlock(callback));
    }
}
