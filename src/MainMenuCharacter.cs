/*
 * Shows a character portrait chosen by name and forwards clicks to the callback set through
 * SetOnClick.
 */
using UnityEngine;
using LanviMex.Utils;
using System.Collections.Generic;
using LanviMex.Data;

public class MainMenuCharacter : MonoBehaviour 
{
    public tk2dSprite Portrait;

	public void Init (string CharacterName, int BundleID = 0, bool Flipped = false)
	{
		string portraitImageName = CharacterName + "_small";
        string flippedPortraitImageName = CharacterName + "_small_flipped";

        // Bundle ID 0 selects the "Characters" folder, and any other value selects
        // "LeadersBosses".
        string subDirectory = BundleID == 0 ? "Characters" : "LeadersBosses";

        if (Flipped)
        {
            // The flipped image is listed first. The callback mirrors the sprite whenever the
            // loaded sprite is not the flipped image, so a plain image still faces the flipped
            // way.
            List<string> imageOptions = new List<string>{ flippedPortraitImageName, portraitImageName };
            ScreenUtil.SetSprite(Portrait, imageOptions, BundleID, subDirectory, (x) => { 
                Portrait.FlipX = (x.CurrentSprite.name != flippedPortraitImageName); 
                }
            );
        }
        else
        {
            Portrait.FlipX = false;
            ScreenUtil.SetSprite(Portrait, portraitImageName, BundleID, subDirectory, null);
        }
	}

    public void SetOnClick(System.Action callback)
    {
        _OnClick = callback;
    }

    public void OnClick()
    {
        if (_OnClick != null)
            _OnClick();
    }

    System.Action _OnClick;
}
