/*
 * Shows the player's hard currency, refreshed on Start and on every PLAYER_CURRENCY_UPDATED
 * broadcast. On tap it runs the action set through SetOnTap, or if none is set, opens the hard
 * currency shop and passes originTracking along.
 */
using UnityEngine;
using TMPro;

public class HardCurrencyBar : MonoBehaviour {

    public TextMeshPro QuantityText;

    public string originTracking;

    System.Action _OnTap;

    void Awake()
    {
        Messenger.AddListener("PLAYER_CURRENCY_UPDATED", updateCurrencyDisplay);
    }


    void OnDestroy()
    {
        // Pairs with the listener added in Awake, so a destroyed bar is no longer called.
        Messenger.RemoveListener("PLAYER_CURRENCY_UPDATED", updateCurrencyDisplay);
    }

	void Start () {
        updateCurrencyDisplay();
	}

    public void SetOnTap(System.Action onTap)
    {
        _OnTap = onTap;
    }

    public void OnTap()
    {
        if(_OnTap != null)
        {
            _OnTap();
        }
        else
        {
            Managers.Popup.Shop(StoreCategories.HARDCURRENCY, "gem_meter", originTracking).Show();
        }
        
    }

    void updateCurrencyDisplay()
    {
        QuantityText.text = Managers.Player.HardCurrency.ToString();
    }
}
