/*
 * Badge shown while the item manager reports new fragments, refreshed on ITEM_INVENTORY_UPDATED.
 */
using UnityEngine;

public class NewFragmentsNotification : MonoBehaviour {

	private bool _refreshEnabled = true;
	public bool RefreshEnabled
	{
		get
		{
			return _refreshEnabled;
		}
		set
		{
			// The equality check keeps subscribe and unsubscribe paired, so OnDestroy removes the
			// listener only while it is registered.
			if (_refreshEnabled == value)
				return;
			_refreshEnabled = value;
			if (_refreshEnabled) {
				Messenger.AddListener("ITEM_INVENTORY_UPDATED", Refresh);
			} else {
				Messenger.RemoveListener("ITEM_INVENTORY_UPDATED", Refresh);
			}
		}
	}
	
	void Awake () {
		Refresh();
		Messenger.AddListener("ITEM_INVENTORY_UPDATED", Refresh);
	}
	
	void OnDestroy() {
		if (_refreshEnabled) {
			Messenger.RemoveListener("ITEM_INVENTORY_UPDATED", Refresh);
		}
	}
	
	void Refresh() {
		gameObject.SetActive(Managers.Items.IsNewFragmentsNotification());
	}

	/// <summary>
	/// The badge stays hidden until the next refresh.
	/// </summary>
	public void HideNotification() {
		gameObject.SetActive(false);
	}
}
