/*
 * Lets a guild fill its numbered defense slots from the siege's available islands. Init copies the
 * current assignments into _selected, where index i holds slot i+1 or null when empty, and fills
 * the scroll list with one view per available location. List and slot clicks edit _selected, and
 * Refresh redraws the slot row and the list highlights from it. OnDone refuses while any slot is
 * empty; otherwise Save sends every slot to the server only when one differs from the siege's
 * current data, then closes.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LanviMex;
using LanviMex.Data;
using LanviMex.Utils;
using UnityEngine;

public class SiegeIslandsSelectPopup : Popup
{
    public GuildSiegeIslandSelectView[] SelectedIslands;
    public GameObject[] EmptyIslands;
    public tk2dUIScrollableArea Scroller;
    public tk2dUILayoutContainerSizer ScrollerItems;
    public GameObject IslandPrefab;

    ServiceSiegeStatusData _siege;
    List<ServiceSiegeLocationIslandData> _selected;

    /// <summary>
    /// Each access queries the children again. GetComponentsInChildren without includeInactive
    /// skips inactive objects, so hidden leftover entries are not returned.
    /// </summary>
    GuildSiegeIslandSelectView[] AllIslands {
        get { return ScrollerItems.GetComponentsInChildren<GuildSiegeIslandSelectView>(); }
    }

    public SiegeIslandsSelectPopup Init(ServiceSiegeStatusData siege)
    {
        base.Init();
        _siege = siege;

        _selected = new List<ServiceSiegeLocationIslandData>(SelectedIslands.Length);
        for(var i=0;i<SelectedIslands.Length;i++)
        {
            // Slot IDs are 1-based, so the slot view at index 0 shows SlotID 1.
            var loc = siege.Locations.FirstOrDefault(x => x.SlotID == (i + 1));
            _selected.Add(loc == null ? null : loc.Island);
        }

        // Everything is hidden first, so that leftover entries from a longer earlier list stay
        // hidden while the first Count entries are reused.
        ScrollerItems.layoutItems.ForEach(x => x.gameObj.SetActive(false));
        for (var i = 0; i < siege.AvailableLocations.Count; i++)
        {
            GuildSiegeIslandSelectView island;
            if( i < ScrollerItems.layoutItems.Count )
            {
                island = ScrollerItems.layoutItems[i].gameObj.GetComponent<GuildSiegeIslandSelectView>();
                ScrollerItems.layoutItems[i].gameObj.SetActive(true);
            }
            else
            {
                island = Instantiate(IslandPrefab).GetComponent<GuildSiegeIslandSelectView>();
                ScrollerItems.AddLayout(island.GetComponent<tk2dUILayout>(), tk2dUILayoutItem.FixedSizeLayoutItem());
            }
            island.Init(siege.AvailableLocations[i]);
        }
        // The length is measured after the list is filled, so that it covers every shown island.
        Scroller.ContentLength = Scroller.MeasureContentLength();
        
        Refresh();

        return this;
    }

    public void OnIslandClick(tk2dUIItem item)
    {
        var view = item.GetComponent<GuildSiegeIslandSelectView>();
        if( view.IsSelected )
        {
            view.IsSelected = false;

            // Deselecting frees only the slot that holds this location.
            int idx = _selected.FindIndex(x => x != null && x.LocationID == view.Data.LocationID);
            if (idx >= 0) _selected[idx] = null;
        }
        else
        {
            // A new pick fills the first empty slot. When every slot is full, the click changes
            // nothing.
            var idx = _selected.IndexOf(null);
            if( idx >= 0 )
            {
                _selected[idx] = view.Data;
                view.IsSelected = true;
            }
        }

        Refresh();
    }

    public void OnSelectedIslandClick(tk2dUIItem item)
    {
        // A click on an object that is not one of the slot views is ignored.
        int idx = System.Array.IndexOf(SelectedIslands, item.GetComponent<GuildSiegeIslandSelectView>());
        if (idx < 0) return;

        _selected[idx] = null;

        Refresh();
    }

    public void OnDone()
    {
        if( _selected.Any(x => x == null ) )
        {
            Managers.Popup.Message(LocalizationUtil.LocalizeMessage("You must select 5 defense Islands to continue.", "Siege Island Error Message"));
            return;
        }
        StartCoroutine(Save());
    }

    IEnumerator Save()
    {
        var loading = Managers.Popup.Loading();

        var isChange = false;
        var slotIds = new List<int>();
        var locationIds = new List<int>();

        // The slot and location lists stay parallel. For example, if slot 2 held location 7 and
        // now holds 9, isChange becomes true.
        for(var i=0;i<_selected.Count;i++)
        {
            slotIds.Add(i + 1);
            locationIds.Add(_selected[i].LocationID);

            var current = _siege.Locations.Find(x => x.SlotID == (i + 1));
            if (current == null || current.LocationID != _selected[i].LocationID)
                isChange = true;
        }

        if( isChange )
            yield return Managers.GuildSiege.SelectGuildSiegeLocation(slotIds, locationIds, null);

        loading.Hide();

        Hide();
    }

    void Refresh()
    {
        for(var i=0;i<_selected.Count;i++)
        {
            if(_selected[i] == null)
            {
                SelectedIslands[i].gameObject.SetActive(false);
                EmptyIslands[i].gameObject.SetActive(true);
            }
            else
            {
                EmptyIslands[i].gameObject.SetActive(false);
                SelectedIslands[i].gameObject.SetActive(true);
                SelectedIslands[i].Init(_selected[i]);
            }
        }

        // The highlights are derived again from _selected, which keeps the list in step after a
        // slot is cleared from the slot row.
        for (var i = 0; i < AllIslands.Length; i++)
            AllIslands[i].IsSelected = _selected.Any(x => x != null && x.LocationID == AllIslands[i].Data.LocationID);
    }
}
