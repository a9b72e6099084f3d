/*
 * Shows one bundle entry: a name, a quantity and one visual. The visual is chosen in order from a
 * loaded prefab, a leader picture or a named sprite. An empty iconName with no prefab or leader
 * shows no visual. A tap runs the action from SetOnTap, if one is set.
 */
using UnityEngine;
using TMPro;
using System;

public class StoreBundleContentView : MonoBehaviour {

	public TextMeshPro NameLabel;
	public TextMeshPro QuantityLabel;
	public tk2dSprite Icon;
	public AssetPrefab IconAsset;
	public GameObject Leader;
	public tk2dSprite LeaderImage;
	private Action _onTap;

	////////////////////////////////////////////////////////////////////////////

	void Start () {
		
	}
	
	void Update () {
		
	}

	////////////////////////////////////////////////////////////////////////////

	public void initialize(string name, string quantity, string iconName="", ServiceAssetPrefabData prefab = null, LanviMex.Data.Card leader  = null) {
		NameLabel.text = name;
		QuantityLabel.text = quantity;

		// All visuals are hidden first so a reused view keeps none from an earlier call.
		Icon.gameObject.SetActive(false);
		IconAsset.gameObject.SetActive(false);
		Leader.SetActive(false);

		if(prefab != null) {
			IconAsset.gameObject.SetActive(true);
			IconAsset.SetCallback(resizeIconAsset);
			IconAsset.LoadAsset(prefab, "Prefabs/", "Prefabs/LoadWheel");
		}
		else if(leader != null) {
			Leader.SetActive(true);
			LanviMex.Utils.ScreenUtil.SetSprite(LeaderImage, leader.LeaderPictureToken, leader.BundleID, "LeadersBosses", null);
		}
		else if(iconName != string.Empty) {
			Icon.gameObject.SetActive(true);
			Icon.SetSprite(iconName);
			// Sprites taller than 0.54 units are scaled down to that height, and shorter ones keep
			// their scale. For example, a height of 1.08 gives a scale of 0.5.
			float newSizeMultiplier = 0.54f / Icon.GetBounds().size.y;
			if(newSizeMultiplier < 1.0f)
				Icon.scale = new Vector3(newSizeMultiplier, newSizeMultiplier, newSizeMultiplier);
		}
	}

	private void resizeIconAsset(GameObject prefab) {
		// Applies the same 0.54 cap to the first sprite in the loaded prefab, if there is one.
		var sprite = prefab.GetComponentInChildren<tk2dSprite>();
		if(sprite) {
			float newSizeMultiplier = 0.54f / sprite.GetBounds().size.y;
			if(newSizeMultiplier < 1.0f)
				sprite.scale = new Vector3(newSizeMultiplier, newSizeMultiplier, newSizeMultiplier);
		}
	}

	public void SetOnTap(Action onTap) {
		_onTap = onTap;
	}
	
	public void OnTap() {
		if(_onTap != null) {
			_onTap.Invoke();
		}
	}
}
