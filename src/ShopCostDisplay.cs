/*
 * Shows a price label with at most one currency icon. When Centered is set, the component also
 * shifts itself so the text sits centered. The store-item overload maps an item to text, a premium
 * flag and an item ID. The string overload then sets the text and icons and loads any item icon.
 * Refresh does the centering, and ShowCost calls it only once Awake has run.
 */
using UnityEngine;
using TMPro;
using LanviMex.Utils;

public class ShopCostDisplay : MonoBehaviour {
	public TextMeshPro CostText;
	public GameObject SoftCurrencyIcon;
	public GameObject HardCurrencyIcon;
	public GameObject ItemCurrencyIcon;
	public bool Centered = true;

	/// <summary>
	/// This flag is set after Awake's first Refresh. Before that, ShowCost leaves layout to Awake.
	/// </summary>
	private bool _awaken;

	////////////////////////////////////////////////////////////////////////////
	// MAIN
	////////////////////////////////////////////////////////////////////////////

	public void ShowCost(ServiceStoreItemData storeItem) {
		// IAP prices show no currency icon. Item costs pass the item ID, which selects the item
		// icon.
		if(storeItem.IsIAP) {
			ShowCost(storeItem.PurchasePrice, true, 0, false);
		}
		else if(storeItem.IsItemCost) {
			ShowCost(storeItem.ItemCostAmount.ToString(), false, storeItem.ItemCostID);
		}
		else {
			ShowCost(storeItem.Cost.ToString(), storeItem.IsPremium);
		}
	}

	public void ShowCost(string cost, bool isPremium, int itemID = 0, bool showCurrencyIcon = true) {
		// Only the exact string "0" becomes the localized "Free" label with no icon.
		if(cost == "0") {
			cost = LocalizationUtil.LocalizeUI("Free");
			showCurrencyIcon = false;
		}

		CostText.text = cost;
		// A nonzero itemID shows only the item icon. Otherwise isPremium chooses the hard icon
		// over the soft one.
		SoftCurrencyIcon.SetActive(showCurrencyIcon && !isPremium && (itemID == 0));
		HardCurrencyIcon.SetActive(showCurrencyIcon && isPremium && (itemID == 0));
		ItemCurrencyIcon.SetActive(showCurrencyIcon && (itemID != 0));

		if(itemID != 0) {
			var costItem = Managers.Items.GetItem(itemID);
			ItemCurrencyIcon.transform.localScale = Vector3.one;

			// This prefers the small prefab at full scale, then the full prefab at half scale.
			// Last comes a generic prefab whose sprite is set to the item icon plus "_small" once
			// it loads.
			if(costItem.AssetPrefabSmall != null) {
				// This clears a callback left from an earlier call so it does not run on this
				// load.
				ItemCurrencyIcon.GetComponent<AssetPrefab>().SetCallback(null);
				ItemCurrencyIcon.GetComponent<AssetPrefab>().LoadAsset(costItem.AssetPrefabSmall, "Prefabs/", "Prefabs/LoadWheel");
			}
			else if(costItem.AssetPrefab != null) {
				ItemCurrencyIcon.GetComponent<AssetPrefab>().SetCallback(null);
				ItemCurrencyIcon.GetComponent<AssetPrefab>().LoadAsset(costItem.AssetPrefab, "Prefabs/", "Prefabs/LoadWheel");
				ItemCurrencyIcon.transform.localScale = 0.5f * Vector3.one;
			}
			else {
				ItemCurrencyIcon.GetComponent<AssetPrefab>().SetCallback((GameObject go) => {
					if(go != null)
						go.GetComponent<tk2dSprite>().SetSprite(costItem.Icon + "_small");
				});
				ItemCurrencyIcon.GetComponent<AssetPrefab>().LoadAsset("ChallengeItemIcon", costItem.IconBundleID, "Prefabs/", "Prefabs/LoadWheel");
			}
		}
		
		if(_awaken) {
			Refresh();
		}
	}

	////////////////////////////////////////////////////////////////////////////
	
	private void Awake() {
		Refresh();
		_awaken = true;
	}

	private void Refresh() {
		if(!Centered)
			return;

		CostText.ForceMeshUpdate();
		float costWidth = CostText.textInfo.lineInfo[0].lineExtents.max.x - CostText.textInfo.lineInfo[0].lineExtents.min.x;
		float posX = -costWidth * 0.5f;
		// With no icon shown, the left margin is also subtracted. For example, a text width of 1.2
		// puts the object at -0.6 minus the margin.
		if(!SoftCurrencyIcon.activeSelf && !HardCurrencyIcon.activeSelf && !ItemCurrencyIcon.activeSelf) {
			posX -= CostText.textContainer.margins.x;
		}

		transform.localPosition = new Vector3(posX, transform.localPosition.y, transform.localPosition.z);
	}
}
