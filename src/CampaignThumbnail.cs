/*
 * Draws one chapter tile in the campaign list. Instantiate loads the prefab and calls init, which
 * stores the campaign and its zero-based index, loads the thumbnail and writes the chapter title.
 * SetOnAction registers the tap callback, and OnAction routes a tap either to that callback or,
 * when the tile is locked, to a popup message. Setting IsLocked tints the tile gray, and setting
 * IsHighlighted swaps its frame sprite.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using TMPro;
using LanviMex.Data;
using LanviMex.Utils;

public class CampaignThumbnail : MonoBehaviour {
    public Image ThumbImage;
    public Image LockImage;
    public TextMeshProUGUI TitleText;

    public Campaign model
    {
        get;
        private set;
    }

    public int index
    {
        get;
        private set;
    }

    private Action<int> _OnAction;
    private bool _isLocked = false;
    private bool _IsHighlighted = false;

    /// <summary>
    /// Loads the prefab from Resources on each call. The prefab must carry a CampaignThumbnail
    /// component on its root.
    /// </summary>
    public static CampaignThumbnail Instantiate( Campaign c, int i )
    {
        GameObject go = Instantiate(Resources.Load("Prefabs/CampaignThumbnail")) as GameObject;
        CampaignThumbnail thumb = go.GetComponent<CampaignThumbnail>();
        thumb.init(c, i);
        return thumb;
    }

    public void init( Campaign c, int i )
    {
        model = c;
        index = i;

        // The sprite name is the terrain image plus "Thumb", taken from the campaign's bundle. The
        // placeholder is used when that sprite cannot be loaded.
        Managers.Sprite.LoadSpriteFromBundle(ThumbImage, model.TerrainImage + "Thumb", model.BundleID, "placeholderIslandThumb");

        // The index is zero-based, so index 0 shows as "Chapter 1".
        int chapterNum = index + 1;    
        TitleText.text = LocalizationUtil.LocalizeUI("Chapter") + " " + chapterNum;
    }

    public void SetOnAction(Action<int> callback)
    {
        _OnAction = callback;
    }

    /// <summary>
    /// A locked tile never reaches the callback. Without a callback set, a tap on an unlocked tile
    /// does nothing.
    /// </summary>
    public void OnAction()
    {
        if (IsLocked)
        {
            string message = LocalizationUtil.getLocalizedString("Messages/Complete Campaign Message");
            Managers.Popup.Message(message, null, null, 4);
        }
        else if (_OnAction != null)
            _OnAction(index);
    }

    public bool IsLocked
    {
        get { return _isLocked; }
        set { SetLocked(value); }
    }

    /// <summary>
    /// Tints both the root Image and the thumbnail, and shows the lock icon only while locked.
    /// </summary>
    private void SetLocked(bool locked)
    {
        _isLocked = locked;
        if (locked)
        {
            GetComponent<Image>().color = Color.gray;
            ThumbImage.color = Color.gray;
        }
        else
        {
            GetComponent<Image>().color = Color.white;
            ThumbImage.color = Color.white;
        }

        LockImage.gameObject.SetActive(locked);
    }

    public bool IsHighlighted
    {
        get
        {
            return _IsHighlighted;
        }
        set
        {
            // The frame sprite is loaded from Resources only when the value actually changes.
            if(_IsHighlighted != value)
            {
                _IsHighlighted = value;
                if(_IsHighlighted)
                {
                    this.GetComponent<Image>().sprite = Resources.Load<Sprite>("Sprites/9-Sliced/yellowPopupFrame");
                }
                else
                {
                    this.GetComponent<Image>().sprite = Resources.Load<Sprite>("Sprites/9-Sliced/bluePopupFrame");
                }
            }
        }
    }
}
