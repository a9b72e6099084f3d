/*
 * Wraps a ChapterList in a popup: Init fills it with campaigns, selects and scrolls to a starting
 * index, and forwards the list's action to the callback set through SetOnAction. Touch is turned
 * on when shown, turned off when hidden, and also turned off the moment an action is forwarded.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using LanviMex.Data;
using GoEase;

public class ChapterSelectPopup : Popup
{
    public ChapterList Chapters;
    Action<int> _OnAction;
    
    new public ChapterSelectPopup Init (List<Campaign> campaigns, int selectedIndex = 0)
    {
        base.Init();
        Chapters.SetChapters(campaigns);
        Chapters.SelectedIndex = selectedIndex;
        Chapters.ScrollToChapter(selectedIndex);
        Chapters.SetOnAction((index) =>
        {
            OnAction(index);
        });
        return this;
    }
    
    public override void OnShow()
    {
       base.OnShow();
       IsTouchEnabled = true;
    }
    
    public override void OnHide()
    {
        IsTouchEnabled = false;
        base.OnHide();
    }
    
    public void SetOnAction(Action<int> callback)
    {
        _OnAction = callback;
    }

    void OnAction(int index)
    {
        // With no callback set, the action is dropped and touch stays enabled.
        if (_OnAction != null)
        {
            IsTouchEnabled = false;
            _OnAction(index);
        }
    }
    
}
