/*
 * Displays one drop-boost tier's gold, card and token bonuses. It colors the frame by comparing
 * the player's boost level with the tier, and redraws whenever PLAYER_DATA_UPDATED is sent.
 */
using UnityEngine;

public class LootBoost : MonoBehaviour {
    public tk2dSlicedSprite     Frame;
    public TMPro.TextMeshPro    CoinBonusText;
    public TMPro.TextMeshPro    CardBonusText;
    public TMPro.TextMeshPro    TokenBonusText;

    ServiceDropBoostData model;

    /// <summary>
    /// Registered here and removed in OnDestroy, so the messenger stops calling this object once it
    /// is destroyed.
    /// </summary>
    void Awake()
    {
        Messenger.AddListener("PLAYER_DATA_UPDATED", UpdateFrame);
    }

    void OnDestroy()
    {
        Messenger.RemoveListener("PLAYER_DATA_UPDATED", UpdateFrame);
    }

    public void Init(ServiceDropBoostData boostData)
    {
        model = boostData;
        CoinBonusText.text = model.Gold;
        CardBonusText.text = LanviMex.Utils.LocalizationUtil.LocalizeUI("Chance")+" "+ model.Card;
        TokenBonusText.text = LanviMex.Utils.LocalizationUtil.LocalizeUI("Chance") + " " + model.Token;

        UpdateFrame();
    }

    void UpdateFrame()
    {
        // Ignores updates that arrive before Init.
        if (model == null)
            return;
        // Below the tier shows the disabled blue frame, equal shows yellow, and above shows blue.
        if (Managers.Player.BoostLevel < model.Level)
            Frame.SetSprite("btn_blue_dis");
        else if (Managers.Player.BoostLevel == model.Level)
            Frame.SetSprite("btn_yellow");
        else
            Frame.SetSprite("btn_blue");
    }
}
