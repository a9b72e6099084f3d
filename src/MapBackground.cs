/*
 * Swaps a placeholder background for one loaded by name from an asset bundle, or for a default
 * prefab, and lets callers start or stop its animations and set the alpha of its sprites. Each
 * swap parents the new object beside the current Background and destroys the old one. Loads are
 * asynchronous, so the last requested image and bundle are kept to reject stale results.
 */
using UnityEngine;
using LanviMex.Data;
using LanviMex.Utils;

public class MapBackground : MonoBehaviour 
{
    public Transform Background;
    public GameObject DefaultBackgroundPrefab;
    private int _bundleID = 0;
    private string _backgroundImage = null;
    private float _alpha = 1;

    public float alpha 
    { 
        get { return _alpha; }
        set { setAlpha( value ); }
    }

    /// <summary>
    /// Collected fresh on every access, inactive children included, so it follows whichever
    /// background is current.
    /// </summary>
    tk2dSprite[] backgroundSprites
    {
        get { return Background.GetComponentsInChildren<tk2dSprite>(true); }
    }

    Animator[] backgroundAnimators
    {
        get { return Background.GetComponentsInChildren<Animator>(true); }
    }

    public void Init(Campaign c = null)
    {
        if(c != null)
            Init(c.BackgroundImage, c.BundleID);
    }

    public void Init(string BackgroundImage, int BundleID = 0)
    {
        _backgroundImage = BackgroundImage;
        _bundleID = BundleID;
        
        // An empty name, bundle 0 or "default" all fall back to the default prefab.
        if (string.IsNullOrEmpty(BackgroundImage) || BundleID == 0 || BackgroundImage == "default")
		{
            SetBackground(null);
		}
		else
		{
			// The name's first letter is capitalised and "Background" is appended, so "forest"
			// requests "ForestBackground".
			string assetName = BackgroundImage.Substring(0, 1).ToUpper() + BackgroundImage.Substring(1) + "Background";
			Managers.Assets.loadAsset<GameObject>(assetName, BundleID,
				delegate(string name, GameObject BGPrefab)
				{
					// The loaded object is discarded if the background slot is gone or if Init ran
					// again with a different image or bundle in the meantime.
					if (Background != null && name == assetName && BackgroundImage == _backgroundImage && BundleID == _bundleID)
					{
                        SetBackground(BGPrefab);
					}
					else 
                        Destroy(BGPrefab);
				});
		}
    }

    // uses the default background if bg is null
    void SetBackground(GameObject bg = null)
    {
        if(bg == null)
            bg = Instantiate(DefaultBackgroundPrefab);

        bg.transform.SetParent(Background.parent, false);
        Destroy(Background.gameObject);
        Background = bg.transform;
    }

    public void PlayAnimation()
    {
        foreach (Animator anim in backgroundAnimators)
        {
            anim.enabled = true;
        }
        foreach (tk2dSprite sprite in backgroundSprites)
        {
            if (sprite.GetComponent<tk2dSpriteAnimator>() != null)
            {
                sprite.GetComponent<tk2dSpriteAnimator>().Play();
            }
        }
    }

    public void StopAnimation()
    {
        foreach (Animator anim in backgroundAnimators)
        {
            anim.enabled = false;
        }
        foreach (tk2dSprite sprite in backgroundSprites)
        {
            if (sprite.GetComponent<tk2dSpriteAnimator>() != null)
            {
                sprite.GetComponent<tk2dSpriteAnimator>().Stop();
            }
        }
    }

    private void setAlpha( float value )
    {
        // Applies only to the sprites present now; a background swapped in later keeps its own
        // alpha.
        _alpha = value;

        foreach ( tk2dSprite sprite in backgroundSprites ) {
            sprite.color = new Color( sprite.color.r, sprite.color.g, sprite.color.b, _alpha );
        }
    }
}
