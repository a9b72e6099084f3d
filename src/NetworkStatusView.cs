/*
 * Indicator shown only between a NETWORK_SLOW message and the next NETWORK_NORMAL message. It
 * hides itself in Start, and its listeners stay registered while it is inactive, until OnDestroy.
 */
using UnityEngine;
using Data = LanviMex.Data;

public class NetworkStatusView : MonoBehaviour {
	void Start () {
		Messenger.AddListener("NETWORK_SLOW", OnNetworkSlow);
		Messenger.AddListener("NETWORK_NORMAL", OnNetworkNormal);
		OnNetworkNormal();
	}
	
	void OnDestroy () {
		Messenger.RemoveListener("NETWORK_SLOW", OnNetworkSlow);
		Messenger.RemoveListener("NETWORK_NORMAL", OnNetworkNormal);
	}

	void OnNetworkSlow() {
		gameObject.SetActive(true);
	}

	void OnNetworkNormal() {
		gameObject.SetActive(false);
	}
}
