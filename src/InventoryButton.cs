/*
 * Shows a new-items marker while the item manager reports new items. It refreshes on Start and on
 * each ITEM_INVENTORY_UPDATED broadcast, and removes the listener on destroy.
 */
using UnityEngine;

public class InventoryButton : MonoBehaviour
{
	public GameObject NewItemsNotification;

	void Start()
	{
		Messenger.AddListener("ITEM_INVENTORY_UPDATED", OnItemsUpdated);
		OnItemsUpdated();
	}

	void OnDestroy()
	{
		Messenger.RemoveListener("ITEM_INVENTORY_UPDATED", OnItemsUpdated);
	}

	void OnItemsUpdated()
	{
		NewItemsNotification.SetActive(Managers.Items.HasNewItems);
	}

	void ShowItemPopup()
	{
		Managers.Popup.Load<ItemsPopup>(null).Init(-1).Show();
	}
}
