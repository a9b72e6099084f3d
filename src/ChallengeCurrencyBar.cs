/*
 * Shows an inventory item's icon and how many of it the player owns, refreshed on every inventory
 * update message between Awake and OnDestroy. initialize hides the bar, and an item ID of 0 leaves
 * it hidden with no count.
 */
using static Managers;
using TMPro;
using UnityEngine;

public class ChallengeCurrencyBar : MonoBehaviour 
{
	public AssetPrefab ItemAsset;
	public TextMeshPro QuantityText;

	private int _itemID;

	private void Awake()
	{
		Messenger.AddListener("ITEM_INVENTORY_UPDATED", UpdateItemQuantity);
	}

	private void OnDestroy()
	{
		Messenger.RemoveListener("ITEM_INVENTORY_UPDATED", UpdateItemQuantity);
	}

	public void initialize(int itemID)
	{
		_itemID = itemID;
		gameObject.SetActive(false);

		if (_itemID != 0)
		{
			ServiceItemData rewardItem = Managers.Items.GetItem(_itemID);
			if (rewardItem != null)
			{
				if (rewardItem.AssetPrefabSmall != null)
				{
					gameObject.SetActive(true);
					ItemAsset.SetCallback(null);
					ItemAsset.LoadAsset(rewardItem.AssetPrefabSmall);
				}
				else
				{
					// Without a small prefab, a shared icon prefab is loaded and its sprite is set
					// to the item's Icon plus "_small". The bar is shown even if loading returns
					// no object.
					ItemAsset.SetCallback((GameObject go) =>
					{
						if (go != null)
						{
							go.GetComponent<tk2dSprite>().SetSprite(rewardItem.Icon + "_small");
						}
						gameObject.SetActive(true);
					});
					ItemAsset.LoadAsset("ChallengeItemIcon", rewardItem.IconBundleID);
				}
			}	
		}

		UpdateItemQuantity();
	}

	public void UpdateItemQuantity()
	{
		if (_itemID == 0)
			return;

		QuantityText.text = Items.GetNumItem(_itemID).ToString();
	}
}
