/*
 * Shows how many of the configured meta-currency item the player holds, refreshing on the
 * PLAYER_CURRENCY_UPDATED message, which is subscribed in Awake and unsubscribed in OnDestroy.
 * Start hides the bar when MetaCurrencyID is 0 or less. A tap runs the SetOnTap callback, or opens
 * the shop popup with originSource when none is set.
 */
using System;
using LanviMex.Utils;
using UnityEngine;
using UnityEngine.Assertions;
using TMPro;

public class MetaCurrencyBar : MonoBehaviour
{
    public TextMeshPro QuantityText;
    public string originSource;

    private Action _OnTap;

    private void Awake()
    {
        Messenger.AddListener("PLAYER_CURRENCY_UPDATED", updateCurrencyDisplay);
    }

    private void OnDestroy()
    {
        Messenger.RemoveListener("PLAYER_CURRENCY_UPDATED", updateCurrencyDisplay);
    }

    private void Start()
    {
        if (Managers.Player.ConfigData.MetaCurrencyID <= 0)
        {
            gameObject.SetActive(false);
            return;
        }

        updateCurrencyDisplay();
    }

    public void SetOnTap(Action onTap)
    {
        _OnTap = onTap;
    }

    public void OnTap()
    {
        if (_OnTap != null)
        {
            _OnTap();
        }
        else
        {
            Managers.Popup.Shop(1, "coin_meter", originSource).Show();
        }
    }

    // ------------------------ HELPERS ------------------------

    private void updateCurrencyDisplay()
    {
        QuantityText.text = Managers.Items.GetNumItem(Managers.Player.ConfigData.MetaCurrencyID).ToString();
    }
}
