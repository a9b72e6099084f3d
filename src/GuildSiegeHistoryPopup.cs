/*
 * Shows the guild's siege results one entry at a time, paging through
 * Managers.GuildSiege.SiegeHistory by index. OnShow resets the header, hides the result and arrows
 * and turns on the loading indicator. OnAfterShow then turns loading off and calls updateHistory,
 * which shows the entry at _currentHistoryIndex and sets which arrows appear. scrollLeft moves to
 * higher indexes and scrollRight to lower ones, each clamping the index and redrawing.
 */
using System;
using TMPro;
using UnityEngine;
using LanviMex.Utils;

public class GuildSiegeHistoryPopup : Popup 
{
    public tk2dSprite BadgeIcon;
    public TextMeshPro GuildNameText;
    public TextMeshPro MessageText;
    public tk2dUIScrollableArea GuildListScroller;
    public tk2dUILayoutContainerSizer GuildListContainer;
    public GameObject Loading;
    public GameObject NoEntriesMessage;
    public GuildSiegeVictoryDefeat VictoryDefeat;
    public GameObject LeftScroller;
    public GameObject RightScroller;
    public GameObject GuildEntryPrefab;

    /// <summary>
    /// Index into SiegeHistory; nothing in Init or OnShow resets it, so a reopened popup returns to
    /// the last viewed entry.
    /// </summary>
    private int _currentHistoryIndex;

    public GuildSiegeHistoryPopup()
    {
    }

    public GuildSiegeHistoryPopup Init()
    {
        base.Init();
        return this;
    }

    public override void OnShow()
    {
        base.OnShow();
        this.IsTouchEnabled = true;
        this.VictoryDefeat.gameObject.SetActive(false);
        this.LeftScroller.SetActive(false);
        this.RightScroller.SetActive(false);
        this.BadgeIcon.gameObject.SetActive(true);
        int icon = Managers.Guild.Guild.Icon;
        this.BadgeIcon.SetSprite(Managers.Guild.GetIcon(icon).Name);
        this.GuildNameText.text = string.Concat(Managers.Guild.Guild.Name, " Siege History");
        this.MessageText.text = string.Empty;
        this.Loading.SetActive(true);
        this.NoEntriesMessage.SetActive(false);
        this.GuildListContainer.Clear();
    }

    public override void OnAfterShow()
    {
        base.OnAfterShow();
        this.Loading.SetActive(false);
        this.updateHistory();
    }

    private void updateHistory()
    {
        // The index is used only when it is in range; an empty history lands in the else branch
        // and shows the no-entries message.
        if (Managers.GuildSiege.SiegeHistory.Count > this._currentHistoryIndex && this._currentHistoryIndex >= 0)
        {
            this.VictoryDefeat.gameObject.SetActive(true);
            this.VictoryDefeat.Init(Managers.GuildSiege.SiegeHistory[this._currentHistoryIndex], this._currentHistoryIndex);
            this.NoEntriesMessage.SetActive(false);
        }
        else
        {
            this.NoEntriesMessage.SetActive(true);
        }
        // With Count 3: at index 1 both arrows show, at index 2 only the right one, and at index 0
        // only the left one.
        this.LeftScroller.SetActive(Managers.GuildSiege.SiegeHistory.Count - 1 > this._currentHistoryIndex);
        this.RightScroller.SetActive(this._currentHistoryIndex > 0);
    }

    public void scrollLeft()
    {
        this._currentHistoryIndex++;
        if (this._currentHistoryIndex >= Managers.GuildSiege.SiegeHistory.Count)
        {
            // Clamps to the last entry, or to 0 when the history is empty, since Max keeps Count -
            // 1 = -1 from becoming the index.
            this._currentHistoryIndex = Math.Max(Managers.GuildSiege.SiegeHistory.Count - 1, 0);
        }
        this.updateHistory();
    }

    public void scrollRight()
    {
        this._currentHistoryIndex--;
        if (this._currentHistoryIndex < 0)
        {
            this._currentHistoryIndex = 0;
        }
        this.updateHistory();
    }
}
