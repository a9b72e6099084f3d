/*
 * Builds a chapter button for a campaign map, with a terrain thumbnail, a numbered title and
 * mastery stars for the campaign's unlocked missions. The static Instantiate loads the prefab from
 * Resources and calls init. IsLocked and IsHighlighted then restyle the frame. OnAction shows a
 * completion message when the button is locked, and otherwise passes the button's index to the
 * registered callback.
 */
using System;
using LanviMex.Utils;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using LanviMex.Data;
using static Managers;

public class ChapterButton : MonoBehaviour
{
    public tk2dSprite Frame;
    public tk2dSprite Thumbnail;
    public GameObject Lock;
    public TextMeshPro TitleText;
    public tk2dSprite[] MasteryIcons;
    
    private Action<int> _OnAction;
    private bool _isLocked;
    private bool _IsHighlighted;

    public static ChapterButton Instantiate(Campaign c, int i)
    {
        GameObject chap = Instantiate(Resources.Load("Prefabs/ChapterButton")) as GameObject;
        ChapterButton chapterBtn = chap.GetComponent<ChapterButton>();
        chapterBtn.init(c, i);
        return chapterBtn;
    }

    public Campaign model { get; private set; }
    public int index { get; private set; }
    
    public bool IsLocked
    {
        get
        {
            return _isLocked;
        }
        set
        {
            SetLocked(value);
        }
    }
    
    public bool IsHighlighted
    {
        get
        {
            return _IsHighlighted;
        }
        set
        {
            // IsHighlighted and IsLocked both set the Frame sprite, so whichever is set last
            // decides the frame.
            Frame.SetSprite(value ? "btn_mapChapter_yellow" : "btn_mapChapter_blue");
            _IsHighlighted = value;
        }
    }
    
    public void init(Campaign c, int campaignIndex)
    {
        model = c;
        index = campaignIndex;
        
        // Load Terrain Sprite
        string terrainFrame = c.TerrainImage.Substring(0, 1).ToLower() + c.TerrainImage.Substring(1) + "_icon";
        ScreenUtil.SetSprite(Thumbnail, terrainFrame, c.BundleID, "Islands");

        // Load mastery icons:
        var campaignMissions = Managers.Mission.CampaignMissions(c.ID);
        for (int i = 0; i < MasteryIcons.Length; i++)
        {
            // Icon slot i shows mission i of the campaign. Slots past the mission count, or for
            // missions without unlocked data, are hidden.
            if (campaignMissions.Count > i)
            {
                // Get difficulty information of current mission:
                var mData = Managers.Mission.UnlockedMissionData(campaignMissions[i].ID);
                if (mData == null)
                {
                    MasteryIcons[i].gameObject.SetActive(false);
                    continue;
                }

                MasteryIcons[i].gameObject.SetActive(true);
                
                // Unlocked Star
                int maxStars = Managers.Player.ConfigData.OnyxMasteryEnabled ? 4 : 3;
                // Every three levels add a star, clamped to the star count. Level 7 gives (7 − 1)
                // / 3 + 1 = 3, and level 12 gives 4, which is shown as 3 unless OnyxMasteryEnabled
                // is set.
                int eliteIndex = Mathf.Clamp((mData.Level - 1)/3 + 1, 1, maxStars);
                MasteryIcons[i].SetSprite("icon_star0" + eliteIndex);
            }
            else
            {
                MasteryIcons[i].gameObject.SetActive(false);
            }
        }

        //Load text
        int chapterNumber = index + 1;
        TitleText.text = LocalizationUtil.LocalizeUI("Chapter") + " " + chapterNumber;
    }
    
    public void SetOnAction(Action<int> callback)
    {
        _OnAction = callback;
    }
    
    public void OnAction()
    {
        if (IsLocked)
        {
            Managers.Popup.Message(LocalizationUtil.getLocalizedString("Messages/Complete Campaign Message", string.Empty)); 
        }
        else
        {
            if (_OnAction != null)
            {
                _OnAction(index);
            }
        }
    }
    
    private void SetLocked(bool locked)
    {
        _isLocked = locked;

        if(locked)
        {
            Frame.SetSprite("btn_mapChapter_dis");
            Thumbnail.color = Color.gray;
        }
        else
        {
            Frame.SetSprite("btn_mapChapter_blue");
            Thumbnail.color = Color.white;
        }

        Lock.SetActive(locked);
    }
}
