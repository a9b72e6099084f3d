/*
 * Builds a horizontal strip of leader cards inside a scrollable area when the object wakes. It
 * makes one card per attainable commander card, sorted by the commanders' unlock order. A card's
 * position in the list is the shared index: it is passed to the select and purchase callbacks,
 * used by SelectedIndex and returned by FindLeaderIndex. UpdateLeaders syncs lock state, level and
 * unit index from the deck's unlocked commanders, and highlights the current deck commander
 * through SelectedIndex.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using LanviMex.Data;

public class LeaderList : MonoBehaviour
{
    /// <summary>
    /// Card width in local units; together with ItemSpacing it sets the distance between card
    /// centers.
    /// </summary>
    public float      ItemWidth = 1.9f;
    public float      ItemSpacing = 0.2f;

    private List<LeaderCard>            leaders = new List<LeaderCard>();
    /// <summary>
    /// Starts at 0, so the first selection clears the highlight on card 0 before highlighting the
    /// new one.
    /// </summary>
    private int                         _selectedIndex;
    private Action<int>                 _OnSelect;
    private Action<int>                 _OnPurchase;
    public tk2dUIScrollableArea     ScrollPane;
    public int SelectedIndex
    {
        get { return _selectedIndex; }
        set { SetSelectedIndex(value); }
    }

    public LeaderCard SelectedLeader
    {
        get
        {
            // Indexes the list without a bounds check, so the list must not be empty.
            return leaders[SelectedIndex];
        }
    }

    public List<LeaderCard> Leaders
    {
        get { return leaders; }
    }

    void Awake()
    {
        // Sorted in ascending order of the Order value in each commander's unlock data.
        var leaderCards = Managers.Card.GetAttainableCommanderCards().OrderBy(x => Managers.Card.GetCommanderUnlockData(x.ID).Order).ToList();

        // Clear current list.
        for (var i = 0; i < leaders.Count; ++i)
        {
            Destroy(leaders[i].gameObject);
        }
        leaders.Clear();

        // Add leader items.
        var xPos = ItemSpacing+ItemWidth*0.5f;
        for (var i = 0; i < leaderCards.Count; ++i)
        {
            // A per-iteration copy, so each select or purchase closure captures its own index
            // rather than the loop variable.
            var index = i;
            var leader = Managers.Deck.GetCommander(leaderCards[i].ID);

            // Create a new leader card.
            var item = LeaderCard.Instantiate(leaderCards[i], leader ? leader.Level : 1);
            item.GetComponent<tk2dUISoundItem>().enabled = false;
            item.transform.name = "Leader " + i;

            if (Managers.Tutorial.IsActive)
            {
                Managers.Tutorial.SetHighlightable(item.gameObject);
            }

            // Parent it to the list.
            item.transform.SetParent(transform, false);
            item.transform.localPosition = new Vector3(xPos, 0, 0);
            item.SetOnSelect(() => { OnSelect(index); });
            item.SetOnPurchase(() => { OnPurchase(index); });

            xPos += ItemSpacing + ItemWidth;

            // Add to list of leaders.
            leaders.Add(item);
        }

        // Make sure the scroll area content length is at least as large as the container to adjust positions properly.
        ScrollPane.ContentLength = Mathf.Max(ScrollPane.VisibleAreaLength, ScrollPane.MeasureContentLength() + ItemSpacing);

        UpdateLeaders();

        // Scroll to a leader if the new notification is on.
        if (!leaders[1].IsLocked && !Managers.Tutorial.IsActive)
        {
            for (var i = 0; i < leaders.Count; ++i)
            {
                if (leaders[i].NewNotification.gameObject.activeSelf)
                {
                    // Scrolls to (i+1)/count; for example, 10 cards with a notification on index 3
                    // gives 0.4. When several cards have notifications, the last one found sets
                    // the value.
                    ScrollPane.Value = (i + 1)*1.0f/leaders.Count;
                }
            }
        }
    }

    /// <summary>
    /// Matches each card to an unlocked commander by card ID. A matched card is unlocked, gets its
    /// level and unit index refreshed, and is selected if it is the current deck commander. An
    /// unmatched card is locked when the arena PvP level is below its required level or its unlock
    /// data marks it as a reward.
    /// </summary>
    public void UpdateLeaders()
    {
        var allLeaderCards = Managers.Deck.GetUnlockedCommanders();

        for (var i = 0; i < leaders.Count; ++i)
        {
            var leaderData = allLeaderCards.Find(x => x.CardID == leaders[i].model.ID);
            if (leaderData != null)
            {
                leaders[i].IsLocked = false;
                leaders[i].UpdateLevel(leaderData.Level);
                leaders[i].UpdateUID(leaderData.UnitIndex);

                // Update selected index to current leader.
                if (leaders[i].model.ID == Managers.Deck.CurrentDeckCommander.CardID)
                {
                    SelectedIndex = i;
                }
            }
            else
            {
                leaders[i].IsLocked = Managers.Arena.PlayerPvPData.Level < leaders[i].unlockData.PVPLevelReq || leaders[i].unlockData.IsReward;
            }
        }
    }

    /// <summary>
    /// Returns -1 when no card has the given card ID.
    /// </summary>
    public int FindLeaderIndex(Card c)
    {
        for (int i = 0; i < leaders.Count; ++i) 
        {
            if (leaders[i].model.ID == c.ID) 
            {
                return i;
            }
        }
        return -1;
    }

    public LeaderCard GetLeader(int index)
    {
        // Returns null when the index is equal to or greater than the card count.
        if (index < leaders.Count)
        {
            return leaders[index];
        }
        return null;
    }

    public void SetOnSelect(Action<int> callback)
    {
        _OnSelect = callback;
    }

    public void SetOnPurchase(Action<int> callback)
    {
        _OnPurchase = callback;
    }

    /// <summary>
    /// Called from the card closures; does nothing when no callback has been set.
    /// </summary>
    private void OnSelect(int index)
    {
        if (_OnSelect != null)
        {
            _OnSelect(index);
        }
    }

    private void OnPurchase(int index)
    {
        if (_OnPurchase != null)
        {
            _OnPurchase(index);
        }
    }

    /// <summary>
    /// Moves the highlight from the old index to the new one; passing the current index leaves it
    /// highlighted. No select callback is fired from here.
    /// </summary>
    private void SetSelectedIndex(int index)
    {
        leaders[_selectedIndex].IsHighlighted = false;
        _selectedIndex = index;
        leaders[index].IsHighlighted = true;
    }

}
