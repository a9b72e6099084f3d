/*
 * Lays out chapter buttons in a scrolling grid, ItemsPerRow to a row, and tracks which one is
 * highlighted. SetChapters destroys any earlier buttons and sets each new button's lock from its
 * campaign. It also routes every button's action to the callback given to SetOnAction.
 * ScrollToChapter moves the content so that a chapter's row is centred, as far as the content
 * length allows.
 */
using System;
using LanviMex.Data;
using UnityEngine;
using System.Collections.Generic;
using static Managers;

public class ChapterList : MonoBehaviour
{
    public tk2dUIScrollableArea ScrollPane;
    public int ItemsPerRow = 3;
    public float ItemHeight = 2.6f; //in gameunits
    public float ItemSpacing = 0.1f; //minimum space between items
    
    private int _selectedIndex;
    private Action<int> _OnAction;
    private List<ChapterButton> chapters = new List<ChapterButton>();

    public int SelectedIndex
    {
        get
        {
            return _selectedIndex;
        }
        set
        {
            setSelectedIndex(value);
        }
    }
    
    public void SetChapters(List<Campaign> campaigns)
    {
        for(int i=0;i<chapters.Count;i++) Destroy(chapters[i].gameObject);
        chapters.Clear();
        
        List<float> columnPos = new List<float>();
        float areaWidth = ScrollPane.GetComponent<BoxCollider>().size.x;
        float itemWidth = areaWidth / ItemsPerRow;
        float centerX = areaWidth * 0.5f;
        // Columns are centred across the width of the pane's collider, so a width of 6 with three
        // per row gives positions −2, 0 and 2.
        for (int i = 0; i < ItemsPerRow; i++)
        {
            columnPos.Add(itemWidth * (i + 0.5f) - centerX);
        }
        
        int currentRow = 0;
        for (int index = 0; index < campaigns.Count; index++)
        {
            ChapterButton campaign = ChapterButton.Instantiate(campaigns[index], index);
            campaign.IsLocked = Managers.Mission.IsCampaignLocked(campaign.model.ID);
            campaign.SetOnAction((int i) => { OnAction(i); });
            campaign.transform.SetParent(this.gameObject.transform, false);
            
            int column = index % ItemsPerRow;
            // Rows grow downward; with the defaults, row 0 is centred at 0.1 + 1.3 = 1.4 and row 1
            // at 0.2 + 3.9 = 4.1.
            float itemPosY = ItemSpacing * (currentRow + 1) + ItemHeight * (currentRow + 0.5f);
            campaign.transform.localPosition = new Vector3(columnPos[column],-itemPosY,0);
            chapters.Add(campaign);
            
            if (column == ItemsPerRow - 1) //we just placed an end of a row
            {
                currentRow++;
            }
        }
        
        // Content is never shorter than the visible area, which keeps the scroll limit in
        // ScrollToChapter at zero or above.
        ScrollPane.ContentLength = Mathf.Max(ScrollPane.VisibleAreaLength, ScrollPane.MeasureContentLength() + ItemSpacing);
    }
    
    public void ScrollToChapter(int index)
    {
        int row = Mathf.FloorToInt((float)index / ItemsPerRow);
        float itemCenterPosY = ItemSpacing * (row + 1) + ItemHeight * (row + 0.5f);
        float screenCenterPosY = ScrollPane.VisibleAreaLength * 0.5f;
        float posY = itemCenterPosY - screenCenterPosY;
        float maxY = ScrollPane.ContentLength - ScrollPane.VisibleAreaLength;
        // The offset is clamped between 0 and that limit. For example, index 7 with three per row
        // falls in row 2, centred at 6.8, so a visible length of 5 gives 4.3 if the content is
        // long enough.
        this.transform.localPosition = new Vector3(this.transform.localPosition.x,Mathf.Min(Mathf.Max(posY, 0), maxY),this.transform.localPosition.z);
    }
    
    public void SetOnAction(Action<int> callback)
    {
        _OnAction = callback;
    }
    
    private void OnAction(int index)
    {
        if (_OnAction != null)
        {
            _OnAction(index);
        }
    }
    
    private void setSelectedIndex(int index)
    {
        // The previous selection is unhighlighted first. Both the old index, which starts at 0,
        // and the new one must be valid positions in chapters.
        chapters[_selectedIndex].IsHighlighted = false;
        _selectedIndex = index;
        chapters[index].IsHighlighted = true;
    }
}
