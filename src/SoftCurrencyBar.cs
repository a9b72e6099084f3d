using UnityEngine;
using TMPro;
using System;

/// <summary>
/// Shows the player's soft currency, refreshed on Start and on each "PLAYER_CURRENCY_UPDATED"
/// message. A tap runs the action given to SetOnTap, or else opens the shop with originSource.
/// </summary>
public class SoftCurrencyBar : MonoBehaviour {
	
	private Action _OnTap;

	public TextMeshPro QuantityText;
	public string originSource;

	void Awake() {
		Messenger.AddListener("PLAYER_CURRENCY_UPDATED", updateCurrencyDisplay);
	}

	void OnDestroy() {
		Messenger.RemoveListener("PLAYER_CURRENCY_UPDATED", updateCurrencyDisplay);
	}

	// Use this for initialization
	void Start () {
		updateCurrencyDisplay();
	}

	public void SetOnTap(Action onTap) {
		_OnTap = onTap;
	}
	
	public void OnTap() {
		if(_OnTap != null) {
			_OnTap.Invoke();
		}
		else {
			Managers.Popup.Shop(1, "coin_meter", originSource).Show();
		}
	}
	
	private void updateCurrencyDisplay() {
		QuantityText.text = Managers.Player.SoftCurrency.ToString();
	}
}
