/*
 * Shows the cards chosen for recycling, sorted alphabetically, with their total salvage value, and
 * offers two outcomes: ConfirmRecycle runs the confirm callback and ClearList runs the clear
 * callback. Both callbacks are optional, and both paths hide the popup afterwards.
 */
using System;
using System.Collections.Generic;
using LanviMex.Data;
using UnityEngine;

public class ConfirmRecyclePopup : Popup
{
    public TMPro.TextMeshPro SalvagePointsText;
    public CardScrollerViewNew CardScroller;

    Action _OnClear;
    Action _OnConfirm;

    new public ConfirmRecyclePopup Init(List<ServiceDeckCardData> cards)
    {
        base.Init();
        // Sums every card's salvage value: values 5, 10 and 0 show "+15", and an empty list shows
        // "+0".
        int totalSalvageValue = 0;
        for (int i = 0; i < cards.Count; i++)
        {
            totalSalvageValue += cards[i].SalvageValue;
        }
        SalvagePointsText.text = "+" + totalSalvageValue;
        CardScroller.Init(cards, true);
        CardScroller.SortBy(CardScrollerViewNew.SortOrder.Alpha, null);
        return this;
    }

    public void SetOnClear(Action OnClear)
    {
        _OnClear = OnClear;
    }

    public void SetOnConfirm(Action OnConfirm)
    {
        _OnConfirm = OnConfirm;
    }

    public void ConfirmRecycle()
    {
        if (_OnConfirm != null)
        {
            _OnConfirm();
        }
        // Hides after the callback, whether or not one was set.
        Hide();
    }

    public void ClearList()
    {
        if (_OnClear != null)
        {
            _OnClear();
        }
        Hide();
    }
}
