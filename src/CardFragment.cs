/*
 * Draws a card fragment icon. initialize picks the back and front frames by the card's rarity,
 * resets the picture to its placeholder, and then loads the card picture with a callback that sets
 * its scale. Setting color pushes the tint to every sprite under Overlay.
 */
using LanviMex.Data;
using LanviMex.Utils;
using System; // Action
using UnityEngine;
using LanviMex;

public class CardFragment : MonoBehaviour
{
    public tk2dSprite Picture;
    public tk2dSprite FrameBack;
    public tk2dSprite FrameFront;
    public GameObject Overlay;

    public Card model
    {
        get;
        private set;
    }

    public Color color
    {
        get
        {
            return _color;
        }
        set
        {
            _color = value;
            updateColor();
        }
    }

    private Color _color = Color.clear;
    private tk2dSpriteCollectionData placeholderCollection;
    private int placeholderSprite;

    public void initialize(Card card)
    {
        model = card;

        // Initialize the fragment frames
        ScreenUtil.SetSprite(FrameBack, "icon_cardFragBk_00" + model.Rarity, "icon_cardFragBk_003");
        // Rarity is appended to "00", so rarity 2 gives "icon_cardFragFrnt_002". Rarity 3 is the
        // fallback.
        ScreenUtil.SetSprite(FrameFront, "icon_cardFragFrnt_00" + model.Rarity, "icon_cardFragFrnt_003");

        // The first call keeps the prefab's own sprite as the placeholder. Later calls restore
        // that sprite and reset the scale, so a reused fragment does not show the previous card.
        if (placeholderCollection == null)
        {
            placeholderCollection = Picture.Collection;
            placeholderSprite = Picture.spriteId;
        }
        else
        {
            Picture.SetSprite(placeholderCollection, placeholderSprite);
            Picture.transform.localScale = Vector3.one;
        }

        ScreenUtil.SetSprite(Picture, model.Picture, model.BundleID, "Cards", (Action<tk2dBaseSprite>)((tk2dBaseSprite x) =>
        {
            // Only a bundle picture that actually loaded under the card's picture name is scaled
            // up to 1.56. A fallback sprite stays at scale 1.
            if (model.BundleID > 0 && x.GetCurrentSpriteDef().name == model.Picture)
            {
                x.transform.localScale = 1.56f * Vector3.one;
            }
            else
            {
                x.transform.localScale = Vector3.one;
            }
        }));
    }
    private void updateColor()
    {
        // The true argument includes inactive children, so hidden overlay sprites get the tint
        // too.
        foreach (tk2dSprite ts in Overlay.transform.GetComponentsInChildren<tk2dSprite>(true))
        {
            ts.color = color;
        }
    }
}
