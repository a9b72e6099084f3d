/*
 * Displays a column of cards taken from a shared pool, one per entry in CardContainers. Init
 * stores the card data, unlock flags and pool, and marks the column hidden. Show takes cards from
 * the pool and shows each one rotated 180 degrees as the DEFAULT_CARD_ID card; only unlocked
 * entries are switched to their real card at zero rotation. Hide returns every card to the pool.
 * The hidden flag makes repeated Show or Hide calls do nothing.
 */
using System.Collections.Generic;
using LanviMex.Utils;
using LanviMex.Data;
using static Managers;
using UnityEngine;

public class CardsColumn : MonoBehaviour
{
    private const int DEFAULT_CARD_ID = 60001;
    
    public Transform[] CardContainers;
    private List<Card> _cardListData;
    private List<CardViewFull> _cards;
    private List<bool> _unlocked;
    private GameObjectPool _pool;
    private bool hidden;
    
    public void Init(List<Card> cardListData, List<bool> unlocked, GameObjectPool pool)
    {
        _cardListData = cardListData;
        _cards = new List<CardViewFull>();
        _unlocked = unlocked;
        _pool = pool;
        hidden = true;
    }
    
    public void Show()
    {
        if (!hidden)
            return;

        hidden = false;
        
        // The card data and unlock lists are read by the same index, so both need at least as many
        // entries as CardContainers.
        for (int i = 0; i < CardContainers.Length; i++)
        {
            CardViewFull card = _pool.Get().GetComponent<CardViewFull>();
            card.transform.SetParent(CardContainers[i], false);
            card.transform.localScale = Vector3.one;
            card.transform.localPosition = Vector3.zero;
            card.transform.localEulerAngles = new Vector3(0, 180, 0);
            card.initialize(Managers.Card.GetCardByID(DEFAULT_CARD_ID));
            card.gameObject.SetLayer("Popups", true);
            // Pooled cards may still carry handlers from an earlier Show, so the handlers are
            // removed before being added again to keep them from firing twice.
            card.GetComponent<tk2dUIItem>().OnDownUIItem -= OnDown;
            card.GetComponent<tk2dUIItem>().OnReleaseUIItem -= OnUp;
            card.GetComponent<tk2dUIItem>().OnDownUIItem += OnDown;
            card.GetComponent<tk2dUIItem>().OnReleaseUIItem += OnUp;
            _cards.Add(card);
        }
        
        for (int i = 0; i < _cards.Count; i++)
        {
            initCardDisplay(_cardListData[i], _cards[i], _unlocked[i]);
        }
    }

    public void Hide()
    {
        if (hidden)
            return;

        hidden = true;

        foreach (var card in _cards)
        {
            _pool.Put(card.gameObject);
        }
        
        _cards.Clear();
    }
    
    private void initCardDisplay(Card data, CardViewFull card, bool unlocked)
    {
        // A null entry leaves its slot's card inactive, and a locked entry keeps the rotated
        // default card.
        card.gameObject.SetActive(data != null);
        
        if (data == null)
            return;
        
        if (unlocked)
        {
            card.initialize(Managers.Card.GetCardByID(data.ID));
            card.transform.localEulerAngles = Vector3.zero;
        }
    }
    
    private void OnDown(tk2dUIItem item)
    {
        item.GetComponent<CardViewFull>().ShowTraits();
    }
    
    private void OnUp(tk2dUIItem item)
    {
        item.GetComponent<CardViewFull>().HideTraits();
    }
}
