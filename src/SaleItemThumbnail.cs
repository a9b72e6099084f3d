/*
 * Shows a thumbnail for the store item of the top-priority event, and hides itself when there is
 * no event or no matching store item. It re-checks whenever store items or events update. A tap
 * broadcasts a request to display that item.
 */
using UnityEngine;

public class SaleItemThumbnail : MonoBehaviour
{
    [SerializeField]
    private AssetPrefab prefab;

    private int storeItemID;

    void Awake()
    {
        // Listeners are added in `Awake` and removed only in `OnDestroy`, so a thumbnail that
        // `Refresh` has switched off can switch itself back on when a later update arrives.
        Messenger.AddListener("STORE_ITEMS_UPDATED", Refresh);
        Messenger.AddListener("EVENTS_UPDATED", Refresh);
    }

    void OnDestroy()
    {
        Messenger.RemoveListener("STORE_ITEMS_UPDATED", Refresh);
        Messenger.RemoveListener("EVENTS_UPDATED", Refresh);
    }

    void Start()
    {
        Refresh();
    }

    void Refresh()
    {
        ServiceEventData eventData = Managers.Events.GetTopPriorityStoreItem();
        if (eventData == null)
        {
            gameObject.SetActive(false);
            return;
        }

        ServiceStoreItemData storeData = Managers.Store.GetStoreItemByID(eventData.StoreItem);
        if (storeData == null)
        {
            gameObject.SetActive(false);
            return;
        }

        // The ID is saved so that `OnTap` can send it.
        storeItemID = eventData.StoreItem;
        gameObject.SetActive(true);
        if (storeData.AssetPrefab != null)
        {
            prefab.LoadAsset(storeData.AssetPrefab, "Prefabs/", "Prefabs/LoadWheel");
        }
        // Sets the UI item to call `OnTap` on this object when clicked.
        GetComponent<tk2dUIItem>().SendMessageOnClickMethodName = "OnTap";
    }

    public void OnTap()
    {
        // Sends "store_thumbnail" along with the ID as the source of the request.
        Messenger<int, string>.Broadcast("DISPLAY_STORE_ITEM", storeItemID, "store_thumbnail");
    }
}
